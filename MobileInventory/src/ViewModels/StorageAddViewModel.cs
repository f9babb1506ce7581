/*
 * Adds or edits a storage, depending on whether the constructor gets an id. In edit mode,
 * LoadStorage fetches the storage and fills editStorage and StorageName. Bindings write the name
 * through StorageName. ExecuteSaveStorageCommand then either updates editStorage or inserts a new
 * Storage through IStoragesService, and messages the page to reload and close. An edit save relies
 * on LoadStorage having already finished.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
	/// <summary>
	/// Handles both adding and editing a storage. A non-null storageId means edit.
	/// </summary>
	public class StorageAddViewModel : INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler PropertyChanged;
		private string storageName;
		private string viewTitle;
		private bool isEdit;

		/// <summary>
		/// Set only in edit mode. A save writes the new name onto this same object before passing
		/// it to UpdateStorage.
		/// </summary>
		private Storage editStorage;

		#region Get Set
		public string StorageName
		{
			get => storageName;
			set
			{
				if (storageName != value)
				{
					storageName = value;
					// Raised only when the value actually changes, so binding the same text again
					// does not notify.
					OnPropertyChanged(nameof(StorageName));
				}
			}
		}

		public string ViewTitle
		{
			get => viewTitle;
			set
			{
				if (viewTitle != value)
				{
					viewTitle = value;
					OnPropertyChanged(nameof(ViewTitle));
				}
			}

		}
		#endregion

		#region Commands
		public Command SaveStorageCommand { get; set; }
		#endregion

		public StorageAddViewModel(int? storageId)
		{
			if (storageId.HasValue)
			{
				isEdit = true;
				// Assigns the field, so no PropertyChanged is raised for ViewTitle here.
				viewTitle = string.Format(AppResources.EditWithParameter, AppResources.Storage);
				// Not awaited. StorageName and editStorage are filled in only after the service replies.
				LoadStorage(storageId.Value);
			}
			else
			{
				isEdit = false;
				viewTitle = string.Format(AppResources.AddWithParameter, AppResources.Storage);
			}
			SaveStorageCommand = new Command(() => ExecuteSaveStorageCommand());
		}

		public async void LoadStorage(int storageId)
		{
			var response = await DependencyService.Get<IStoragesService>().GetStorage(storageId);

			// Any non-success response leaves editStorage null and StorageName unset.
			if (response.ResponseType == ResponseType.Success)
			{
				editStorage = response.ResponseObject != null ? (Storage)response.ResponseObject : null;
				StorageName = editStorage.Name;
			}
		}

		public async void ExecuteSaveStorageCommand()
		{
			// Null or empty names show an error. A whitespace-only name passes this check.
			if (!string.IsNullOrEmpty(storageName))
			{
				if (isEdit)
				{
					editStorage.Name = storageName;
					// The service response is not checked, so the reload and close messages below
					// go out whatever the result.
					await DependencyService.Get<IStoragesService>().UpdateStorage(editStorage);
				}
				else
				{
					var storage = new Storage();
					storage.Name = storageName;
					await DependencyService.Get<IStoragesService>().InsertStorage(storage);
				}

				// Sent only after the awaited insert or update returns, so the list reloads after
				// the write.
				MessagingCenter.Send(this, "ReloadStoragesList");
				MessagingCenter.Send(this, "CleanUpOnClose");
			}
			else
			{
				MessagingCenter.Send(this, "DisplayError", AppResources.StorageNameRequired);
			}
		}
		public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
