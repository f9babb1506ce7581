using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views {
    /// <summary>
    /// The view for displaying the sql table select screen
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SqlTableSelectPage : ContentPage {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration">the current configuration object</param>
        /// <param name="currentSelection">the currently selected table</param>
        public SqlTableSelectPage( MobileInventory.Models.Configuration configuration, ViewModels.SqlTableDisplay currentSelection ) {
            // Create the binding for the page
            BindingContext = new SqlTableSelectViewModel( configuration, currentSelection );

            // Initialize the gui
            InitializeComponent();

            // Subscribe to the display error
            MessagingCenter.Subscribe<SqlTableSelectViewModel, string>( this, "DisplayError", async (obj, errorMessage) => {
                // Errors raised in the view model are shown here because only the page can display
                // alerts.
                await DisplayAlert( AppResources.Error, errorMessage, AppResources.OK );
            } );

            // Subscribe to the cleanup
            MessagingCenter.Subscribe<SqlTableSelectViewModel>( this, "CleanUpOnClose", (obj) => {
                // Lets the view model close the screen after a selection and still release the
                // page's subscriptions, which the close button path does itself.
                CleanUp();
            } );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Cleans up the page from memory
        /// </summary>
        private void CleanUp() {
            // Unsubscribe
            MessagingCenter.Unsubscribe<SqlTableSelectViewModel, string>( this, "DisplayError" );
            // Both subscriptions must be removed here, because MessagingCenter keeps delivering to
            // this page otherwise; this runs from both the close button and the view model's close
            // message, so it may run twice, which only repeats the unsubscribe.
            MessagingCenter.Unsubscribe<SqlTableSelectViewModel>( this, "CleanUpOnClose" );

            //collect the garbage
            GC.Collect();
        }
        #endregion

        #region GUI Methods
        /// <summary>
        /// Event triggered when the close button is clicked
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event arguments</param>
        private async void CloseSqlTableSelectButton_Clicked( object sender, EventArgs e ) {
            // Cleanup
            CleanUp();

            // Pop it off the stack
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Event triggered when the start search button is clicked
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event arguments</param>
        private async void StartSearchButton_Clicked( object sender, EventArgs e ) {
            // Display the search frame
            mainGrid.RaiseChild( searchFrame );

            // Set the translation
            if(searchFrame.TranslationX == 0) {
                // The search frame shares row 0 with the navigation bar, so a zero offset would
                // cover it at once; parking it one unit past the page width keeps it fully off
                // screen until the slide-in animation brings it back to 0.
                searchFrame.TranslationX = Width + 1;
            }

            // Set issearch
            (BindingContext as SqlTableSelectViewModel).IsSearch = true;

            // Slide it in
            await Task.WhenAll(navigationGrid.TranslateTo( 0, -100, 300, Easing.Linear), searchFrame.TranslateTo( 0,0, 300, Easing.Linear));

            // Put the focus on the entry
            searchEntry.Focus();

            // Set the message
            tablesCollectionView.EmptyView = string.Format( AppResources.SearchEmpty, AppResources.Table );
        }

        /// <summary>
        /// Event triggered when the end search button is clicked
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event arguments</param>
        private async void EndSearchButton_Clicked( object sender, EventArgs e ) {
            // Remove the focus on the entry
            searchEntry.Unfocus();

            // Slide it off
            await Task.WhenAll(searchFrame.TranslateTo( Width+1, 0, 300, Easing.Linear ), navigationGrid.TranslateTo( 0, 0, 300, Easing.Linear ));

            // Set issearch
            (BindingContext as SqlTableSelectViewModel).IsSearch = false;

            // Clear the search
            (BindingContext as SqlTableSelectViewModel).SearchText = null;

            // Set the message
            tablesCollectionView.EmptyView = AppResources.NoTablesInDb;

            // Toggle display
            mainGrid.LowerChild( searchFrame );
        }

        /// <summary>
        /// Event triggered when the clear search button is clicked
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event arguments</param>
        private void ClearSearchButton_Clicked( object sender, EventArgs e ) {
            // Put focus on the entry
            searchEntry.Focus();

            // Clear the text
            (BindingContext as SqlTableSelectViewModel).SearchText = null;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for when the page is shown
        /// </summary>
        protected async override void OnAppearing() {
            // Call the page appearing task
            base.OnAppearing();

            // Check the run time
            if(Device.RuntimePlatform == "iOS") {
                // Delay
                await Task.Delay( 100 );

                // Update the status bar color
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor( (Color)Application.Current.Resources["PrimaryColor"] );
            }
        }
        #endregion
    }
}
