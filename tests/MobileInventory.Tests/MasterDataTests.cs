using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The data sets of the flyout's "Data sets" menu and their pickers.</summary>
    public class MasterDataTests : IsolatedTest
    {
        private const string AddButton = "ic_action_add.png";

        /// <summary>Opens a data set from the flyout and adds an entry by its name; returns the screen.</summary>
        private static string Add(Phone phone, string dataSet, string name, bool tapSave = false)
        {
            phone.Execute("flyout");
            phone.Execute("tap Data sets");
            phone.Execute("tap " + dataSet);
            phone.Execute("tap " + AddButton);
            var screen = phone.Execute("type nameEntry " + name);
            return tapSave ? phone.Execute("tap SAVE") : screen;
        }

        private static Phone Started()
        {
            var phone = Phone.Start();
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
            Assert.Contains("categoriesCollectionView[0]: D | Dairy", phone.Execute("tap Category"));
            Assert.Contains("Category\nDairy", phone.Execute("tapitem categoriesCollectionView 0").Replace("\r", ""));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_tag_is_listed() => Run(() =>
        {
            Assert.Contains("tagsCollectionView[0]: F | Fresh", Add(Started(), "Tags", "Fresh"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_new_unit_is_listed_beside_the_default_one() => Run(() =>
        {
            var screen = Add(Started(), "Measurement units", "box");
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
        public void A_new_custom_field_is_listed() => Run(() =>
        {
            var screen = Add(Started(), "Custom fields", "Expiry", tapSave: true);
            Assert.StartsWith("== CustomFieldsPage", screen);
            Assert.Contains("Expiry", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void The_only_storage_offers_no_delete() => Run(() =>
        {
            var phone = Started();
            phone.Execute("flyout");
            phone.Execute("tap Data sets");
            phone.Execute("tap Storages");
            var menu = phone.Execute("tap \uf142");
            Assert.Contains("Set as current storage", menu);
            Assert.DoesNotContain("Delete", menu);
            return Task.CompletedTask;
        });
    }
}
