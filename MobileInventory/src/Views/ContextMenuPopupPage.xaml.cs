/*
 * Shows a popup context menu for one selected entry of several kinds (lists, users, items, custom
 * fields, categories, tags, storages, measurement units, list types, import/export
 * configurations), fills its header from that entry and sizes the options list by kind. The
 * constructor copies display fields into the header labels, asks the view model to add the options
 * for the kind, and subscribes to the view model's "DoSelected" message. When an option arrives,
 * ExecuteSelectedContextMenuOption matches its name against localized resource strings, asks for
 * confirmation where needed, then broadcasts a kind-specific MessagingCenter message with this
 * page as sender, unsubscribes and closes the popup. The subscription is removed on each path that
 * closes the popup from this class, including a back button press or a background tap.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextMenuPopupPage : PopupPage
    {
        /// <summary>
        /// Kind of the entry the menu was opened for; set once in the constructor and used by
        /// ExecuteSelectedContextMenuOption to pick which message to send for a chosen option.
        /// </summary>
        SenderItemType itemType;
        /// <summary>
        /// Identifier of the selected entry. It is assigned only for Storage, MeasurementUnit,
        /// ListType and ImportExportConfiguration and stays 0 otherwise. Within this class it is
        /// read only by the "set as current storage" branch.
        /// </summary>
        int selectedId;

        /// <summary>
        /// selectedItem must be the display type that matches itemType (for example a ListDisplay
        /// for List or DeletedList, a Models.Item for ExamineItem). Each case casts with "as", so a
        /// mismatched object becomes null and the first property access throws
        /// NullReferenceException. isOnlyStorage changes both the list height for Storage and the
        /// options the view model adds.
        /// </summary>
        public ContextMenuPopupPage(object selectedItem, SenderItemType itemType, bool isOnlyStorage = false)
        {
            // The binding context is created before InitializeComponent, so the XAML bindings
            // resolve against this view model as soon as the named elements exist.
            BindingContext = new ContextMenuPopupPageViewModel();
            InitializeComponent();

            this.itemType = itemType;

            // Each case fills the same header elements: title, up to three data lines, a badge
            // shown either as text or as an image, two bullet separators, and the height of the
            // options list. A kind missing from the switch keeps the XAML defaults and gets no
            // height request.
            switch (itemType)
            {
                case SenderItemType.List:
                case SenderItemType.DeletedList:
                    // List and DeletedList share this branch and both read a ListDisplay; the item
                    // count is turned into text for the badge.
                    itemTitle.Text = (selectedItem as ListDisplay).Title;
                    itemTitle.FontAttributes = FontAttributes.Bold;
                    itemData1.Text = (selectedItem as ListDisplay).Date;
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBadgeText.Text = (selectedItem as ListDisplay).ItemCount.ToString();
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    // Heights are built from multiples of 44 plus a small count. For List the
                    // result is 44 * 4 + 5 = 181; for DeletedList it is 44 * 5 + 6 = 226. If the
                    // view model adds a different number of options, this value has to change with
                    // it.
                    contextMenuOptionsCollectionView.HeightRequest = (itemType == SenderItemType.List) ? (44 * 4) + 5 : (44 * 5) + 6;
                    break;
                case SenderItemType.User:
                    itemTitle.Text = (selectedItem as UserDisplay).Name;
                    // For kinds without data lines, the title spans two grid rows and is centered
                    // vertically, so it fills the space the blank lines would otherwise take.
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as UserDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    // 44 * 2 + 2 = 90, the height used by most kinds here.
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
                case SenderItemType.Item:
                    itemTitle.Text = (selectedItem as ItemDisplay).Name;
                    itemTitle.FontAttributes = FontAttributes.Bold;
                    // An item with an image shows the image badge and hides the text badge.
                    // Otherwise the text badge shows a fixed character rendered with the
                    // FontAwesomeLight font resource.
                    if ((selectedItem as ItemDisplay).Image != null)
                    {
                        itemBadgeText.IsVisible = false;
                        itemBadgeImage.IsVisible = true;
                        itemBadgeImage.Source = (selectedItem as ItemDisplay).Image;
                    }
                    else
                    {
                        // The font family comes from the application resource dictionary. The cast
                        // to string throws if that key holds another type, and the indexer throws
                        // if the key is missing.
                        itemBadgeText.Text = "\uF03E";
                        itemBadgeText.FontFamily = (string)Application.Current.Resources["FontAwesomeLight"];
                    }
                    itemData1.Text = (selectedItem as ItemDisplay).Barcode;
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
                case SenderItemType.CustomField:
                    itemTitle.Text = (selectedItem as CFDisplay).Name;
                    itemTitle.FontAttributes = FontAttributes.Bold;
                    itemBadgeText.Text = (selectedItem as CFDisplay).BadgeText;
                    itemData1.Text = (selectedItem as CFDisplay).Type;
                    itemData2.Text = (selectedItem as CFDisplay).CustomFieldFor;
                    itemData3.Text = "";
                    itemBullet1.IsVisible = true;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
                case SenderItemType.Category:
                    itemTitle.Text = (selectedItem as CategoryDisplay).Name;
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as CategoryDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
                case SenderItemType.Tag:
                    itemTitle.Text = (selectedItem as TagDisplay).Name;
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as TagDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
                case SenderItemType.Storage:
                    itemTitle.Text = (selectedItem as StorageDisplay).Name;
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as StorageDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    // With isOnlyStorage the list is 44 * 2 + 2 = 90 high, otherwise 44 * 3 + 3 =
                    // 135.
                    contextMenuOptionsCollectionView.HeightRequest = isOnlyStorage ? (44 * 2) + 2 : (44 * 3) + 3;
                    // StorageId is nullable; .Value throws InvalidOperationException when it is
                    // null, so a storage entry must carry an id before the menu opens. The same
                    // holds for the ids read in the following cases.
                    selectedId = (selectedItem as StorageDisplay).StorageId.Value;
                    break;
                case SenderItemType.MeasurementUnit:
                    itemTitle.Text = (selectedItem as MeasurementUnitDisplay).Name;
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as MeasurementUnitDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 3) + 3;
                    // MeasurementUnit always gets 44 * 3 + 3 = 135.
                    selectedId = (selectedItem as MeasurementUnitDisplay).MeasurementUnitId.Value;
                    break;
                case SenderItemType.ListType:
                    itemTitle.Text = (selectedItem as ListTypeDisplay).Name;
                    Grid.SetRowSpan(itemTitle, 2);
                    itemTitle.VerticalOptions = LayoutOptions.Center;
                    itemBadgeText.Text = (selectedItem as ListTypeDisplay).BadgeText;
                    itemData1.Text = "";
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    // ListType keeps the two-option height of 90 while still recording its id.
                    selectedId = (selectedItem as ListTypeDisplay).ListTypeId.Value;
                    break;
                case SenderItemType.ImportExportConfiguration:
                    itemTitle.Text = (selectedItem as ConfigurationDisplay).Name;
                    itemTitle.FontAttributes = FontAttributes.Bold;
                    itemBadgeText.IsVisible = false;
                    itemBadgeImage.IsVisible = true;
                    // Import/export configurations always show an image badge, taken from the
                    // display object's BadgeIcon, and never the text badge.
                    itemBadgeImage.Source = (selectedItem as ConfigurationDisplay).BadgeIcon;
                    itemBadgeText.FontFamily = (string)Application.Current.Resources["FontAwesomeLight"];
                    itemData1.Text = (selectedItem as ConfigurationDisplay).Note;
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    // This kind gets the tallest list here: 44 * 5 + 5 = 225.
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 5) + 5;
                    selectedId = (selectedItem as ConfigurationDisplay).ConfigurationId.Value;
                    break;
                case SenderItemType.ExamineItem:
                    itemTitle.Text = (selectedItem as Models.Item).Name;
                    itemTitle.FontAttributes = FontAttributes.Bold;
                    // ExamineItem works on the raw model rather than a display object, so the
                    // image is loaded from a file path. Checking both for null and for File.Exists
                    // means a path to a deleted file falls back to the text badge instead of an
                    // empty image.
                    if ((selectedItem as Models.Item).ImagePath != null && File.Exists((selectedItem as Models.Item).ImagePath))
                    {
                        itemBadgeText.IsVisible = false;
                        itemBadgeImage.IsVisible = true;
                        itemBadgeImage.Source = ImageSource.FromFile((selectedItem as Models.Item).ImagePath);
                    }
                    else
                    {
                        itemBadgeText.Text = "\uF03E";
                        itemBadgeText.FontFamily = (string)Application.Current.Resources["FontAwesomeLight"];
                    }
                    // Only the barcode is shown as a data line for both item kinds; the other
                    // lines are blanked.
                    itemData1.Text = (selectedItem as Models.Item).Barcode;
                    itemData2.Text = "";
                    itemData3.Text = "";
                    itemBullet1.IsVisible = false;
                    itemBullet2.IsVisible = false;
                    contextMenuOptionsCollectionView.HeightRequest = (44 * 2) + 2;
                    break;
            }

            (BindingContext as ContextMenuPopupPageViewModel).AddContextMenuOptions(itemType, isOnlyStorage);

            // The view model's options are added just before this line. Because the subscription
            // is not filtered by source, a "DoSelected" from any ContextMenuPopupPageViewModel
            // instance reaches this page while it stays subscribed. The lambda does not wait for
            // the async void handler, so the handler's awaits run after the message dispatch has
            // returned.
            MessagingCenter.Subscribe<ContextMenuPopupPageViewModel, ContextMenuOption>(this, "DoSelected",
                (obj, contextMenuOption) =>
                {
                    ExecuteSelectedContextMenuOption(contextMenuOption);
                }
            );
        }

        /// <summary>
        /// Removes this page's "DoSelected" subscription. It is called before each pop and on user
        /// dismissal, so a closed popup no longer reacts to option selections.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ContextMenuPopupPageViewModel, ContextMenuOption>(this, "DoSelected");
        }

        /// <summary>
        /// Options are recognized by comparing their Name to localized AppResources strings. The
        /// view model must therefore create options with exactly these resource values, and each
        /// branch returns after handling its option. In every handled case the order is: send the
        /// message, unsubscribe, then pop. Subscribers are notified while the page is still on the
        /// popup stack, and no further option can be processed during the pop animation.
        /// </summary>
        private async void ExecuteSelectedContextMenuOption(ContextMenuOption contextMenuOption)
        {
            // Clears the selection in the options list first, so the highlight is removed even
            // when the branch below cancels or does nothing.
            contextMenuOptionsCollectionView.SelectedItem = null;

            // Edit sends a kind-specific "ContextMenuEdit...Tapped" message with no confirmation.
            // List and DeletedList share one message.
            if (contextMenuOption.Name == AppResources.Edit)
            {
                switch (itemType)
                {
                    case SenderItemType.List:
                    case SenderItemType.DeletedList:
                        MessagingCenter.Send(this, "ContextMenuEditListTapped");
                        CleanUp();
                        // The pop happens only when the Rg.Plugins popup stack is non-empty, so a
                        // call after the popup has already been removed is skipped instead of
                        // popping an empty stack.
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.User:
                        MessagingCenter.Send(this, "ContextMenuEditUserTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.Item:
                        MessagingCenter.Send(this, "ContextMenuEditItemTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.CustomField:
                        MessagingCenter.Send(this, "ContextMenuEditCustomFieldTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.Category:
                        MessagingCenter.Send(this, "ContextMenuEditCategoryTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.Tag:
                        MessagingCenter.Send(this, "ContextMenuEditTagTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.Storage:
                        MessagingCenter.Send(this, "ContextMenuEditStorageTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.MeasurementUnit:
                        MessagingCenter.Send(this, "ContextMenuEditMeasurementUnitTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.ListType:
                        MessagingCenter.Send(this, "ContextMenuEditListTypeTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.ImportExportConfiguration:
                        MessagingCenter.Send(this, "ContextMenuEditImportExportConfigurationTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                    case SenderItemType.ExamineItem:
                        MessagingCenter.Send(this, "ContextMenuEditExamineItemTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                }
                // Returning here keeps the later name checks from running for an Edit option.
                return;
            }

            // Delete asks for confirmation first. Only a "Yes" answer sends the message and closes
            // the menu. A "No" leaves the popup open and still subscribed, so another option can
            // be chosen. DeletedList has no case here; it is handled by the DeleteForever branch
            // below.
            if (contextMenuOption.Name == AppResources.Delete)
            {
                switch (itemType)
                {
                    case SenderItemType.List:
                        if (await DisplayAlert(AppResources.Delete, AppResources.DeleteListText, AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteListTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.User:
                        // Most kinds build the prompt by putting the lower-cased resource name of
                        // the kind into the DeleteThis format string.
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.User.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteUserTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.Item:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Item.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteItemTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.CustomField:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.CustomField.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteCustomFieldTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.Category:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Category.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteCategoryTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.Tag:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Tag.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteTagTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.Storage:
                        // Storage deletion adds a second line warning that connected data is
                        // deleted as well. The message is sent only after that combined prompt is
                        // confirmed.
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Storage.ToLower()) + Environment.NewLine + AppResources.StorageConnectedWillBeDeleted, AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteStorageTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.MeasurementUnit:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.MeasurementUnit.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteMeasurementUnitTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.ListType:
                        // List types use the Document resource word in their prompt, not a
                        // ListType word.
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Document.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteListTypeTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.ImportExportConfiguration:
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.ImportExportConfiguration.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteImportExportConfigurationTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                    case SenderItemType.ExamineItem:
                        // ExamineItem reuses the Item word in the prompt but sends its own message
                        // name.
                        if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.Item.ToLower()), AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuDeleteExamineItemTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                        break;
                }
                return;
            }

            // Export is handled for list kinds and for import/export configurations. The two
            // checks cannot both match, because itemType has one value. Any other kind falls
            // through to the return with the popup left open.
            if (contextMenuOption.Name == AppResources.ExportAction)
            {
                if (itemType == SenderItemType.List || itemType == SenderItemType.DeletedList)
                {
                    MessagingCenter.Send(this, "ContextMenuExportListTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }

                if (itemType == SenderItemType.ImportExportConfiguration)
                {
                    MessagingCenter.Send(this, "ContextMenuExportImportExportConfigurationTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }
                return;
            }

            // Items is handled only for List and DeletedList; both send the same message.
            if (contextMenuOption.Name == AppResources.Items)
            {
                switch (itemType)
                {
                    case SenderItemType.List:
                    case SenderItemType.DeletedList:
                        MessagingCenter.Send(this, "ContextMenuItemsListTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        break;
                }
                return;
            }

            // Set as current storage applies only to Storage. It compares the stored current
            // storage id with selectedId and asks for confirmation only when the two differ.
            if(contextMenuOption.Name == AppResources.SetAsCurrentStorage)
            {
                if (itemType == SenderItemType.Storage)
                {
                    // Example: if the current storage is 3 and the selected storage is 5, the
                    // alert is shown first. If the selected storage is also 3, the message is sent
                    // right away without a prompt.
                    if (PreferencesHelpers.GetCurrentStorage() != selectedId)
                    {
                        if (await DisplayAlert(AppResources.Storage, AppResources.ChangeCurrentStorage, AppResources.Yes, AppResources.No))
                        {
                            MessagingCenter.Send(this, "ContextMenuSetAsCurrentStorageTapped");
                            CleanUp();
                            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                        }
                    }
                    else
                    {
                        MessagingCenter.Send(this, "ContextMenuSetAsCurrentStorageTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                    }
                }
                return;
            }

            // Copy is handled only for import/export configurations.
            if (contextMenuOption.Name == AppResources.Copy)
            {
                if (itemType == SenderItemType.ImportExportConfiguration)
                {
                    MessagingCenter.Send(this, "ContextMenuCopyImportExportConfigurationTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }
                return;
            }

            // Set as default has separate messages for import/export configurations and
            // measurement units. Other kinds do nothing and keep the popup open.
            if (contextMenuOption.Name == AppResources.SetAsDefault)
            {
                if (itemType == SenderItemType.ImportExportConfiguration)
                {
                    MessagingCenter.Send(this, "ContextMenuSetAsDefaultImportExportConfigurationTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }
                else if(itemType == SenderItemType.MeasurementUnit)
                {
                    MessagingCenter.Send(this, "ContextMenuSetAsDefaultMeasurementUnitTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }
                return;
            }

            // Return is handled only for DeletedList, sending a message with no confirmation.
            if (contextMenuOption.Name == AppResources.Return)
            {
                if (itemType == SenderItemType.DeletedList)
                {
                    MessagingCenter.Send(this, "ContextMenuReturnListTapped");
                    CleanUp();
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                }
                return;
            }
            
            // Delete forever applies only to DeletedList. Its prompt adds the
            // DeleteListTextDeleted line to the usual DeleteThis text.
            if (contextMenuOption.Name == AppResources.DeleteForever)
            {
                if (itemType == SenderItemType.DeletedList)
                {
                    if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteThis, AppResources.List.ToLower()) + Environment.NewLine + AppResources.DeleteListTextDeleted, AppResources.Yes, AppResources.No))
                    {
                        // This is the same message name the List delete branch sends, so
                        // subscribers to "ContextMenuDeleteListTapped" get it for both kinds.
                        MessagingCenter.Send(this, "ContextMenuDeleteListTapped");
                        CleanUp();
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) { await Navigation.PopPopupAsync(true); }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// A back button press closes the popup without going through an option, so the
        /// subscription is removed here first. The base result decides whether the press is
        /// consumed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// A tap outside the popup is handled the same way: unsubscribe first, then defer to the
        /// base behaviour for closing.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            CleanUp();
            return base.OnBackgroundClicked();
        }
    }
}
