/*
 * Exercises a list's detail page through the simulated phone: batch, camera and single entry, row
 * editing, filters, search and limits. OnNewList creates the list "Count A" and opens the chosen
 * tab. ScanFirstUnknown handles the new-item prompt for the first unknown code and stops it from
 * showing again. Row picks one row's line out of a screen. Each row ends with its counted
 * quantity, so repeated scans are checked by that number rising, and a few tests check the item
 * table directly through SQLiteItemsService.
 */
using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>Counting on a list's detail page, started from the lists tab as the user does.</summary>
    public class ListDetailTests : IsolatedTest
    {
        /// <summary>A new list's detail page, on its batch tab when asked.</summary>
        private static Phone OnNewList(string tab)
        {
            // Passes the first screen, adds a list named Count A, and from its next-action step
            // taps the tab named by the caller.
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap " + tab);
            return phone;
        }

        /// <summary>Scans an unknown code and keeps the new-item options from asking again.</summary>
        private static string ScanFirstUnknown(Phone phone, string code)
        {
            // The first unknown code shows the "Item not found" options. The switch keeps them
            // from showing again, so later unknown codes in the same test are added at once.
            Assert.Contains("Item not found", phone.Execute("scan " + code));
            phone.Execute("toggle doNotShowAgainSwitch");
            return phone.Execute("tap OK");
        }

        /// <summary>
        /// Returns the line for the given row index, or "" when that row is absent, so a missing
        /// row fails Contains and passes Equal("").
        /// </summary>
        private static string Row(string screen, int index) =>
            System.Array.Find(screen.Split('\n'), l => l.StartsWith($"listItemsCollectionView[{index}]:")) ?? "";

        [Fact]
        public void Batch_scans_add_unknown_codes_as_items_and_repeats_to_the_quantity() => Run(() =>
        {
            // Opened a second time: the first opening's view model no longer answers the popup.
            var phone = OnNewList("Batch entry");
            phone.Execute("back");
            phone.Execute("tapitem listsCollectionView 0");
            phone.Execute("tap Batch entry");
            // A new item made from an unknown code shows the code as both name and barcode, with
            // quantity 1.
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 1", Row(ScanFirstUnknown(phone, "4001"), 0));

            // Scanning the same code again raises that row to 2 instead of adding a second row.
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 2", Row(phone.Execute("scan 4001"), 0));
            var screen = phone.Execute("scan 4002");
            // A different code goes in as a new row at index 0.
            Assert.Contains("| 4002 | 4002 • $0.00 • 0 pcs • 0 | 1", Row(screen, 0));
            // The total is the sum of the rows, 2 + 1 = 3. Carriage returns are removed so the
            // check holds with either line ending.
            Assert.Contains("Quantity\n3\n", screen.Replace("\r", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_camera_reads_codes_while_its_tab_is_open() => Run(() =>
        {
            var phone = OnNewList("Camera batch");
            // Show returns the current screen without running a command; the camera tab reports
            // that it is scanning.
            Assert.Contains("(camera scanning)", phone.Show());
            phone.Execute("scan 4001");
            // OK accepts the new-item options for 4001; the don't-ask switch is left alone.
            phone.Execute("tap OK");
            phone.Execute("tap Single entry");
            var screen = phone.Execute("tap Camera batch");
            // After leaving the tab and coming back, exactly one camera marker must remain on the
            // screen.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "\\(camera"));
            // The camera still counts into the same row, which is now 2.
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 2", Row(phone.Execute("scan 4001"), 0));
            return Task.CompletedTask;
        });

        [Fact]
        public void In_limited_mode_a_list_holds_ten_items() => Run(async () =>
        {
            var phone = OnNewList("Camera batch");
            // Codes 5000 to 5009 make ten items, the limit, so 5010 must be refused with the limit
            // alert.
            ScanFirstUnknown(phone, "5000");
            for (var code = 5001; code < 5010; code++)
                phone.Execute("scan " + code);
            var screen = phone.Execute("scan 5010");
            Assert.Contains("listItemsCollectionView[9]:", screen);
            // The echoed command is removed first, so only a row or field showing 5010 could fail
            // this check.
            Assert.DoesNotContain("5010", screen.Replace("scan 5010", ""));
            Assert.Contains("[alert] List limit reached", screen);
            // The item table also holds only ten items, so the refused code was not saved as an
            // item either.
            Assert.Equal(10, (int)(await new MobileInventory.Data.SQLiteServices.SQLiteItemsService().GetItemsCount()).ResponseObject);
        });

        [Fact]
        public void A_cancelled_unknown_code_closes_its_popup_and_is_not_saved_later() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            // Cancel on the new-item popup closes it and returns to the detail page.
            phone.Execute("scan 777");
            Assert.StartsWith("== ListDetailPage", phone.Execute("tap Cancel"));
            phone.Execute("scan 888");
            // OK saves the next unknown code, and the cancelled 777 must not be saved along with
            // it.
            var screen = phone.Execute("tap OK");
            Assert.Contains("| 888 |", Row(screen, 0));
            Assert.DoesNotContain("777", screen.Replace("scan 777", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void An_item_is_picked_from_the_suggestions_or_a_search_in_a_new_page() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            // A word typed twice is still one more condition on the same field.
            Assert.Contains("itemsFromDbCollectionView[0]: 4001", phone.Execute("write batchSearchEntry 40 40"));
            Assert.Contains("itemsFromDbCollectionView[0]: 4001", phone.Execute("write batchSearchEntry 400"));
            // Picking the suggestion adds to the existing row, which is now 2.
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 2", Row(phone.Execute("tapitem itemsFromDbCollectionView 0"), 0));

            // The character-labelled button opens the items page. Picking the row and pressing OK
            // adds one more, seen as 3 after going back.
            phone.Execute("tap \uf35d");
            phone.Execute("tapitem itemsCollectionView 0");
            phone.Execute("tap OK");
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 3", Row(phone.Execute("back"), 0));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_selected_row_opens_its_full_edit_page() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            // A long press selects the row, and the character-labelled control then opens the full
            // add page filled with that row's item.
            phone.Execute("longpressitem listItemsCollectionView 0");
            var screen = phone.Execute("tap \uf044");
            Assert.StartsWith("== ListItemAddPage", screen);
            Assert.Contains("barcodeEntry: <> '4001'", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void The_list_is_renamed_from_its_detail_page() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            // The page title carries the list name and follows the edit.
            Assert.StartsWith("== ListDetailPage: Count A", phone.Show());
            phone.Execute("tap moreOptionsButton");
            phone.Execute("tap Edit list");
            phone.Execute("type nameEntry Count B");
            Assert.StartsWith("== ListDetailPage: Count B", phone.Execute("tap SAVE"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_rows_quantity_is_changed_from_its_popup() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            // Tapping the row opens its quantity popup at 1. Typing 7 replaces the quantity rather
            // than adding to it.
            Assert.Contains("quantityEntry: 1", phone.Execute("tapitem listItemsCollectionView 0"));
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 7", Row(phone.Execute("type quantityEntry 7"), 0));
            return Task.CompletedTask;
        });

        [Fact]
        public void Selected_rows_are_deleted_and_the_list_is_filled_with_all_items() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            phone.Execute("scan 4002");
            // Selecting row 0, the newest row, deletes 4002 and keeps 4001.
            phone.Execute("longpressitem listItemsCollectionView 0");
            Assert.Contains("[alert] Delete", phone.Execute("tap deleteSelectedButton"));
            var screen = phone.Execute("answer Yes");
            Assert.DoesNotContain("| 4002 |", screen);
            Assert.Contains("| 4001", Row(screen, 0));

            phone.Execute("tap moreOptionsButton");
            // Fill with all items asks twice. After Yes then No, the missing 4002 comes back with
            // quantity 0 at index 0, and 4001 keeps its 1 at index 1.
            phone.Execute("tap Fill with all items");
            phone.Execute("answer Yes");
            screen = phone.Execute("answer No");
            Assert.Contains("| 4002 | 4002 • $0.00 • 0 pcs • 0 | 0", Row(screen, 0));
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 1", Row(screen, 1));
            return Task.CompletedTask;
        });
    
        [Fact]
        public void Counting_on_a_list_that_adds_to_stock_raises_the_items_stock() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            // Add picks the kind of list that adds to stock; it is chosen before the list is
            // named.
            phone.Execute("tap Add");
            phone.Execute("type nameEntry Delivery");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Batch entry");
            ScanFirstUnknown(phone, "4001");
            // Three scans in all count 4001 three times on this list.
            phone.Execute("scan 4001");
            phone.Execute("scan 4001");
            phone.Execute("back");

            // The counted 3 is added to the item's stock, which was 0, so the items tab shows 3
            // pcs.
            Assert.Contains("itemsCollectionView[0]: 4001 | 4001 • $0.00 • 3 pcs • 0", phone.Execute("tap Items"));
            return Task.CompletedTask;
        });
    
        [Fact]
        public void An_item_found_by_part_of_its_code_is_added_with_its_quantity_summed() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            phone.Execute("tap Single entry");
            phone.Execute("tap addListItemFab");

            // Typing part of the code into the search fills the form with the matching item.
            Assert.Contains("barcodeEntry: <> '4001'", phone.Execute("type searchEntry 400"));
            // Entering 5 saves and returns to the list, where the row adds it to the existing 1,
            // giving 6.
            var screen = phone.Execute("type quantityEntry 5");
            Assert.StartsWith("== ListDetailPage", screen);
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 6", Row(screen, 0));
            return Task.CompletedTask;
        });

        [Fact]
        public void An_unknown_code_kept_out_of_the_items_is_counted_on_the_list_alone() => Run(async () =>
        {
            var phone = OnNewList("Batch entry");
            phone.Execute("scan 4001");
            // With addToItemsSwitch toggled before OK, the row is counted at 1 but no item is
            // stored, so the item count stays 0.
            phone.Execute("toggle addToItemsSwitch");
            Assert.Matches(@"\| 4001 \| 4001 • [^|]* \| 1 \|", Row(phone.Execute("tap OK"), 0));
            Assert.Equal(0, (int)(await new MobileInventory.Data.SQLiteServices.SQLiteItemsService().GetItemsCount()).ResponseObject);
        });

        [Fact]
        public void A_scan_on_the_add_page_fills_the_item() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            phone.Execute("tap Single entry");
            phone.Execute("tap addListItemFab");

            // A scan on the add page fills the name from the code and sets a starting quantity of
            // 1.
            var screen = phone.Execute("scan 4001");
            Assert.Contains("nameEntry: <> '4001'", screen);
            Assert.Contains("quantityEntry: <> '1'", screen);
            return Task.CompletedTask;
        });
    
        [Fact]
        public void The_lists_rows_are_searched_with_the_totals_kept() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            phone.Execute("scan 4002");
            // The search narrows the rows to 4002 alone, while the quantity total stays at 2 and
            // still counts the hidden row.
            phone.Execute("tap searchButton");
            var screen = phone.Execute("type searchEntry 4002");
            Assert.Contains("| 4002 |", Row(screen, 0));
            Assert.Equal("", Row(screen, 1));
            Assert.Contains("Quantity\n2\n", screen.Replace("\r", ""));
            return Task.CompletedTask;
        });
    
        [Fact]
        public void The_calculator_gives_the_quantity_of_its_formula() => Run(() =>
        {
            var phone = OnNewList("Single entry");
            phone.Execute("tap addListItemFab");
            phone.Execute("tap \uf1ec");
            // The keys .05 + 1 make 0.05 + 1, which = turns into 1.05 in quantityEntry.
            foreach (var key in new[] { ".", "0", "5", "+", "1" })
                phone.Execute("tap " + key);
            Assert.Contains("quantityEntry: <> '1.05'", phone.Execute("tap ="));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_quantity_over_the_maximum_asks_first() => Run(() =>
        {
            var phone = OnNewList("Batch entry");
            ScanFirstUnknown(phone, "4001");
            phone.Execute("tap Single entry");
            phone.Execute("tap addListItemFab");
            phone.Execute("type searchEntry 400");

            // A quantity of 10000000 asks for confirmation, and No stays on the add page. A
            // smaller 5 is then saved and added to the existing 1, giving 6.
            Assert.Contains("[alert] Warning", phone.Execute("type quantityEntry 10000000"));
            Assert.StartsWith("== ListItemAddPage", phone.Execute("answer No"));
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 6", Row(phone.Execute("type quantityEntry 5"), 0));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_filters_show_the_items_of_a_chosen_category_or_tag() => Run(async () =>
        {
            var phone = Phone.Start();
            // The category, the tag and the items are inserted before the first screen is passed.
            // Milk refers to category id 1, and Bread carries the tag by name.
            await new MobileInventory.Data.SQLiteServices.SQLiteCategoriesService().InsertCategory(new MobileInventory.Models.Category { Name = "Dairy" });
            await new MobileInventory.Data.SQLiteServices.SQLiteTagsService().InsertTag(new MobileInventory.Models.Tag { Name = "Fresh" });
            var items = new MobileInventory.Data.SQLiteServices.SQLiteItemsService();
            await items.InsertItem(new MobileInventory.Models.Item { Barcode = "4001", Name = "Milk", CategoryId = 1, StorageId = 1 });
            await items.InsertItem(new MobileInventory.Models.Item { Barcode = "4002", Name = "Bread", Tags = "Fresh", StorageId = 1 });
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Batch entry");
            phone.Execute("scan 4001");
            phone.Execute("scan 4002");

            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Categories");
            phone.Execute("tapitem categoriesCollectionView 0");
            // Each filter leaves only its own item, and RESET clears one filter before the next is
            // applied.
            var screen = phone.Execute("tap APPLY");
            Assert.Contains("| Milk |", Row(screen, 0));
            Assert.DoesNotContain("listItemsCollectionView[1]", screen);

            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap RESET");
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Tags");
            phone.Execute("tapitem tagsCollectionView 0");
            screen = phone.Execute("tap APPLY");
            Assert.Contains("| Bread |", Row(screen, 0));
            Assert.DoesNotContain("listItemsCollectionView[1]", screen);

            // An item moved to another category after it was counted is still one row.
            await new MobileInventory.Data.SQLiteServices.SQLiteCategoriesService().InsertCategory(new MobileInventory.Models.Category { Name = "Food" });
            // Milk's row is rewritten with category id 2, the category just inserted.
            await items.UpdateItem(new MobileInventory.Models.Item { ItemId = 1, Barcode = "4001", Name = "Milk", CategoryId = 2, StorageId = 1 });
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap RESET");
            // The filter is reset and the list reopened from the lists tab, so its rows are loaded
            // again after the change.
            phone.Execute("back");
            screen = phone.Execute("tapitem listsCollectionView 0");
            Assert.Contains("| Bread |", Row(screen, 0));
            Assert.Contains("| Milk |", Row(screen, 1));
            Assert.DoesNotContain("listItemsCollectionView[2]", screen);
        });
    }
}
