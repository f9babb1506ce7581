/*
 * Shows item options as a popup. When the export effect's animation completes, it asks the user to
 * confirm, broadcasts an "ExportItems" message on yes, then closes the top popup either way.
 */
using System;
using MobileInventory.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsOptionsPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ItemsOptionsPopupPage()
        {
            InitializeComponent();
        }

        async void ExportItemsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Subscribers must register for this page type as sender to receive the message.
            if (await DisplayAlert(string.Format(AppResources.ExportWithParameter, AppResources.Items.ToLower()), AppResources.ExportItemsText, AppResources.Yes, AppResources.No))
                MessagingCenter.Send(this, "ExportItems");

            // Skips the pop when no popup remains open.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await Navigation.PopPopupAsync();
        }
    }
}
