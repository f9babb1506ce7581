/*
 * Shows a popup offering one bulk action for a list of a given kind: select all, unselect all, or,
 * for the Item kind when not everything is selected, delete all. The constructor chooses the
 * action by setting the label text, the icon glyph and the colour. The tap handler later reads
 * that label text back to decide which branch runs, so the label is the only state linking the
 * two. Each branch broadcasts a MessagingCenter message named after the item kind and the action,
 * with this page as sender, then closes the popup if one is on the popup stack. Subscribers must
 * listen for these exact strings with this page type as sender to react.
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
    public partial class SelectionOptionsPopupPage
    {
        /// <summary>
        /// Kind of list the popup acts on. It is set once in the constructor and used by the tap
        /// handler to choose the message name.
        /// </summary>
        private SenderItemType itemType;

        public SelectionOptionsPopupPage(bool allSelected, SenderItemType itemType)
        {
            InitializeComponent();

            this.itemType = itemType;

            // When everything is already selected the action is unselect, whatever the kind, and
            // the icon colour is left as the XAML sets it.
            if (allSelected)
            {
                selectAllIcon.Text = "\uf0c8";
                selectAllText.Text = AppResources.UnselectAll;
            }
            else
            {
                // Item lists get a red delete-all action instead of select-all, while every other
                // kind gets select-all in the default colour. For example, itemType Tag with
                // allSelected false shows AppResources.SelectAll, so a later tap sends
                // TagsSelectAllItems.
                selectAllIcon.Text = itemType == SenderItemType.Item ? "\uf2ed" : "\uf14a";
                selectAllIcon.TextColor = itemType == SenderItemType.Item ? Color.Red : Color.Default;
                selectAllText.Text = itemType == SenderItemType.Item ? AppResources.DeleteAll : AppResources.SelectAll;
                selectAllText.TextColor = itemType == SenderItemType.Item ? Color.Red : Color.Default;
            }
        }

        /// <summary>
        /// Runs when the action row is tapped. The branch is chosen by comparing the label text
        /// with the same resource strings the constructor wrote, so changing those texts in only
        /// one of the two places breaks the match and the tap does nothing.
        /// </summary>
        private async void SelectAll_Tapped(object sender, EventArgs e)
        {
            // Select All
            if (selectAllText.Text == AppResources.SelectAll)
            {
                // A kind not listed in this chain sends no message, but the popup still closes.
                if (itemType == SenderItemType.List)
                {
                    MessagingCenter.Send(this, "ListsSelectAllItems");
                }
                else if (itemType == SenderItemType.User)
                {
                    MessagingCenter.Send(this, "UsersSelectAllItems");
                }
                else if (itemType == SenderItemType.Item)
                {
                    MessagingCenter.Send(this, "ItemsSelectAllItems");
                }
                else if (itemType == SenderItemType.CustomField)
                {
                    MessagingCenter.Send(this, "CustomFieldsSelectAllItems");
                }
                else if (itemType == SenderItemType.Category)
                {
                    MessagingCenter.Send(this, "CategoriesSelectAllItems");
                }
                else if (itemType == SenderItemType.Tag)
                {
                    MessagingCenter.Send(this, "TagsSelectAllItems");
                }
                else if (itemType == SenderItemType.Storage)
                {
                    MessagingCenter.Send(this, "StoragesSelectAllItems");
                }
                else if (itemType == SenderItemType.MeasurementUnit)
                {
                    MessagingCenter.Send(this, "MeasurementUnitsSelectAllItems");
                }
                else if (itemType == SenderItemType.ListType)
                {
                    MessagingCenter.Send(this, "ListTypesSelectAllItems");
                }
                else if (itemType == SenderItemType.ImportExportConfiguration)
                {
                    MessagingCenter.Send(this, "ImportExportConfigurationsSelectAllItems");
                }
                else if (itemType == SenderItemType.ListItem)
                {
                    // ListItem reuses the Items prefix with a ListItems suffix, unlike the other
                    // kinds, so its subscriber must use this exact name.
                    MessagingCenter.Send(this, "ItemsSelectAllListItems");
                }

                // Pops only when the popup stack holds a page, so a tap arriving after the popup
                // was already closed does not try to pop an empty stack.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            }

            // Deselect All
            else if (selectAllText.Text == AppResources.UnselectAll)
            {
                if (itemType == SenderItemType.List)
                {
                    MessagingCenter.Send(this, "ListsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.User)
                {
                    MessagingCenter.Send(this, "UsersDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.Item)
                {
                    MessagingCenter.Send(this, "ItemsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.CustomField)
                {
                    MessagingCenter.Send(this, "CustomFieldsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.Category)
                {
                    MessagingCenter.Send(this, "CategoriesDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.Tag)
                {
                    MessagingCenter.Send(this, "TagsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.Storage)
                {
                    MessagingCenter.Send(this, "StoragesDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.MeasurementUnit)
                {
                    MessagingCenter.Send(this, "MeasurementUnitsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.ListType)
                {
                    MessagingCenter.Send(this, "ListTypesDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.ImportExportConfiguration)
                {
                    MessagingCenter.Send(this, "ImportExportConfigurationsDeselectAllItemsSelection");
                }
                else if (itemType == SenderItemType.ListItem)
                {
                    MessagingCenter.Send(this, "ItemsDeselectAllListItemsSelection");
                }

                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            }

            // Delete All
            else if (selectAllText.Text == AppResources.DeleteAll)
            {
                // Only the Item kind is given the delete-all label by the constructor, so it is
                // the only kind handled here.
                if (itemType == SenderItemType.Item)
                {
                    MessagingCenter.Send(this, "ItemsDeleteAllItems");
                }

                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            }
        }
    }
}
