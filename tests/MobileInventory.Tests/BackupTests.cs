/*
 * Drives the app's Backup and restore pages through a Phone that takes text commands and returns
 * the screen as text, then checks the backup file on disk. Each test starts with BackUpOneList,
 * which creates one list and leaves one MobileInventory_*.bck file in App.FilesDirectory. The test
 * then either opens that file as a zip, or alters it and restores it.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>Settings → Backup and restore.</summary>
    public class BackupTests : IsolatedTest
    {
        /// <summary>The app with the list Count A, backed up; returns the backup file.</summary>
        private static string BackUpOneList(Phone phone)
        {
            // Starts from the first screen: skips it, creates the list Count A, leaves its
            // next-action page and opens Settings through the flyout.
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("back");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Backup and restore");
            phone.Execute("tap Backup");
            // mainButton raises a Backup alert; Yes confirms it and Not now answers the prompt
            // that follows, so no alert is left open when the helper returns.
            Assert.Contains("[alert] Backup", phone.Execute("tap mainButton"));
            phone.Execute("answer Yes");
            phone.Execute("answer Not now");
            // Single fails when the folder holds no backup or more than one, so a test that backs
            // up twice must delete the first file.
            return Directory.GetFiles(App.FilesDirectory, "MobileInventory_*.bck").Single();
        }

        [Fact]
        public void A_backup_is_a_zip_with_the_database_settings_and_configurations() => Run(() =>
        {
            var backup = BackUpOneList(Phone.Start());
            using var zip = ZipFile.OpenRead(backup);
            // The .db3 entry is the database; a count above one shows that something besides it
            // was written too.
            Assert.Contains(zip.Entries, e => e.FullName.EndsWith(".db3"));
            Assert.True(zip.Entries.Count > 1);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_backup_holds_only_what_is_switched_on_and_its_date_is_shown() => Run(() =>
        {
            var phone = Phone.Start();
            // The first backup is deleted at once, so the file found at the end can only be the
            // second one.
            File.Delete(BackUpOneList(phone));
            // Going back from the Backup page shows Backup and restore, which now states the date
            // of the last backup.
            Assert.Contains("Last backup on", phone.Execute("back"));
            phone.Execute("tap Backup");
            // Both switches are on in the first test's backup; toggling them turns settings and
            // the database off and leaves configurations on.
            phone.Execute("toggle settingsSwitch");
            phone.Execute("toggle databaseSwitch");
            phone.Execute("tap mainButton");
            phone.Execute("answer Yes");
            phone.Execute("answer Not now");
            using var zip = ZipFile.OpenRead(Directory.GetFiles(App.FilesDirectory, "MobileInventory_*.bck").Single());
            // Neither the database nor any Preferences entry may be in the zip, but configurations
            // must be.
            Assert.DoesNotContain(zip.Entries, e => e.FullName.EndsWith(".db3") || e.FullName.Contains("Preferences"));
            Assert.Contains(zip.Entries, e => e.FullName.Contains("Configurations"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_restore_brings_back_the_backed_up_data_and_closes_the_app() => Run(async () =>
        {
            var phone = Phone.Start();
            var backup = BackUpOneList(phone);
            // Three backs leave Settings for the page that shows the list; the glyph tap opens its
            // actions, and Delete is confirmed.
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap \uf142");
            phone.Execute("tap Delete");
            phone.Execute("answer Yes");
            // The list remains as a row marked IsDeleted; Single also shows that there is still
            // exactly one list.
            Assert.True(((System.Collections.Generic.List<List>)(await new SQLiteListsService().GetLists()).ResponseObject).Single().IsDeleted);

            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Backup and restore");
            phone.Execute("tap Restore");
            // The copy has the same bytes as the backup and differs only in its name, so the Error
            // alert shows that the restore refuses the file by its name, not its content.
            var plain = Path.Combine(Path.GetDirectoryName(backup), "notes.zip");
            File.Copy(backup, plain);
            phone.Execute("file " + plain);
            Assert.Contains("[alert] Error", phone.Execute("tap Browse"));
            phone.Execute("answer OK");

            // The real backup is picked next; Yes confirms the restore, and a Restart alert
            // follows.
            phone.Execute("file " + backup);
            phone.Execute("tap Browse");
            phone.Execute("tap mainButton");
            Assert.Contains("[alert] Restart", phone.Execute("answer Yes"));
            phone.Execute("answer OK");
            // OK on the Restart alert makes the app ask the platform loop to quit.
            Assert.True(Platform.Loop.QuitRequested);
            // The restored database holds the list as it was when backed up, before the delete.
            Assert.False(((System.Collections.Generic.List<List>)(await new SQLiteListsService().GetLists()).ResponseObject).Single().IsDeleted);
        });
    
        [Fact]
        public void A_backup_from_a_newer_app_version_is_refused() => Run(() =>
        {
            var phone = Phone.Start();
            var backup = BackUpOneList(phone);
            // The backup is unpacked, its database's AppVersion setting is raised to 99.0.0, and
            // it is repacked under the same name, so only the version differs.
            var unpacked = Path.Combine(Path.GetDirectoryName(backup), "newer");
            ZipFile.ExtractToDirectory(backup, unpacked);
            var database = Directory.GetFiles(unpacked, "*.db3", SearchOption.AllDirectories).Single();
            using (var connection = new SQLite.SQLiteConnection(database))
                connection.Execute("UPDATE Setting SET Value = '99.0.0' WHERE Name = 'AppVersion'");
            File.Delete(backup);
            // CreateFromDirectory stores the paths relative to the unpacked folder, which keeps
            // the entries where the backup had them.
            ZipFile.CreateFromDirectory(unpacked, backup);

            // One back returns from the Backup page to Backup and restore.
            phone.Execute("back");
            phone.Execute("tap Restore");
            phone.Execute("file " + backup);
            phone.Execute("tap Browse");
            phone.Execute("tap mainButton");
            // Console output is captured from here, so the test can show that the success text was
            // never printed.
            var printed = new StringWriter();
            System.Console.SetOut(printed);
            // The refusal comes as an Error alert carrying the app's own message for a backup from
            // a newer version.
            Assert.Contains("[alert] Error: " + MobileInventory.Resources.AppResources.BackupVersionGreaterThanAppVersion, phone.Execute("answer Yes"));
            phone.Execute("answer OK");
            Assert.DoesNotContain(MobileInventory.Resources.AppResources.RestoreSuccess, printed.ToString());
            return Task.CompletedTask;
        });
    
        [Fact]
        public void A_backup_entry_pointing_outside_the_restore_folder_is_not_written() => Run(() =>
        {
            var phone = Phone.Start();
            var backup = BackUpOneList(phone);
            // Update mode adds an entry whose name climbs two folders above wherever the archive
            // is extracted.
            using (var zip = ZipFile.Open(backup, ZipArchiveMode.Update))
            using (var writer = new StreamWriter(zip.CreateEntry("../../evil.txt").Open()))
                writer.Write("outside");

            phone.Execute("back");
            phone.Execute("tap Restore");
            phone.Execute("file " + backup);
            phone.Execute("tap Browse");
            phone.Execute("tap mainButton");
            // On this Android version the platform's extraction refuses the entry itself.
            var refused = Record.Exception(() => phone.Execute("answer Yes"));
            // If nothing is thrown, refused is null and this assertion fails, so the refusal
            // itself is required.
            Assert.Contains("outside the specified destination directory", refused?.ToString());
            // No evil.txt may exist anywhere under the app's data folder.
            Assert.Empty(Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, "evil.txt", SearchOption.AllDirectories));
            return Task.CompletedTask;
        });
    }
}
