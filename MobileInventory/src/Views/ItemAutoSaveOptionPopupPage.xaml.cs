/*
 * Asks whether a newly scanned barcode should be auto-saved to items and/or to the list, and
 * whether to skip this prompt in future. The constructor loads the three switches from stored
 * preferences, and each switch's Toggled handler writes its setting back. OK, Cancel, the back
 * button and a background tap notify other pages through MessagingCenter, picking messages by
 * whether the popup came from list detail. On a Zebra device using DataWedge they also send
 * ReenableDataWedgeScanner.
 */
using MobileInventory.Helpers.Classes;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemAutoSaveOptionPopupPage : PopupPage
    {
        /// <summary>
        /// Stays true until the constructor has set every switch, because setting IsToggled in code
        /// raises Toggled and would otherwise write the loaded values straight back to Preferences.
        /// </summary>
        private bool initialToogle = true;

        private bool isFromListDetail;

        /// <summary>
        /// The item picked from the catalogue, when the popup is for one.
        /// </summary>
        public ViewModels.ItemDisplay PickedItem { get; }

        public ItemAutoSaveOptionPopupPage(string barcode, bool isFromListDetail)
        {
            InitializeComponent();

            this.isFromListDetail = isFromListDetail;

            itemNameLabel.Text = barcode;
            addToItemsSwitch.IsToggled = PreferencesHelpers.GetAutoSaveNewItemsToItems();
            addToListSwitch.IsToggled = PreferencesHelpers.GetAutoSaveNewItemsToList();
            // The stored preference means "show options", so this switch shows its inverse; the
            // handler inverts it again when saving.
            doNotShowAgainSwitch.IsToggled = !PreferencesHelpers.GetAutoSaveNewItemsShowOptions();

            // From here on, Toggled events come from the user and are persisted.
            initialToogle = false;
        }

        /// <summary>
        /// From the page named by source ("ListDetail" for list detail).
        /// </summary>
        public ItemAutoSaveOptionPopupPage(string barcode, bool isFromListDetail, string source) : this(barcode, isFromListDetail || source == "ListDetail")
        {
        }

        /// <summary>
        /// For an item picked from the catalogue, by its barcode.
        /// </summary>
        public ItemAutoSaveOptionPopupPage(ViewModels.ItemDisplay item, string source) : this(item.Barcode, source == "ListDetail")
        {
            // Set after the chained constructor has run; the other constructors leave it null.
            PickedItem = item;
        }

        protected override bool OnBackButtonPressed()
        {
            if (isFromListDetail)
                MessagingCenter.Send(this, "ReenableScanner");

            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                MessagingCenter.Send(this, "ReenableDataWedgeScanner");

            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            if (isFromListDetail)
                MessagingCenter.Send(this, "ReenableScanner");

            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                MessagingCenter.Send(this, "ReenableDataWedgeScanner");

            return base.OnBackgroundClicked();
        }

        private void addToItemsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!initialToogle)
                Preferences.Set("autoSaveNewItemsToItems", addToItemsSwitch.IsToggled);
        }

        private async void AutoSaveOptionsCancelButton_Clicked(object sender, EventArgs e)
        {
            // From list detail, Cancel sends ReenableScanner without popping the popup here;
            // otherwise it pops the popup.
            if (isFromListDetail)
                MessagingCenter.Send(this, "ReenableScanner");
            else
            {
                // Pops only when a popup is on the stack.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await Navigation.PopPopupAsync();
            }

            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                MessagingCenter.Send(this, "ReenableDataWedgeScanner");
        }

        private void AutoSaveOptionsOkButton_Clicked(object sender, EventArgs e)
        {
            // OK pops nothing itself; the message names the page whose subscriber performs the
            // save.
            if (isFromListDetail)
                MessagingCenter.Send(this, "SaveItemAccordingToSelectedListDetail");
            else
                MessagingCenter.Send(this, "SaveItemAccordingToSelectedItemAdd");

            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                MessagingCenter.Send(this, "ReenableDataWedgeScanner");
        }

        private void addToListSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!initialToogle)
                Preferences.Set("autoSaveNewItemsToList", addToListSwitch.IsToggled);
        }

        private void doNotShowAgainSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!initialToogle)
                Preferences.Set("autoSaveNewItemsShowOptions", !doNotShowAgainSwitch.IsToggled);
        }
    }
}
