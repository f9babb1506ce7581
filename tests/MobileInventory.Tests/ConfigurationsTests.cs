using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The flyout's import/export configurations: the list, the wizard and the row menu.</summary>
    public class ConfigurationsTests : IsolatedTest
    {
        private static List<Configuration> Saved() =>
            ((List<Configuration>)new SQLiteConfigurationsService().GetConfigurations().Result.ResponseObject).OrderBy(c => c.ConfigurationId).ToList();

        /// <summary>The configurations page, from the flyout.</summary>
        private static Phone OnConfigurations()
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Import export configurations");
            return phone;
        }

        [Fact]
        public void A_csv_import_configuration_is_made_from_a_sample_then_copied_made_default_exported_imported_and_deleted() => Run(() =>
        {
            var phone = OnConfigurations();
            var sample = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "sample.csv");
            File.WriteAllText(sample, "code;title\n111;Milk\n");
            phone.Execute("tap ADD NEW CONFIGURATION");
            phone.Execute("tap Provider");
            phone.Execute("tap Csv");
            phone.Execute("tap NEXT");
            phone.Execute("file " + sample);
            Assert.Contains("loadedFilePath: sample.csv", phone.Execute("tap BROWSE"));
            Assert.Contains("list[1]: code | list[2]: title", phone.Execute("tap NEXT"));
            phone.Execute("pickin destinationFieldsListView 0 code");
            phone.Execute("pickin destinationFieldsListView 1 title");
            phone.Execute("tap SAVE");
            Assert.Contains("importExportConfigurationsCollectionView[0]: Shop", phone.Execute("answer Shop"));
            var shop = (ConfigurationCsv)Saved().Single().ConfigurationSpecific;
            Assert.Equal(new[] { "code", "title", null }, shop.ConnectedFields.Take(3));
            Assert.Equal(new[] { "Barcode", "Name", "Code" }, shop.Fields.Take(3));
            Assert.True(Saved().Single().IsDefault);

            phone.Execute("tap \uf142");
            phone.Execute("tap Copy");
            Assert.Contains("importExportConfigurationsCollectionView[1]", phone.Execute("answer Yes"));
            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Set as default");
            phone.Execute("answer Yes");
            Assert.Equal(new[] { false, true }, Saved().Select(c => c.IsDefault));

            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Export action");
            phone.Execute("file " + Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Shop.json"));
            Assert.Contains("importExportConfigurationsCollectionView[2]", phone.Execute("tap \uF56F"));
            Assert.Equal(shop.ConnectedFields, ((ConfigurationCsv)Saved().Last().ConfigurationSpecific).ConnectedFields);

            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Delete");
            phone.Execute("answer Yes");
            Assert.Equal(2, Saved().Count);
            return Task.CompletedTask;
        });

        [Fact]
        public void Scratch() => Run(() =>
        {
            var phone = Phone.Start();
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "sample.csv");
            File.WriteAllText(file, "code;title\n111;Milk\n");
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            foreach (var line in File.ReadAllLines("/tmp/scr/cmds"))
            {
                if (line == "") continue;
                if (line.StartsWith("!")) { System.Console.WriteLine("> " + line + "\n" + phone.Show() + string.Join("\n", ((List<Configuration>)new SQLiteConfigurationsService().GetConfigurations().Result.ResponseObject).Select(c => $"{c.ConfigurationId} {c.Name} {c.Type} {c.IsDefault}"))); continue; }
                try { var o = phone.Execute(line.Replace("/PLACEHOLDER", file).Replace("\\uf142", "\uf142").Replace("\\uF56F", "\uF56F").Replace("/SHARED", Path.Combine(System.Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Shop.json"))); System.Console.WriteLine("> " + line + "\n" + (line.StartsWith("#") ? "" : o)); }
                catch (System.Exception e) { System.Console.WriteLine("> " + line + "\nERROR " + e.Message); break; }
            }
            Assert.True(false);
            return Task.CompletedTask;
        });
    }
}
