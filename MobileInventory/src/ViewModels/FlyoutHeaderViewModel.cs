/*
 * Supplies the flyout header with the current storage name, the app version and the purchased
 * option text. The constructor reads App statics and version tracking and starts an async storage
 * lookup. It then subscribes to messages that later replace the storage name and the option text.
 * The option text is set at startup only when license checking is on, but the update messages
 * recompute it either way. Each setter raises PropertyChanged only when the value changes, so
 * bindings see one notification per real change.
 */
using MobileInventory.Models;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.Views;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.ViewModels
{
    public class FlyoutHeaderViewModel : INotifyPropertyChanged
    {
        private string storageName;
        private string appVersion;
        private string purchasedOption;
        private bool shouldCheckLicense;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StorageName { get
            {
                return storageName;
            }
            set {
                if (storageName != value)
                {
                    storageName = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public string AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                if (appVersion != value)
                {
                    appVersion = value;
                    OnPropertyChanged();
                }
            }
        }

        public string PurchasedOption
        {
            get
            {
                return purchasedOption;
            }
            set
            {
                if(purchasedOption != value)
                {
                    purchasedOption = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool ShouldCheckLicense {
            get
            {
                return shouldCheckLicense;
            }
            set
            {
                if(shouldCheckLicense != value)
                {
                    shouldCheckLicense= value;
                    OnPropertyChanged();
                }
            }
        }

        public FlyoutHeaderViewModel()
        {
            AppVersion = "v " + VersionTracking.CurrentVersion;
            ShouldCheckLicense = App.ShouldCheckLicense;
            if (ShouldCheckLicense)
            {
                // DateTime.MinValue means no expiration, so only the option name is shown;
                // otherwise the localized "valid until" text and the short date are appended.
                PurchasedOption = App.PurchasedOptionName + (App.PurchasedOptionExpirationTime != DateTime.MinValue? AppResources.ValidUntil + App.PurchasedOptionExpirationTime.ToShortDateString() : "");
            }
            // LoadStorage is not awaited, so StorageName is usually filled after the constructor
            // returns, and its setter notifies bindings at that point.
            LoadStorage();


            // MessagingCenter matches subscriptions by sender type, so the same message name needs
            // one subscription for each sender class.
            MessagingCenter.Subscribe<StoragesPage, string>(this, "StorageSelectedFlyout", (obj, storageName) =>
            {
                StorageName = storageName;
            });

            MessagingCenter.Subscribe<StoragesViewModel, string>(this, "StorageSelectedFlyout", (obj, storageName) =>
            {
                StorageName = storageName;
            });

            // Rebuilds the same option text as the constructor, so the header shows the latest
            // purchase state from App.
            MessagingCenter.Subscribe<App>(this, "UpdatePurchasedOption", (obj) =>
             {
                 PurchasedOption = App.PurchasedOptionName + (App.PurchasedOptionExpirationTime != DateTime.MinValue ? AppResources.ValidUntil + App.PurchasedOptionExpirationTime.ToShortDateString() : "");
             });

            MessagingCenter.Subscribe<PurchaseOptionsPage>(this, "UpdatePurchasedOption", (obj) =>
            {
                PurchasedOption = App.PurchasedOptionName + (App.PurchasedOptionExpirationTime != DateTime.MinValue ? AppResources.ValidUntil + App.PurchasedOptionExpirationTime.ToShortDateString() : "");
            });
        }

        /// <summary>
        /// Looks up the storage saved as current in preferences. A successful response with no
        /// object, or any failed response, falls back to the localized main storage name.
        /// </summary>
        public async void LoadStorage()
        {
            var response = await DependencyService.Get<IStoragesService>().GetStorage(PreferencesHelpers.GetCurrentStorage());
            if(response.ResponseType == ResponseType.Success)
            {
                StorageName = response.ResponseObject != null ? ((Models.Storage)response.ResponseObject).Name : AppResources.MainStorage;
            }
            else
            {
                StorageName = AppResources.MainStorage;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so each setter raises the
        /// event for itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
