/*
 * Each test starts the app with Phone, sends it commands such as tap, type, tapitem, answer, back
 * and flyout, and asserts on the screen text each command returns. Most begin past the tips
 * through StartPastTips, and CreateList adds a list by name and returns the lists screen. Tests
 * needing several lists record a yearly subscription in the billing stub and send resume so the
 * app leaves its limited mode. Some also check state off the screen: the tips preference,
 * App.IsLimited, the loop's QuitRequested flag and the lists in the database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The jobs as a user does them: the app started by the phone, driven by its typed commands.</summary>
    public class AppTests : IsolatedTest
    {
        private static Phone StartPastTips()
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            return phone;
        }

        /// <summary>
        /// Fills only the name and taps NEXT ACTION; the text after back is the lists page, which
        /// callers search for the new row.
        /// </summary>
        private static string CreateList(Phone phone, string name)
        {
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry " + name);
            phone.Execute("tap NEXT ACTION");
            return phone.Execute("back");
        }

        [Fact]
        public void First_start_shows_the_tips_then_the_lists_and_the_flyout_reaches_each_page() => Run(() =>
        {
            var phone = Phone.Start();
            // Show returns the current screen without sending a command; on a first start that is
            // the tips.
            Assert.StartsWith("== TipsPage", phone.Show());

            Assert.Contains("Nothing in lists", phone.Execute("tap skipButton"));
            var flyout = phone.Execute("flyout");
            foreach (var entry in new[] { "Limited access", "Main storage", "Lists", "Import export configurations", "Import data", "Data sets", "Settings", "About us", "Release notes" })
                Assert.Contains(entry, flyout);

            Assert.StartsWith("== SettingsPage", phone.Execute("tap Settings"));
            phone.Execute("back");
            phone.Execute("flyout");
            // Storages is reached through the Data sets page, not straight from the flyout.
            phone.Execute("tap Data sets");
            Assert.StartsWith("== StoragesPage", phone.Execute("tap Storages"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_flyout_header_switches_the_current_storage() => Run(() =>
        {
            var phone = StartPastTips();
            phone.Execute("flyout");
            phone.Execute("tap Data sets");
            phone.Execute("tap Storages");
            phone.Execute("tap addStorageFab");
            phone.Execute("type nameEntry Back room");
            phone.Execute("back");

            phone.Execute("flyout");
            // Tapping the storage name in the flyout header lists the storages; the one just added
            // is row 1.
            Assert.Contains("storagesCollectionView[1]: B | Back room", phone.Execute("tap Main storage"));
            phone.Execute("tapitem storagesCollectionView 1");
            // Splitting at the Lists entry keeps only the header text above it, so the assert
            // checks the header and not a row further down.
            Assert.Contains("Back room", phone.Execute("flyout").Split("  Lists")[0]);
            return Task.CompletedTask;
        });

        [Fact]
        public void Finishing_the_tips_goes_to_the_lists_and_stops_them_showing() => Run(() =>
        {
            var phone = Phone.Start();
            // The first three taps of nextButton move between cards and stay on the tips; the
            // preference still says to show tips after them.
            for (var card = 0; card < 3; card++)
                Assert.StartsWith("== TipsPage", phone.Execute("tap nextButton"));
            Assert.True(MobileInventory.Helpers.Classes.PreferencesHelpers.GetShouldShowTips());

            // Only the tap that leaves the tips clears the flag read by GetShouldShowTips.
            Assert.StartsWith("== ListsPage", phone.Execute("tap nextButton"));
            Assert.False(MobileInventory.Helpers.Classes.PreferencesHelpers.GetShouldShowTips());
            return Task.CompletedTask;
        });

        [Fact]
        public void Without_a_purchase_the_app_is_limited_to_one_list() => Run(() =>
        {
            var phone = StartPastTips();
            // A fresh start has no purchase, so the app starts limited.
            Assert.True(App.IsLimited);

            Assert.Contains("listsCollectionView[0]: 0 | Count A", CreateList(phone, "Count A"));
            // The second list is refused: the page stays on the lists and an alert names the limit
            // of 1; its BUY LICENSE answer opens the purchase options.
            var screen = phone.Execute("tap addListFab");
            Assert.StartsWith("== ListsPage", screen);
            Assert.Contains("[alert] Limited access: Lists limit reached: 1", screen);
            Assert.StartsWith("== PurchaseOptionsPage", phone.Execute("answer BUY LICENSE"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_store_does_not_complete_a_purchase() => Run(() =>
        {
            var phone = StartPastTips();
            Assert.StartsWith("== PurchaseOptionsPage", phone.Execute("tap BUY LICENSE"));

            // The billing side refuses payment, so an error alert shows and, after OK, the app is
            // still limited.
            Assert.Contains("[alert] Error: Payment not allowed", phone.Execute("tap GET IT"));
            phone.Execute("answer OK");
            Assert.True(App.IsLimited);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_list_is_listed_and_found_by_its_title() => Run(() =>
        {
            var phone = StartPastTips();
            Assert.Contains("Count A", CreateList(phone, "Count A"));

            phone.Execute("tap startSearchButton");
            // The search ignores case and the order and spacing of words: 'a  COUNT' still finds
            // 'Count A', while 'count b' fails because b is not in the title, so every word must
            // match.
            Assert.Contains("Count A", phone.Execute("type searchEntry count"));
            Assert.Contains("Count A", phone.Execute("type searchEntry a  COUNT"));
            Assert.DoesNotContain("Count A", phone.Execute("type searchEntry count b"));
            return Task.CompletedTask;
        });
    
        [Fact]
        public void Back_closes_the_flyout_then_the_search_then_asks_before_leaving() => Run(() =>
        {
            var phone = StartPastTips();
            phone.Execute("flyout");
            // The first back only closes the flyout and stays on the lists.
            Assert.StartsWith("== ListsPage", phone.Execute("back"));
            Assert.Contains("searchEntry", phone.Execute("tap startSearchButton"));
            Assert.DoesNotContain("searchEntry", phone.Execute("back"));

            // With the flyout and search closed, back asks to exit; No leaves QuitRequested false
            // and a later Yes sets it.
            Assert.Contains("[alert] Exit app", phone.Execute("back"));
            phone.Execute("answer No");
            Assert.False(Platform.Loop.QuitRequested);
            phone.Execute("back");
            phone.Execute("answer Yes");
            Assert.True(Platform.Loop.QuitRequested);
            return Task.CompletedTask;
        });
    
        [Fact]
        public void A_list_is_created_with_a_new_user_and_document_and_its_header_edited() => Run(() =>
        {
            var phone = StartPastTips();
            phone.Execute("tap addListFab");
            // A user and a document type are added from within the new list page, then picked from
            // their lists before the name is typed.
            phone.Execute("tap User");
            phone.Execute("tap ADD");
            Assert.Contains("usersCollectionView[0]: A | Ann", phone.Execute("type nameEntry Ann"));
            phone.Execute("tapitem usersCollectionView 0");
            phone.Execute("tap Document");
            phone.Execute("tap ADD");
            phone.Execute("type nameEntry Invoice");
            Assert.Contains("listTypesCollectionView[0]: I | Invoice", phone.Execute("tap SAVE"));
            phone.Execute("tapitem listTypesCollectionView 0");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            // The row shows today's date, the user and the document type picked above.
            Assert.Contains("listsCollectionView[0]: 0 | Count A | " + DateTime.Today.ToString("MM/dd/yyyy") + " • Ann • Invoice", phone.Execute("back"));

            phone.Execute("tap \uf142");
            Assert.Contains("nameEntry: <> 'Count A'", phone.Execute("tap Edit"));
            phone.Execute("type nameEntry Count B");
            Assert.Contains("listsCollectionView[0]: 0 | Count B", phone.Execute("tap SAVE"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_deleted_list_is_hidden_still_counts_to_the_limit_and_is_restored() => Run(() =>
        {
            const string contextMenu = "\uf142";
            var phone = StartPastTips();
            CreateList(phone, "Count A");
            phone.Execute("tap " + contextMenu);
            // Delete asks first; after Yes the list leaves the normal view, yet adding another
            // still hits the one-list limit.
            Assert.Contains("[alert] Delete", phone.Execute("tap Delete"));
            Assert.Contains("Nothing in lists", phone.Execute("answer Yes"));
            Assert.Contains("Lists limit reached", phone.Execute("tap addListFab"));
            phone.Execute("answer CANCEL");

            // Filtering with Yes shows the deleted list; Return restores it, and filtering with No
            // then shows it among the live lists.
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Yes");
            Assert.Contains("listsCollectionView[0]: 0 | Count A", phone.Execute("tap APPLY"));
            phone.Execute("tap " + contextMenu);
            phone.Execute("tap Return");
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap No");
            Assert.Contains("listsCollectionView[0]: 0 | Count A", phone.Execute("tap APPLY"));
            return Task.CompletedTask;
        });
    
        [Fact]
        public void A_deleted_list_is_deleted_forever() => Run(() =>
        {
            const string contextMenu = "\uf142";
            var phone = StartPastTips();
            CreateList(phone, "Count A");
            phone.Execute("tap " + contextMenu);
            phone.Execute("tap Delete");
            phone.Execute("answer Yes");
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Yes");
            phone.Execute("tap APPLY");
            phone.Execute("tap " + contextMenu);
            Assert.Contains("[alert]", phone.Execute("tap Delete forever"));
            phone.Execute("answer Yes");
            // Checked in the database through the lists service, not on screen; .Result waits for
            // the call to finish.
            Assert.Empty((System.Collections.Generic.List<MobileInventory.Models.List>)new MobileInventory.Data.SQLiteServices.SQLiteListsService().GetLists().Result.ResponseObject);
            return Task.CompletedTask;
        });
    
        [Fact]
        public void With_a_licence_several_lists_are_selected_and_deleted_together() => Run(() =>
        {
            var phone = StartPastTips();
            // Reads the yearly product id off the purchase options screen and records it in the
            // billing stub as a purchased subscription; after resume and go //lists the app takes
            // more than one list.
            var yearly = phone.Execute("tap BUY LICENSE").Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(".oneyear"));
            Plugin.InAppBilling.CrossInAppBilling.Current.Purchases.Add((Plugin.InAppBilling.ItemType.Subscription, new Plugin.InAppBilling.InAppBillingPurchase { ProductId = yearly, PurchaseToken = "t", State = Plugin.InAppBilling.PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow }));
            phone.Execute("resume");
            phone.Execute("go //lists");
            CreateList(phone, "Beta");
            CreateList(phone, "Alpha");

            // A long press starts selecting with row 0; tapping row 1 adds it, and the screen
            // shows the count 2 above Selected.
            phone.Execute("longpressitem listsCollectionView 0");
            Assert.Contains("2\nSelected", phone.Execute("tapitem listsCollectionView 1").Replace("\r", ""));
            phone.Execute("tap deleteSelectedButton");
            Assert.Contains("Nothing in lists", phone.Execute("answer Yes"));
            return Task.CompletedTask;
        });

        [Fact]
        public void Lists_are_sorted_by_title_and_filtered_by_type() => Run(() =>
        {
            var phone = StartPastTips();
            var yearly = phone.Execute("tap BUY LICENSE").Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(".oneyear"));
            Plugin.InAppBilling.CrossInAppBilling.Current.Purchases.Add((Plugin.InAppBilling.ItemType.Subscription, new Plugin.InAppBilling.InAppBillingPurchase { ProductId = yearly, PurchaseToken = "t", State = Plugin.InAppBilling.PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow }));
            phone.Execute("resume");
            phone.Execute("go //lists");
            phone.Execute("tap addListFab");
            phone.Execute("tap Add");
            phone.Execute("type nameEntry Alpha");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("back");
            // Alpha was made with the Add option tapped on the new list page, Beta without; before
            // sorting, Beta, made last, is row 0.
            Assert.Contains("listsCollectionView[0]: 0 | Beta", CreateList(phone, "Beta"));

            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Title");
            phone.Execute("tap Ascending");
            // Title ascending puts Alpha before Beta.
            var screen = phone.Execute("tap APPLY");
            Assert.Contains("listsCollectionView[0]: 0 | Alpha", screen);
            Assert.Contains("listsCollectionView[1]: 0 | Beta", screen);

            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap RESET");
            // After RESET, choosing Add in the filter keeps only Alpha, the list made with that
            // option.
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Add");
            screen = phone.Execute("tap APPLY");
            Assert.Contains("listsCollectionView[0]: 0 | Alpha", screen);
            Assert.DoesNotContain("Beta", screen);
            return Task.CompletedTask;
        });
    }
}
