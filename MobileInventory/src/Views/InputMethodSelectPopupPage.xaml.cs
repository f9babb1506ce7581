/*
 * Popup page for choosing an input method on the settings view model. It waits for a
 * "CloseInputMethodSelectPopup" message carrying the chosen name, then stores that choice and
 * closes. Cancelling closes without changing anything. Both paths unsubscribe first.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputMethodSelectPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public InputMethodSelectPopupPage(SettingsViewModel settingsViewModel)
        {
            BindingContext = settingsViewModel;
            InitializeComponent();
            MessagingCenter.Subscribe<InputMethodDisplay, string>(this, "CloseInputMethodSelectPopup", async (obj, selectedInputMethod) =>
            {
                // Unsubscribing first means a second message during the await cannot run this
                // handler again.
                CleanUp();
                // Clears every other selected entry. With A and B selected and "B" sent, only A is
                // cleared. A name not in the list clears all of them.
                foreach (var item in (BindingContext as SettingsViewModel).InputMethods.Where(i => i.IsSelected == true && i.Name != selectedInputMethod).ToList())
                {
                    item.IsSelected = false;
                }
                (BindingContext as SettingsViewModel).SelectedInputMethod = selectedInputMethod;
                //Close the popup
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Pops only when a popup is on the stack.
                    await Navigation.PopPopupAsync();
                }
            });
        }
        private void CleanUp()
        {
            //Unsubscribe from the Message Center to prevent memory leaks
            MessagingCenter.Unsubscribe<InputMethodDisplay, string>(this, "CloseInputMethodSelectPopup");
        }

        /// <summary>
        /// Cancel leaves the selection flags and SelectedInputMethod untouched.
        /// </summary>
        private async void cancelSfButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            //Close popup
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsync();
            }
        }
    }
}
