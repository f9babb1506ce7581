/*
 * Runs a backup when the main button is tapped. It first gets storage read and write permission,
 * then copies the selected data into a temporary Backup folder under the app files directory. It
 * zips that folder into a timestamped .bck archive, deletes the folder, shows a toast and offers
 * the archive for sharing. On iOS the share sheet waits until IToastService_OnToastDismissed
 * clears the shared _isToastShowing flag.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Telerik.XamarinForms.InputControls.Customization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace MobileInventory.Views;

public partial class BackupRestoreDetailPage
{
	private async void mainButton_Clicked(object sender, EventArgs e)
	{
		PermissionStatus writePermissionStatus;
		// On Android 13 or later write permission counts as granted without asking, and read
		// permission goes through the IStoragePermissions service instead of Xamarin.Essentials.
		if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13)
		{
			writePermissionStatus = PermissionStatus.Granted;
		}
		else
		{
			PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
			writePermissionStatus = status;
			if (status != PermissionStatus.Granted)
			{
				writePermissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
			}
		}
		PermissionStatus readPermissionStatus;
		if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13)
		{
			PermissionStatus status = await DependencyService.Get<IStoragePermissions>().CheckStatusAsync();
			readPermissionStatus = status;
			if (status != PermissionStatus.Granted)
			{
				readPermissionStatus = await DependencyService.Get<IStoragePermissions>().RequestAsync();
			}
		}
		else
		{
			PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
			readPermissionStatus = status;
			if (status != PermissionStatus.Granted)
			{
				readPermissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
			}
		}
		// Both statuses must be Granted; any other status for either one stops the backup before
		// anything is written.
		if (writePermissionStatus != PermissionStatus.Granted || readPermissionStatus != PermissionStatus.Granted)
		{
			await DisplayAlert(AppResources.Error, AppResources.CantCreateBackupWithoutPermission, AppResources.OK);
			return;
		}
		backupRestoreActivityIndicator.IsVisible = true;
		if (App.FilesDirectory == null)
		{
			App.FilesDirectory = DependencyService.Get<ICreateDirectory>().CreateDirectory(AppResources.MobileInventoryPath);
		}
		_backupDirectoryPath = Path.Combine(App.FilesDirectory, "Backup");
		if (!Directory.Exists(_backupDirectoryPath))
		{
			Directory.CreateDirectory(_backupDirectoryPath);
		}
		// This starts true, so a backup with the database switch off still reaches archiving; only
		// a failed database copy skips it. The configuration copy runs only when the database
		// switch is off.
		bool databaseCopyComplete = true;
		if (databaseSwitch.IsToggled)
		{
			databaseCopyComplete = await CreateDatabaseCopy();
			if (databaseCopyComplete)
			{
				await CreateImagesCopy();
			}
		}
		else if (configurationsSwitch.IsToggled)
		{
			await CreateConfigurationCopy();
		}
		if (databaseCopyComplete)
		{
			Preferences.Set("LastBackupDate", DateTime.Now);
			if (settingsSwitch.IsToggled)
			{
				CreatePreferencesCopy();
			}
			// The name has one-second resolution, so a second backup within the same second would
			// reuse the name; the existing file is deleted first.
			string destinationArchiveFileName = Path.Combine(App.FilesDirectory, $"MobileInventory_{DateTime.Now:dd-MM-yyyy_HH-mm-ss}.bck");
			if (File.Exists(destinationArchiveFileName))
			{
				File.Delete(destinationArchiveFileName);
			}
			// With includeBaseDirectory false, the Backup folder's contents sit at the archive
			// root. Deleting the folder afterwards means the next backup starts from an empty
			// folder.
			ZipFile.CreateFromDirectory(_backupDirectoryPath, destinationArchiveFileName, CompressionLevel.Optimal, includeBaseDirectory: false);
			Directory.Delete(_backupDirectoryPath, recursive: true);
			_isToastShowing = true;
			DependencyService.Get<IToastService>().ShowToast(AppResources.BackupSuccess);
			// If the path has no '/', LastIndexOf returns -1 and the whole path becomes the file
			// name.
			string fileName = destinationArchiveFileName.Substring(destinationArchiveFileName.LastIndexOf('/') + 1);
			if (Device.RuntimePlatform == "Android")
			{
				DependencyService.Get<IShareService>().ShareFiles(new List<string> { destinationArchiveFileName }, fileName, PreferencesHelpers.GetEmailForSharing());
			}
			else if (Device.RuntimePlatform == "iOS")
			{
				try
				{
					// Polls every 500 ms until the toast-dismissed handler sets the flag to false.
					while (_isToastShowing)
					{
						await Task.Delay(500);
					}
					// On tablets the share popover is anchored at (0, 20). Any exception from
					// sharing is swallowed.
					await Share.RequestAsync(new ShareFileRequest
					{
						Title = fileName,
						File = new ShareFile(destinationArchiveFileName),
						PresentationSourceBounds = ((DeviceInfo.Idiom == DeviceIdiom.Tablet) ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty)
					});
				}
				catch (Exception)
				{
				}
			}
		}
		// The indicator is hidden on both outcomes, including when the database copy failed.
		backupRestoreActivityIndicator.IsVisible = false;
	}

	private void OnBackCommandExecuted()
	{
		ExecuteBackCommand();
	}

	private void IToastService_OnToastDismissed(IToastService obj)
	{
		_isToastShowing = false;
	}
}
