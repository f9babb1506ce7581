/*
 * Calls BillingService and InternetTimeService directly, with no phone screen involved, and checks
 * the responses they build. For billing it checks success flags, the held purchases and the
 * AppResources error messages. For internet time it checks the date read from an HTTP answer, or
 * DateTime.MinValue when nothing answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MobileInventory.Resources;
using MobileInventory.Services;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The services the licence check rests on: the store's answers and the internet time.</summary>
    public class ServiceTests : IsolatedTest
    {
        [Fact]
        public void BillingService_turns_the_store_answers_into_responses() => Run(async () =>
        {
            var billing = new BillingService();
            var none = await billing.GetPurchases(ItemType.Subscription);
            Assert.True(none.IsSuccess);
            Assert.Empty((List<InAppBillingPurchase>)none.ResponseObject);

            // Buying fails with the payment-not-allowed message, and acknowledging a token that no
            // purchase holds gives the not-owned message.
            var purchase = await billing.MakePurchase("oneweek", ItemType.Subscription);
            Assert.False(purchase.IsSuccess);
            Assert.Equal(AppResources.Billing_PaymentNotAllowed, purchase.ErrorMessage);
            Assert.Equal(AppResources.Billing_NotOwned, (await billing.AcknowledgePurchase("unknown")).ErrorMessage);

            // Once CrossInAppBilling.Current holds a purchase, GetPurchases lists it, and
            // AcknowledgePurchase accepts its PurchaseToken rather than its ProductId.
            CrossInAppBilling.Current.Purchases.Add((ItemType.Subscription, new InAppBillingPurchase { ProductId = "oneweek", PurchaseToken = "token" }));
            var held = (List<InAppBillingPurchase>)(await billing.GetPurchases(ItemType.Subscription)).ResponseObject;
            Assert.Equal("oneweek", held.Single().ProductId);
            Assert.True((await billing.AcknowledgePurchase("token")).IsSuccess);
        });

        [Fact]
        public void InternetTimeService_gives_the_servers_date_or_MinValue_without_an_answer() => Run(async () =>
        {
            // Binding to port 0 yields a free port, and stopping the listener leaves nothing on
            // it. The first request through the InternetTimeUrl preference therefore gets no
            // answer, and the service returns MinValue.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Preferences.Set("InternetTimeUrl", $"http://127.0.0.1:{port}/");
            Assert.Equal(DateTime.MinValue, await new InternetTimeService().GetCurrentDateTime());

            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Serves exactly one request, answering with a Date header. The expected value matches
            // the header's time, and DateTime equality compares ticks without looking at Kind.
            _ = Task.Run(async () => { var context = await server.GetContextAsync(); context.Response.Headers["Date"] = "Tue, 01 Dec 2026 10:00:00 GMT"; context.Response.Close(); });
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), await new InternetTimeService().GetCurrentDateTime());
        });
    }
}
