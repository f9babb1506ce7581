/*
 * A popup for editing one list item's quantity. The constructor fills the numeric editor and name
 * label from the item it is given. Completing the entry fetches the stored list item, copies the
 * new quantity onto it and saves it. A successful save, or a cancel, sends
 * "ItemQuantityChangeFinished".
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfNumericUpDown.XForms;

using Rg.Plugins.Popup.Pages;

using MobileInventory.Data.Interfaces;
using MobileInventory.Services;
using MobileInventory.Models;
using MobileInventory.ViewModels;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemQuantityChangePopupPage : PopupPage
    {
        private int _listId;
        public ListItemDisplay item;

        public ItemQuantityChangePopupPage(int listId, ListItemDisplay item)
        {
            InitializeComponent();

            _listId = listId;
            this.item = item;

            quantityEntry.Value = item.Quantity;
            itemNameLabel.Text = item.Name;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Focuses the editor when the popup appears, so the user can type the new quantity at
            // once.
            quantityEntry.Focus();
        }

        async void QuantityEntry_Completed(object sender, EventArgs e)
        {
            // The quantity is set on the item before the fetch, so it keeps the new value even if
            // the fetch or update fails.
            item.Quantity = decimal.Parse(quantityEntry.Value.ToString());

            ServiceResponse response = await DependencyService.Get<IListsService>().GetListItem(_listId, item.ListItemId);
            // A failed fetch or an empty result skips the update, and no finished message is sent.
            if (response.ResponseType == ResponseType.Success && response.ResponseObject != null)
            {
                ListItem li = (ListItem)response.ResponseObject;
                li.Quantity = item.Quantity;

                response = await DependencyService.Get<IListsService>().UpdateListItem(li);
                if (response.ResponseType == ResponseType.Success)
                    MessagingCenter.Send(this, "ItemQuantityChangeFinished");
            }
        }

        void QuantityEntryCanceled_Clicked(object sender, EventArgs e)
        {
            // Sends the same message as a successful save, so listeners cannot tell a cancel from
            // a save.
            MessagingCenter.Send(this, "ItemQuantityChangeFinished");
        }
    }
}
