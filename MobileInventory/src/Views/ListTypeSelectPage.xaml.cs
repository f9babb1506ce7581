using MobileInventory.Services;
using MobileInventory.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTypeSelectPage : ContentPage
    {

        /// <summary>
        /// The view model is built before InitializeComponent, so XAML bindings resolve against it
        /// from the start.
        /// </summary>
        public ListTypeSelectPage(ListTypeDisplay currentSelection)
        {
            BindingContext = new ListTypeSelectViewModel(currentSelection);

            InitializeComponent();
            listTypesCollectionView.ItemTemplate = new DataTemplate(new ListTypeItemTemplate(this).LoadDataTemplate);

            // Subscribe to a message to display an error - only sent from the responsible ViewModel!
            MessagingCenter.Subscribe<ListTypeSelectViewModel, string>
                (this, "DisplayError", async (obj, errorMessage) =>
                {
                    await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
                });

            // Subscribe to a message that signals to reload the list types after one was added - only sent from the responsible ViewModel!
            MessagingCenter.Subscribe<ListTypeAddViewModel>
            (this, "ReloadListTypesListFromSelect", (obj) =>
            {
                (BindingContext as ListTypeSelectViewModel).LoadListTypes();
                // This closes the topmost modal, which is the add page pushed by the add button,
                // leaving this selection page open on the reloaded list.
                Navigation.PopModalAsync();
            });

            // Subscribe to a message that signals to clean up on backbutton - only sent from the responsible ViewModel!
            MessagingCenter.Subscribe<ListTypeSelectViewModel>
            (this, "CleanUpOnClose", (obj)=>
            {
                CleanUp();
            });
        }
        
        #region Helper Methods
        /// <summary>
        /// Clean up for unsubbed messages & other objects that may hang around
        /// </summary>
        private void CleanUp()
        {
            // Unsub messages
            MessagingCenter.Unsubscribe<ListTypeSelectViewModel, string>(this, "DisplayError");

            // Unsub messages
            MessagingCenter.Unsubscribe<ListTypeAddViewModel>(this, "ReloadListTypesListFromSelect");

            // Unsub messages
            MessagingCenter.Unsubscribe<ListTypeSelectViewModel>(this, "CleanUpOnClose");

            // Clear all memory, objects, views etc. that may hang around
            GC.Collect();
        }
        #endregion

        #region Event Handlers
        #region Clicked
        /// <summary>
        /// Show the add list type 
        /// </summary>
        private void AddTypeButton_Clicked(object sender, EventArgs e)
        {
            // The list reloads later through the "ReloadListTypesListFromSelect" message, not when
            // this push returns.
            Navigation.PushModalAsync(new ListTypeAddPage(null, true));
        }

        /// <summary>
        /// Clear out the search text
        /// </summary>
        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as ListTypeSelectViewModel).SearchText = null;
        }
        #endregion

        #region Backing Page
        /// <summary>
        /// Capture if the user attempts to hit the back button while in search mode
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as ListTypeSelectViewModel).IsSearch)
            {
                EndSearchButton_Clicked(this, EventArgs.Empty);
                Shell.SetNavBarIsVisible(this, true);
                // Returning true consumes the back press, so the first press only closes the
                // search and the page stays open.
                return true;
            }
            else
            {
                // When not searching, a back press leaves the page, so the message subscriptions
                // are released first.
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }
        #endregion
        #endregion

        private async void CloseListTypeSelectButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();

            // The pop only runs when the modal stack is not empty, since popping an empty stack
            // would fail.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }

        private async void StartSearchButton_Clicked_1(object sender, EventArgs e)
        {
            // The search frame is raised above the other children so the sliding animation draws
            // over them.
            mainGrid.RaiseChild(searchFrame);
            
            if(searchFrame.TranslationX == default(double))
            {
                // A TranslationX of zero means the search frame has never been moved. It is parked
                // one pixel past the page width so the first slide starts off screen instead of
                // jumping in from its resting place.
                searchFrame.TranslationX = Width + 1;
            }

            (BindingContext as ListTypeSelectViewModel).IsSearch = true;

            // The navigation bar moves up 100 units while the search frame slides in. Both 300 ms
            // linear animations run at once, so the method waits for the pair.
            await Task.WhenAll(
                navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear));
            
            // Focus is requested only after both slides finish, so the entry is on screen when it
            // takes focus.
            searchEntry.Focus();
            listTypesCollectionView.EmptyView = string.Format(MobileInventory.Resources.AppResources.SearchEmpty, MobileInventory.Resources.AppResources.Document);
        }
        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();

            await Task.WhenAll(
                searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear));


            (BindingContext as ListTypeSelectViewModel).IsSearch = false;
            (BindingContext as ListTypeSelectViewModel).SearchText = null;
            listTypesCollectionView.EmptyView = MobileInventory.Resources.AppResources.NoDocumentsInDb;
            // The frame is lowered again only after the slide-out finishes, so it stays visible
            // while it leaves.
            mainGrid.LowerChild(searchFrame);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS doesn't apply the status bar color right away
                await Task.Delay(100);
                // The status bar colour is applied after a 100 ms delay, since setting it at once
                // on iOS does not take.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
