/*
 * Loads custom fields from ICustomFieldsService into CFDisplay rows and runs a selection mode over
 * them. Selecting or deselecting a row changes its IsSelected, NotSelected, colours and touch
 * effect together, and moves SelectedCount by one. IsSelection and NotSelection are kept opposite.
 * A long press sets a flag that turns the next tap into a no-op. Outside selection mode, a tap
 * navigates to the field's edit page, guarded by IsNavigating. Deletions go through the service
 * one field at a time, and a row is removed from both CustomFields and CustomFieldsList only on
 * success.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.XForms.EffectsView;

using MobileInventory.Data.Interfaces;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Backs the custom field list screen. A long press or a badge tap enters selection mode, which
    /// tracks SelectedCount. Navigation, deletions and selection changes are reported to the page
    /// through MessagingCenter.
    /// </summary>
    public class CustomFieldsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for selection mode. NotSelection is a bindable inverse of IsSelection,
        /// and the two are kept opposite throughout this class.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        private int selectedCount;

        /// <summary>
        /// Load-order copy of the rows, kept alongside the sorted CustomFields. Deletions remove
        /// the matching row from both, found by CustomFieldId.
        /// </summary>
        public List<CFDisplay> CustomFieldsList { get; set; }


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

        public Command AddCustomFieldCommand { get; set; }
        public Command EndSelectionCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }
        public Command BackCommand { get; set; }

        /// <summary>
        /// Raised by one in ToggleSelection on each select and lowered by one on each deselect. It
        /// is also lowered by one for each item cleared in ExecuteEndSelectionCommand, and set
        /// straight to 0 by DeleteSelectedCustomFields.
        /// </summary>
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

        /// <summary>
        /// Starts empty so bindings have a collection before loading ends. LoadCustomFields
        /// replaces the whole instance rather than filling this one.
        /// </summary>
        public ObservableCollection<CFDisplay> CustomFields { get; set; } = new ObservableCollection<CFDisplay>();

        /// <summary>
        /// Set true before every navigation message sent here and never cleared in this class.
        /// After one navigation, further taps and add requests do nothing until other code sets it
        /// back to false.
        /// </summary>
        public bool IsNavigating;

        public CustomFieldsViewModel()
        {
            AddCustomFieldCommand = new Command(() => ExecuteAddCustomFieldCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Command<CFDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<CFDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<CFDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));
            BackCommand = new Command(() => ExecuteBackCommand());

            // The bool field defaults to false, so NotSelection has to be set explicitly to stay
            // the opposite of isSelection.
            NotSelection = true;

            // LoadCustomFields is async void, so the constructor returns while CustomFields is still
            // the empty collection. The loaded list arrives later through PropertyChanged.
            LoadCustomFields();
        }
        /// <summary>
        /// Builds CFDisplay rows from the service's ResponseObject, cast to
        /// List&lt;CustomField&gt;. On a non-success response, CustomFieldsList is left as a new
        /// empty list and CustomFields keeps its current contents.
        /// </summary>
        public async void LoadCustomFields()
        {
            CustomFieldsList = new List<CFDisplay>();

            ServiceResponse response = await DependencyService.Get<ICustomFieldsService>().GetCustomFields();

            if (response.ResponseType == ResponseType.Success)
            {
                foreach (CustomField item in (List<CustomField>)response.ResponseObject)
                {
                    var customFieldDisplay = new CFDisplay();

                    customFieldDisplay.CustomFieldId = item.CustomFieldId;
                    customFieldDisplay.Name = item.Name;
                    customFieldDisplay.Type = item.Type.GetLocalizedEnum();
                    customFieldDisplay.CustomFieldFor = item.CustomFieldFor.GetLocalizedEnum();
                    // First letter of the name, upper-cased: "apple" gives "A". First() throws on
                    // an empty Name, so each name needs at least one character.
                    customFieldDisplay.BadgeText = item.Name.First().ToString().ToUpper();
                    // Starting look of an unselected row, using the same values ToggleSelection
                    // restores on deselect.
                    customFieldDisplay.IsSelected = false;
                    customFieldDisplay.NotSelected = true;
                    customFieldDisplay.BackgroundColor = Color.White;
                    customFieldDisplay.IconBackgroundColor = Color.WhiteSmoke;
                    customFieldDisplay.TouchDownEffect = SfEffects.None;

                    CustomFieldsList.Add(customFieldDisplay);
                }

                // Sorted by CustomFieldId, highest first: ids 3, 7, 5 show as 7, 5, 3. The collection
                // is replaced rather than filled, so bindings only see it through the notification
                // below.
                CustomFields = new ObservableCollection<CFDisplay>(CustomFieldsList.OrderByDescending(l => l.CustomFieldId));

                OnPropertyChanged(nameof(CustomFields));
            }
        }

        public void ExecuteAddCustomFieldCommand()
        {
            // Once IsNavigating is set, later add requests are ignored.
            if (IsNavigating == false)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToCustomFieldAddPage");
            }
        }

        /// <summary>
        /// Set by a long press so that the tap following it is ignored once, whichever item that
        /// tap targets.
        /// </summary>
        private bool _isLongPress;

        public void ExecuteCollectionViewLongPressCommand(CFDisplay longPressedItem)
        {
            _isLongPress = true;

            if (IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(longPressedItem);
        }

        public void ExecuteCollectionViewTapCommand(CFDisplay tappedItem)
        {
            // Consumes the tap that follows a long press. Without this, the item the long press
            // just selected would be toggled straight back.
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }

            if (IsSelection == true)
            {
                ToggleSelection(tappedItem);
            }
            else
            {
                if (IsNavigating == false)
                {
                    IsNavigating = true;
                    // CustomFieldId is nullable, and Value throws if it is null.
                    MessagingCenter.Send(this, "GoToCustomFieldEdit", tappedItem.CustomFieldId.Value);
                }
            }
        }

        /// <summary>
        /// Enters selection mode the same way a long press does, but leaves _isLongPress unset, so
        /// the next tap is handled normally.
        /// </summary>
        public void ExecuteBadgeTapCommand(CFDisplay tappedItem)
        {
            if (IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(tappedItem);
        }

        public void ExecuteEndSelectionCommand()
        {
            // ToList snapshots the selected rows before their IsSelected changes. Each cleared row
            // lowers SelectedCount, so three selected rows take it from 3 to 0. A single
            // CustomFieldsDeselectAllItems message is sent afterwards instead of per-item deselect
            // messages.
            foreach (CFDisplay item in CustomFields.Where(l => l.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                SelectedCount--;
            }

            IsSelection = false;
            NotSelection = true;

            MessagingCenter.Send(this, "CustomFieldsDeselectAllItems");
        }

        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CleanUpAndExit");
        }




        /// <summary>
        /// Flips a row between the selected look (transparent background, the fixed icon colour
        /// below, ripple effect) and the unselected look. It also moves SelectedCount by one and
        /// sends CustomFieldsSelectItem or CustomFieldsDeselectItem with the row.
        /// </summary>
        public void ToggleSelection(CFDisplay item)
        {
            if (item.IsSelected)
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                item.TouchDownEffect = SfEffects.None;
                SelectedCount--;
                MessagingCenter.Send(this, "CustomFieldsDeselectItem", item);
            }
            else
            {
                item.IsSelected = true;
                item.NotSelected = false;
                item.BackgroundColor = Color.Transparent;
                item.IconBackgroundColor = Color.FromHex("#E1F5FE");
                item.TouchDownEffect = SfEffects.Ripple;
                SelectedCount++;
                MessagingCenter.Send(this, "CustomFieldsSelectItem", item);
            }
        }

        /// <summary>
        /// Leaves selection mode and zeroes SelectedCount before any deletion starts. It then
        /// deletes the selected rows one at a time, awaiting each service call.
        /// </summary>
        public async void DeleteSelectedCustomFields()
        {
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;

            // ToList snapshots the rows because the loop removes items from CustomFields while it
            // runs. Reverse walks them opposite to display order: shown ids 7, 5, 3 are deleted as
            // 3, 5, 7.
            foreach (CFDisplay item in CustomFields.Where(l => l.IsSelected).Reverse().ToList())
            {
                ServiceResponse response = await DependencyService.Get<ICustomFieldsService>().DeleteCustomField(item.CustomFieldId.Value);

                if (response.ResponseType == ResponseType.Success)
                {
                    // A row is removed only after a successful delete; rows whose delete fails
                    // stay in both lists.
                    CustomFields.Remove(CustomFields.Where(l => l.CustomFieldId == item.CustomFieldId).FirstOrDefault());
                    CustomFieldsList.Remove(CustomFieldsList.Where(l => l.CustomFieldId == item.CustomFieldId).FirstOrDefault());
                }
            }
            // Raised once after all deletions, whatever their outcome.
            OnPropertyChanged(nameof(CustomFields));
        }

        /// <summary>
        /// Removes one custom field by id. The list changes only when the store reports Ok.
        /// </summary>
        public async void DeleteCustomField(int customFieldId)
        {
            ServiceResponse response = await DependencyService.Get<ICustomFieldsService>().DeleteCustomField(customFieldId);

            if (response.ResponseType == ResponseType.Success)
            {
                CustomFields.Remove(CustomFields.Where(l => l.CustomFieldId == customFieldId).FirstOrDefault());
                CustomFieldsList.Remove(CustomFieldsList.Where(l => l.CustomFieldId == customFieldId).FirstOrDefault());
            }
            // Raised even when the delete failed and nothing was removed.
            OnPropertyChanged(nameof(CustomFields));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when this is called without an argument; the setters
        /// above pass the name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
