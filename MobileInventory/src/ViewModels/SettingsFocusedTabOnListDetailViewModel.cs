/*
 * Offers the three list-detail tabs (single entry, batch entry, camera batch) so the user can
 * choose which one opens first, and saves that choice. LoadTabs runs synchronously from the
 * constructor, flags the tab whose enum name matches the stored preference and moves it to the
 * top. Tapping a tab stores its TabName in preferences and sends the same close message the back
 * command sends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MobileInventory.ViewModels.BaseViewModels;
using Xamarin.Forms;
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.Data.Interfaces;
using Newtonsoft.Json;
using MobileInventory.Services;
using Xamarin.Essentials;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    public class SettingsFocusedTabOnListDetailViewModel : BaseViewModel
    {

        /// <summary>
        /// Null when the stored preference matches none of the three tab names.
        /// </summary>
        private TabDisplay selectedTab;
        public TabDisplay SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                if (selectedTab != value)
                {
                    selectedTab = value;
                    OnPropertyChanged(nameof(SelectedTab));
                }
            }
        }

        public Command TabSelectCommand { get; set; }
        public Command BackCommand { get; set; }

        public ObservableCollection<TabDisplay> Tabs { get; set; } = new ObservableCollection<TabDisplay>();

        public SettingsFocusedTabOnListDetailViewModel()
        {
            TabSelectCommand = new Command<TabDisplay>((TabDisplay tappedItem) =>
            {
                ExecuteTabSelectCommand(tappedItem);
            });

            BackCommand = new Command(() =>
            {
                ExecuteBackCommand();
            });

            LoadTabs();
        }

        public void LoadTabs()
        {
            // TabName is the ListDetailTab member name, such as "Batch", and is what gets compared
            // with the stored setting; Name is the localized label and IconText is its upper-cased
            // first letter.
            Tabs.Add(new TabDisplay() { TabName = ListDetailTab.Single.ToString(), Name = AppResources.SingleEntry, IsSelected = false, IconBackgroundColor = Color.WhiteSmoke, IconText = AppResources.SingleEntry.First().ToString().ToUpper(), TextColor = Color.Black }); ;
            Tabs.Add(new TabDisplay() { TabName = ListDetailTab.Batch.ToString(), Name = AppResources.BatchEntry, IsSelected = false, IconBackgroundColor = Color.WhiteSmoke, IconText = AppResources.BatchEntry.First().ToString().ToUpper(), TextColor = Color.Black }); ;
            Tabs.Add(new TabDisplay() { TabName = ListDetailTab.Camera.ToString(), Name = AppResources.CameraBatch, IsSelected = false, IconBackgroundColor = Color.WhiteSmoke, IconText = AppResources.CameraBatch.First().ToString().ToUpper(), TextColor = Color.Black }); ;

            string currentSetting = PreferencesHelpers.GetFocusedTabOnListDetail();
            var currentTab = Tabs.Where(f => f.TabName == currentSetting).FirstOrDefault();
            if (currentTab != null)
            {
                currentTab.IsSelected = true;
            }

            // Stable sort: with "Camera" stored the order becomes Camera, Single, Batch, and with
            // no match the original order stays. The collection is replaced, so the notification
            // is needed for bindings to pick it up.
            Tabs = new ObservableCollection<TabDisplay>(Tabs.OrderByDescending(u => u.IsSelected));
            OnPropertyChanged(nameof(Tabs));
            SelectedTab = Tabs.Where(f => f.IsSelected).FirstOrDefault();
        }

        /// <summary>
        /// Stores the tapped tab's key and requests that the page close; the on-screen selection is
        /// left unchanged.
        /// </summary>
        public void ExecuteTabSelectCommand(TabDisplay tappedItem)
        {
            Preferences.Set("FocusedTabOnListDetail", tappedItem.TabName);
            MessagingCenter.Send(this, "CloseFocusedTabOnListDetailPage");
        }

        /// <summary>
        /// Leaves the stored preference untouched.
        /// </summary>
        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CloseFocusedTabOnListDetailPage");
        }
    }
}
