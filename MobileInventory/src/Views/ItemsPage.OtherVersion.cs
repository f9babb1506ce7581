/*
 * The ItemsPage class shows the inventory item list. The constructor works out a device ID from
 * stored preferences, binds a new ItemsViewModel and subscribes to messaging-center notifications.
 * When the page first appears, it wires the image buttons' commands, builds the list templates and
 * sends the message that shows the loading indicator. Filter, item-added and delete-finished
 * messages call DoWork, which clears the items and reloads them on a background task. OnAppearing
 * works out the device ID again, picks the filter icon font from the active filters and may close
 * an open filter modal.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using MobileInventory.Models;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using MobileInventory.Helpers;

using SQLite;
using Syncfusion.XlsIO.Implementation;
using MobileInventory.Helpers.Controls;
using MobileInventory.Commons;
using Syncfusion.SfImageEditor.XForms;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfListView.XForms.Helpers;
using Rg.Plugins.Popup.Popups;
using Rg.Plugins.Popup.Pages;
using System.Net.Http;
using Xamarin.CommunityToolkit.Extensions;
using Device = Xamarin.Forms.Device;
using Telerik.Windows.Documents.Spreadsheet.Expressions.Functions;
using Rg.Plugins.Popup.Contracts;
using Syncfusion.SfNumericUpDown.XForms;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// Callers set these flags before showing the page. Only isFromListDetail,
        /// isFromListDetailItemAdd and isFromItemsCheck are read, in OnAppearing, where any of them
        /// being true keeps an ItemsFiltersPage modal open.
        /// </summary>
        public bool isFromListDetail { get; set; } = false;
        public bool isItemsCheckTemp { get; set; } = false;
        public bool isItemsCheckTempNoSN { get; set; } = false;
        public bool isFromListDetailItemAdd { get; set; } = false;
        public bool isFromListDetailItemAddWithSubtitle { get; set; } = false;
        public bool isFromItemsCheck { get; set; } = false;
        public bool isFromItemsSoldPrice { get; set; } = false;
        public string? deviceID { get; set; }

        public ItemsPage()
        {
            InitializeComponent();

            // Uses the stored device ID first, then the organization ID, and a new GUID only if
            // neither exists; that GUID is not saved here.
            deviceID = Preferences.Get("deviceid", Preferences.Get("organizationid", System.Guid.NewGuid().ToString()));

            ItemsViewModel myItemsViewModel = new ItemsViewModel();
            myItemsViewModel.DeviceID = deviceID;

            this.BindingContext = myItemsViewModel;

            Appearing += ItemsPage_FirstAppearing;
            // Any filter change reloads the list, and the bool payload is ignored.
            MessagingCenter.Subscribe<object, bool>(this, "FilterAppliedItems", (s, b) => { DoWork(); });
            MessagingCenter.Subscribe<object, string>(this, "newItemAdded", (s, b) => 
            {
                // A payload of "addbutton" skips the reload, while any other string triggers
                // DoWork.
                if (!b.Equals("addbutton"))
                {
                    DoWork();
                }                
            });
            // This page sends this message itself when it first appears, with true.
            MessagingCenter.Subscribe<object, bool>(this, "ToggleProcessingIndicatorItems", (s, b) => { loadingItemsActivityIndicator.IsVisible = b; });
            MessagingCenter.Subscribe<object, string>(this, "DBDeleteItemIsFinished", (s, b) => 
            {
                // The same "addbutton" rule applies as for newItemAdded.
                if (!b.Equals("addbutton"))
                {
                    DoWork();
                }
            });
            MessagingCenter.Subscribe<object, bool>(this, "GrantPermission", async (s, b) => { GlobalFunctions.GrantPermissions(b); });
        }

        protected async override void OnAppearing()
        {
            // Both keys still at their defaults means nothing has been stored. A temporary ID is
            // saved, and the page uses a second, separate GUID that is not saved.
            if (Preferences.Get("deviceid", "0") == "0" && Preferences.Get("organizationid", "-1") == "-1")
            {
                Preferences.Set("tempdeviceid", System.Guid.NewGuid().ToString());
                deviceID = System.Guid.NewGuid().ToString();
            }
            else
            {
                // An organization ID with no device ID is copied into deviceid, so the read below
                // and later reads find it there.
                if (Preferences.Get("deviceid", null) == null && Preferences.Get("organizationid", null) != null)
                {
                    Preferences.Set("deviceid", Preferences.Get("organizationid", null));
                }

                deviceID = Preferences.Get("deviceid", System.Guid.NewGuid().ToString());                
            }

            // This runs only when the button has no text. It takes the shared text, and the shared
            // value then flips: if it was the icon it becomes "", otherwise it becomes the icon.
            if (filterToolbarItem.Text == null)
            {
                filterToolbarItem.Text = GlobalStaticVariables.doubleBackFilterButtonText;
                GlobalStaticVariables.doubleBackFilterButtonText = GlobalStaticVariables.doubleBackFilterButtonText.Equals(GlobalStaticVariables.doubleBackFilterButtonIcon) ? "" : GlobalStaticVariables.doubleBackFilterButtonIcon;
            }            
            
            await GlobalFunctions.GrantPermissions(true);

            // The solid icon means the first or second filter field holds values. Null-conditional
            // access makes a missing field or list count as no filter.
            if ((this.BindingContext as ItemsViewModel).FilterFields?[0]?.Value?.Count > 0 || (this.BindingContext as ItemsViewModel).FilterFields?[1]?.Value?.Count > 0)
            {
                filterToolbarItem.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"];
            }
            else
            {
                filterToolbarItem.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeLight"];
            }

            // Pops a filter page left on top of the modal stack, unless the page was opened from
            // list detail, list detail item add or items check.
            if (!isFromListDetail && !isFromListDetailItemAdd && !isFromItemsCheck && Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ItemsFiltersPage)
            {
                await Navigation.PopModalAsync();
            }
        }

        private async void ItemsPage_FirstAppearing(object sender, EventArgs e)
        {
            await GlobalFunctions.GrantPermissions(true);

            if (this.BindingContext is ItemsViewModel)
            {
                LabelColorConverter labelcolor = new LabelColorConverter();
                LabelItalicFontAttributesConverter labelitalic = new LabelItalicFontAttributesConverter();
                FrameColorConverter framecolor = new FrameColorConverter();

                // The same converters and button are passed to both the group header and the item
                // template generators.
                object[] parentValues = { framecolor, labelcolor, labelitalic, options8ImageButton };
                var root = this;

                // Item-name taps go through a GlobalFunctions command wrapper, while image taps
                // below use a plain Command.
                GlobalFunctions itemNameHandler = new GlobalFunctions(() => { GlobalFunctions.HandleItemNameTap(root.BindingContext as ItemsViewModel, itemsCollectionView, Navigation); });
                options8ImageButton.Command = itemNameHandler.MyCommand;

                options6ImageButton.Command = new Command(() => { GlobalFunctions.HandleItemImageTap(root.BindingContext as ItemsViewModel, itemsCollectionView); });

                itemsCollectionView.IsGrouped = (itemsCollectionView.BindingContext as ItemsViewModel).IsGrouped;
                itemsCollectionView.GroupHeaderTemplate = GlobalStaticVariables.GroupHeaderTemplateGenerator(parentValues);
                itemsCollectionView.ItemTemplate = GlobalStaticVariables.ItemTemplateGenerator(parentValues);

                MessagingCenter.Send<object, bool>(this, "ToggleProcessingIndicatorItems", true);
            }
        }

        /// <summary>
        /// Called from the messaging subscriptions. Items are cleared first so old entries do not
        /// stay during the reload.
        /// </summary>
        private async void DoWork()
        {
            await GlobalFunctions.GrantPermissions(true);

            if (this.BindingContext is ItemsViewModel)
            {
                (this.BindingContext as ItemsViewModel).IsBusy = true;

                (itemsCollectionView.BindingContext as ItemsViewModel).Items.Clear();

                // Loading runs on a thread-pool task. The continuation clears IsBusy whether
                // loading succeeded or failed, then forces a garbage collection.
                await Task.Run(async () =>
                {
                    await (itemsCollectionView.BindingContext as ItemsViewModel).ExecuteLoadItemsCommand().ContinueWith(t => { (this.BindingContext as ItemsViewModel).IsBusy = false; GC.Collect(); });
                });

                // This is sent only after the load and its continuation have finished, because
                // both awaits complete first.
                MessagingCenter.Send(this, "ItemsUpdateFinished", true);
            }
        }

    }
}
