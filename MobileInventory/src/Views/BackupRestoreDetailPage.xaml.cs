/*
 * Backs up the app's data to a single archive, or restores it from one, on one page whose mode is
 * fixed when it is created. In backup mode, CreateBackup stages copies of the switched-on parts
 * (database, item images, configurations, preferences) in a Backup folder under
 * App.FilesDirectory, zips that folder into a .bck file and then saves or shares the file. In
 * restore mode, the user first picks a .bck file, and RestoreData unpacks it into a Restore
 * folder. Preferences are applied first, then the database and images, or the configurations alone
 * when the archive has no database. A successful database restore closes the app. The staging
 * folders, _restoreFile and the three switches are the state that the click handlers share.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupRestoreDetailPage : ContentPage
    {
        /// <summary>
        /// Fixed by the constructor and never changed afterwards, so one page instance only ever
        /// backs up or only ever restores.
        /// </summary>
        private bool _isBackup;
        /// <summary>
        /// Staging folder for the copy methods. It is set by CreateBackup before any of them run,
        /// and deleted after the archive is built.
        /// </summary>
        private string _backupDirectoryPath;
        /// <summary>
        /// Extraction folder that the Restore* methods read from. It is set by RestoreData before
        /// they run, and deleted once they finish.
        /// </summary>
        private string _restoreDirectoryPath;
        /// <summary>
        /// Set only by pickRestoreFileButton_Clicked once a name passes the .bck check. RestoreData
        /// reads it without a null check, and relies on mainButton staying disabled until a file is
        /// picked.
        /// </summary>
        private FileResult _restoreFile;

        /// <summary>
        /// Cleared when the ToastDismissedIos message arrives.
        /// </summary>
        bool _isToastShowing;

        public Command BackCommand { get; set; }

        /// <summary>
        /// The page binds to itself, so the XAML can reach BackCommand. The mode-dependent texts
        /// and visibility are set after InitializeComponent, because the named controls only exist
        /// from then on.
        /// </summary>
        public BackupRestoreDetailPage(bool isBackup)
        {
            BindingContext = this;

            BackCommand = new Command(() => ExecuteBackCommand());

            _isBackup = isBackup;

            InitializeComponent();

            Title = _isBackup ? AppResources.Backup : AppResources.Restore;
            mainButton.Text = _isBackup ? AppResources.BackupAction : AppResources.RestoreAction;
            // In restore mode the button starts disabled and is enabled only after a valid file is
            // picked. In backup mode the switch handlers keep it enabled while any switch is on.
            mainButton.IsEnabled = _isBackup;
            backupLayout.IsVisible = _isBackup;
            restoreLayout.IsVisible = !_isBackup;
            helperTextLabel.Text = _isBackup ? AppResources.BackupHelperText : AppResources.RestoreHelperText;

            // The subscription is keyed to this page and is removed in CleanUp. Every exit path
            // (the back command, the hardware back button and a restart after restore) calls
            // CleanUp, so the handler does not outlive the page.
            MessagingCenter.Subscribe<IToastService>(this, "ToastDismissedIos", (IToastService obj) =>
            {
                _isToastShowing = false;
            });
        }

        void CleanUp()
        {
            MessagingCenter.Unsubscribe<IToastService>(this, "ToastDismissedIos");
        }

        private async void ExecuteBackCommand()
        {
            CleanUp();
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Asks for storage write and read permission, then lets the user pick a backup file, which
        /// is accepted only if both permissions are granted.
        /// </summary>
        private async void pickRestoreFileButton_Clicked(object sender, EventArgs e)
        {
            var storageWritePermissionStatus = new PermissionStatus();

            // On Android 13 and later, write permission is treated as granted without asking, and
            // read permission goes through the platform IStoragePermissions service. On other
            // platforms and versions, the Xamarin.Essentials StorageWrite and StorageRead
            // permissions are checked and requested only if not yet granted.
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13)
            {
                storageWritePermissionStatus = PermissionStatus.Granted;
            }
            else
            {
                storageWritePermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (storageWritePermissionStatus != PermissionStatus.Granted)
                {
                    storageWritePermissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
            }

            var storageReadPermissionStatus = new PermissionStatus();

            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13)
            {
                storageReadPermissionStatus = await DependencyService.Get<IStoragePermissions>().CheckStatusAsync();
                if (storageReadPermissionStatus != PermissionStatus.Granted)
                {
                    storageReadPermissionStatus = await DependencyService.Get<IStoragePermissions>().RequestAsync();
                }
            }
            else
            {
                storageReadPermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (storageReadPermissionStatus != PermissionStatus.Granted)
                {
                    storageReadPermissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }
            }

            if (storageWritePermissionStatus == PermissionStatus.Granted && storageReadPermissionStatus == PermissionStatus.Granted)
            {
                try
                {
                    // A null result means the user cancelled the picker, and nothing changes.
                    FileResult result = await FilePicker.PickAsync();

                    if (result != null)
                    {
                        // The extension is the text from the last dot onwards, so a name must end
                        // in ".bck" and contain "MobileInventory". CreateBackup names its archives
                        // this way. A name without a dot makes Substring throw, and the catch
                        // below shows that exception as an alert.
                        if (result.FileName.Substring(result.FileName.LastIndexOf(".")) == ".bck" && result.FileName.Contains("MobileInventory"))
                        {
                            _restoreFile = result;
                            restoreFileNameLabel.Text = result.FileName;
                            restoreFileLayout.IsVisible = true;
                            mainButton.IsEnabled = true;
                        }
                        else
                            await DisplayAlert(AppResources.Error, AppResources.UnsupportedFileType, AppResources.OK);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantRestoreDataWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// Asks for confirmation, then starts either the backup or the restore. Both are async
        /// void, so they run on without being awaited here.
        /// </summary>
        private async void mainButton_Clicked(object sender, EventArgs e)
        {
            if (_isBackup)
            {
                bool answer = await DisplayAlert(AppResources.Backup, AppResources.BackupDescription, AppResources.Yes, AppResources.No);
                if (answer)
                {
                    CreateBackup();
                }
            }
            else
            {
                bool answer = await DisplayAlert(AppResources.Warning, AppResources.RestoreDescription, AppResources.Yes, AppResources.No);
                if (answer)
                {
                    RestoreData();
                }
            }
        }

        /// <summary>
        /// The order is: stage the copies, record the time, zip, delete the staging folder, then
        /// save or share the archive. The activity indicator stays visible until one of the exit
        /// paths hides it.
        /// </summary>
        private async void CreateBackup()
        {
            backupRestoreActivityIndicator.IsVisible = true;

            // App.FilesDirectory is created lazily through the platform ICreateDirectory service
            // the first time it is needed. RestoreData does the same.
            if (App.FilesDirectory == null)
            {
                App.FilesDirectory = DependencyService.Get<ICreateDirectory>().CreateDirectory(AppResources.MobileInventoryPath);
            }

            _backupDirectoryPath = Path.Combine(App.FilesDirectory, "Backup");
            if (!Directory.Exists(_backupDirectoryPath))
            {
                Directory.CreateDirectory(_backupDirectoryPath);
            }

            // Only what is switched on goes in. The database holds the configurations, so they
            // are copied apart only without it; a failed database copy makes no backup.
            bool success = true;
            if (databaseSwitch.IsToggled)
            {
                success = await CreateDatabaseCopy();
                if (success)
                {
                    await CreateImagesCopy();
                }
            }
            else if (configurationsSwitch.IsToggled)
            {
                await CreateConfigurationCopy();
            }
            if (!success)
            {
                backupRestoreActivityIndicator.IsVisible = false;
                return;
            }

            // Recorded only when nothing failed, and before the preferences copy is written.
            Preferences.Set("LastBackupDate", DateTime.Now);
            if (settingsSwitch.IsToggled)
            {
                CreatePreferencesCopy();
            }

            // The name is "MobileInventory_" plus the current time as
            // day-month-year_hour-minute-second plus ".bck". It therefore passes the restore
            // picker's check. A second backup within the same second reuses the name, so the older
            // file is deleted first, because ZipFile.CreateFromDirectory does not overwrite.
            string zipFile = Path.Combine(App.FilesDirectory, "MobileInventory_" + string.Format("{0:dd-MM-yyyy_HH-mm-ss}", DateTime.Now) + ".bck");
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }

            ZipFile.CreateFromDirectory(_backupDirectoryPath, zipFile);
            // The staging folder is emptied so that the next backup holds only its own copies.
            Directory.Delete(_backupDirectoryPath, recursive: true);

            // On Android 11 and later, the archive is first handed to the platform ICreateFile
            // service, and sharing is only offered afterwards. Everywhere else the share sheet
            // opens at once, and the success toast follows it.
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 11)
            {
                await DependencyService.Get<ICreateFile>().CreateFile(zipFile);

                DependencyService.Get<IToastService>().ShowToast(AppResources.BackupSuccessSaved);

                backupRestoreActivityIndicator.IsVisible = false;

                bool answer = await DisplayAlert(AppResources.Backup, AppResources.SuccessfullyCreatedBackup + " ( " + AppResources.MobileInventoryPath + " )" + AppResources.ShareBackupAtDevice, AppResources.OK, AppResources.NOTNOW);

                if (answer)
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = AppResources.ShareBackupAtDevice,
                        File = new ShareFile(zipFile)
                    });
                }
            }
            else
            {
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = AppResources.ShareBackupAtDevice,
                    File = new ShareFile(zipFile)
                });

                DependencyService.Get<IToastService>().ShowToast(AppResources.BackupSuccessRegular);

                backupRestoreActivityIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Copies the picked file into App.FilesDirectory under its own name, extracts it into the
        /// Restore folder, then applies its parts. The result of RestoreDatabase decides the rest:
        /// null (no Database folder) restores configurations; true restores images and closes the
        /// app; false stops there with no success toast.
        /// </summary>
        private async void RestoreData()
        {
            backupRestoreActivityIndicator.IsVisible = true;

            if (App.FilesDirectory == null)
            {
                App.FilesDirectory = DependencyService.Get<ICreateDirectory>().CreateDirectory(AppResources.MobileInventoryPath);
            }

            _restoreDirectoryPath = Path.Combine(App.FilesDirectory, "Restore");

            if (!Directory.Exists(_restoreDirectoryPath))
            {
                Directory.CreateDirectory(_restoreDirectoryPath);
            }

            // The picked file is read through its stream, not its path, and written to a local
            // file, because ZipFile needs a file path to open.
            var stream = await _restoreFile.OpenReadAsync();

            byte[] fileBytes;
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                fileBytes = memoryStream.ToArray();
            }
            var zipFileDirectory = Path.Combine(App.FilesDirectory, _restoreFile.FileName);
            File.WriteAllBytes(zipFileDirectory, fileBytes);


            // Android versions below 10 extract entry by entry instead of with ExtractToDirectory.
            // The four known top-level folders are created when an entry's path mentions them, so
            // that the entries inside can be written.
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major < 10)
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFileDirectory))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.FullName.Contains("Preferences"))
                        {
                            string directory = Path.Combine(_restoreDirectoryPath, "Preferences");
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }
                        else if (entry.FullName.Contains("Database"))
                        {
                            string directory = Path.Combine(_restoreDirectoryPath, "Database");
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }
                        else if (entry.FullName.Contains("Images"))
                        {
                            string directory = Path.Combine(_restoreDirectoryPath, "Images");
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }
                        else if (entry.FullName.Contains("Configurations"))
                        {
                            string directory = Path.Combine(_restoreDirectoryPath, "Configurations");
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                        }

                        using (Stream zipStream = entry.Open())
                        {
                            byte[] fileBytes1;
                            using (var memoryStream = new MemoryStream())
                            {
                                zipStream.CopyTo(memoryStream);
                                fileBytes1 = memoryStream.ToArray();
                            }

                            // An entry ending in '/' is a folder entry and has no bytes to write.
                            // Any entry whose full path would resolve outside the Restore folder
                            // (for example a name starting with "../") is skipped.
                            var sqlcmd = Path.Combine(_restoreDirectoryPath, entry.FullName);
                            if (sqlcmd.Last() != '/' && IsPathInsideDirectory(_restoreDirectoryPath, sqlcmd))
                                File.WriteAllBytes(sqlcmd, fileBytes1);
                        }
                    }
                }
            }
            else
            {
                ZipFile.ExtractToDirectory(zipFileDirectory, _restoreDirectoryPath);
            }

            // Preferences go first and do not depend on the database outcome. They are applied
            // even when the database restore later fails.
            RestorePreferences();

            bool shouldClose = false;

            bool? success = await RestoreDatabase();
            if (success != null)
            {
                if (success == true)
                {
                    await RestoreImages();
                    // The user must acknowledge the restart before CleanUp runs and the app is
                    // closed below.
                    await DisplayAlert(AppResources.Restart, AppResources.AppNeedsToRestartOnRestore, AppResources.OK);
                    CleanUp();
                    shouldClose = true;
                }
            }
            else
            {
                await RestoreConfigurations();
            }

            // Deleted before the toast and the close, so the next restore starts with an empty
            // folder for ExtractToDirectory.
            Directory.Delete(_restoreDirectoryPath, true);

            // Shown for true and for null, but not when a database was present and could not be
            // restored.
            if (success != false)
                DependencyService.Get<IToastService>().ShowToast(AppResources.RestoreSuccess);

            backupRestoreActivityIndicator.IsVisible = false;

            if (shouldClose)
            {
                MessagingCenter.Send(this, "CleanUpShellOnClose");
                DependencyService.Get<ICloseApp>().CloseApp();
            }
        }

        /// <summary>
        /// Resolves both paths to full form and adds a trailing separator to the base. This way a
        /// sibling such as "Restore2" does not pass as being inside "Restore". The comparison is
        /// ordinal, so case differences count as outside.
        /// </summary>
        private static bool IsPathInsideDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Writes every preference returned by PreferencesHelpers as one JSON list.
        /// RestorePreferences looks for exactly the name Preferences.json.
        /// </summary>
        private void CreatePreferencesCopy()
        {
            //create directory for preferences copy
            string preferencesDir = Path.Combine(_backupDirectoryPath, "Preferences");
            if (!Directory.Exists(preferencesDir))
            {
                Directory.CreateDirectory(preferencesDir);
            }

            List<PreferencesItem> preferences = PreferencesHelpers.GetAllPreferences();

            using (var sw = System.IO.File.CreateText(Path.Combine(preferencesDir, "Preferences.json")))
            {
                //serialize list of preferences items
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(sw, preferences);
            }
        }

        private async Task<bool> CreateDatabaseCopy()
        {
            //create directory for database copy
            string databaseDir = Path.Combine(_backupDirectoryPath, "Database");
            if (!Directory.Exists(databaseDir))
            {
                Directory.CreateDirectory(databaseDir);
            }

            // The "MobileInventoryDB_" prefix and the .db3 extension are what RestoreDatabase
            // searches for. A file named otherwise is never restored.
            string newDbPath = Path.Combine(databaseDir, "MobileInventoryDB_" + string.Format("{0:dd-MM-yyyy_HH-mm-ss}", DateTime.Now) + ".db3");
            // The platform database service writes the copy. Any response other than Success makes
            // CreateBackup stop without an archive.
            ServiceResponse response = await DependencyService.Get<IDatabaseService>().BackupDatabase(newDbPath);

            return response.ResponseType == ResponseType.Success ? true : false;
        }

        /// <summary>
        /// Copies only the image files of items that have an image. Each copy is named by the part
        /// of ImagePath after the last '/', for example "/data/pics/a.jpg" gives "a.jpg".
        /// RestoreImages matches files back to items by that name.
        /// </summary>
        private async Task CreateImagesCopy()
        {
            //create directory for images copy
            string imagesFolder = Path.Combine(_backupDirectoryPath, "Images");
            if (!Directory.Exists(imagesFolder))
            {
                Directory.CreateDirectory(imagesFolder);
            }

            //copy images to backup images directory, get items with logo
            var response = await DependencyService.Get<IItemsService>().GetItemsWithImage();
            if (response.ResponseType == ResponseType.Success)
            {
                foreach (Item item in (List<Item>)response.ResponseObject)
                {
                    // If ImagePath has no '/', LastIndexOf gives -1, and the whole path is used as
                    // the name.
                    string imageName = item.ImagePath.Substring(item.ImagePath.LastIndexOf("/") + 1);

                    string newPath = Path.Combine(imagesFolder, imageName);
                    File.Copy(item.ImagePath, newPath);
                }
            }
        }

        /// <summary>
        /// Used only when the database is not being backed up. Each configuration becomes its own
        /// JSON file. If the service response is not Success, the folder stays empty.
        /// </summary>
        private async Task CreateConfigurationCopy()
        {
            string configurationsFolder = Path.Combine(_backupDirectoryPath, "Configurations");
            if (!Directory.Exists(configurationsFolder))
            {
                Directory.CreateDirectory(configurationsFolder);
            }

            var response = await DependencyService.Get<IConfigurationsService>().GetConfigurations();
            if (response.ResponseType == ResponseType.Success)
            {
                foreach (Configuration configuration in (List<Configuration>)response.ResponseObject)
                {
                    // The file name is Name_LocalizedType[_Note]_Id.json, so a configuration named
                    // "Main" with note "Shelf" and id 7 gives "Main_<type>_Shelf_7.json". The id
                    // keeps two configurations with the same name and type apart.
                    // RestoreConfigurations reads every file regardless of its name.
                    string fileName = configuration.Name + "_" + configuration.Type.GetLocalizedEnum();

                    if (!string.IsNullOrEmpty(configuration.Note))
                    {
                        fileName = fileName + "_" + configuration.Note;
                    }

                    fileName = fileName + "_" + configuration.ConfigurationId.ToString() + ".json";

                    using (var sw = System.IO.File.CreateText(Path.Combine(configurationsFolder, fileName)))
                    {
                        //serialize configuration
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(sw, configuration);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the archive has a Preferences folder that holds a file whose path
        /// contains "Preferences.json". Only the first such file is applied, through
        /// PreferencesHelpers.SetAllPreferences.
        /// </summary>
        private void RestorePreferences()
        {
            //if restored data doesn't conatians Preferences folder, skip restoring preferences
            string preferencesFolder = Path.Combine(_restoreDirectoryPath, "Preferences");
            if (Directory.Exists(preferencesFolder))
            {
                //get all files in Preferences folder
                List<string> files = Directory.GetFiles(preferencesFolder).ToList();
                if (files.Count > 0)
                {
                    string filePath = "";
                    foreach (string file in files)
                    {
                        if (file.Contains("Preferences.json"))
                        {
                            filePath = file;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        //open Preferences.json file
                        using (StreamReader file = File.OpenText(filePath))
                        {
                            //deserialize list of PreferencesItem and set restored data
                            JsonSerializer serializer = new JsonSerializer();
                            List<PreferencesItem> preferences = (List<PreferencesItem>)serializer.Deserialize(file, typeof(List<PreferencesItem>));
                            PreferencesHelpers.SetAllPreferences(preferences);
                        }
                    }
                }
            }
        }

        //returns true if database was restored, returns false if it wasn't restored, returns null if data doesn't contain Database folder
        private async Task<bool?> RestoreDatabase()
        {
            //if restored data doesn't conatians Database folder, skip restoring database
            string databaseFolder = Path.Combine(_restoreDirectoryPath, "Database");
            // Every path inside this block returns false unless the database file was replaced.
            // That covers: no matching .db3 file, no AppVersion setting, a newer backup version, a
            // failed close, or an exception, which is shown as an alert.
            if (Directory.Exists(databaseFolder))
            {
                List<string> databaseFiles = Directory.GetFiles(databaseFolder).ToList();
                if (databaseFiles.Count > 0)
                {
                    string filePath = "";
                    foreach (string file in databaseFiles)
                    {
                        // Takes the first file that ends in ".db3" and contains
                        // "MobileInventoryDB_", as CreateDatabaseCopy names it. A file without a
                        // dot makes Substring throw. That throw happens outside the try below.
                        if (file.Substring(file.LastIndexOf(".")) == ".db3" && file.Contains("MobileInventoryDB_"))
                        {
                            filePath = file;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        //open database
                        using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(filePath, SQLite.SQLiteOpenFlags.ReadWrite, true))
                        {
                            //check if restored database is consitent with app version
                            try
                            {
                                //get app verison from restored database
                                Setting setting = conn.Table<Setting>().Where(s => s.Name == "AppVersion").FirstOrDefault();
                                if (setting != null)
                                {
                                    //check if backup was created on lower or equal version than app version
                                    if (CheckAppVersionInDb(setting.Value) == true)
                                    {
                                        // The app's own connection is closed through the service
                                        // before its file is deleted and overwritten by the
                                        // restored one. If closing fails, the current database is
                                        // left untouched.
                                        ServiceResponse response = await DependencyService.Get<IDatabaseService>().CloseDatabase();
                                        if (response.ResponseType == ResponseType.Success)
                                        {
                                            //delete app database
                                            File.Delete(App.DbPath);
                                            //copy restored database to app location
                                            File.Copy(filePath, App.DbPath);
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert(AppResources.Error, AppResources.BackupVersionGreaterThanAppVersion, AppResources.OK);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                await DisplayAlert(AppResources.Error, e.Message, AppResources.OK);
                            }
                        }
                    }
                }
                return false;
            }
            return null;
        }

        //return true if restored app version is lower or equal than current app version
        private bool CheckAppVersionInDb(string appVersionInRestoredDb)
        {
            // Compares the first three dot-separated parts as numbers, stopping at the first part
            // that differs. "1.4.2" against a current "1.5.0" gives true (4 < 5), "2.0.0" against
            // "1.9.9" gives false, and equal versions give true. A version with fewer than three
            // parts, or a non-numeric part, throws. RestoreDatabase catches that and shows it as
            // an alert.
            string[] restoredVersion = appVersionInRestoredDb.Split('.');
            string[] appVersion = VersionTracking.CurrentVersion.Split('.');

            for (int index = 0; index < 3; index++)
            {
                int restored = int.Parse(restoredVersion[index]);
                int current = int.Parse(appVersion[index]);
                if (restored != current)
                {
                    return restored < current;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only after the database file was replaced. Each restored image file is matched to
        /// the first item whose ImagePath contains the file's name. Files with no matching item are
        /// skipped.
        /// </summary>
        private async Task RestoreImages()
        {
            //if restored data doesn't conatians Images folder, skip restoring images
            string imagesFolder = Path.Combine(_restoreDirectoryPath, "Images");
            if (Directory.Exists(imagesFolder))
            {
                //get all files in Images folder
                List<string> files = Directory.GetFiles(imagesFolder).ToList();
                if (files.Count > 0)
                {
                    ServiceResponse response = await DependencyService.Get<IItemsService>().GetItemsWithImage();
                    if (response.ResponseType == ResponseType.Success)
                    {
                        List<Item> items = (List<Item>)response.ResponseObject;

                        foreach (string file in files)
                        {
                            string fileName = file.Substring(file.LastIndexOf("/") + 1);

                            Item item = items.Where(i => i.ImagePath.Contains(fileName)).FirstOrDefault();
                            if (item != null)
                            {
                                //change old app path to new app path
                                item.ImagePath = item.ImagePath.Replace("/MobileInventory", "/" + AppResources.MobileInventoryPath);
                                item.ImagePath = item.ImagePath.Replace("/MobilnaInventura", "/" + AppResources.MobileInventoryPath);
                                item.ImagePath = item.ImagePath.Replace("/MobileInventar", "/" + AppResources.MobileInventoryPath);
                                item.ImagePath = item.ImagePath.Replace("/InventárioMóvel", "/" + AppResources.MobileInventoryPath);
                                item.ImagePath = item.ImagePath.Replace("/InventarioMóvil", "/" + AppResources.MobileInventoryPath);

                                await DependencyService.Get<IItemsService>().UpdateItem(item);

                                //if destination folder contains image with same path, delete that image first
                                if (File.Exists(item.ImagePath))
                                {
                                    // File.Copy does not overwrite, so an existing file at the
                                    // target path is removed first.
                                    File.Delete(item.ImagePath);
                                }
                                //copy image to new app path
                                File.Copy(file, item.ImagePath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used only when the archive has no Database folder. All existing configurations are
        /// deleted first. The files are inserted only if that deletion reports Success, so a failed
        /// delete leaves the old configurations in place.
        /// </summary>
        private async Task RestoreConfigurations()
        {
            //if restored data doesn't conatians Configurations folder, skip restoring configurations
            string configurationsFolder = Path.Combine(_restoreDirectoryPath, "Configurations");
            if (Directory.Exists(configurationsFolder))
            {
                //get all files in Configurations folder
                List<string> files = Directory.GetFiles(configurationsFolder).ToList();
                if (files.Count > 0)
                {
                    ServiceResponse response = await DependencyService.Get<IConfigurationsService>().DeleteAllConfigurations();
                    if (response.ResponseType == ResponseType.Success)
                    {
                        foreach (string file in files)
                        {
                            using (StreamReader stream = File.OpenText(file))
                            {
                                JsonSerializer serializer = new JsonSerializer();
                                Configuration configuration = (Configuration)serializer.Deserialize(stream, typeof(Configuration));

                                await DependencyService.Get<IConfigurationsService>().InsertConfiguration(configuration);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tapping a row's effects view toggles its switch once the touch animation completes. The
        /// switch's Toggled handler then updates the other controls.
        /// </summary>
        private void settingsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            settingsSwitch.IsToggled = !settingsSwitch.IsToggled;
        }

        private void databaseSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            databaseSwitch.IsToggled = !databaseSwitch.IsToggled;
        }

        private void configurationsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // While the database switch is on, the configurations switch is disabled, so tapping
            // its row has no effect.
            if (configurationsSwitch.IsEnabled)
            {
                configurationsSwitch.IsToggled = !configurationsSwitch.IsToggled;
            }
        }

        /// <summary>
        /// The database backup already holds the configurations. So turning the database on forces
        /// configurations on and locks that switch, and turning it off unlocks the switch but
        /// leaves it on.
        /// </summary>
        private void databaseSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            configurationsSwitch.IsEnabled = !e.Value;

            if (databaseSwitch.IsToggled)
            {
                configurationsSwitch.IsToggled = true;
            }

            // The main button stays enabled while at least one part is selected. With all three
            // switches off, there is nothing to back up.
            mainButton.IsEnabled = settingsSwitch.IsToggled || databaseSwitch.IsToggled || configurationsSwitch.IsToggled;
        }

        private void settingsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            mainButton.IsEnabled = settingsSwitch.IsToggled || databaseSwitch.IsToggled || configurationsSwitch.IsToggled;
        }

        private void configurationsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            mainButton.IsEnabled = settingsSwitch.IsToggled || databaseSwitch.IsToggled || configurationsSwitch.IsToggled;
        }

        /// <summary>
        /// Mirrors the configurations switch's enabled state in its row. A disabled row loses the
        /// ripple, and its icon and text take the app's DisabledBackgroundColor resource. An
        /// enabled row uses black text on iOS and the default colour elsewhere.
        /// </summary>
        private void configurationsSwitch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                if (configurationsSwitch.IsEnabled)
                {
                    configurationsEffectView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.Ripple;
                    configurationsIcon.TextColor = Device.RuntimePlatform == Device.iOS ? Color.Black : Color.Default;
                    configurationsText.TextColor = Device.RuntimePlatform == Device.iOS ? Color.Black : Color.Default;
                }
                else
                {
                    configurationsEffectView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.None;
                    configurationsIcon.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                    configurationsText.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                }
            }
        }
    }
}
