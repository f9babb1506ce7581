/*
 * Checks the licence decision made when the app resumes. Tests add purchases to
 * CrossInAppBilling.Current.Purchases and then read the static access flags and names on App.
 * OnPurchasePage reads a product id from the app's own purchase page, and Give records a purchased
 * item with a token built from that id and a chosen transaction time. One test points the
 * internet-time URL at a local port, first with nothing listening and then with a server, to show
 * that a held access is judged against that time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MobileInventory.Device;
using MobileInventory.Resources;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The licence check on start and resume, decided by what the store holds; only these tests give it a purchase.</summary>
    public class LicenceTests : IsolatedTest
    {
        /// <summary>The app on its purchase page, and the id of the product it offers whose id ends so.</summary>
        private static (Phone Phone, string ProductId) OnPurchasePage(string idEnd)
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            var screen = phone.Execute("tap BUY LICENSE");
            // The product id is the first trimmed screen line that ends with idEnd, so the page
            // must show each id as a whole line. First throws if no line matches.
            return (phone, screen.Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(idEnd)));
        }

        private static InAppBillingPurchase Give(ItemType type, string productId, DateTime date)
        {
            // Each purchase is in the Purchased state, with a token unique to its product id and
            // the given transaction time, from which the expiry is checked.
            var purchase = new InAppBillingPurchase { ProductId = productId, PurchaseToken = "token-" + productId, State = PurchaseState.Purchased, TransactionDateUtc = date };
            CrossInAppBilling.Current.Purchases.Add((type, purchase));
            return purchase;
        }

        [Fact]
        public void A_held_subscription_gives_full_access_with_its_name_and_expiry() => Run(() =>
        {
            var (phone, yearly) = OnPurchasePage(".oneyear");
            var bought = DateTime.UtcNow.AddDays(-3);
            var purchase = Give(ItemType.Subscription, yearly, bought);

            // Resume runs the check again, now with the purchase held.
            phone.Execute("resume");
            Assert.False(App.IsLimited);
            Assert.True(App.HasAccess);
            Assert.Equal(AppResources.YearlySubscription, App.PurchasedOptionName);
            // The expiry is one year after the transaction time, and the check acknowledges the
            // purchase.
            Assert.Equal(bought.AddYears(1), App.PurchasedOptionExpirationTime);
            Assert.True(purchase.IsAcknowledged);
            phone.Execute("go //lists");
            Assert.Contains(AppResources.YearlySubscription, phone.Execute("flyout"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_held_access_is_checked_against_the_internet_time() => Run(() =>
        {
            var (phone, sixMonths) = OnPurchasePage(".sixmonth");
            // Binding to port 0 yields a free port, and stopping the listener leaves nothing on
            // it, so the first request to this time URL fails.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            Preferences.Set("InternetTimeUrl", url);
            // A six-month access bought seven months ago.
            var purchase = Give(ItemType.InAppPurchase, sixMonths, DateTime.UtcNow.AddMonths(-7));

            phone.Execute("resume");
            // With no internet time available, the app stays limited and leaves the purchase
            // unconsumed.
            Assert.False(App.HasInternet);
            Assert.True(App.IsLimited);
            Assert.Equal(ConsumptionState.NoYetConsumed, purchase.ConsumptionState);

            using var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // The server answers each request with an empty response until it stops listening. The
            // using declaration disposes it when the test body ends.
            _ = Task.Run(async () => { while (server.IsListening) (await server.GetContextAsync()).Response.Close(); });
            // OK dismisses the alert left by the failed check before resume runs the check again.
            phone.Execute("answer OK");
            phone.Execute("resume");
            Assert.True(App.HasInternet);
            // Once the time is reachable, the expired access leaves the app limited and named as
            // limited access, and the purchase is consumed.
            Assert.True(App.IsLimited);
            Assert.Equal(AppResources.LimitedAccess, App.PurchasedOptionName);
            Assert.Equal(ConsumptionState.Consumed, purchase.ConsumptionState);
            return Task.CompletedTask;
        });
    
        [Fact]
        public void The_licence_check_fail_page_tries_again_or_ends_the_app() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            // The fail page is reached directly by its route. Try again goes to the lists page,
            // and Exit app short asks the platform loop to quit.
            Assert.StartsWith("== LicensingCheckFailPage", phone.Execute("go //licenseCheckFail"));

            Assert.StartsWith("== ListsPage", phone.Execute("tap Try again"));
            phone.Execute("go //licenseCheckFail");
            phone.Execute("tap Exit app short");
            Assert.True(Platform.Loop.QuitRequested);
            return Task.CompletedTask;
        });
    }
}
