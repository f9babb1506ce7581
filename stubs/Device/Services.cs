// The platform services that the app's Android head registers with DependencyService, doing their
// work on this machine: files under the data folder, messages (toasts, sounds, shares) printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MobileInventory.Models;
using MobileInventory.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.Device
{
    public static class PlatformServices
    {
        public static void Register()
        {
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IToastService, Toast>();
            DependencyService.RegisterSingleton<IDataWedgeScanner>(new DataWedge());
            DependencyService.Register<IPhotoPicker, PhotoPicker>();
            DependencyService.Register<IShareService, ShareService>();
            DependencyService.Register<IPlaySound, Sound>();
            DependencyService.Register<IKeyboardHelper, Keyboard>();
            DependencyService.Register<ICloseApp, AppCloser>();
            DependencyService.Register<IPreviewPhoto, PhotoPreview>();
            DependencyService.Register<IStoragePermissions, StoragePermissions>();
            DependencyService.Register<ICreateDirectory, SharedStorage>();
            DependencyService.Register<ISystemColorChanger, SystemColorChanger>();
            DependencyService.RegisterSingleton<ICustomBarcodeScanner>(Camera);
            DependencyService.Register<ICreateFile, FileCreator>();
            DependencyService.Register<IVirtualKeyboard, Keyboard>();
            DependencyService.Register<Plugin.InAppBilling.IInAppBillingVerifyPurchase, MobileInventory.Droid.Services.VerifyInAppBilling>();
        }

        public static CameraScanner Camera { get; } = new CameraScanner();

        public static void Print(string text) => Console.WriteLine(text);
    }

    /// <summary>The phone's language is this machine's.</summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;
        public void SetLocale(CultureInfo ci) => Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ci;
    }

    public class Toast : IToastService
    {
        public void ShowToast(string message) => PlatformServices.Print("[toast] " + message);
    }

    /// <summary>Zebra's DataWedge: the device's scan command arrives through TriggerOnDataEvent.</summary>
    public class DataWedge : IDataWedgeScanner
    {
        public event EventHandler<DataWedgeScannedEventArgs> OnScanDataCollected;
        public event EventHandler<decimal> OnVersion;
        public bool Enabled { get; private set; } = true;
        public void EnableIntentScanning() => Enabled = true;
        public void DisableIntentScanning() => Enabled = false;
        public void ResumeScanner(bool useSuspendResume) => Enabled = true;
        public void SuspendScanner(bool useSuspendResume) => Enabled = false;
        /// <summary>
        /// No DataWedge profile is made or deleted here, while on a Zebra device these calls set up
        /// DataWedge itself.
        /// </summary>
        public void CreateDataWedgeProfile() { }
        public void DeleteDataWedgeProfile() { }
        /// <summary>A scan handed over; DataWedge drops GS1 group separators (ASCII 29) while the app's setting asks it to.</summary>
        public void TriggerOnDataEvent(DataWedgeScannedEventArgs data) =>
            OnScanDataCollected?.Invoke(this, Helpers.Classes.PreferencesHelpers.GetRemoveGs1Separators() ? new DataWedgeScannedEventArgs(data.Data.Replace("\u001d", ""), data.BarcodeType) : data);
        public void Read() { }
        public void SetBarcodeInput(bool enabled, bool continuous) => Enabled = enabled;
        /// <summary>
        /// The version is fixed at 11.0 and raised at once, while real DataWedge reports the
        /// version that is installed.
        /// </summary>
        public void GetDataWedgeVersion() => TriggerOnVersionEvent(11.0m);
        public void TriggerOnVersionEvent(decimal version) => OnVersion?.Invoke(this, version);
    }

    /// <summary>The gallery: hands over the file named by the device's file command.</summary>
    public class PhotoPicker : IPhotoPicker
    {
        public async Task<byte[]> GetImageStreamAsync()
        {
            var file = await FilePicker.PickAsync();
            return file == null ? null : File.ReadAllBytes(file.FullPath);
        }

        public Task<FileResult> GetImageFileResult() => FilePicker.PickAsync();
    }

    public class ShareService : IShareService
    {
        public void ShareFiles(List<string> filePaths, string subject, string sendToEmail) =>
            PlatformServices.Print($"[share] {subject} to '{sendToEmail}': {string.Join(", ", filePaths)}");
    }

    public class Sound : IPlaySound
    {
        public void PlaySoundFile(string fileName) => PlatformServices.Print("[sound] " + fileName);
        public void PlayErrorSound() => PlatformServices.Print("[sound] error");
    }

    public class Keyboard : IKeyboardHelper, IVirtualKeyboard, ISoftwareKeyboardService
    {
        /// <summary>
        /// The empty add and remove drop every handler, so no keyboard height change is ever raised
        /// here.
        /// </summary>
        public event EventHandler<SoftwareKeyboardEventArgs> KeyboardHeightChanged { add { } remove { } }
        public bool IsKeyboardVisible { get; private set; }
        public void HideKeyboard() => IsKeyboardVisible = false;
        public void ShowKeyboard() => IsKeyboardVisible = true;
        public void SetSoftInputMode(SoftInputMode softInputMode) { }
    }

    public class AppCloser : ICloseApp
    {
        public void CloseApp() => Xamarin.Forms.Device.PlatformServices.QuitApplication();
    }

    public class PhotoPreview : IPreviewPhoto
    {
        public void PreviewPhoto(string imagePath) => PlatformServices.Print("[photo] " + imagePath);
    }

    public class StoragePermissions : IStoragePermissions
    {
        /// <summary>
        /// Storage permission is granted at once without asking, unlike Android, where the user may
        /// be prompted or refuse.
        /// </summary>
        public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
        public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
    }

    /// <summary>The phone's shared storage: folders under the data folder.</summary>
    public class SharedStorage : ICreateDirectory
    {
        public string CreateDirectory(string directoryName) => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "storage", directoryName)).FullName;
    }

    public class SystemColorChanger : ISystemColorChanger
    {
        public void ChangeStatusBarColor(Color color) { }
    }

    /// <summary>The camera scanner screen: its answer is the next scan command.</summary>
    public class CameraScanner : ICustomBarcodeScanner
    {
        private TaskCompletionSource<string> pending;

        public bool IsOpen => pending != null;

        public Task<string> Scan()
        {
            pending = new TaskCompletionSource<string>();
            return pending.Task;
        }

        public void Answer(string code)
        {
            var scan = pending;
            pending = null;
            scan.SetResult(code);
        }
    }

    /// <summary>Makes a file known to the phone's storage: it is made if missing, and what it holds is kept.</summary>
    public class FileCreator : ICreateFile
    {
        public Task CreateFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (File.Open(path, FileMode.OpenOrCreate)) { }
            return Task.CompletedTask;
        }
    }
}
