/*
 * Shows the store's purchase options and handles buying the one-time access products. On
 * construction, when the app must check its license, it builds the selection commands and starts
 * LoadProducts without waiting for it. LoadProducts checks existing purchases through App and then
 * queries IBillingService. On Android it loads a yearly subscription and then one-time products;
 * on iOS it loads all four tiers as subscriptions. Each store item is wrapped in an
 * InAppBillingProductDisplay that sets its opacity, tap effect, availability and active text, and
 * is added to Subscriptions or Products for the XAML to bind. ExecuteProductSelectedCommand buys,
 * acknowledges and records a one-time product, then notifies other pages through MessagingCenter
 * and navigates to the lists route.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using MobileInventory.Services;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Syncfusion.XForms.EffectsView;
using System.Collections.ObjectModel;

namespace MobileInventory.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	[QueryProperty(nameof(FlyoutDisabled), "flyoutDisabled")]
	public partial class PurchaseOptionsPage : ContentPage {
		#region Fields
		bool isLoading;
		bool hasInternetAccess;
		#endregion

		#region Properties
		/// <summary>
		/// Set from the "flyoutDisabled" query parameter. After unescaping, only the exact text
		/// "true" disables the flyout; any other value leaves the current behaviour unchanged.
		/// </summary>
		public string FlyoutDisabled {
			set {
				if (Uri.UnescapeDataString(value) == "true") {
					Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
				}
			}
		}
		/// <summary>
		/// Raises PropertyChanged only on a real change, so re-setting the same value does not
		/// refresh bindings.
		/// </summary>
		public bool IsLoading {
			get { return isLoading; }
			set {
				if (isLoading != value) {
					isLoading = value;
					OnPropertyChanged(nameof(IsLoading));
				}
			}
		}
		/// <summary>
		/// Only ever set to true, and only when App.HasInternet holds after the platform purchase
		/// check; otherwise it keeps its default false.
		/// </summary>
		public bool HasInternetAccess {
			get { return hasInternetAccess; }
			set {
				if (hasInternetAccess != value) {
					hasInternetAccess = value;
					OnPropertyChanged(nameof(HasInternetAccess));
				}
			}
		}
		public Command ProductSelectedCommand { get; set; }
		public Command SubscriptionSelectedCommand { get; set; }
		/// <summary>
		/// Filled once by LoadProducts; it raises a change notification for each collection after
		/// its loop finishes.
		/// </summary>
		public ObservableCollection<InAppBillingProductDisplay> Products { get; set; } = new ObservableCollection<InAppBillingProductDisplay>();
		public ObservableCollection<InAppBillingProductDisplay> Subscriptions { get; set; } = new ObservableCollection<InAppBillingProductDisplay>();
		#endregion

		#region Constructors
		public PurchaseOptionsPage() {
			// Set before InitializeComponent so that the XAML bindings resolve against this page's
			// own properties.
			BindingContext = this;

			#region Iap
			// When no license check is needed, both commands stay null and no products are loaded.
			if (App.ShouldCheckLicense) {
				ProductSelectedCommand = new Command<InAppBillingProductDisplay>((product) => ExecuteProductSelectedCommand(product));

				SubscriptionSelectedCommand = new Command<InAppBillingProductDisplay>((product) => ExecuteSubscriptionSelectedCommand(product));
			}
			#endregion

			InitializeComponent();

			#region Iap
			// LoadProducts is async void, so the constructor returns before the store answers;
			// IsLoading covers that gap.
			if (App.ShouldCheckLicense) LoadProducts();
			#endregion
		}
		#endregion

		#region Async Methods
		/// <summary>
		/// Uses IsLoading to bracket the whole load. The branches work differently: Android uses
		/// store purchase state alone, while iOS also filters by an internet time and a stored
		/// license string.
		/// </summary>
		async void LoadProducts() {
			IsLoading = true;

			#region Iap
			if (Device.RuntimePlatform == "Android") {
				await App.CheckPurchasesAndroid();

				// App.HasInternet is read only after CheckPurchasesAndroid has completed.
				if (App.HasInternet) {
					HasInternetAccess = true;

					#region Get and Display Subscriptions
					// Set while listing subscriptions and read later by the one-time product
					// rules. An active subscription makes every one-time product unavailable.
					bool hasPurchasedSubscription = false;
					List<string> subscriptionIds = new List<string>()
						{
							"zalterex.mobileinventory.oneyear"
						};

					BillingResponse billingResponse = await DependencyService.Get<IBillingService>().GetProducts(subscriptionIds, Plugin.InAppBilling.ItemType.Subscription);

					// If GetPurchases fails after GetProducts succeeds, no subscriptions are added
					// and no alert is shown.
					if (billingResponse.IsSuccess) {
						List<Plugin.InAppBilling.InAppBillingProduct> subscriptions = (List<Plugin.InAppBilling.InAppBillingProduct>)billingResponse.ResponseObject;

						billingResponse = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.Subscription);

						if (billingResponse.IsSuccess) {
							List<Plugin.InAppBilling.InAppBillingPurchase> purchasedSubscriptions = (List<Plugin.InAppBilling.InAppBillingPurchase>)billingResponse.ResponseObject;
							// Only purchases in the Purchased state count as owned; other states
							// are ignored.
							List<string> purchasedSubscriptionProductIds = purchasedSubscriptions.Where(p => p.State == Plugin.InAppBilling.PurchaseState.Purchased).Select(p => p.ProductId).ToList();

							// Sorted by MicrosPrice, so the cheapest option is listed first.
							foreach (var item in subscriptions.OrderBy(s => s.MicrosPrice)) {
								InAppBillingProductDisplay iabpd = new InAppBillingProductDisplay() {
									Product = item
								};

								// An owned subscription is dimmed to 0.1, cannot be selected and
								// has no ripple; unowned ones are fully opaque.
								iabpd.Opacity = !purchasedSubscriptionProductIds.Contains(item.ProductId) ? 1 : 0.1;
								iabpd.IsAvailable = !purchasedSubscriptionProductIds.Contains(item.ProductId);
								iabpd.TouchDownEffect = !purchasedSubscriptionProductIds.Contains(item.ProductId) ? SfEffects.Ripple : SfEffects.None;
								iabpd.HasFreeTrial = item.ProductId == "zalterex.mobileinventory.oneyear";
								if (purchasedSubscriptionProductIds.Contains(item.ProductId)) {
									DateTime expirationDate = new DateTime();

									if (item.ProductId == "zalterex.mobileinventory.oneyear") {
										// Expiry is one year after the first matching purchase's
										// transaction date in UTC.
										DateTime purchaseDateTime = purchasedSubscriptions.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc;
										expirationDate = purchaseDateTime.AddYears(1);
									}

									iabpd.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());
									iabpd.IsPurchased = true;
									hasPurchasedSubscription = true;
								}

								Subscriptions.Add(iabpd);
							}
						}

						OnPropertyChanged("Subscriptions");
					} else {
						await DisplayAlert(AppResources.Error, billingResponse.ErrorMessage, AppResources.OK);
					}
					#endregion

					#region Get and Display Products
					// Shown as one-time products on Android; on iOS these tiers are requested as
					// subscriptions instead.
					List<string> productIds = new List<string>()
					{
						"zalterex.mobileinventory.oneweek",
						"zalterex.mobileinventory.onemonth",
						"zalterex.mobileinventory.sixmonth"
					};

					billingResponse = await DependencyService.Get<IBillingService>().GetProducts(productIds, Plugin.InAppBilling.ItemType.InAppPurchase);

					if (billingResponse.IsSuccess) {
						List<Plugin.InAppBilling.InAppBillingProduct> products = (List<Plugin.InAppBilling.InAppBillingProduct>)billingResponse.ResponseObject;

						billingResponse = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.InAppPurchase);

						if (billingResponse.IsSuccess) {
							List<Plugin.InAppBilling.InAppBillingPurchase> purchasedProducts = (List<Plugin.InAppBilling.InAppBillingPurchase>)billingResponse.ResponseObject;
							List<string> purchasedProductIds = purchasedProducts.Where(p => p.State == Plugin.InAppBilling.PurchaseState.Purchased).Select(p => p.ProductId).ToList();

							List<string> availableProductPurchaseOption = new List<string>();
							// Only higher tiers than the one owned stay on offer. Owning a
							// subscription, the six-month option or "twelvemonth" leaves nothing
							// available. Owning one month leaves six months; owning one week
							// leaves one month and six months; owning none leaves all.
							if (!hasPurchasedSubscription && !purchasedProductIds.Contains("zalterex.mobileinventory.twelvemonth") && !purchasedProductIds.Contains("zalterex.mobileinventory.sixmonth")) {
								if (purchasedProductIds.Contains("zalterex.mobileinventory.onemonth")) {
									availableProductPurchaseOption = products.Where(s => s.ProductId == "zalterex.mobileinventory.sixmonth").Select(s => s.ProductId).ToList();
								} else if (purchasedProductIds.Contains("zalterex.mobileinventory.oneweek")) {
									availableProductPurchaseOption = products.Where(s => s.ProductId == "zalterex.mobileinventory.sixmonth" || s.ProductId == "zalterex.mobileinventory.onemonth").Select(s => s.ProductId).ToList();
								} else {
									availableProductPurchaseOption = products.Select(s => s.ProductId).ToList();
								}
							}


							foreach (var item in products.OrderBy(p => p.MicrosPrice)) {
								InAppBillingProductDisplay iabpd = new InAppBillingProductDisplay() {
									Product = item
								};

								// Unavailable products are dimmed to 0.1 and have no ripple, even
								// when they were never bought.
								iabpd.Opacity = availableProductPurchaseOption.Contains(item.ProductId) ? 1 : 0.1;
								iabpd.IsAvailable = availableProductPurchaseOption.Contains(item.ProductId) ? true : false;
								iabpd.TouchDownEffect = availableProductPurchaseOption.Contains(item.ProductId) ? SfEffects.Ripple : SfEffects.None;
								// A purchased id other than the three tiers keeps
								// DateTime.MinValue as its expiry date.
								if (purchasedProductIds.Contains(item.ProductId)) {
									DateTime expirationDate = new DateTime();
									if (item.ProductId == "zalterex.mobileinventory.oneweek") {
										DateTime purchaseDateTime = purchasedProducts.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc;
										expirationDate = purchaseDateTime.AddDays(7);
									} else if (item.ProductId == "zalterex.mobileinventory.onemonth") {
										DateTime purchaseDateTime = purchasedProducts.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc;
										expirationDate = purchaseDateTime.AddMonths(1);
									} else if (item.ProductId == "zalterex.mobileinventory.sixmonth") {
										DateTime purchaseDateTime = purchasedProducts.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc;
										expirationDate = purchaseDateTime.AddMonths(6);
									}

									iabpd.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());
									// IsPurchased marks only the highest owned tier. For example,
									// owning one week and one month sets one month to true and one
									// week to false, because the one-month purchase outranks it.
									if (item.ProductId == "zalterex.mobileinventory.sixmonth") {
										iabpd.IsPurchased = (hasPurchasedSubscription || purchasedProductIds.Contains("zalterex.mobileinventory.twelvemonth")) ? false : true;
									} else if (item.ProductId == "zalterex.mobileinventory.onemonth") {
										iabpd.IsPurchased = (hasPurchasedSubscription || purchasedProductIds.Contains("zalterex.mobileinventory.twelvemonth") || purchasedProductIds.Contains("zalterex.mobileinventory.sixmonth")) ? false : true;
									} else if (item.ProductId == "zalterex.mobileinventory.oneweek") {
										iabpd.IsPurchased = (hasPurchasedSubscription || purchasedProductIds.Contains("zalterex.mobileinventory.twelvemonth") || purchasedProductIds.Contains("zalterex.mobileinventory.sixmonth") || purchasedProductIds.Contains("zalterex.mobileinventory.onemonth")) ? false : true;
									}
								}

								Products.Add(iabpd);
							}
						}

						OnPropertyChanged("Products");
					} else {
						await DisplayAlert(AppResources.Error, billingResponse.ErrorMessage, AppResources.OK);
					}
					#endregion
				}
			} else if (Device.RuntimePlatform == "iOS") {
				// On iOS every tier, including the week, month and six-month options, is requested
				// as a subscription.
				await App.CheckPurchasesIos();

				if (App.HasInternet) {
					HasInternetAccess = true;

					List<string> subscriptionIds = new List<string>()
						{
							"zalterex.mobileinventory.oneweek",
							"zalterex.mobileinventory.onemonth",
							"zalterex.mobileinventory.sixmonth",
							"zalterex.mobileinventory.oneyear"
						};

					BillingResponse billingResponse = await DependencyService.Get<IBillingService>().GetProducts(subscriptionIds, Plugin.InAppBilling.ItemType.Subscription);

					if (billingResponse.IsSuccess) {
						List<Plugin.InAppBilling.InAppBillingProduct> subscriptions = (List<Plugin.InAppBilling.InAppBillingProduct>)billingResponse.ResponseObject;
						billingResponse = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.Subscription);

						if (billingResponse.IsSuccess) {
							List<Plugin.InAppBilling.InAppBillingPurchase> purchasedSubscriptions = (List<Plugin.InAppBilling.InAppBillingPurchase>)billingResponse.ResponseObject;

							// Uses the time from IInternetTimeService, not the device clock, as
							// the reference point for the expiry filter.
							DateTime currentDateTime = await DependencyService.Get<IInternetTimeService>().GetCurrentDateTime();
							// Keeps purchases that are in the Purchased state and that pass
							// CheckIfNotExpired against that time.
							List<string> purchasedSubscriptionProductIds = purchasedSubscriptions.Where(p => p.State == Plugin.InAppBilling.PurchaseState.Purchased && CheckIfNotExpired(p, currentDateTime)).Select(p => p.ProductId).ToList();

							string purchasedSubscriptionNotRegistered = "";
							DateTime purchaseDateTimeNotRegistered = DateTime.MinValue;
							// The stored license is read as "productId;date". It is used only when
							// the date part parses; otherwise the id stays empty and the date
							// stays DateTime.MinValue.
							if (!string.IsNullOrEmpty(PreferencesHelpers.GetiOSPurchasedLicense())) {
								string[] storedPurchase = PreferencesHelpers.GetiOSPurchasedLicense().Split(';');
								if (DateTime.TryParse(storedPurchase[1], out DateTime convertedResult)) {
									purchasedSubscriptionNotRegistered = storedPurchase[0];
									purchaseDateTimeNotRegistered = convertedResult;
								}
							}

							List<string> availableSubscriptionPurchaseOption = new List<string>();
							// Options are offered only while no store subscription is active. A
							// stored six-month license leaves only the year; one month leaves six
							// months and the year; one week leaves month, six months and the year.
							if (purchasedSubscriptionProductIds.Count == 0) {
								if (purchasedSubscriptionNotRegistered == "zalterex.mobileinventory.sixmonth") {
									availableSubscriptionPurchaseOption = subscriptions.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear").Select(s => s.ProductId).ToList();
								} else if (purchasedSubscriptionNotRegistered == "zalterex.mobileinventory.onemonth") {
									availableSubscriptionPurchaseOption = subscriptions.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear" || s.ProductId == "zalterex.mobileinventory.sixmonth").Select(s => s.ProductId).ToList();
								} else if (purchasedSubscriptionNotRegistered == "zalterex.mobileinventory.oneweek") {
									availableSubscriptionPurchaseOption = subscriptions.Where(s => s.ProductId == "zalterex.mobileinventory.oneyear" || s.ProductId == "zalterex.mobileinventory.sixmonth" || s.ProductId == "zalterex.mobileinventory.onemonth").Select(s => s.ProductId).ToList();
								} else {
									availableSubscriptionPurchaseOption = subscriptions.Select(s => s.ProductId).ToList();
								}
							}

							foreach (var item in subscriptions.OrderBy(s => s.MicrosPrice)) {
								InAppBillingProductDisplay iabpd = new InAppBillingProductDisplay() {
									Product = item
								};

								// Inside this iOS branch the platform test always gives 0.3, so
								// unavailable items are dimmed less than on Android.
								iabpd.Opacity = availableSubscriptionPurchaseOption.Contains(item.ProductId) ? 1 : Device.RuntimePlatform == "iOS" ? 0.3 : 0.1; //0.1 on android otherwise 0.3
								iabpd.IsAvailable = availableSubscriptionPurchaseOption.Contains(item.ProductId) ? true : false;
								iabpd.TouchDownEffect = availableSubscriptionPurchaseOption.Contains(item.ProductId) ? SfEffects.Ripple : SfEffects.None;
								iabpd.HasFreeTrial = item.ProductId == "zalterex.mobileinventory.oneyear";
								// An item counts as owned when it is an active store subscription
								// or matches the stored license id.
								if (purchasedSubscriptionProductIds.Contains(item.ProductId) || purchasedSubscriptionNotRegistered == item.ProductId) {
									DateTime expirationDate = new DateTime();

									// The shorter tiers take their expiry from the stored license
									// date; only the yearly tier uses the store transaction date.
									if (item.ProductId == "zalterex.mobileinventory.oneweek") {
										expirationDate = purchaseDateTimeNotRegistered.AddDays(7);
									} else if (item.ProductId == "zalterex.mobileinventory.onemonth") {
										expirationDate = purchaseDateTimeNotRegistered.AddMonths(1);
									} else if (item.ProductId == "zalterex.mobileinventory.sixmonth") {
										expirationDate = purchaseDateTimeNotRegistered.AddMonths(6);
									} else if (item.ProductId == "zalterex.mobileinventory.oneyear") {
										DateTime purchaseDateTime = purchasedSubscriptions.Where(p => p.ProductId == item.ProductId).FirstOrDefault().TransactionDateUtc;
										expirationDate = purchaseDateTime.AddYears(1);
									}

									iabpd.ActiveText = string.Format(AppResources.ActivePurchaseText, expirationDate.ToShortDateString());
									// An active store subscription marks only the yearly item as
									// purchased; otherwise the item matching the stored license is
									// marked.
									if (purchasedSubscriptionProductIds.Count > 0 && item.ProductId == "zalterex.mobileinventory.oneyear") {
										iabpd.IsPurchased = true;
									} else if (purchasedSubscriptionProductIds.Count == 0 && purchasedSubscriptionNotRegistered == item.ProductId) {
										iabpd.IsPurchased = true;
									}
								}

								Subscriptions.Add(iabpd);
							}
						}

						OnPropertyChanged("Subscriptions");
					} else {
						await DisplayAlert(AppResources.Error, billingResponse.ErrorMessage, AppResources.OK);
					}
				}
			}
			#endregion

			// Reached after every branch, including other platforms and failed requests, so the
			// loading state always clears.
			IsLoading = false;
		}

		/// <summary>
		/// Ignores products that are not available, so dimmed items do nothing when tapped.
		/// </summary>
		async void ExecuteProductSelectedCommand(InAppBillingProductDisplay product) {
			#region Iap
			if (product.IsAvailable) {
				BillingResponse billingResponse = await DependencyService.Get<IBillingService>().MakePurchase(product.Product.ProductId, Plugin.InAppBilling.ItemType.InAppPurchase);

				if (billingResponse.IsSuccess) {
					// A string result is shown as a warning, and no acknowledgement or entitlement
					// follows it.
					if (billingResponse.ResponseObject is string casted) {
						await DisplayAlert(AppResources.Warning, casted, AppResources.OK);
					} else {
						Plugin.InAppBilling.InAppBillingPurchase purchase = (Plugin.InAppBilling.InAppBillingPurchase)billingResponse.ResponseObject;

						// The purchase is acknowledged by its token before any entitlement is
						// recorded; if that fails, only an error is shown.
						billingResponse = await DependencyService.Get<IBillingService>().AcknowledgePurchase(purchase.PurchaseToken);

						if (billingResponse.IsSuccess) {
							// Expiry is the transaction date plus the tier length in UTC. Another
							// product id leaves both App values unchanged.
							if (purchase.ProductId == "zalterex.mobileinventory.oneweek") {
								App.PurchasedOptionName = AppResources.OneWeekAccess;
								App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddDays(7);
							} else if (purchase.ProductId == "zalterex.mobileinventory.onemonth") {
								App.PurchasedOptionName = AppResources.OneMonthAccess;
								App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddMonths(1);
							} else if (purchase.ProductId == "zalterex.mobileinventory.sixmonth") {
								App.PurchasedOptionName = AppResources.SixMonthsAccess;
								App.PurchasedOptionExpirationTime = purchase.TransactionDateUtc.AddMonths(6);
							}

							// App's purchase fields are set before the message so that subscribers
							// read the new values.
							MessagingCenter.Send(this, "UpdatePurchasedOption");
							await DisplayAlert(AppResources.Success, product.Product.Name + AppResources.PurchasedExtension, AppResources.OK);
							// IsLimited is cleared before the list update message, and navigation
							// to the lists route happens last.
							App.IsLimited = false;
							MessagingCenter.Send(this, "UpdateIsLimitedOnLists");
							await Shell.Current.GoToAsync("//lists");
						} else {
							await DisplayAlert(AppResources.Error, billingResponse.ErrorMessage, AppResources.OK);
						}
					}
				} else if (billingResponse.ErrorMessage != AppResources.Billing_UserCanceled) {
					await DisplayAlert(AppResources.Error, billingResponse.ErrorMessage, AppResources.OK);
				}
			}
			#endregion
		}
		#endregion
	}
}
