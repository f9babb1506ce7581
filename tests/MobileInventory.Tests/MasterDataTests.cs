/*
 * Drives the app through a scripted Phone whose Execute takes a command such as tap, type, tapin
 * or answer and returns the screen as text, which the tests then search. Each test uses Started to
 * get past the app's first screen and Add to reach a data set through the flyout. It then follows
 * the new entry to where it is used: an item picker, the item form, a list's scan, or rows read
 * back through the SQLite services. A row in the screen text shows the collection name and index,
 * then the initial and the name, for example categoriesCollectionView[0]: D | Dairy.
 */
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The data sets of the flyout's "Data sets" menu and their pickers.</summary>
    public class MasterDataTests : IsolatedTest
    {
        /// <summary>
        /// The add button is found by its image name, since it has no text label to tap.
        /// </summary>
        private const string AddButton = "ic_action_add.png";

        /// <summary>Opens a data set from the flyout and adds an entry by its name; returns the screen.</summary>
        private static string Add(Phone phone, string dataSet, string name, bool tapSave = false)
        {
            // Each call walks the full flyout path. Afterwards the data set's page stays open, so
            // further entries in the same set need only the add button and nameEntry, as the
            // category and tag tests do.
            phone.Execute("flyout");
            phone.Execute("tap Data sets");
            phone.Execute("tap " + dataSet);
            phone.Execute("tap " + AddButton);
            var screen = phone.Execute("type nameEntry " + name);
            // Categories, tags, units and users are asserted on the screen right after typing.
            // Documents and custom fields pass tapSave and are asserted on the screen that SAVE
            // returns.
            return tapSave ? phone.Execute("tap SAVE") : screen;
        }

        private static Phone Started()
        {
            var phone = Phone.Start();
            // Skips the app's opening screen, so callers begin from the page that follows it.
            phone.Execute("tap skipButton");
            return phone;
        }

        [Fact]
        public void A_new_category_is_listed_and_picked_on_an_item() => Run(() =>
        {
            var phone = Started();
            Assert.Contains("categoriesCollectionView[0]: D | Dairy", Add(phone, "Categories", "Dairy"));
            phone.Execute("back");
            phone.Execute("tap Items");
            phone.Execute("tap addItemFab");
            // The item form's Category picker shows the same row, so the picker reads the
            // categories made in the data set.
            Assert.Contains("categoriesCollectionView[0]: D | Dairy", phone.Execute("tap Category"));
            // Picking row 0 returns to the form, where the label and the chosen value sit on
            // consecutive lines. \r is stripped so the check holds whatever line endings the
            // screen text uses.
            Assert.Contains("Category\nDairy", phone.Execute("tapitem categoriesCollectionView 0").Replace("\r", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void Categories_are_renamed_from_their_menu_and_deleted_together() => Run(() =>
        {
            var phone = Started();
            Add(phone, "Categories", "Dairy");
            phone.Execute("tap " + AddButton);
            phone.Execute("type nameEntry Bakery");
            phone.Execute("tapin categoriesCollectionView 0 \uf142");
            phone.Execute("tap Edit");
            // The screen returned by typing already lists row 0 as B | Bread.
            Assert.Contains("categoriesCollectionView[0]: B | Bread", phone.Execute("type nameEntry Bread"));
            // A long press starts a selection with row 0, and tapping row 1 adds the second
            // category to it.
            phone.Execute("longpressitem categoriesCollectionView 0");
            phone.Execute("tapitem categoriesCollectionView 1");
            phone.Execute("tap \uf2ed");
            // After the delete button and Yes on the confirmation, no row 0 is left, so both
            // selected categories went in one step.
            Assert.DoesNotContain("categoriesCollectionView[0]", phone.Execute("answer Yes"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_tag_is_listed_and_picked_on_an_item_with_more_by_long_press_and_badge() => Run(async () =>
        {
            var phone = Started();
            // Fresh is added through Add; Organic and Sale follow on the same open page.
            Assert.Contains("tagsCollectionView[0]: F | Fresh", Add(phone, "Tags", "Fresh"));
            phone.Execute("tap " + AddButton);
            phone.Execute("type nameEntry Organic");
            phone.Execute("tap " + AddButton);
            phone.Execute("type nameEntry Sale");
            phone.Execute("back");
            phone.Execute("tap Items");
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry 111");
            phone.Execute("type nameEntry Milk");
            phone.Execute("tap Tags");
            // A single tap picks one tag and returns to the form showing Tags with Fresh under it.
            Assert.Contains("Tags\nFresh", phone.Execute("tapitem tagsCollectionView 0").Replace("\r", ""));
            phone.Execute("tap Tags");
            // Reopening the picker and long-pressing row 1 adds Organic beside the already held
            // Fresh. tapin with S taps the badge on row 2 to add Sale, and Select returns the
            // three.
            phone.Execute("longpressitem tagsCollectionView 1");
            phone.Execute("tapin tagsCollectionView 2 S");
            Assert.Contains("Tags\nFresh,Organic,Sale", phone.Execute("tap Select").Replace("\r", ""));
            phone.Execute("tap SAVE");
            // The stored Tags value is the chosen names joined by commas with no spaces, in the
            // order they are listed.
            Assert.Equal("Fresh,Organic,Sale", ((Item)(await new SQLiteItemsService().GetItem("111")).ResponseObject).Tags);
        });

        [Fact]
        public void A_new_unit_is_listed_beside_the_default_one() => Run(() =>
        {
            var screen = Add(Started(), "Measurement units", "box");
            // The default unit pcs stays at row 0, and the new unit appears as a row with box in
            // its name column.
            Assert.Contains("measurementUnitsCollectionView[0]: P | pcs", screen);
            Assert.Contains("| box |", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_user_is_listed() => Run(() =>
        {
            Assert.Contains("usersCollectionView[0]: A | Ann", Add(Started(), "Users", "Ann"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_document_is_listed() => Run(() =>
        {
            Assert.Contains("listTypesCollectionView[0]: I | Invoice", Add(Started(), "Documents", "Invoice", tapSave: true));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_custom_field_is_listed_and_filled_on_an_item() => Run(async () =>
        {
            var phone = Started();
            var screen = Add(phone, "Custom fields", "Shelf", tapSave: true);
            // Saving returns to the custom fields page, where the new field is listed with the
            // type Text.
            Assert.StartsWith("== CustomFieldsPage", screen);
            Assert.Contains("Shelf | Text", screen);
            phone.Execute("back");
            phone.Execute("tap Items");
            phone.Execute("tap addItemFab");
            phone.Execute("type barcodeEntry 111");
            phone.Execute("type nameEntry Milk");
            // The item form gains an entry named after the custom field, so type addresses it as
            // Shelf.
            phone.Execute("type Shelf A3");
            phone.Execute("tap SAVE");
            var item = (Item)(await new SQLiteItemsService().GetItem("111")).ResponseObject;
            // The value is stored per item and field; 1 is passed as the field id, and Shelf is
            // the only field made in this test.
            Assert.Equal("A3", ((ItemCustomField)(await new SQLiteCustomFieldsService().GetItemCustomField(item.ItemId, 1)).ResponseObject).Value);
        });

        [Fact]
        public void A_scan_fills_a_lists_scannable_custom_field() => Run(() =>
        {
            var phone = Started();
            Add(phone, "Custom fields", "Supplier");
            // Item and then List are tapped before isScannableSwitch is toggled and saved, which
            // makes Supplier a scannable field on lists.
            phone.Execute("tap Item");
            phone.Execute("tap List");
            phone.Execute("toggle isScannableSwitch");
            phone.Execute("tap SAVE");
            phone.Execute("back");
            phone.Execute("tap addListFab");
            phone.Execute("tap \uf030");
            Assert.Contains("<> 'PO-100'", phone.Execute("scan PO-100"));
            return Task.CompletedTask;
        });

        [Fact]
        public void The_only_storage_offers_no_delete() => Run(() =>
        {
            var phone = Started();
            phone.Execute("flyout");
            phone.Execute("tap Data sets");
            phone.Execute("tap Storages");
            // With only the storage the app starts with, its menu offers Set as current storage
            // but no Delete.
            var menu = phone.Execute("tap \uf142");
            Assert.Contains("Set as current storage", menu);
            Assert.DoesNotContain("Delete", menu);
            return Task.CompletedTask;
        });

        [Fact]
        public void Deleting_the_current_storage_takes_its_items_and_lists_and_makes_the_first_current() => Run(async () =>
        {
            var phone = Started();
            // Back is added beside Main storage. The items and the list are inserted straight into
            // the database, with one item in storage 1 and one item plus the list in storage 2.
            Add(phone, "Storages", "Back");
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "1", Name = "One", StorageId = 1 });
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "7", Name = "Seven", StorageId = 2 });
            await new SQLiteListsService().InsertList(new List { Title = "Back count", StorageId = 2 });
            phone.Execute("tapin storagesCollectionView 1 \uf142");
            phone.Execute("tap Set as current storage");
            // After Yes, row 1 (Back) carries Currently selected.
            Assert.Matches("storagesCollectionView\\[1\\]: B \\| Back .*Currently selected", phone.Execute("answer Yes"));

            phone.Execute("tapin storagesCollectionView 1 \uf142");
            phone.Execute("tap Delete");
            // Deleting the current storage and confirming leaves Main storage at row 0 as current,
            // and Back is gone from the list.
            var screen = phone.Execute("answer Yes");
            Assert.Matches("storagesCollectionView\\[0\\]: M \\| Main storage .*Currently selected", screen);
            Assert.DoesNotContain("Back", screen);
            // The count of 1 is storage 1's item, because the count follows the current storage.
            // Pointing CurrentStorageId at the deleted storage 2 and counting again gives 0, so
            // its item went with it.
            Assert.Equal(1, (int)(await new SQLiteItemsService().GetItemsCount()).ResponseObject);
            Xamarin.Essentials.Preferences.Set(nameof(AppSettings.CurrentStorageId), 2);
            Assert.Equal(0, (int)(await new SQLiteItemsService().GetItemsCount()).ResponseObject);
            // Back count, the only list, belonged to storage 2 and was removed as well.
            Assert.Empty((System.Collections.Generic.List<List>)(await new SQLiteListsService().GetLists()).ResponseObject);
        });

        [Fact]
        public void A_unit_set_as_default_fills_a_new_items_form() => Run(() =>
        {
            var phone = Started();
            Add(phone, "Measurement units", "box");
            phone.Execute("tapin measurementUnitsCollectionView 1 \uf142");
            // Set as default needs a Yes. After that, the next new item form opens with box in its
            // Measurement unit field.
            phone.Execute("tap Set as default");
            phone.Execute("answer Yes");
            phone.Execute("back");
            phone.Execute("tap Items");
            Assert.Contains("Measurement unit\nbox\n", phone.Execute("tap addItemFab").Replace("\r", ""));
            return Task.CompletedTask;
        });
    }
}
