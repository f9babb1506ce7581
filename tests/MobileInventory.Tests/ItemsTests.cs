/*
 * Drives the items tab of the app through text commands sent to a simulated phone, and reads back
 * the screen text that each command returns. Each test starts a new phone inside Run. OnItems and
 * AddItem cover the shared path: past the first screen onto the items tab, then an item saved
 * through the form. Assertions match rendered row text such as "Milk | 111 • $0.00 • 0 pcs • 0".
 * Some tests also check the result directly through the SQLite services, and those pass an async
 * lambda to Run; the others return a completed task.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The item catalogue on the items tab, as the user works it.</summary>
    public class ItemsTests : IsolatedTest
    {
        /// <summary>
        /// Starts the app, passes its first screen with skipButton and opens the items tab, which
        /// is where most tests here begin.
        /// </summary>
        private static Phone OnItems()
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("tap Items");
            return phone;
        }

        /// <summary>
        /// Fills the new-item form with only a barcode and a name, then saves it. Returns the
        /// screen shown after SAVE, which is the items list when the save succeeds, so callers can
        /// assert on the new row.
        /// </summary>
        private static string AddItem(Phone phone, string barcode, string name)
        {
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry " + barcode);
            phone.Execute("type nameEntry " + name);
            return phone.Execute("tap SAVE");
        }

        [Fact]
        public void Added_items_are_listed_and_found_by_name_or_barcode() => Run(() =>
        {
            var phone = OnItems();
            phone.Execute("tap addItemFab");
            // Saving an empty form raises the required-field alert. It is dismissed with OK, and
            // back leaves the form before real items are added.
            Assert.Contains("[alert] Error: Required", phone.Execute("tap SAVE"));
            phone.Execute("answer OK");
            phone.Execute("back");
            AddItem(phone, "111", "Milk");
            // Bread, the later item, takes index 0 and pushes Milk to index 1. An item saved with
            // only a barcode and name shows zero price and stock and the pcs unit.
            Assert.Contains("itemsCollectionView[1]: Milk | 111 • $0.00 • 0 pcs • 0", AddItem(phone, "222", "Bread"));

            phone.Execute("tap startSearchButton");
            // The search matches part of the name without regard to case, so "mil" finds Milk and
            // hides Bread.
            var screen = phone.Execute("type searchEntry mil");
            Assert.Contains("itemsCollectionView[0]: Milk", screen);
            Assert.DoesNotContain("Bread", screen);
            // The same entry also matches barcodes, so "222" finds Bread alone.
            screen = phone.Execute("type searchEntry 222");
            Assert.Contains("itemsCollectionView[0]: Bread", screen);
            Assert.DoesNotContain("Milk", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void An_item_is_edited_then_deleted() => Run(() =>
        {
            var phone = OnItems();
            AddItem(phone, "111", "Milk");
            // Tapping a row opens its form with the saved name already in nameEntry.
            Assert.Contains("nameEntry: <> 'Milk'", phone.Execute("tapitem itemsCollectionView 0"));
            phone.Execute("type nameEntry Milk 1L");
            // After the edit is saved, the row at index 0 shows the new name and keeps its
            // barcode.
            Assert.Contains("itemsCollectionView[0]: Milk 1L | 111", phone.Execute("tap SAVE"));

            // A long press selects the row, and deleteSelectedButton then deletes the selection.
            // The delete asks first, and only Yes removes the row.
            phone.Execute("longpressitem itemsCollectionView 0");
            Assert.Contains("[alert] Delete", phone.Execute("tap deleteSelectedButton"));
            Assert.DoesNotContain("itemsCollectionView[0]", phone.Execute("answer Yes"));
            return Task.CompletedTask;
        });

        [Fact]
        public void An_items_row_menu_edits_and_deletes_it() => Run(() =>
        {
            var phone = OnItems();
            AddItem(phone, "111", "Milk");
            // The character-labelled control inside row 0 opens a menu titled with that item's
            // name. Its Edit and Delete entries act on that item.
            Assert.Contains("itemTitle: Milk", phone.Execute("tapin itemsCollectionView 0 \uf142"));
            Assert.Contains("nameEntry: <> 'Milk'", phone.Execute("tap Edit"));
            phone.Execute("back");
            phone.Execute("tapin itemsCollectionView 0 \uf142");
            phone.Execute("tap Delete");
            Assert.DoesNotContain("itemsCollectionView[0]", phone.Execute("answer Yes"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_items_card_layout_sets_the_fields_of_item_and_list_rows() => Run(() =>
        {
            var phone = OnItems();
            AddItem(phone, "111", "Milk");
            // The custom card layout is set in Settings, reached through the flyout. Tapping
            // entries 0 and 2 of the field list changes which fields the card shows.
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Item");
            phone.Execute("tap Items card custom layout");
            phone.Execute("tapitem itemsCardFieldsListView 0");
            phone.Execute("tapitem itemsCardFieldsListView 2");
            phone.Execute("tap SAVE");
            phone.Execute("back");
            phone.Execute("back");
            // Back on the items tab, the row no longer shows the barcode or price: only the name
            // and the stock figures remain.
            Assert.Contains("itemsCollectionView[0]: Milk | 0 pcs • 0 | ", phone.Execute("tap Items"));
            phone.Execute("tap Lists");
            // List rows use the same layout. Scanning the item's barcode on a new list shows the
            // same fields, followed by a quantity of 1.
            NewListOnBatchTab(phone);
            Assert.Contains("| Milk | 0 pcs • 0 | 1 |", phone.Execute("scan 111"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_custom_field_added_from_the_item_form_shows_there_and_takes_a_scan() => Run(async () =>
        {
            var phone = OnItems();
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry 111");
            phone.Execute("type nameEntry Drill");
            // ADD CUSTOM FIELD opens a field form in which nameEntry names the field. The toggle
            // marks the field scannable, so a scan can fill its value.
            phone.Execute("tap ADD CUSTOM FIELD");
            phone.Execute("type nameEntry Serial");
            phone.Execute("toggle isScannableSwitch");
            // Saving returns to the item form, which now lists the Serial field.
            Assert.Contains("Serial", phone.Execute("tap SAVE"));
            phone.Execute("tap \uf030#3");
            phone.Execute("scan SN-1");
            phone.Execute("tap SAVE");
            // The value is read straight from the database: first the item by its barcode, then
            // its custom field 1, which must hold the scanned text.
            var item = (MobileInventory.Models.Item)(await new MobileInventory.Data.SQLiteServices.SQLiteItemsService().GetItem("111")).ResponseObject;
            Assert.Equal("SN-1", ((MobileInventory.Models.ItemCustomField)(await new MobileInventory.Data.SQLiteServices.SQLiteCustomFieldsService().GetItemCustomField(item.ItemId, 1)).ResponseObject).Value);
        });

        [Fact]
        public void The_catalogue_is_exported_to_a_shared_csv_file() => Run(() =>
        {
            var phone = OnItems();
            AddItem(phone, "111", "Milk");
            phone.Execute("tap moreOptionsButton");
            phone.Execute("tap Export items");
            // No export file exists before the question is answered, so the file is only written
            // after Yes.
            var file = Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, "Items_*.csv");
            Assert.Empty(file);
            phone.Execute("answer Yes");

            // Exactly one matching file must exist after Yes; Single throws if there are none or
            // several.
            var lines = File.ReadAllLines(Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, "Items_*.csv").Single());
            // The header lists the columns in this order. The item's line starts with the barcode,
            // the name, an empty code, a price and stock of 0, and the unit.
            Assert.Equal("Barcode,Name,Code,Price,Stock,MeasurementUnit,Category,Tags,Note,PredefinedQuantity", lines[0]);
            Assert.StartsWith("111,Milk,,0,0,pcs", lines[1]);
            return Task.CompletedTask;
        });

        [Fact]
        public void In_limited_mode_the_eleventh_item_is_refused() => Run(() =>
        {
            var phone = OnItems();
            // Ten items, with barcodes 100 to 109, fill the limit.
            for (var i = 0; i < 10; i++)
                AddItem(phone, "10" + i, "Item " + i);
            // Asking for an eleventh form shows the limited-access alert instead, while row 9 on
            // the same screen confirms that all ten items were kept.
            var screen = phone.Execute("tap addItemFab");
            Assert.Contains("[alert] Limited access", screen);
            Assert.Contains("itemsCollectionView[9]:", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_picked_photo_is_saved_through_the_editor_with_the_item_and_removed_again() => Run(async () =>
        {
            var phone = OnItems();
            // The bytes are written to milk.png in the app data folder, so the file command can
            // hand that path to the picker.
            var photo = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "milk.png");
            var png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            File.WriteAllBytes(photo, png);
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry 111");
            phone.Execute("type nameEntry Milk");
            phone.Execute("file " + photo);
            // ADD IMAGE opens the image editor. The editor's Save returns to the form, which then
            // offers REMOVE IMAGE.
            Assert.StartsWith("== ImageEditorPage", phone.Execute("tap ADD IMAGE"));
            Assert.Contains("[REMOVE IMAGE]", phone.Execute("tap Save"));
            phone.Execute("tap SAVE");

            var item = (Models.Item)(await new Data.SQLiteServices.SQLiteItemsService().GetItem("111")).ResponseObject;
            // The file at the item's stored path must hold exactly the picked bytes.
            Assert.Equal(png, File.ReadAllBytes(item.ImagePath));

            phone.Execute("tapitem itemsCollectionView 0");
            // REMOVE IMAGE followed by SAVE clears the stored path, leaving it null or empty.
            phone.Execute("tap REMOVE IMAGE");
            phone.Execute("tap SAVE");
            item = (Models.Item)(await new Data.SQLiteServices.SQLiteItemsService().GetItem("111")).ResponseObject;
            Assert.True(string.IsNullOrEmpty(item.ImagePath));
        });

        [Fact]
        public void The_category_filter_shows_its_items_and_delete_all_empties_the_storage() => Run(async () =>
        {
            var phone = Phone.Start();
            // The rows are inserted through the services before the first screen is passed, so the
            // items tab loads them. Milk gets category id 1 and Bread has none.
            await new Data.SQLiteServices.SQLiteCategoriesService().InsertCategory(new Models.Category { Name = "Dairy" });
            await new Data.SQLiteServices.SQLiteItemsService().InsertItem(new Models.Item { Barcode = "111", Name = "Milk", CategoryId = 1, StorageId = 1 });
            await new Data.SQLiteServices.SQLiteItemsService().InsertItem(new Models.Item { Barcode = "222", Name = "Bread", StorageId = 1 });
            phone.Execute("tap skipButton");
            phone.Execute("tap Items");
            // Filtering by the only category leaves Milk alone on the screen.
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Categories");
            phone.Execute("tapitem categoriesCollectionView 0");
            var screen = phone.Execute("tap APPLY");
            Assert.Contains("itemsCollectionView[0]: Milk", screen);
            Assert.DoesNotContain("Bread", screen);

            // With a row selected, the options control offers Delete all. It asks once, and Yes
            // empties both the screen, which then shows the empty message, and the item table,
            // whose count drops to 0.
            phone.Execute("longpressitem itemsCollectionView 0");
            phone.Execute("tap \uf142");
            Assert.Contains("[alert] Delete: Delete all items", phone.Execute("tap Delete all"));
            Assert.Contains("Nothing in items", phone.Execute("answer Yes"));
            Assert.Equal(0, (int)(await new Data.SQLiteServices.SQLiteItemsService().GetItemsCount()).ResponseObject);
        });

        [Fact]
        public void A_camera_scan_searches_the_items_by_barcode() => Run(() =>
        {
            var phone = OnItems();
            AddItem(phone, "111", "Milk");
            AddItem(phone, "222", "Bread");
            // The camera search puts the scanned code into the search, which finds Bread by its
            // barcode alone.
            phone.Execute("tap searchByCameraButton");
            var screen = phone.Execute("scan 222");
            Assert.Contains("itemsCollectionView[0]: Bread | 222", screen);
            Assert.DoesNotContain("Milk", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void Items_are_sorted_by_the_chosen_field_and_order() => Run(() =>
        {
            var phone = OnItems();
            // The barcodes are out of step with both the names and the insertion order, so only a
            // barcode sort gives Cherry, Apple, Bread.
            AddItem(phone, "222", "Apple");
            AddItem(phone, "111", "Cherry");
            AddItem(phone, "333", "Bread");
            phone.Execute("tap filterToolbarItem");
            phone.Execute("tap Barcode");
            phone.Execute("tap Ascending");
            var screen = phone.Execute("tap APPLY");
            Assert.Contains("itemsCollectionView[0]: Cherry | 111", screen);
            Assert.Contains("itemsCollectionView[1]: Apple | 222", screen);
            Assert.Contains("itemsCollectionView[2]: Bread | 333", screen);
            return Task.CompletedTask;
        });
    }
}
