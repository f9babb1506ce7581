/*
 * Backs a storage list page that runs in one of two modes, fixed at construction: picking the
 * current storage, or browsing, editing, multi-selecting and deleting storages. LoadStorages
 * fetches storages through IStoragesService, wraps each one in a StorageDisplay and lists the
 * current storage first, then the rest by name. Taps, long presses and badge taps reach the
 * command methods, which either make the touched storage current or toggle its selection. Storages
 * and StoragesList hold the same StorageDisplay instances, so deletions look items up by StorageId
 * and remove them from both. Pages learn of navigation, selection and reload needs through
 * MessagingCenter messages sent with this instance.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using Syncfusion.XForms.EffectsView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
	public class StoragesViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private bool isSelection;
		/// <summary>
		/// Kept as the inverse of IsSelection for bindings that need the negation; every place here
		/// that sets one also sets the other.
		/// </summary>
		private bool notSelection;
		private int selectedCount;
		private bool isContextMenuButtonVisible;

		public ObservableCollection<StorageDisplay> Storages { get; set; } = new ObservableCollection<StorageDisplay>();
		public List<StorageDisplay> StoragesList { get; set; }
		/// <summary>
		/// Set to true before each navigation message and never set back to false in this class, so
		/// further navigation stays blocked until something outside clears it.
		/// </summary>
		public bool IsNavigating = false;
		#region Get Set
		public bool IsSelection
		{
			get => isSelection;
			set
			{
				if (isSelection != value)
				{
					isSelection = value;
					OnPropertyChanged(nameof(IsSelection));
				}
			}
		}

		public bool NotSelection
		{
			get => notSelection;
			set
			{
				if (notSelection != value)
				{
					notSelection = value;
					OnPropertyChanged(nameof(NotSelection));
				}
			}
		}

		public int SelectedCount
		{
			get => selectedCount;
			set
			{
				if (selectedCount != value)
				{
					selectedCount = value;
					OnPropertyChanged(nameof(SelectedCount));
				}
			}
		}

		public bool IsContextMenuButtonVisible
		{
			get => isContextMenuButtonVisible;
			set
			{
				if (isContextMenuButtonVisible != value)
				{
					isContextMenuButtonVisible = value;
					OnPropertyChanged(nameof(IsContextMenuButtonVisible));
				}
			}
		}
		#endregion

		#region Commands
		public Command AddStorageCommand { get; set; }
		public Command EndSelectionCommand { get; set; }
		public Command CollectionViewLongPressCommand { get; set; }
		public Command CollectionViewTapCommand { get; set; }
		public Command BadgeTapCommand { get; set; }
		#endregion
		/// <summary>
		/// True when the page was opened to choose a storage; touching any row then makes that
		/// storage current instead of selecting it.
		/// </summary>
		private bool _isSelect;
		/// <summary>
		/// Set by a long press so that the next ExecuteCollectionViewTapCommand call returns
		/// without acting and clears it again.
		/// </summary>
		private bool _isLongPress;

		public StoragesViewModel(bool isSelect)
		{
			AddStorageCommand = new Command(() => ExecuteAddStorageCommand());
			EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
			CollectionViewLongPressCommand = new Command<StorageDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
			CollectionViewTapCommand = new Command<StorageDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
			BadgeTapCommand = new Command<StorageDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));
			NotSelection = true;
			_isSelect = isSelect;
			// The context menu button is shown only in browse mode.
			IsContextMenuButtonVisible = !isSelect;
			// LoadStorages is async void, so the constructor returns before the storages arrive
			// and Storages stays empty until the service answers.
			LoadStorages();
		}

		public async void LoadStorages()
		{
			// Read before the fetch so each row can be flagged as current while it is built.
			int currentSelectedStorageId = PreferencesHelpers.GetCurrentStorage();
			StoragesList = new List<StorageDisplay>();

			var response = await DependencyService.Get<IStoragesService>().GetStorages();

			if (response.ResponseType == Models.ResponseType.Success)
			{
				// On a non-success response nothing here runs, and Storages keeps its previous
				// collection.
				foreach (var s in (List<Models.Storage>)response.ResponseObject)
				{
					var storageDisplay = new StorageDisplay();
					storageDisplay.StorageId = s.StorageId;
					storageDisplay.Name = s.Name;
					storageDisplay.IsCurrentSelected = s.StorageId == currentSelectedStorageId;
					// Takes the first character of the name in upper case, for example "garage"
					// gives "G"; an empty Name makes First() throw.
					storageDisplay.BadgeText = s.Name.First().ToString().ToUpper();
					storageDisplay.IsSelected = false;
					storageDisplay.NotSelected = true;
					storageDisplay.BackgroundColor = Color.White;
					storageDisplay.IconBackgroundColor = Color.WhiteSmoke;
					storageDisplay.TouchDownEffect = SfEffects.None;
					StoragesList.Add(storageDisplay);
				}
				// The collection is replaced rather than refilled, so the explicit notification is
				// what makes bindings pick up the new instance. OrderByDescending on a bool puts
				// true first: current "Cellar" plus "Box" and "Attic" gives Cellar, Attic, Box.
				Storages = new ObservableCollection<StorageDisplay>(StoragesList.OrderByDescending(l => l.IsCurrentSelected).ThenBy(l => l.Name));
				OnPropertyChanged(nameof(Storages));
			}
		}

		#region Command Methods
		public void ExecuteAddStorageCommand()
		{
			if(!IsNavigating)
			{
				IsNavigating = true;
				MessagingCenter.Send(this, "GoToStorageAddPage");
			}
		}

		public void ExecuteCollectionViewLongPressCommand(StorageDisplay longPressedItem)
		{
			_isLongPress = true;
			if (_isSelect)
			{
				// In select mode a long press picks the storage just like a tap.
				SetCurrentStorage(longPressedItem.StorageId.Value);
				MessagingCenter.Send(this, "StorageSelected", longPressedItem.Name);
			}
			else
			{
				// The first long press in browse mode switches the list into selection mode before
				// toggling the pressed row.
				if (!IsSelection)
				{
					IsSelection = true;
					NotSelection = false;
				}
				ToggleSelection(longPressedItem);
			}
		}

		public void ExecuteCollectionViewTapCommand(StorageDisplay tappedItem)
		{
			if(_isLongPress)
			{
				_isLongPress = false;
				return;
			}
			if (_isSelect)
			{
				SetCurrentStorage(tappedItem.StorageId.Value);
				MessagingCenter.Send(this, "StorageSelected", tappedItem.Name);
			}
			else
			{
				// In selection mode a tap toggles the row; otherwise it opens the edit page for
				// that storage, at most once while IsNavigating is set.
				if (IsSelection)
					ToggleSelection(tappedItem);
				else
				{
					if(!IsNavigating)
					{
						IsNavigating = true;
						MessagingCenter.Send(this, "GoToStorageEdit", tappedItem.StorageId.Value);
					}
				}
			}
		}

		/// <summary>
		/// Behaves like a long press but leaves _isLongPress untouched, so a tap that follows is
		/// still handled.
		/// </summary>
		public void ExecuteBadgeTapCommand(StorageDisplay tappedItem)
		{
			if (_isSelect)
			{
				SetCurrentStorage(tappedItem.StorageId.Value);
				MessagingCenter.Send(this, "StorageSelected", tappedItem.Name);
			}
			else
			{
				if (!IsSelection)
				{
					IsSelection = true;
					NotSelection = false;
				}
				ToggleSelection(tappedItem);
			}
		}

		public void ExecuteEndSelectionCommand()
		{
			var selectedItems = Storages.Where(l => l.IsSelected).ToList();

			foreach (var item in selectedItems)
			{
				item.IsSelected = false;
				item.NotSelected = true;
				item.BackgroundColor = Color.White;
				item.IconBackgroundColor = Color.WhiteSmoke;
				// Decremented once per selected row, so SelectedCount returns to zero when it
				// matched the number of selected rows.
				SelectedCount--;
			}

			IsSelection = false;
			NotSelection = true;
			MessagingCenter.Send(this, "StoragesDeselectAllItems");
		}

		/// <summary>
		/// Flips the selection flags and colours together, keeps SelectedCount in step and sends
		/// the item so the page can mirror the change in its own selection.
		/// </summary>
		public void ToggleSelection(StorageDisplay item)
		{
			if (item.IsSelected)
			{
				item.IsSelected = false;
				item.NotSelected = true;
				item.BackgroundColor = Color.White;
				item.IconBackgroundColor = Color.WhiteSmoke;
				item.TouchDownEffect = SfEffects.None;
				SelectedCount--;
				MessagingCenter.Send(this, "StoragesDeselectItem", item);
			}
			else
			{
				item.IsSelected = true;
				item.NotSelected = false;
				item.BackgroundColor = Color.Transparent;
				item.IconBackgroundColor = Color.FromHex("#E1F5FE");
				item.TouchDownEffect = SfEffects.Ripple;
				SelectedCount++;
				MessagingCenter.Send(this, "StoragesSelectItem", item);
			}
		}

		#endregion

		public async void DeleteSelectedStorages()
		{
			// Selection mode is left and the count zeroed before any deletion is awaited.
			IsSelection = false;
			NotSelection = true;
			SelectedCount = 0;
			// Enumerates a ToList snapshot, so removing rows from Storages inside the loop does
			// not disturb the iteration. Deletions run one at a time; a failed one leaves its row
			// in place and still marked IsSelected.
			foreach (var item in Storages.Where(l => l.IsSelected).Reverse().ToList())
			{
				var response = await DependencyService.Get<IStoragesService>().DeleteStorage(item.StorageId.Value);
				if (response.ResponseType == Models.ResponseType.Success)
				{
					// The instance found in StoragesList is the same object as the row in
					// Storages, because Storages was built from StoragesList.
					Storages.Remove(StoragesList.Where(l => l.StorageId == item.StorageId).FirstOrDefault());
					StoragesList.Remove(StoragesList.Where(l => l.StorageId == item.StorageId).FirstOrDefault());
				}
			}

			// If the current storage was deleted, the first remaining row becomes current; with no
			// rows left, no storage is made current.
			if (Storages.Where(s => s.IsCurrentSelected == true).FirstOrDefault() == null)
			{
				var x = Storages.FirstOrDefault();
				if (x != null)
				{
					SetCurrentStorage(x.StorageId.Value);
					MessagingCenter.Send(this, "StorageSelectedFlyout", x.Name);
				}
			}
			OnPropertyChanged(nameof(Storages));

		}

		public async void DeleteStorage(int storageId)
		{
			var response = await DependencyService.Get<IStoragesService>().DeleteStorage(storageId);
			if (response.ResponseType == Models.ResponseType.Success)
			{
				Storages.Remove(StoragesList.Where(l => l.StorageId == storageId).FirstOrDefault());
				StoragesList.Remove(StoragesList.Where(l => l.StorageId == storageId).FirstOrDefault());
			}

			// This fallback runs even when the delete failed, though then the current row is
			// normally still present.
			if (Storages.Where(s => s.IsCurrentSelected == true).FirstOrDefault() == null)
			{
				var x = Storages.FirstOrDefault();
				if (x != null)
				{
					SetCurrentStorage(x.StorageId.Value);
					MessagingCenter.Send(this, "StorageSelectedFlyout", x.Name);
				}
			}
			OnPropertyChanged(nameof(Storages));
		}

		/// <summary>
		/// Clears the old current flag, sets the new one and stores the id under "CurrentStorageId"
		/// before asking the lists and items to reload. The id must belong to a row in Storages, or
		/// the lookup returns null and setting the flag throws.
		/// </summary>
		public void SetCurrentStorage(int storageId)
		{
			if (Storages.Where(s => s.IsCurrentSelected == true).FirstOrDefault() != null)
			{
				Storages.Where(s => s.IsCurrentSelected == true).FirstOrDefault().IsCurrentSelected = false;
			}
			Storages.Where(s => s.StorageId == storageId).FirstOrDefault().IsCurrentSelected = true;
			Preferences.Set("CurrentStorageId", storageId);

			MessagingCenter.Send(this, "ReloadListsAfterStorageChange");
			MessagingCenter.Send(this, "ReloadItemsAfterStorageChange");
		}

		#region INotifyPropertyChange Method
		/// <summary>
		/// CallerMemberName supplies the caller's name when no argument is passed; every call in
		/// this class passes nameof explicitly.
		/// </summary>
		public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}

	/// <summary>
	/// Holds one row's data and visual state; each setter raises PropertyChanged only when the
	/// value actually changes.
	/// </summary>
	public class StorageDisplay : INotifyPropertyChanged
	{
		/// <summary>
		/// Nullable, but the command methods read StorageId.Value, so rows built by LoadStorages
		/// always carry an id.
		/// </summary>
		private int? storageId;
		private string name;
		private bool isCurrentSelected;
		private string badgeText;
		private Color iconBackgroundColor;
		private bool isSelected;
		private bool notSelected;
		private string iconText;
		private Color backgroundColor;
		private SfEffects touchDownEffect;

		public int? StorageId
		{
			get => storageId;
			set
			{
				if (storageId != value)
				{
					storageId = value;
					OnPropertyChanged(nameof(StorageId));
				}
			}
		}

		public string Name
		{
			get => name;
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		public bool IsCurrentSelected
		{
			get => isCurrentSelected;
			set
			{
				if (isCurrentSelected != value)
				{
					isCurrentSelected = value;
					OnPropertyChanged(nameof(IsCurrentSelected));
				}
			}
		}

		public string BadgeText
		{
			get => badgeText;
			set
			{
				if (badgeText != value)
				{
					badgeText = value;
					OnPropertyChanged(nameof(BadgeText));
				}
			}
		}

		public Color IconBackgroundColor
		{
			get => iconBackgroundColor;
			set
			{
				if (iconBackgroundColor != value)
				{
					iconBackgroundColor = value;
					OnPropertyChanged(nameof(IconBackgroundColor));
				}
			}
		}

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		public bool NotSelected
		{
			get => notSelected;
			set
			{
				if (notSelected != value)
				{
					notSelected = value;
					OnPropertyChanged(nameof(NotSelected));
				}
			}
		}

		public string IconText
		{
			get => iconText;
			set
			{
				if (iconText != value)
				{
					iconText = value;
					OnPropertyChanged(nameof(IconText));
				}
			}
		}

		public Color BackgroundColor
		{
			get => backgroundColor;
			set
			{
				if (backgroundColor != value)
				{
					backgroundColor = value;
					OnPropertyChanged(nameof(BackgroundColor));
				}
			}
		}

		public SfEffects TouchDownEffect
		{
			get => touchDownEffect;
			set
			{
				if (touchDownEffect != value)
				{
					touchDownEffect = value;
					OnPropertyChanged(nameof(TouchDownEffect));
				}
			}
		}

		#region INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region INotifyPropertyChange Method
		public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
