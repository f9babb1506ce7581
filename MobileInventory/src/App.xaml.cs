/*
 * Starts the app and decides what access the user has. The constructor registers services with
 * DependencyService, creates the database tables and sets the shell page. It also sets the culture
 * and a few stored preferences, and adds an app-wide CollectionView height style. OnStart and
 * OnResume run the platform purchase check when ShouldCheckLicense is set; otherwise they grant
 * full access directly. They then navigate to the purchase options route if HasAccess is still
 * false. The checks write the shared static access fields and announce changes through
 * MessagingCenter with AppInstance as sender, so the constructor must have set AppInstance before
 * any check runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;

using MobileInventory.Data.SQLiteServices;
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;
using Microsoft.AppCenter;

namespace MobileInventory
{
    public partial class App : Application
    {
        #region Variables

        public static string FilesDirectory;
        /// <summary>
        /// Keyboard service received through the constructor and kept static so it can be reached
        /// without an App instance.
        /// </summary>
        public static ISoftwareKeyboardService Softwarekeyboardservice;

        /// <summary>
        /// Read by OnStart and OnResume after the checks: false sends the user to the purchase
        /// options route. Every check path that finishes without an exception leaves it true,
        /// including limited access.
        /// </summary>
        public static bool HasAccess;
        /// <summary>
        /// Set to false only when the time service returned DateTime.MinValue; each check sets it
        /// back to true once a time is available (Android sets it before any query).
        /// </summary>
        public static bool HasInternet;
        /// <summary>
        /// Localized label of the access level found by the last check, such as a yearly
        /// subscription, a timed access or limited access.
        /// </summary>
        public static string PurchasedOptionName;
        /// <summary>
        /// Transaction time plus the product's period when full access is found; DateTime.MinValue
        /// on the limited fallback and no-internet paths. The expired-product branches leave it
        /// unchanged.
        /// </summary>
        public static DateTime PurchasedOptionExpirationTime;
        /// <summary>
        /// Sender of every MessagingCenter message from the static checks; assigned in the
        /// constructor after MainPage.
        /// </summary>
        public static App AppInstance;
        /// <summary>
        /// True when access is granted only in reduced form: an expired timed product, no internet
        /// time, or no qualifying purchase found.
        /// </summary>
        public static bool IsLimited;

        /// <summary>
        /// True when the lowercased device manufacturer string contains the text checked at its
        /// assignment; gates the scanner profile setup in the constructor and OnStart.
        /// </summary>
        public static bool IsZebraDevice;

        #endregion

        /// <summary>
        /// Step order matters. Services are registered first so the DependencyService.Get calls
        /// below resolve them, and the culture is set before the stored-preference comparisons that
        /// read AppResources. AppInstance is assigned before OnStart can send any message.
        /// </summary>
        public App(ISoftwareKeyboardService softwarekeyboardservice)
        {
            //Syncfusion License
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            Softwarekeyboardservice = softwarekeyboardservice;

            // Each Register call lets DependencyService.Get of an interface the class implements,
            // such as IBillingService and IInternetTimeService used below, return that service.
            DependencyService.Register<BillingService>();
            DependencyService.Register<InternetTimeService>();
            DependencyService.Register<SqlService>();
            DependencyService.Register<BarcodeService>();
            DependencyService.Register<DialogService>();
            DependencyService.Register<SQLiteItemsService>();
            DependencyService.Register<SQLiteCustomFieldsService>();
            DependencyService.Register<SQLiteMeasurementUnitsService>();
            DependencyService.Register<SQLiteCategoriesService>();
            DependencyService.Register<SQLiteConfigurationsService>();
            DependencyService.Register<SQLiteListsService>();
            DependencyService.Register<SQLiteUserService>();
            DependencyService.Register<SQLiteListTypesService>();
            DependencyService.Register<SQLiteTagsService>();
            DependencyService.Register<SQLiteStoragesService>();
            DependencyService.Register<SQLiteDatabaseService>();

            // Loads the XAML-declared resources; the later Resources lookup for PrimaryColor and
            // the Resources.Add call work on the dictionary filled here.
            InitializeComponent();

            // Records the running version and build with Xamarin.Essentials so later code can
            // query first launches and earlier versions.
            VersionTracking.Track();

            //Creamos las tablas en BB.DD.
            SQLiteBaseDatabase.CreateTables();

            // The shell is created here so Shell.Current exists for the GoToAsync navigation in
            // OnStart and OnResume.
            MainPage = new AppShell();

            AppInstance = this;

            //Adaptamos la cultura seleccionada por el usuario para la traducción en el Locator
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                // Only iOS and Android resolve ILocalize here. The device culture becomes the
                // culture of AppResources, so every resource string read afterwards is in that
                // language, including the Search and Scan labels compared just below.
                CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }

            // Actualizamos el DefaultInputMethod de versiones antiguas qe guardaban el valor traducido.
            if (PreferencesHelpers.GetDefaultInputMethod() == AppResources.Search)
            {
                // Stored values become the enum name so the setting no longer depends on the
                // language. The comparison uses the culture set above, so a label saved in another
                // language does not match and is left as it was.
                Preferences.Set("DefaultInputMethod", InputMethod.Keyboard.ToString());
            }
            else if (PreferencesHelpers.GetDefaultInputMethod() == AppResources.Scan)
            {
                Preferences.Set("DefaultInputMethod", InputMethod.Scanner.ToString());
            }

            if (Device.RuntimePlatform == "iOS")
            {
                // Casts the PrimaryColor resource to Color; this lookup needs the resources loaded
                // by InitializeComponent.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(((Color)App.Current.Resources["PrimaryColor"]));
            }


            //Shadow Init
            Sharpnado.Shades.Initializer.Initialize(false, false);

            //Para optimizar la carga de la pantalla de inicio en Android, la tabla de la pantalla de inicio se le da una altura fija
            var height = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            // A style with no key is implicit, so CollectionViews that set no Style of their own
            // get this HeightRequest. The value is the screen height in device-independent units,
            // taken once in the orientation current at startup. Example: 1920 pixels at density 3
            // gives 640.
            var style = new Style(typeof(CollectionView))
            {
                Setters = {
                    new Setter
                    {
                        Property =  CollectionView.HeightRequestProperty,
                        Value = height
                    }
                }
            };
            // Guard so Add does not run on a null dictionary when no resources were declared.
            if (Resources == null)
            {
                Resources = new ResourceDictionary();
            }
            Resources.Add(style);

            //Zebra Device init
            IsZebraDevice = DeviceInfo.Manufacturer.ToLower().Contains("zebra");

            // Runs once per install. The initial-setup flag written last keeps later launches from
            // overwriting scanner and input preferences the user changed since.
            if (IsZebraDevice && !PreferencesHelpers.GetZebraInitialSetupDone())
            {
                //Usar lector por defecto.
                Preferences.Set("UseDataWedge", true);
                // Same enum-name format as the migration above, making the scanner the default
                // input method.
                Preferences.Set("DefaultInputMethod", InputMethod.Scanner.ToString());
                Preferences.Set("ZebraInitialSetupDone", true);
            }
        }

        /// <summary>
        /// Applies the keep-screen-on preference and starts App Center with the Analytics and
        /// Crashes services. It then prepares the scanner profile on matching devices and resolves
        /// access before deciding whether to show the purchase screen.
        /// </summary>
        protected override async void OnStart()
        {
            DeviceDisplay.KeepScreenOn = PreferencesHelpers.GetKeepScreenOn();

            // One string carries the per-platform identifiers for Android and iOS; the SDK picks
            // the one for the running platform.
            AppCenter.Start("android=YOUR_ANDROID_APP_SECRET;" +
              "ios=YOUR_IOS_APP_SECRET;",
              typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));

            // Only when the device check matched and the UseDataWedge preference is on; the
            // constructor turns that preference on by default on the first run of such devices.
            if (IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                //Creamos el perfil del Datawedge si no existe.
                DependencyService.Get<IDataWedgeScanner>().CreateDataWedgeProfile();

                // The handler is attached before GetDataWedgeVersion so the reported version lands
                // in DataWedgeHelpers.DataWedgeVersion. The lambda's first parameter, named App,
                // shadows the class name only inside the lambda.
                DependencyService.Get<IDataWedgeScanner>().OnVersion += (App, version) =>
                {
                    DataWedgeHelpers.DataWedgeVersion = version;
                };
                DependencyService.Get<IDataWedgeScanner>().GetDataWedgeVersion();

                //NOTA: Al estar el lector en uso, suspendemos el Scanner.
                DataWedgeHelpers.SuspendScanner();
            }

            // On platforms other than Android and iOS no check runs while ShouldCheckLicense is
            // true, so HasAccess keeps its current value, false by default for a static bool.
            if (ShouldCheckLicense)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    await CheckPurchasesAndroid();
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    await CheckPurchasesIos();
                }
            }
            else
            {
                // Without license checking, full unlimited access is assumed and HasInternet is
                // reported true without testing the connection.
                App.HasInternet = true;
                App.HasAccess = true;
                App.IsLimited = false;
            }

            // HasAccess is still false here only if no check ran, or a check threw before setting
            // it. The leading // makes the route absolute, and flyoutDisabled=true is passed as a
            // query parameter to that route.
            if (!App.HasAccess)
            {
                await Shell.Current.GoToAsync("//puchaseOptions?flyoutDisabled=true");
            }

        }

        /// <summary>
        /// Nothing is saved or paused when the app goes to the background; access is re-evaluated
        /// in OnResume.
        /// </summary>
        protected override void OnSleep()
        {

        }

        /// <summary>
        /// Repeats the access decision from OnStart each time the app returns to the foreground, so
        /// an expiry during the background period is picked up. Screen, analytics and scanner setup
        /// are not redone.
        /// </summary>
        protected override async void OnResume()
        {

            if (ShouldCheckLicense)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    await CheckPurchasesAndroid();
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    await CheckPurchasesIos();
                }
            }
            else
            {
                App.HasInternet = true;
                App.HasAccess = true;
                App.IsLimited = false;
            }

            if (!App.HasAccess)
            {
                await Shell.Current.GoToAsync("//puchaseOptions?flyoutDisabled=true");
            }
        }


        #region Internal Methods

        /// <summary>
        /// Resolves access on Android in two passes: subscriptions first, then one-time products
        /// judged against the time service. The first qualifying product, newest transaction first,
        /// decides and returns; if none qualifies the method ends on limited access. Exceptions
        /// only raise a DisplayError message.
        /// </summary>
        public static async Task CheckPurchasesAndroid()
        {
            try
            {
                //Chequeamos si tiene acceso a internet o no.
                App.HasInternet = true;

                //En Android no podemos validar la suscripción ya que al ser un producto reusable, 
                //el sistema directamente no nos devuelve los productos activos.
                BillingResponse response = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.Subscription);

                // A failed subscription query is reported, but the method goes on to the one-time
                // pass unless the error is the store-unavailable message.
                if (response.IsSuccess)
                {
                    // ResponseObject is cast to the purchase list; the cast relies on
                    // IBillingService returning that type for a successful query.
                    var products = (List<InAppBillingPurchase>)response.ResponseObject;

                    if (products.Count > 0)
                    {
                        // Newest transaction first so the latest subscription wins; states other
                        // than Purchased are skipped and the first Purchased one ends the method.
                        foreach (var product in products.OrderByDescending(p => p.TransactionDateUtc))
                        {
                            //Vemos si está pagado el pago.
                            if (product.State == PurchaseState.Purchased)
                            {
                                // IsAcknowledged is nullable and null counts as not acknowledged.
                                // A failed acknowledgement is only reported, and access is still
                                // granted below.
                                if (!product.IsAcknowledged.HasValue || !product.IsAcknowledged.Value)
                                {
                                    // Acknowledge the purchase of this item.
                                    response = await DependencyService.Get<IBillingService>().AcknowledgePurchase(product.PurchaseToken);

                                    if (!response.IsSuccess)
                                    {
                                        MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                    }
                                }

                                //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                App.HasAccess = true;
                                App.IsLimited = false;

                                //Lo único que calculamos así es cuánto tiempo le queda.
                                if (product.ProductId == "zalterex.mobileinventory.oneyear")
                                {
                                    // Only the yearly product sets name and expiration; another
                                    // purchased subscription still grants full access but keeps
                                    // the previous name and time. Example: a transaction nine
                                    // months ago leaves three months until expiration.
                                    App.PurchasedOptionName = AppResources.YearlySubscription;
                                    App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddYears(1);
                                }

                                // Sent after the fields are set so subscribers refreshing the
                                // purchase option and the list limits read the new values.
                                MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                //Si hemos comprobado un internapp, salimos del bucle.
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // The failed response stays in response, so its ErrorMessage drives the
                    // store-unavailable test that follows.
                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                }

                // When the store reported itself unavailable, the one-time query is skipped and
                // execution falls through to the limited-access fallback.
                if (response.ErrorMessage != AppResources.Billing_AppStoreUnavailable)
                {
                    //Comprobamos se había comprado algún paquete y no ha caducado.

                    response = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.InAppPurchase);

                    if (response.IsSuccess)
                    {
                        var purchasedProducts = (List<InAppBillingPurchase>)response.ResponseObject;

                        if (purchasedProducts.Count > 0)
                        {
                            // The returned time is the reference for every expiry test below;
                            // DateTime.MinValue is treated as no time available and leads to the
                            // no-internet branch.
                            var respInterment = await DependencyService.Get<IInternetTimeService>().GetCurrentDateTime();
                            if (respInterment != DateTime.MinValue)
                            {
                                DateTime internetTime = respInterment;
                                // Only products that are Purchased and not yet consumed count. The
                                // first one with one of the four known product ids returns, either
                                // as active or as expired; items with other ids are skipped.
                                foreach (var product in purchasedProducts.OrderByDescending(p => p.TransactionDateUtc))
                                {
                                    //Vemos si está pagado el pago y si no lo hemos consumido ya.
                                    if (product.ConsumptionState == ConsumptionState.NoYetConsumed &&
                                        product.State == PurchaseState.Purchased)
                                    {
                                        // Active when the transaction is less than 12 months
                                        // before internetTime. Bought 11 months before: the test
                                        // holds, full access is granted and expiration falls one
                                        // month after internetTime. Bought 13 months before: the
                                        // test fails and the next branch treats it as expired.
                                        if (product.ProductId == "zalterex.mobileinventory.twelvemonth" &&
                                            product.TransactionDateUtc > internetTime.AddMonths(-12))
                                        {
                                            if (!product.IsAcknowledged.HasValue || !product.IsAcknowledged.Value)
                                            {
                                                // Adquirimos el producto
                                                response = await DependencyService.Get<IBillingService>().AcknowledgePurchase(product.PurchaseToken);

                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                            App.HasAccess = true;
                                            App.IsLimited = false;
                                            App.PurchasedOptionName = AppResources.OneYearAccess;
                                            App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddMonths(12);

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Si hemos comprobado un internapp, salimos del bucle.
                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.twelvemonth")
                                        {
                                            // Expired twelve-month product: access stays on but
                                            // limited. The product is consumed so later runs no
                                            // longer see it as unconsumed, and only a successful
                                            // consume sends AccessExpired.
                                            App.HasAccess = true;
                                            App.IsLimited = true;
                                            App.PurchasedOptionName = AppResources.LimitedAccess;

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Consumimos este producto porque ha caducado.
                                            response = await DependencyService.Get<IBillingService>().ConsumeProduct(product.ProductId, product.PurchaseToken);

                                            if (response.IsSuccess)
                                            {
                                                MessagingCenter.Send<App>(App.AppInstance, "AccessExpired");
                                            }
                                            else
                                            {
                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            // Returns even when consuming failed, so older
                                            // products are not examined in this run.
                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.sixmonth" &&
                                                product.TransactionDateUtc > internetTime.AddMonths(-6))
                                        {
                                            if (!product.IsAcknowledged.HasValue || !product.IsAcknowledged.Value)
                                            {
                                                // Adquirimos el producto
                                                response = await DependencyService.Get<IBillingService>().AcknowledgePurchase(product.PurchaseToken);

                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                            App.HasAccess = true;
                                            App.IsLimited = false;
                                            App.PurchasedOptionName = AppResources.SixMonthsAccess;
                                            // Six-month window, same rule: bought 5 months before
                                            // internetTime gives expiration one month after it;
                                            // bought 7 months before falls to the expired branch
                                            // below.
                                            App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddMonths(6);

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Si hemos comprobado un internapp, salimos del bucle.
                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.sixmonth")
                                        {
                                            // Same expired handling as the twelve-month product:
                                            // limited access, then consume, and AccessExpired only
                                            // on success.
                                            App.HasAccess = true;
                                            App.IsLimited = true;
                                            App.PurchasedOptionName = AppResources.LimitedAccess;

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Consumimos este producto porque ha caducado.
                                            response = await DependencyService.Get<IBillingService>().ConsumeProduct(product.ProductId, product.PurchaseToken);

                                            if (response.IsSuccess)
                                            {
                                                MessagingCenter.Send<App>(App.AppInstance, "AccessExpired");
                                            }
                                            else
                                            {
                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.onemonth" &&
                                            product.TransactionDateUtc > internetTime.AddMonths(-1))
                                        {
                                            if (!product.IsAcknowledged.HasValue || !product.IsAcknowledged.Value)
                                            {
                                                // Adquirimos el producto
                                                response = await DependencyService.Get<IBillingService>().AcknowledgePurchase(product.PurchaseToken);

                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                            App.HasAccess = true;
                                            App.IsLimited = false;
                                            App.PurchasedOptionName = AppResources.OneMonthAccess;
                                            // Active when bought less than one month before
                                            // internetTime; expiration is the transaction time
                                            // plus one calendar month.
                                            App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddMonths(1);

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Si hemos comprobado un internapp, salimos del bucle.
                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.onemonth")
                                        {
                                            // Expired one-month product, handled like the longer
                                            // periods.
                                            App.HasAccess = true;
                                            App.IsLimited = true;
                                            App.PurchasedOptionName = AppResources.LimitedAccess;

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Consumimos este producto porque ha caducado.
                                            response = await DependencyService.Get<IBillingService>().ConsumeProduct(product.ProductId, product.PurchaseToken);

                                            if (response.IsSuccess)
                                            {
                                                MessagingCenter.Send<App>(App.AppInstance, "AccessExpired");
                                            }
                                            else
                                            {
                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.oneweek" &&
                                            product.TransactionDateUtc > internetTime.AddDays(-7))
                                        {
                                            if (!product.IsAcknowledged.HasValue || !product.IsAcknowledged.Value)
                                            {
                                                // Adquirimos el producto
                                                response = await DependencyService.Get<IBillingService>().AcknowledgePurchase(product.PurchaseToken);

                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                            App.HasAccess = true;
                                            App.IsLimited = false;
                                            App.PurchasedOptionName = AppResources.OneWeekAccess;
                                            // Week window measured in days: bought 6 days before
                                            // internetTime gives expiration 1 day after it; bought
                                            // 8 days before goes to the expired branch below.
                                            App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddDays(7);

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Si hemos comprobado un internapp, salimos del bucle.
                                            return;
                                        }
                                        else if (product.ProductId == "zalterex.mobileinventory.oneweek")
                                        {
                                            // Expired one-week product: limited access and
                                            // consume, as for the longer periods.
                                            App.HasAccess = true;
                                            App.IsLimited = true;
                                            App.PurchasedOptionName = AppResources.LimitedAccess;

                                            MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                            MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                            //Consumimos este producto porque ha caducado.
                                            response = await DependencyService.Get<IBillingService>().ConsumeProduct(product.ProductId, product.PurchaseToken);

                                            if (response.IsSuccess)
                                            {

                                                MessagingCenter.Send<App>(App.AppInstance, "AccessExpired");
                                            }
                                            else
                                            {
                                                if (!response.IsSuccess)
                                                {
                                                    MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                                                }
                                            }

                                            return;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //No nos ha llegado respuesta de fuera de internet
                                App.HasInternet = false;
                                // No time available: access is granted in limited form rather than
                                // denied, and CheckPurchasesFailedNoInternet is sent as well.
                                // Execution then continues into the fallback block below, which
                                // sets the same limited values again and resends two of the
                                // messages.
                                App.HasAccess = true;
                                App.IsLimited = true;
                                App.PurchasedOptionName = AppResources.LimitedAccess;
                                App.PurchasedOptionExpirationTime = DateTime.MinValue;

                                MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                MessagingCenter.Send(App.AppInstance, "CheckPurchasesFailedNoInternet");
                                MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");
                            }

                        }
                    }
                    else
                    {
                        // One-time query failed: reported, then the fallback below applies limited
                        // access.
                        MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                    }

                }

                // Reached when no branch returned. Causes: no purchased subscription, store
                // unavailable, a failed query, no qualifying one-time product, or no time
                // available. Access is granted but limited, with no expiration.
                App.HasAccess = true;
                App.IsLimited = true;
                App.PurchasedOptionName = AppResources.LimitedAccess;
                App.PurchasedOptionExpirationTime = DateTime.MinValue;

                MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");
            }
            catch (Exception e)
            {
                // Exceptions are only reported; the access fields keep what was set before the
                // throw. On a first run that means HasAccess can stay false, and the caller
                // navigates to the purchase options route.
                MessagingCenter.Send(App.AppInstance, "DisplayError", e.Message);
            }
        }

        /// <summary>
        /// Gets the time first and queries the store only when one is available. With a time, a
        /// purchased yearly subscription grants full access. Otherwise a stored string of the form
        /// product id;purchase time is checked for the six-month, one-month and one-week periods,
        /// and anything else ends on limited access. The time lookup is outside the try block, so
        /// its exceptions reach the caller.
        /// </summary>
        public static async Task CheckPurchasesIos()
        {
            //Chequeamos si tiene acceso a internet o no
            DateTime currentDateTime = await DependencyService.Get<IInternetTimeService>().GetCurrentDateTime();

            if (currentDateTime != DateTime.MinValue)
            {
                try
                {
                    //Chequeamos si tiene acceso a internet o no.
                    App.HasInternet = true;

                    //En iOS sí podemos comprobar si el producto de suscripción está aún vigente.
                    //Ya que por compatibilidad con Android también podemos validar las restauraciones de compras, 
                    //en este caso pondremos que si el resultado de la petición es errónea puesto que el servidor 
                    //nos envía el estado CANCELLED (2) y el Plugin lo lanza como Failed, comprobemos si se han
                    //restaurado las compras, para no lanzar el mensaje de error.

                    BillingResponse response = await DependencyService.Get<IBillingService>().GetPurchases(Plugin.InAppBilling.ItemType.Subscription);

                    // Also entered after a failed query when a stored license string exists, so
                    // the stored license can still be checked without the query error being shown.
                    if (response.IsSuccess || !string.IsNullOrEmpty(PreferencesHelpers.GetiOSPurchasedLicense()))
                    {
                        var products = (List<InAppBillingPurchase>)response.ResponseObject;

                        // The stored license is read only when the subscription list is empty; a
                        // non-empty list without a purchased yearly item goes straight to limited
                        // access.
                        if (products.Count > 0)
                        {
                            foreach (var product in products.OrderByDescending(p => p.TransactionDateUtc))
                            {
                                //Vemos si está pagado el pago.
                                if (product.State == PurchaseState.Purchased &&
                                    product.ProductId == "zalterex.mobileinventory.oneyear")
                                {
                                    //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                    App.HasAccess = true;
                                    App.IsLimited = false;
                                    App.PurchasedOptionName = AppResources.YearlySubscription;
                                    // Expiration is the subscription transaction time plus one
                                    // year.
                                    App.PurchasedOptionExpirationTime = product.TransactionDateUtc.AddYears(1);

                                    MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                    MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                    //Si hemos comprobado un internapp, salimos del bucle.
                                    return;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(PreferencesHelpers.GetiOSPurchasedLicense()))
                        {
                            //Si hay un registro sin caducar, activamos la app.
                            // Hemos guardado el producto + DatetimeUTC de la compra, para poder comparar
                            // el internetTime y ver si es correcto debido a que el servidor no nos notifica
                            // que haya caducado le producto con el consumo del producto.
                            string[] values = PreferencesHelpers.GetiOSPurchasedLicense().Split(';');

                            // The stored value is split on ';' with the product id first and the
                            // purchase time second; parsing uses the current culture. If the time
                            // does not parse, no branch applies and limited access follows.
                            // internetTime holds the parsed purchase time and is compared with
                            // currentDateTime.
                            if (DateTime.TryParse(values[1], out DateTime internetTime))
                            {
                                // Stored 4 months before currentDateTime: the test holds and
                                // expiration is 2 months after it. Stored 6 months or more before:
                                // the test fails, the later branches cannot match this id, and
                                // limited access follows.
                                if (values[0] == "zalterex.mobileinventory.sixmonth" &&
                                    internetTime > currentDateTime.AddMonths(-6))
                                {
                                    //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                    App.HasAccess = true;
                                    App.IsLimited = false;
                                    App.PurchasedOptionName = AppResources.SixMonthsAccess;
                                    App.PurchasedOptionExpirationTime = internetTime.AddMonths(6);

                                    MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                    MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                    //Si hemos comprobado un internapp, salimos del bucle.
                                    return;
                                }
                                else if (values[0] == "zalterex.mobileinventory.onemonth" &&
                                    internetTime > currentDateTime.AddMonths(-1))
                                {
                                    //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                    App.HasAccess = true;
                                    App.IsLimited = false;
                                    App.PurchasedOptionName = AppResources.OneMonthAccess;
                                    // Same test with one month: a time stored 3 weeks before
                                    // currentDateTime passes and expires one month after the
                                    // stored time.
                                    App.PurchasedOptionExpirationTime = internetTime.AddMonths(1);

                                    MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                    MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                    //Si hemos comprobado un internapp, salimos del bucle.
                                    return;
                                }
                                else if (values[0] == "zalterex.mobileinventory.oneweek" &&
                                    internetTime > currentDateTime.AddDays(-7))
                                {
                                    //El acceso sigue siendo correcto, aun cuando haya cerrado la aplicacion y la haya vuelto a abrir.
                                    App.HasAccess = true;
                                    App.IsLimited = false;
                                    App.PurchasedOptionName = AppResources.OneWeekAccess;
                                    // Same test in days: stored 2 days before currentDateTime
                                    // gives expiration 5 days after it.
                                    App.PurchasedOptionExpirationTime = internetTime.AddDays(7);

                                    MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                                    MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");

                                    //Si hemos comprobado un internapp, salimos del bucle.
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the query failed and no stored license exists; the
                        // fallback below still grants limited access.
                        MessagingCenter.Send(App.AppInstance, "DisplayError", response.ErrorMessage);
                    }

                    // Fallback for every path that did not return: no matching subscription, an
                    // expired or unparsable stored license, or a failed query. Unlike the Android
                    // check, nothing is consumed and AccessExpired is not sent.
                    App.HasAccess = true;
                    App.IsLimited = true;
                    App.PurchasedOptionName = AppResources.LimitedAccess;
                    App.PurchasedOptionExpirationTime = DateTime.MinValue;

                    MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                    MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");
                }
                catch (Exception e)
                {
                    // Only exceptions inside the block are reported here; the access fields keep
                    // the values they had at the throw.
                    MessagingCenter.Send(App.AppInstance, "DisplayError", e.Message);
                }

            }
            else
            {
                //No nos ha llegado respuesta de fuera de Internet
                App.HasInternet = false;
                // No time available: the store is not queried at all and limited access is
                // granted. CheckPurchasesFailedNoInternet tells subscribers that the purchase
                // check could not run.
                App.HasAccess = true;
                App.IsLimited = true;
                App.PurchasedOptionName = AppResources.LimitedAccess;
                App.PurchasedOptionExpirationTime = DateTime.MinValue;

                MessagingCenter.Send(App.AppInstance, "UpdatePurchasedOption");
                MessagingCenter.Send(App.AppInstance, "CheckPurchasesFailedNoInternet");
                MessagingCenter.Send(App.AppInstance, "UpdateIsLimitedOnLists");
            }

        }

        #endregion
    }
}
