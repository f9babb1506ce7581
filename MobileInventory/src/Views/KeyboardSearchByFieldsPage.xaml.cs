/*
 * Closes a page whose view model signals through MessagingCenter when to close, either after a
 * save or on cancel. A save closes the page at once. A cancel, or the hardware back button, first
 * checks the view model's HasChanges flag and, if it is set, asks the user to confirm discarding
 * before the page is popped. Each close path unsubscribes both messages first, so a popped page
 * stops reacting to later messages.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeyboardSearchByFieldsPage : ContentPage
    {
        #region Constructors
        public KeyboardSearchByFieldsPage()
        {
            // The view model is created before the XAML loads, so bindings attach to it as the
            // controls are built.
            BindingContext = new KeyboardSearchByFieldsViewModel();
            InitializeComponent();
            // Messages arrive only when the view model sends them under these exact names.
            MessagingCenter.Subscribe<KeyboardSearchByFieldsViewModel>(this, "CloseKeyboardSearchByFiedlsPageOnSave", async (obj) =>
            {
                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            });
            MessagingCenter.Subscribe<KeyboardSearchByFieldsViewModel>(this, "CloseKeyboardSearchByFiedlsPage", async (obj) =>
            {
                // Unsaved changes hand the close over to the discard prompt, which pops only if
                // the user confirms.
                if ((BindingContext as KeyboardSearchByFieldsViewModel).HasChanges)
                {
                    ChangesDiscardCheck();
                }
                else
                {
                    CleanUp();
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                }
            });
        }
        #endregion
        #region Methods
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<KeyboardSearchByFieldsViewModel>(this, "CloseKeyboardSearchByFiedlsPageOnSave");
            MessagingCenter.Unsubscribe<KeyboardSearchByFieldsViewModel>(this, "CloseKeyboardSearchByFiedlsPage");
        }
        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as KeyboardSearchByFieldsViewModel).HasChanges)
            {
                ChangesDiscardCheck();
                // Returning true cancels the default back navigation and leaves the decision to
                // the prompt.
                return true;
            }
            else
            {
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }
        /// <summary>
        /// Because this method is async void, the back-button handler returns before the user
        /// answers, and any pop happens later.
        /// </summary>
        private async void ChangesDiscardCheck()
        {
            if (await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No))
            {
                (BindingContext as KeyboardSearchByFieldsViewModel).HasChanges = false;
                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
        #endregion
    }
}
