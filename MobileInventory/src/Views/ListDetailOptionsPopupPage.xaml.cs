/*
 * Popup page of list options whose handlers each broadcast a MessagingCenter message, with this
 * page as sender, and then close the popup. Deleting asks the user to confirm first, and only a
 * confirmed deletion sends its message. Each handler sends its message before popping, so
 * subscribers are notified while the popup is still open.
 */
namespace MobileInventory.Views {
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ListDetailOptionsPopupPage : Rg.Plugins.Popup.Pages.PopupPage {
        
        public ListDetailOptionsPopupPage() {
            this.InitializeComponent();
        }
        
        private async void EditList_Tapped(object sender, System.EventArgs e) {
            Xamarin.Forms.MessagingCenter.Send(this, "OptionEditListTapped");
            // The pop only runs when a popup is on the stack, so there is nothing to close if the
            // stack is already empty.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
            }
        }
        
        private async void DeleteList_Tapped(object sender, System.EventArgs e) {
            // Confirme the deletion:
            if (await this.DisplayAlert(MobileInventory.Resources.AppResources.Delete, string.Format(MobileInventory.Resources.AppResources.DeleteThis, MobileInventory.Resources.AppResources.List.ToLower()), MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No)) {
                // This is sent only when the user answers Yes.
                Xamarin.Forms.MessagingCenter.Send(this, "OptionDeleteListTapped");
            }
            // The popup closes whether the deletion was confirmed or declined.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
            }
        }
        
        private async void FillWithAllItemsSfEffectsView_AnimationCompleted(object sender, System.EventArgs e) {
            // This follows the same send-then-close order as the edit option, with no confirmation
            // step.
            Xamarin.Forms.MessagingCenter.Send(this, "OptionFillWithAllItemsTapped");
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(this.Navigation);
            }
        }
    }
}
