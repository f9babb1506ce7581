/*
 * Changes one setting through the app's Settings pages and then runs the job that reads it. The
 * jobs are scanning into a list, exporting a list to CSV, searching items, opening a new list and
 * showing the item form. WithSetting starts the app, flips one switch and backs out of the
 * setting's page and Settings. CountOnce then gives a test a new list with 4001 counted once and
 * the first scan's dialog dismissed. A list row ends with its quantity, so | 4001 | 4001 • $0.00 •
 * 0 pcs • 0 | 2 is 4001 counted twice. Some results are read back through the SQLite services or
 * from the exported file in App.FilesDirectory.
 */
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>Settings pages, each seen in the job that reads it.</summary>
    public class SettingsTests : IsolatedTest
    {
        /// <summary>Changes a setting from the flyout's Settings and comes back to the lists.</summary>
        private static Phone WithSetting(string page, string toggle)
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap " + page);
            // Each setting is changed by a single toggle, so a test sees its switch flipped from
            // the app's starting state.
            phone.Execute("toggle " + toggle);
            phone.Execute("back");
            phone.Execute("back");
            return phone;
        }

        /// <summary>A new list on its batch tab with 4001 counted once.</summary>
        private static void CountOnce(Phone phone)
        {
            // NewListOnBatchTab leaves the batch entry open, so the scan lands in the list. The
            // first scan brings up a dialog that is closed with doNotShowAgainSwitch on, so later
            // scans in the same test need no such step.
            NewListOnBatchTab(phone);
            phone.Execute("scan 4001");
            phone.Execute("toggle doNotShowAgainSwitch");
            phone.Execute("tap OK");
        }

        [Fact]
        public void Trimming_leading_zeros_finds_the_item_of_a_padded_scan() => Run(() =>
        {
            var phone = WithSetting("Scan settings", "trimLeadingZeros");
            CountOnce(phone);
            // With trimming on, 0004001 is cut to 4001 and counted into the existing row, whose
            // quantity goes from 1 to 2.
            var screen = phone.Execute("scan 0004001");
            Assert.Contains("| 4001 | 4001 • $0.00 • 0 pcs • 0 | 2", screen);
            // The command's echo is removed first, so the padded code could only match a list row.
            Assert.DoesNotContain("0004001 |", screen.Replace("> scan", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void Without_summing_a_repeated_scan_gets_its_own_row() => Run(() =>
        {
            var phone = WithSetting("List", "sumExistingListItemQuantity");
            CountOnce(phone);
            // With summing off, the repeat scan adds row 1 instead of raising row 0. The test
            // expects the screen's Quantity field to read 2.
            var screen = phone.Execute("scan 4001");
            Assert.Contains("listItemsCollectionView[1]:", screen);
            Assert.Contains("Quantity\n2\n", screen.Replace("\r", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void Export_sums_the_rows_that_a_repeated_scan_gave_without_summing() => Run(async () =>
        {
            var phone = WithSetting("List", "sumExistingListItemQuantity");
            // A default CSV export that maps Barcode to Code and Quantity to Qty, with one record
            // per line.
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true, ConfigurationSpecific = new ConfigurationCsv { Fields = new() { "Barcode", "Quantity" }, ConnectedFields = new() { "Code", "Qty" }, RecordDelimiter = "\n" } });
            CountOnce(phone);
            phone.Execute("scan 4001");
            phone.Execute("back");
            ExportFirstList(phone);
            // The two rows of 4001, each holding 1, come out as the single record 4001,2 with no
            // header line. Single also requires exactly one file named after the configuration.
            Assert.Equal("4001,2\n", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(App.FilesDirectory, "Out_*.csv").Single()));
        });

        [Fact]
        public void Deleting_on_export_removes_the_exported_list() => Run(async () =>
        {
            var phone = WithSetting("Export", "deleteListOnExport");
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true, ConfigurationSpecific = new ConfigurationCsv { Fields = new() { "Barcode" }, ConnectedFields = new() { "Code" } } });
            CountOnce(phone);
            phone.Execute("back");
            // After export the lists page is empty, yet GetLists still returns the list with
            // IsDeleted set, so deleting on export marks the list rather than removing its row.
            Assert.Contains("Nothing in lists", ExportFirstList(phone));
            Assert.True(((System.Collections.Generic.List<List>)(await new SQLiteListsService().GetLists()).ResponseObject).Single().IsDeleted);
        });
    
        [Fact]
        public void With_gtin14_handling_a_case_code_finds_its_ean13_item() => Run(() =>
        {
            var phone = WithSetting("Scan settings", "handleGtin14BarcodesSwitch");
            NewListOnBatchTab(phone);
            // 4006381333931 is counted once as an EAN-13.
            phone.Execute("scan 4006381333931");
            phone.Execute("toggle doNotShowAgainSwitch");
            phone.Execute("tap OK");

            // 14006381333938 is a GTIN-14 made of indicator 1, the same first twelve digits
            // 400638133393 and its own check digit 8. With the handling on, it raises the EAN-13
            // row to 2 and adds no second row.
            var screen = phone.Execute("scan 14006381333938");
            Assert.Contains("| 4006381333931 | 4006381333931 • $0.00 • 0 pcs • 0 | 2", screen);
            Assert.DoesNotContain("listItemsCollectionView[1]", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void The_device_id_is_kept_over_a_sleep_and_exported_with_each_row() => Run(async () =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap System");
            phone.Execute("tap Device id");
            // The id is typed into the dialog that its setting opens, and the System page shows it
            // at once.
            Assert.Contains("Phone-7", phone.Execute("answer Phone-7"));
            phone.Execute("back");
            phone.Execute("back");
            // The id has to survive sleep and resume; the export below writes it as the first
            // field of the row.
            phone.Execute("sleep");
            phone.Execute("resume");
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true, ConfigurationSpecific = new ConfigurationCsv { Fields = new() { "DeviceId", "Barcode" }, ConnectedFields = new() { "Device", "Code" }, RecordDelimiter = "\n" } });
            CountOnce(phone);
            phone.Execute("back");
            ExportFirstList(phone);
            Assert.Equal("Phone-7,4001\n", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(App.FilesDirectory, "Out_*.csv").Single()));
        });

        [Fact]
        public void The_number_of_results_takes_only_a_number_and_caps_a_search() => Run(async () =>
        {
            var phone = Phone.Start();
            // Three items share the word Milk, so an uncapped search would list three rows.
            foreach (var code in new[] { "4001", "4002", "4003" })
                await new SQLiteItemsService().InsertItem(new Item { Barcode = code, Name = "Milk " + code, StorageId = 1 });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            var before = phone.Execute("tap Search settings");
            phone.Execute("tap Show specific number of results on search");
            // A non-number answer is refused, and the page text is the same as before the dialog.
            Assert.Equal(before, phone.Execute("answer many"));
            phone.Execute("tap Show specific number of results on search");
            phone.Execute("answer 2");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap Check items");
            var screen = phone.Execute("write searchEntry milk");
            Assert.Contains("itemsFromDbCollectionView[1]", screen);
            // With a cap of 2, rows 0 and 1 of the three matches show and there is no row 2.
            Assert.DoesNotContain("itemsFromDbCollectionView[2]", screen);
        });

        [Fact]
        public void A_new_list_opens_on_the_tab_chosen_in_the_list_settings() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap List");
            phone.Execute("tap Focused tab on list detail");
            // Row 1 of the tab picker is Batch entry. A new list then opens on that tab after NEXT
            // ACTION, which shows batchSearchEntry.
            Assert.Contains("Focused tab on list detail\nBatch entry", phone.Execute("tapitem tabsCollectionView 1").Replace("\r", ""));
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap addListFab");
            Assert.Contains("batchSearchEntry:", phone.Execute("tap NEXT ACTION"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_batch_tab_opens_in_the_default_input_method() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Search settings");
            phone.Execute("tap Default input method");
            phone.Execute("tap Scanner");
            phone.Execute("back");
            phone.Execute("back");
            NewListOnBatchTab(phone);
            // With Scanner as the default input method, the batch search entry shows its scan
            // placeholder.
            Assert.Contains("batchSearchEntry: <Batch scan item>", phone.Show());
            return Task.CompletedTask;
        });

        [Fact]
        public void A_field_switched_off_in_the_item_settings_leaves_the_item_form() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Item");
            phone.Execute("tap Items custom layout");
            // Tapping row 2 (Code) in the custom layout marks it off.
            Assert.Contains("itemFieldsListView[2]: Code | (off)", phone.Execute("tapitem itemFieldsListView 2"));
            phone.Execute("tap SAVE");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap Items");
            var screen = phone.Execute("tap addItemFab");
            Assert.Contains("nameEntry:", screen);
            // The match starts at a line break, so barcodeEntry: doesn't count as codeEntry:.
            Assert.DoesNotContain("\ncodeEntry:", screen.Replace("\r", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void On_a_zebra_the_datawedge_page_is_offered_and_its_scans_reach_the_list() => Run(() =>
        {
            // The variable is set before Phone.Start, so the app sees a Zebra manufacturer from
            // launch.
            System.Environment.SetEnvironmentVariable("DEVICE_MANUFACTURER", "Zebra");
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Scan settings");
            // On a Zebra the DataWedge page is offered, with useDataWedge already on.
            Assert.Contains("useDataWedge: (on)", phone.Execute("tap Zebra data wedge integration"));
            phone.Execute("toggle removeGs1Separators");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap addListFab");
            phone.Execute("tap NEXT ACTION");
            // Through DataWedge the batch entry shows the Waiting for scan placeholder.
            Assert.Contains("batchSearchEntry: <Waiting for scan>", phone.Execute("tap Batch entry"));
            Assert.Contains("itemNameLabel: 4001", phone.Execute("scan 40\u001d01"));
            return Task.CompletedTask;
        });

        [Fact]
        public void Without_the_nonexistent_item_options_an_unknown_scan_is_counted_without_asking_or_saving_the_item() => Run(async () =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Search settings");
            phone.Execute("tap Nonexistent item options");
            phone.Execute("toggle showSaveItemOptionsSwitch");
            phone.Execute("toggle addNewItemToItemsSwitch");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("back");
            NewListOnBatchTab(phone);
            var screen = phone.Execute("scan 4001");
            // The screen text begins with the command's echo, so the check starts at the first
            // page header ==. The unknown scan stays on ListDetailPage, with no prompt screen in
            // between.
            Assert.StartsWith("== ListDetailPage", screen.Substring(screen.IndexOf("==")));
            // The scan is counted with quantity 1, and GetItemsCount staying at 0 shows the
            // unknown item was not added to items.
            Assert.Matches(@"\| 4001 \| 4001 • [^|]* \| 1 \|", screen);
            Assert.Equal(0, (int)(await new SQLiteItemsService().GetItemsCount()).ResponseObject);
        });

        [Fact]
        public void A_field_left_out_of_the_keyboard_search_finds_nothing() => Run(async () =>
        {
            var phone = Phone.Start();
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "111", Name = "Milk", StorageId = 1 });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Search settings");
            phone.Execute("tap Keyboard search by fields");
            phone.Execute("tap Name");
            // Tapping Name removes it from the search fields, leaving Barcode, Code.
            Assert.Contains("Keyboard search by fields\nBarcode, Code", phone.Execute("tap SAVE").Replace("\r", ""));
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap Check items");
            // Searching milk finds nothing even though Milk exists, while 111 still finds it by
            // barcode.
            Assert.DoesNotContain("itemsFromDbCollectionView[0]", phone.Execute("write searchEntry milk"));
            Assert.Contains("itemsFromDbCollectionView[0]", phone.Execute("write searchEntry 111"));
        });

        [Fact]
        public void With_the_wildcard_a_scan_finds_the_item_whose_barcode_pattern_it_fits() => Run(async () =>
        {
            var phone = WithSetting("Search settings", "useWildcardCharacterBarcodeSwitch");
            // The stored barcode holds the % wildcard, and the scan 4007 is expected to fit its
            // 400 prefix.
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "400%", Name = "Loose", StorageId = 1 });
            phone.Execute("tap Check items");
            Assert.Contains("Loose", phone.Execute("scan 4007"));
        });

        [Fact]
        public void Without_closing_on_save_the_add_page_stays_for_the_next_item() => Run(async () =>
        {
            var phone = WithSetting("List", "closeListItemAddOnSaveSwitch");
            CountOnce(phone);
            phone.Execute("tap Single entry");
            phone.Execute("tap addListItemFab");
            phone.Execute("type searchEntry 4001");
            // Saving with quantity 5 keeps ListItemAddPage open for the next item instead of
            // returning to the list.
            Assert.StartsWith("== ListItemAddPage", phone.Execute("type quantityEntry 5"));
            // A typed entry after a picked item is its own row, not the picked item's.
            phone.Execute("type nameEntry Nuts");
            phone.Execute("type quantityEntry 2");
            // List 1 is the only list in this test, the one CountOnce made.
            var items = (System.Collections.Generic.List<ListItem>)(await new SQLiteListsService().GetListItems(1)).ResponseObject;
            // 4001 ends at 6: 1 from CountOnce plus the 5 just added to the same row.
            Assert.Equal(6, items.Single(i => i.ItemBarcode == "4001").Quantity);
            // Nuts has its own row with 2 and did not join the row of 4001.
            Assert.Equal(2, items.Single(i => i.ItemName == "Nuts").Quantity);
        });
    }
}
