using System;
using System.Threading.Tasks;

using MobileInventory.Services;
using MobileInventory.ViewModels;
using MobileInventory.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    /// <summary>
    /// Add a new tag
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagAddPage : ContentPage
    {
        #region -- Private properties --

        /// <summary>
        /// Set when the page was opened from selection, in which case it was shown modally and
        /// closing it has to pop the modal stack rather than the navigation stack.
        /// </summary>
        private bool isFromSelect;

        #endregion

        /// <summary>
        /// The binding context is set before InitializeComponent so the XAML bindings resolve
        /// against this view model.
        /// </summary>
        public TagAddPage (int? tagId = null, bool isFromSelect = false)
		{
            //save property
            this.isFromSelect = isFromSelect;

			//assign view model
			BindingContext = new TagAddViewModel(tagId, isFromSelect);

			//init components
			InitializeComponent ();

            //assign event subscriptions
            MessagingCenter.Subscribe<TagAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                //display error message
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            // The view model sends this message on close, so both subscriptions are dropped even
            // when the page isn't closed by the back button or close button.
            MessagingCenter.Subscribe<TagAddViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                //clean up
                CleanUp();
            });
        }

        #region -- View events --

        /// <summary>
        /// Clean up on page close
        /// </summary>
        private void CleanUp()
        {

            //unsubscribe from events
            MessagingCenter.Unsubscribe<TagAddViewModel, string>(this, "DisplayError");
            // Both messages have to be unsubscribed, or this page would stay registered and keep
            // showing alerts or cleaning up after it is gone.
            MessagingCenter.Unsubscribe<TagAddViewModel>(this, "CleanUpOnClose");
        }

        /// <summary>
        /// Detect android back button
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            //close
            CleanUp();

            // Cleanup runs before the base handling so the subscriptions are gone whatever the
            // base call returns.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Close button was clicked
        /// </summary>
        private void CloseAddTagButton_Clicked(object sender, EventArgs e)
        {
            //close
            CleanUp();

            //close page - don't know is there's a better way to do this but, doing both Navigation commands because we don't know where this was called from
            if (isFromSelect)
            {
                //pop the page
                Navigation.PopModalAsync();
            }
            else
            {
                //pop the page
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Do on page appearing
        /// </summary>
        protected async override void OnAppearing()
        {
            //do base
            base.OnAppearing();

            // On iOS the status bar tint is applied after a short delay, and every other platform
            // skips this branch.
            if (Device.RuntimePlatform == Device.iOS)
            {
                //delay?  needed for some reason to actually fire - i think it doesn't get detected as loading yet
                await Task.Delay(100);

                //changes color
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            }

            //start new background thread
            await Task.Run(async () =>
            {
                //delay
                await Task.Delay(500);

                //begin invoke
                Device.BeginInvokeOnMainThread(() =>
                {
                    //force set focus - needed for Android devices and it needs to be in a main thread invoke
                    nameEntry.Focus();

                    //move the cursor to position - shouldn't be needed but doesn't hurt?
                    if(nameEntry.Text != null)
                    {
                        // Places the caret after any existing name, for example after the fifth
                        // character for a five-letter name; a null Text is skipped because it has
                        // no length.
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                    }
                });
            });
        }
        #endregion
    }
}
