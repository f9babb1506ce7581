/*
 * Builds the purchase screen's lists of store products for the current platform and marks which
 * ones the user owns or may still buy. On Android it loads the yearly subscription first, then the
 * one-time week, month and six-month tiers. A local flag set in the subscription pass decides what
 * the one-time pass offers. On iOS it treats all four tiers as subscriptions and also reads a
 * license saved in preferences. For each product it fills one display entry (opacity,
 * availability, touch effect, expiry text, purchased flag), appends it to Subscriptions or
 * Products, and raises a property change so bound views refresh. IsLoading is set for the whole
 * run and cleared at the end.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Syncfusion.XForms.EffectsView;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
namespace MobileInventory.Views
{
    [QueryProperty("FlyoutDisabled", "flyoutDisabled")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOptionsPage : ContentPage
    {
        /// <summary>
        /// Entries are appended to Subscriptions and Products here, never cleared, so each call
        /// adds a new set of rows to the existing collections.
        /// </summary>
        public async Task CheckPurchasesAndroid()
        {
            // Turns the loading indicator on; it is turned off only at the bottom, after both
            // platform branches have run.
            IsLoading = true;
            // The platform is matched by its runtime string; on any other platform neither branch
            // runs and only IsLoading toggles.
            if (Device.RuntimePlatform == "Android")
            {
                // App.HasInternet is read only after this await has finished, so the check below
                // sees whatever state this call leaves behind.
                await App.CheckPurchasesAndroid();

                if (App.HasInternet)
                {
                    HasInternetAccess = true;
                    // Set to true later if the yearly subscription is owned. The one-time pass
                    // then uses it to offer no tier and to clear every one-time purchased flag.
                    var HasFreeTrial = false;
                    var productIds = new List<string>
                        {
                        "zalterex.mobileinventory.oneyear"
                        };

                    // On Android only the yearly product is requested as a subscription; the
                    // shorter tiers are fetched separately below as one-time in-app purchases.
                    var subscriptionResponse = await DependencyService.Get<IBillingService>().GetProducts(productIds, ItemType.Subscription);

                    if (subscriptionResponse.IsSuccess)
                    {
                        // ResponseObject is untyped and is cast to the product list. This is valid
                        // only when IsSuccess is true, which is why the cast sits inside that
                        // check.
                        var products = (List<InAppBillingProduct>)subscriptionResponse.ResponseObject;
                        var subscriptionPurchasesResponse = await DependencyService.Get<IBillingService>().GetPurchases(ItemType.Subscription);

                        if (subscriptionPurchasesResponse.IsSuccess)
                        {
                            var subscriptionPurchases = (List<InAppBillingPurchase>)subscriptionPurchasesResponse.ResponseObject;

                            // Only purchases in the Purchased state count as owned; pending or
                            // other states leave the product offered as normal.
                            var purchasedItems = subscriptionPurchases
                            .Where(p => p.State == PurchaseState.Purchased)
                            .Select(p => p.ProductId)
                            .ToList();

                            // Products are sorted by MicrosPrice ascending, so the cheapest one is
                            // added first and shows first in the list.
                            foreach (var item in products.OrderBy(s => s.MicrosPrice))
                            {
                                var inAppBillingProductDisplay = new InAppBillingProductDisplay
                                {
                                    Product = item
                                };

                                // An owned subscription is dimmed to 0.1, marked unavailable and
                                // loses its highlight effect; an unowned one stays fully opaque
                                // and tappable.
                                inAppBillingProductDisplay.Opacity = (purchasedItems.Contains(item.ProductId)) ? 0.1 : 1;
                                inAppBillingProductDisplay.IsAvailable = (purchasedItems.Contains(item.ProductId)) ? false : true;
                                inAppBillingProductDisplay.TouchDownEffect = (purchasedItems.Contains(item.ProductId)) ? SfEffects.None : SfEffects.Highlight;
                                // Only the yearly product is shown with the free-trial label.
                                inAppBillingProductDisplay.HasFreeTrial = (item.ProductId == "zalterex.mobileinventory.oneyear") ? true : false;

                                if (purchasedItems.Contains(item.ProductId))
                                {
                                    DateTime expirationDate = new DateTime();

                                    if (item.ProductId == "zalterex.mobileinventory.oneyear")
                                    {
                                        // The expiry shown is the first matching purchase record's
                                        // UTC transaction date plus one year. This record is taken
                                        // from the full purchase list, not only the Purchased
                                        // ones.
                                        expirationDate = subscriptionPurchases.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc.AddYears(1);
                                    }

                                    // ActivePurchaseText is a format string whose placeholder
                                    // receives the expiry in the device's short date format.
                                    inAppBillingProductDisplay.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());
                                    inAppBillingProductDisplay.IsPurchased = true;
                                    // Owning the subscription sets this flag, which later blocks
                                    // every one-time tier.
                                    HasFreeTrial = true;

                                }

                                Subscriptions.Add(inAppBillingProductDisplay);

                            }
                        }

                        // Raised even when the purchase query failed, in which case no
                        // subscription entries were added.
                        OnPropertyChanged("Subscriptions");

                        // Clean up
                        products = null;
                    }
                    else
                    {
                        // A failed catalog request only shows an alert; execution continues into
                        // the one-time product step.
                        await DisplayAlert(AppResources.Error, subscriptionResponse.ErrorMessage, AppResources.OK);
                    }

                    // The one-time tiers, in order of length: one week, one month and six months.
                    var productIdsNormal = new List<string>
                    {
                     "zalterex.mobileinventory.oneweek",
                     "zalterex.mobileinventory.onemonth",
                     "zalterex.mobileinventory.sixmonth"
                    };

                    var productResponse = await DependencyService.Get<IBillingService>().GetProducts(productIdsNormal, ItemType.InAppPurchase);

                    if (productResponse.IsSuccess)
                    {
                        var products = (List<InAppBillingProduct>)productResponse.ResponseObject;
                        var purchasesResponse = await DependencyService.Get<IBillingService>().GetPurchases(ItemType.InAppPurchase);

                        if (purchasesResponse.IsSuccess)
                        {
                            var purchases = (List<InAppBillingPurchase>)purchasesResponse.ResponseObject;

                            var purchasedItems = purchases

                                .Where(p => p.State == PurchaseState.Purchased)
                                .Select(p => p.ProductId)
                                .ToList();

                            // Stays empty unless the condition below passes, so by default every
                            // one-time tier is dimmed and disabled.
                            var availableItems = new List<string>();
                            
                            // Offers one-time tiers only when no subscription is owned and neither
                            // a twelve-month nor a six-month one-time purchase is present. Each
                            // branch then offers only tiers longer than the longest tier owned.
                            // Example: owning the one-week tier offers the one-month and six-month
                            // tiers, and owning the one-month tier offers only the six-month tier.
                            if (!HasFreeTrial && !purchasedItems.Contains("zalterex.mobileinventory.twelvemonth") && !purchasedItems.Contains("zalterex.mobileinventory.sixmonth"))
                            {
                               if (purchasedItems.Contains("zalterex.mobileinventory.onemonth"))
                                {
                                    availableItems = products.Where(s => s.ProductId == "zalterex.mobileinventory.sixmonth").Select(s => s.ProductId).ToList();
                                }
                               else if (purchasedItems.Contains("zalterex.mobileinventory.oneweek"))
                                {
                                    availableItems = products.Where(s => s.ProductId == "zalterex.mobileinventory.sixmonth" || s.ProductId == "zalterex.mobileinventory.onemonth").Select(s => s.ProductId).ToList();
                                }
                               else
                                {
                                    // With nothing owned, every returned one-time product is
                                    // offered.
                                    availableItems = products.Select(s => s.ProductId).ToList();
                                }
                            }

                            foreach (var item in products.OrderBy(s => s.MicrosPrice))
                            {
                                var inAppBillingProductDisplay = new InAppBillingProductDisplay
                                {
                                    Product = item
                                };

                                // The reverse of the subscription pass: here an item is bright and
                                // tappable only when it is in availableItems, not simply when it
                                // is unowned.
                                inAppBillingProductDisplay.Opacity = (availableItems.Contains(item.ProductId)) ? 1 : 0.1;
                                inAppBillingProductDisplay.IsAvailable = (availableItems.Contains(item.ProductId)) ? true : false;
                                inAppBillingProductDisplay.TouchDownEffect = (availableItems.Contains(item.ProductId)) ? SfEffects.Highlight : SfEffects.None;

                                // Owned tiers still get expiry text even when dimmed, so the user
                                // sees when an older tier ends.
                                if (purchasedItems.Contains(item.ProductId))
                                {
                                    DateTime expirationDate = new DateTime();


                                    if (item.ProductId == "zalterex.mobileinventory.oneweek")
                                    {
                                        // Each tier's expiry is its purchase record's UTC
                                        // transaction date plus the tier's length. For example, a
                                        // one-week purchase shows seven days after its transaction
                                        // date, and a one-month purchase shows the same day number
                                        // one calendar month later.
                                        expirationDate = purchases.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc.AddDays(7);
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.onemonth")
                                    {
                                        expirationDate = purchases.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc.AddMonths(1);
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.sixmonth")
                                    {
                                        expirationDate = purchases.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc.AddMonths(6);
                                    }

                                    inAppBillingProductDisplay.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());

                                    if (item.ProductId == "zalterex.mobileinventory.sixmonth")
                                    {
                                        // Only the longest owned tier is flagged as purchased. A
                                        // tier loses the flag if the subscription or any longer
                                        // tier is owned. Example: owning the week and month tiers
                                        // flags the month tier only.
                                        inAppBillingProductDisplay.IsPurchased = (HasFreeTrial || purchasedItems.Contains("zalterex.mobileinventory.twelvemonth")) ? false : true;
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.onemonth")
                                    {
                                        inAppBillingProductDisplay.IsPurchased = (HasFreeTrial || purchasedItems.Contains("zalterex.mobileinventory.twelvemonth") || purchasedItems.Contains("zalterex.mobileinventory.sixmonth")) ? false : true;
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.oneweek")
                                    {
                                        inAppBillingProductDisplay.IsPurchased = (HasFreeTrial || purchasedItems.Contains("zalterex.mobileinventory.twelvemonth") || purchasedItems.Contains("zalterex.mobileinventory.sixmonth") || purchasedItems.Contains("zalterex.mobileinventory.onemonth")) ? false : true;
                                    }
                                }

                                Products.Add(inAppBillingProductDisplay);
                            }

                        }

                        // Raised after the loop, or with no new entries if the purchase query
                        // failed.
                        OnPropertyChanged("Products");

                        // Clean up
                        products = null;
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Error, productResponse.ErrorMessage, AppResources.OK);
                    }
                }
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // The iOS path repeats the pattern but asks for all four tiers as subscriptions
                // and compares against a time fetched from a time service.
                await App.CheckPurchasesIos();

                if (App.HasInternet)
                {
                    HasInternetAccess = true;
                    var productIds = new List<string>
                    {
                    "zalterex.mobileinventory.oneweek",
                    "zalterex.mobileinventory.onemonth",
                    "zalterex.mobileinventory.sixmonth",
                    "zalterex.mobileinventory.oneyear"
                    };

                    var productResponse = await DependencyService.Get<IBillingService>().GetProducts(productIds, ItemType.Subscription);
                    if (productResponse.IsSuccess)
                    {
                        var products = (List<InAppBillingProduct>)productResponse.ResponseObject;
                        var exProductResponse = await DependencyService.Get<IBillingService>().GetPurchases(ItemType.Subscription);

                        if (exProductResponse.IsSuccess)
                        {
                            var purchasedProducts = (List<InAppBillingPurchase>)exProductResponse.ResponseObject;
                            // Current time comes from IInternetTimeService rather than the device
                            // clock, and is compared below with each purchase's expiration date.
                            var currentDateTime = await DependencyService.Get<IInternetTimeService>().GetCurrentDateTime();
                            // A purchase counts as active only if it has a real transaction date
                            // (not DateTime.MinValue) and expires after the fetched current time.
                            var purchasedItems = purchasedProducts
                                .Where(p => p.TransactionDateUtc != DateTime.MinValue && p.ExpirationDate > currentDateTime)
                                .Select(p => p.ProductId)
                                .ToList();

                            // Defaults used when no saved license exists: an empty product ID
                            // matches no product, and the date stays at DateTime.MinValue.
                            var storedProductInfo = "";
                            var transactionDate = DateTime.MinValue;

                            if (!string.IsNullOrEmpty(PreferencesHelpers.GetiOSPurchasedLicense()))
                            {
                                // The saved license is read as a product ID before the first
                                // semicolon and a date after it.
                                var dateWithProductId = PreferencesHelpers.GetiOSPurchasedLicense().Split(';');

                                // The saved product ID is used only if its date part parses;
                                // otherwise both defaults remain.
                                if (DateTime.TryParse(dateWithProductId[1], out DateTime date))
                                {
                                    storedProductInfo = dateWithProductId[0];
                                    transactionDate = date;
                                }
                            }

                            var availableItems = new List<string>();

                            // With no active store purchase, the saved tier decides the upgrade
                            // ladder: six months offers only the year, one month offers six months
                            // and the year, and one week offers everything longer. Any active
                            // purchase leaves availableItems empty, so every row is disabled.
                            if (purchasedItems.Count == 0 && storedProductInfo == "zalterex.mobileinventory.sixmonth")
                            {
                                availableItems = products.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear").Select(s => s.ProductId).ToList();
                            }
                            else if (purchasedItems.Count == 0 && storedProductInfo == "zalterex.mobileinventory.onemonth")
                            {
                                availableItems = products.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear" || s.ProductId == "zalterex.mobileinventory.sixmonth").Select(s => s.ProductId).ToList();
                            }
                            else if (purchasedItems.Count == 0 && storedProductInfo == "zalterex.mobileinventory.oneweek")
                            {
                                availableItems = products.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear" || s.ProductId == "zalterex.mobileinventory.sixmonth" || s.ProductId == "zalterex.mobileinventory.onemonth").Select(s => s.ProductId).ToList();
                            }
                            else if (purchasedItems.Count == 0)
                            {
                                availableItems = products.Select(s => s.ProductId).ToList();
                            }
                            foreach (var item in products.OrderBy(s => s.MicrosPrice))
                            {
                                var inAppBillingProductDisplay = new InAppBillingProductDisplay
                                {
                                    Product = item
                                };

                                // Inside this branch the platform test is always iOS, so
                                // unavailable rows get opacity 0.3 instead of 0.1.
                                inAppBillingProductDisplay.Opacity = (availableItems.Contains(item.ProductId)) ? 1 : (Device.RuntimePlatform == "iOS") ? 0.3 : 0.1;
                                inAppBillingProductDisplay.IsAvailable = (availableItems.Contains(item.ProductId)) ? true : false;
                                inAppBillingProductDisplay.TouchDownEffect = (availableItems.Contains(item.ProductId)) ? SfEffects.Highlight : SfEffects.None;
                                inAppBillingProductDisplay.HasFreeTrial = (item.ProductId == "zalterex.mobileinventory.oneyear") ? true : false;

                                // A row gets expiry text if the store reports it active or it
                                // matches the saved license.
                                if (purchasedItems.Contains(item.ProductId) || storedProductInfo == item.ProductId)
                                {
                                    DateTime expirationDate = new DateTime ();

                                    if (item.ProductId == "zalterex.mobileinventory.oneweek")
                                    {
                                        // The week, month and six-month expiries are computed from
                                        // the saved license's date, not from the store record.
                                        // Without a parsed saved date they are counted from
                                        // DateTime.MinValue.
                                        expirationDate = transactionDate.AddDays(7);
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.onemonth")
                                    {
                                        expirationDate = transactionDate.AddMonths(1);
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.sixmonth")
                                    {
                                        expirationDate = transactionDate.AddMonths(6);
                                    }
                                    else if (item.ProductId == "zalterex.mobileinventory.oneyear")
                                    {
                                        // The yearly expiry instead uses the first store record
                                        // for that product, plus one year.
                                        expirationDate = purchasedProducts.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc.AddYears(1);
                                    }

                                    inAppBillingProductDisplay.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());


                                    // When any active store purchase exists, only the yearly row
                                    // is flagged as purchased. Without one, only the row matching
                                    // the saved license is flagged.
                                    if (purchasedItems.Count > 0 && item.ProductId == "zalterex.mobileinventory.oneyear")
                                    {
                                        inAppBillingProductDisplay.IsPurchased = true;
                                    }
                                    else if (purchasedItems.Count == 0 && storedProductInfo == item.ProductId)
                                    {
                                        inAppBillingProductDisplay.IsPurchased = true;
                                    }


                                }

                                Subscriptions.Add(inAppBillingProductDisplay);

                            }

                            // Clean up
                            purchasedProducts = null;
                        }

                        // Raised whether or not the purchase query succeeded, so bound views
                        // re-read Subscriptions either way.
                        OnPropertyChanged("Subscriptions");

                        // Clean up
                        products = null;
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Error, productResponse.ErrorMessage, AppResources.OK);
                    }
                }
            }

            // Reached after either branch, including when there was no internet or a request
            // failed and an alert was shown.
            IsLoading = false;

        }

    }
}
