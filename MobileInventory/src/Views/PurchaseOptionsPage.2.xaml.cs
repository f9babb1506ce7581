/*
 * Buys a product the user picked on the purchase options page through the registered billing
 * service. It then records the bought option's name and expiry on App, lifts limited mode, tells
 * other pages through MessagingCenter and goes to the lists route. On Android the purchase must be
 * acknowledged before anything is recorded. On iOS it is recorded at once, and any purchase other
 * than the one-year product is also saved to preferences. A helper checks a purchase by product
 * and date, and a tap handler opens the terms of use through the platform launcher.
 */
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MobileInventory.Resources;
using MobileInventory.Services;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using MobileInventory.Models;

namespace MobileInventory.Views
{
    [QueryProperty(nameof(FlyoutDisabled), "flyoutDisabled")]
    public partial class PurchaseOptionsPage : ContentPage
    {
        private async void ExecuteSubscriptionSelectedCommand(InAppBillingProductDisplay product)
        {
            // Products that are not available are ignored with no message.
            if (product.IsAvailable)
            {
                var service = DependencyService.Get<IBillingService>();
                var result = await service.MakePurchase(product.Product.ProductId, ItemType.Subscription);
                if (result.IsSuccess)
                {
                    //ResponseObject is a string when there's a message that should be displayed to the user
                    if (result.ResponseObject is string)
                    {
                        await DisplayAlert(AppResources.Warning, (string)result.ResponseObject, AppResources.OK);
                    }
                    else
                    {
                        // Any response object that is not a string is cast to
                        // InAppBillingPurchase, so a different type would throw here.
                        var purchase = (InAppBillingPurchase)result.ResponseObject;

                        if (Device.RuntimePlatform == "Android")
                        {
                            // The purchase token is acknowledged first, and only a successful
                            // acknowledgement leads to recording, unlocking and navigation.
                            var resultAcknowledgePurchase = await service.AcknowledgePurchase(purchase.PurchaseToken);
                            if (resultAcknowledgePurchase.IsSuccess)
                            {
                                // Only the one-year product sets a name and expiry on Android. Any
                                // other product keeps the earlier App values but is still unlocked
                                // below.
                                if (purchase.ProductId == "zalterex.mobileinventory.oneyear")
                                {
                                    App.PurchasedOptionName = AppResources.YearlySubscription;
                                    App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddYears(1);
                                }

                                // This is sent before the alert, so listeners refresh the shown
                                // option while the alert is open.
                                MessagingCenter.Send(this, "UpdatePurchasedOption");

                                await DisplayAlert(AppResources.Success, product.Product.Name + AppResources.PurchasedExtension, AppResources.OK);

                                // Limited mode is lifted only after the user closes the alert, and
                                // then the lists are told to update.
                                App.IsLimited = false;

                                MessagingCenter.Send(this, "UpdateIsLimitedOnLists");

                                // The absolute route replaces the navigation stack with the lists
                                // page.
                                await Shell.Current.GoToAsync("//lists");
                            }
                            else
                                await DisplayAlert(AppResources.Error, resultAcknowledgePurchase.ErrorMessage, AppResources.OK);
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            if (purchase.ProductId == "zalterex.mobileinventory.oneweek")
                            {
                                App.PurchasedOptionName = AppResources.OneWeekAccess;
                                App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddDays(7);
                            }
                            else if (purchase.ProductId == "zalterex.mobileinventory.onemonth")
                            {
                                App.PurchasedOptionName = AppResources.OneMonthAccess;
                                // AddMonths clamps to the end of the month, so a transaction on
                                // the 31st plus one month lands on the 30th of a 30-day month.
                                App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddMonths(1);
                            }
                            else if (purchase.ProductId == "zalterex.mobileinventory.sixmonth")
                            {
                                App.PurchasedOptionName = AppResources.SixMonthsAccess;
                                App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddMonths(6);
                            }
                            else if (purchase.ProductId == "zalterex.mobileinventory.oneyear")
                            {
                                App.PurchasedOptionName = AppResources.YearlySubscription;
                                App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddYears(1);
                            }

                            // The stored license is the product id, a semicolon, and the
                            // transaction date as a short date in the current culture's format.
                            if (purchase.ProductId != "zalterex.mobileinventory.oneyear")
                            {
                                var purchasedIOSLicense = purchase.ProductId + ";" + purchase.TransactionDateUtc.ToShortDateString();
                                Preferences.Set("iOSPurchasedLicense", purchasedIOSLicense);
                            }

                            MessagingCenter.Send(this, "UpdatePurchasedOption");

                            await DisplayAlert(AppResources.Success, product.Product.Name + AppResources.PurchasedExtension, AppResources.OK);

                            App.IsLimited = false;

                            MessagingCenter.Send(this, "UpdateIsLimitedOnLists");

                            await Shell.Current.GoToAsync("//lists");
                        }
                    }
                }
                else
                {
                    // Cancellation is detected by comparing with the localized resource text, so a
                    // cancel shows no alert, but any other wording is shown as an error.
                    if (result.ErrorMessage != AppResources.Billing_UserCanceled)
                        await DisplayAlert(AppResources.Error, result.ErrorMessage, AppResources.OK);
                }
            }
        }

        /// <summary>
        /// Returns true only when currentDateTime is not DateTime.MinValue and the product is the
        /// one-year id. Beyond that check, the date does not affect the result.
        /// </summary>
        private bool CheckIfNotExpired(InAppBillingPurchase purchase, DateTime currentDateTime)
        {
            if (currentDateTime != DateTime.MinValue)
            {
                if (purchase.ProductId == "zalterex.mobileinventory.oneyear")
                    return true;
                else
                    return false;
            }
            return false;
        }

        private async void termsOfUseTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Launcher.OpenAsync(@"https://www.apple.com/legal/internet-services/itunes/dev/stdeula/");
            }
            catch (FeatureNotSupportedException ex)
            {
                // Both an unsupported launcher and any other exception are reported the same way,
                // by showing the exception message in an error alert.
                await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
        }
    }
}
