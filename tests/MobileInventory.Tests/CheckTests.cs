/*
 * Each test adds the item Milk with code 111 from the Items tab, opens Check items and sends codes
 * with the phone's scan command, then reads the screen text the phone returns. They cover showing
 * a found item, the alert for an unknown code, editing and deleting from the check page's menu,
 * and a field hidden in the custom layout settings.
 */
using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>Checking an item on the check tab.</summary>
    public class CheckTests : IsolatedTest
    {
        private const string ContextMenu = "\uf141";

        /// <summary>The app with the item Milk (111) in its catalogue.</summary>
        private static Phone WithMilk()
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("tap Items");
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry 111");
            phone.Execute("type nameEntry Milk");
            phone.Execute("tap SAVE");
            return phone;
        }

        [Fact]
        public void A_scanned_code_shows_its_item_and_an_unknown_one_says_not_found() => Run(() =>
        {
            var phone = WithMilk();
            phone.Execute("tap Check items");
            var screen = phone.Execute("scan 111");
            // \r is removed so the line ends match on any platform; a price never entered shows as
            // 0.
            Assert.Contains("Milk\n", screen.Replace("\r", ""));
            Assert.Contains("Price\n0\n", screen.Replace("\r", ""));

            Assert.Contains("[alert] Item not found", phone.Execute("scan 999"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_checked_item_is_edited_and_deleted_from_its_menu() => Run(() =>
        {
            var phone = WithMilk();
            phone.Execute("tap Check items");
            phone.Execute("scan 111");
            phone.Execute("tap " + ContextMenu);
            phone.Execute("tap Edit");
            phone.Execute("type nameEntry Milk 2");
            Assert.Contains("Milk 2", phone.Execute("tap SAVE"));

            phone.Execute("tap " + ContextMenu);
            Assert.Contains("[alert] Delete", phone.Execute("tap Delete"));
            Assert.DoesNotContain("Milk", phone.Execute("answer Yes"));
            // The item is also gone from the Items tab, so Delete removes it from the catalogue
            // and not only from the check.
            Assert.DoesNotContain("itemsCollectionView[0]", phone.Execute("tap Items"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_field_hidden_in_the_layout_settings_is_left_off_the_check() => Run(() =>
        {
            var phone = WithMilk();
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Custom layouts");
            phone.Execute("tap Check items");
            // Row 2 is Price; tapping it marks it off, then SAVE and two backs return to the tabs.
            Assert.Contains("examineItemsFieldsListView[2]: Price | (off)", phone.Execute("tapitem examineItemsFieldsListView 2"));
            phone.Execute("tap SAVE");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap Check items");
            var screen = phone.Execute("scan 111");
            Assert.Contains("Stock", screen);
            Assert.DoesNotContain("Price", screen);
            return Task.CompletedTask;
        });
    }
}
