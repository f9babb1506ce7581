/*
 * Backs a form that adds a new tag or renames an existing one, chosen by whether a tag id is
 * passed to the constructor. In edit mode the constructor starts loading the tag into editTag and
 * TagName. ExecuteSaveTagCommand checks the name, updates or inserts through ITagsService, and on
 * success sends a reload message chosen by isFromSelect followed by CleanUpOnClose.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
	public class TagAddViewModel : INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler PropertyChanged;
		private string tagName;
		private string viewTitle;
		private bool isEdit;
		private bool isFromSelect;

		private Tag editTag;

		#region Get Set
		public string TagName
		{
			get => tagName;
			set
			{
				if (tagName != value)
				{
					tagName = value;
					OnPropertyChanged(nameof(TagName));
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
		public Command SaveTagCommand { get; set; }
		#endregion

		public TagAddViewModel(int? tagId, bool isFromSelect)
		{
			this.isFromSelect = isFromSelect;
			if (tagId.HasValue)
			{
				isEdit = true;
				// Assigns the field rather than the property, so no change notification is raised
				// here.
				viewTitle = string.Format(AppResources.EditWithParameter, AppResources.Tag);
				// Async void: the constructor returns before the tag arrives, and saving in edit
				// mode relies on this load having set editTag.
				LoadTag(tagId.Value);
			}
			else
			{
				isEdit = false;
				viewTitle = string.Format(AppResources.AddWithParameter, AppResources.Tag);
			}
			SaveTagCommand = new Command(() => ExecuteSaveTagCommand());
		}

		public async void LoadTag(int tagId)
		{
			var response = await DependencyService.Get<ITagsService>().GetTag(tagId);

			if (response.ResponseType == ResponseType.Success)
			{
				editTag = response.ResponseObject != null ? (Tag)response.ResponseObject : null;
				TagName = editTag.Name;
			}
		}

		public async void ExecuteSaveTagCommand()
		{
			// A null or empty name sends DisplayError instead of saving; a name of only spaces
			// passes this check.
			if (!string.IsNullOrEmpty(tagName))
			{
				bool saved;
				if (isEdit)
				{
					editTag.Name = tagName;
					saved = (await DependencyService.Get<ITagsService>().UpdateTag(editTag)).ResponseType == ResponseType.Success;
				}
				else
				{
					var tag = new Tag();
					tag.Name = tagName;
					saved = (await DependencyService.Get<ITagsService>().InsertTag(tag)).ResponseType == ResponseType.Success;
				}
				// A failed save sends nothing, so the page is neither reloaded nor closed.
				if (!saved)
				{
					return;
				}

				if (isFromSelect)
				{
					MessagingCenter.Send(this, "ReloadTagsListFromSelect");
				}
				else
				{
					MessagingCenter.Send(this, "ReloadTagsList");
				}
				MessagingCenter.Send(this, "CleanUpOnClose");
			}
			else
			{
				MessagingCenter.Send(this, "DisplayError", AppResources.TagNameRequired);
			}
		}
		public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
