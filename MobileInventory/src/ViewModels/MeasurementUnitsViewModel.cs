/*
 * Runs the measurement units screen in two modes fixed at construction: as a picker, where a tap,
 * long press or badge tap sends MeasurementUnitSelected, and as a manager, where a tap opens the
 * edit page and a long press or badge tap starts multi-selection. Units load once into
 * MeasurementUnitsList, and ShowMeasurementUnits rebuilds the bound MeasurementUnits from it after
 * a search change, delete or default change, listing defaults first and then by name. Deletions
 * and default changes go through IMeasurementUnitsService and touch the local list only when the
 * service reports success. Selection changes are passed on to the page through MessagingCenter
 * messages.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Backs the measurement units screen, both as the data set list and as a picker (isSelect),
    /// where a tap picks the unit. A long press or a badge tap enters selection mode; SearchText
    /// filters by name.
    /// </summary>
    public class MeasurementUnitsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// IsSelection and NotSelection are kept opposite by hand wherever selection mode starts or
        /// ends.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        private int selectedCount;
        private bool isSearch;
        private string searchText;
        /// <summary>
        /// Set by a long press; the next tap only clears it and does nothing else.
        /// </summary>
        private bool _isLongPress;
        private readonly bool _isSelect;
        /// <summary>
        /// Used only to highlight the already chosen unit when rows are built; may be null.
        /// </summary>
        private readonly MeasurementUnitDisplay _currentMeasurementUnit;

        /// <summary>
        /// While true, add and edit requests send no navigation message; as a public field it
        /// raises no change event.
        /// </summary>
        public bool IsNavigating;

        public List<MeasurementUnitDisplay> MeasurementUnitsList { get; set; } = new List<MeasurementUnitDisplay>();
        public ObservableCollection<MeasurementUnitDisplay> MeasurementUnits { get; set; } = new ObservableCollection<MeasurementUnitDisplay>();

        public Command AddMeasurementUnitCommand { get; set; }
        public Command EndSelectionCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }

        /// <summary>
        /// Both follow the constructor's isSelect and cannot change afterwards.
        /// </summary>
        public bool IsSelectForAdd => _isSelect;
        public bool IsContextMenuButtonVisible => !_isSelect;
        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);

        public bool IsSelection
        {
            get => isSelection;
            set
            {
                if (isSelection != value)
                {
                    isSelection = value;
                    OnPropertyChanged();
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
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSearch
        {
            get => isSearch;
            set
            {
                if (isSearch != value)
                {
                    isSearch = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                    // Each text change rebuilds the shown rows from the full list.
                    ShowMeasurementUnits();
                }
            }
        }

        public MeasurementUnitsViewModel(MeasurementUnitDisplay currentMeasurementUnit, bool isSelect)
        {
            _currentMeasurementUnit = currentMeasurementUnit;
            _isSelect = isSelect;
            AddMeasurementUnitCommand = new Command(() => ExecuteAddMeasurementUnitCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Command<MeasurementUnitDisplay>((item) => ExecuteCollectionViewLongPressCommand(item));
            CollectionViewTapCommand = new Command<MeasurementUnitDisplay>((item) => ExecuteCollectionViewTapCommand(item));
            BadgeTapCommand = new Command<MeasurementUnitDisplay>((item) => ExecuteBadgeTapCommand(item));
            // Starts outside selection mode; IsSelection is already false by default.
            NotSelection = true;
            LoadMeasurementUnits();
        }

        public async void LoadMeasurementUnits()
        {
            ServiceResponse response = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnits();
            if (response.ResponseType != ResponseType.Success)
                return;
            // Rows start unselected, and the current unit's icon background gets the same light
            // blue that ToggleSelection uses for selected rows; Name.First throws on an empty
            // name.
            MeasurementUnitsList = ((List<MeasurementUnit>)response.ResponseObject).Select(unit => new MeasurementUnitDisplay
            {
                MeasurementUnitId = unit.MeasurementUnitId,
                Name = unit.Name,
                BadgeText = unit.Name.First().ToString().ToUpper(),
                IsDefault = unit.IsDefault,
                IsSelected = false,
                NotSelected = true,
                BackgroundColor = Color.White,
                IconBackgroundColor = _currentMeasurementUnit?.MeasurementUnitId == unit.MeasurementUnitId ? Color.FromHex("#E1F5FE") : Color.WhiteSmoke,
                TextColor = Color.Black,
                TouchDownEffect = SfEffects.Ripple
            }).ToList();
            ShowMeasurementUnits();
        }

        private void ShowMeasurementUnits()
        {
            // Case-insensitive substring filter; with empty text every unit is shown.
            var shown = string.IsNullOrEmpty(SearchText) ? MeasurementUnitsList : MeasurementUnitsList.Where(l => l.Name.ToLower().Contains(SearchText.ToLower()));
            // True sorts before false, so a default unit heads the list: units B (default) and A
            // are shown as B, A.
            MeasurementUnits = new ObservableCollection<MeasurementUnitDisplay>(shown.OrderByDescending(l => l.IsDefault).ThenBy(l => l.Name));
            OnPropertyChanged(nameof(MeasurementUnits));
        }

        public void ExecuteAddMeasurementUnitCommand()
        {
            // Keeps repeated taps from sending the add page message twice.
            if (!IsNavigating)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToMeasurementUnitAddPage");
            }
        }

        public void ExecuteCollectionViewLongPressCommand(MeasurementUnitDisplay item)
        {
            // Set in both modes, so in picker mode the tap after a long press does not send a
            // second selection.
            _isLongPress = true;
            if (_isSelect)
            {
                MessagingCenter.Send(this, "MeasurementUnitSelected", item);
                return;
            }
            // The first long press enters selection mode and also selects the pressed row.
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }
            ToggleSelection(item);
        }

        public void ExecuteCollectionViewTapCommand(MeasurementUnitDisplay item)
        {
            // Swallows exactly one tap after a long press.
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }
            if (_isSelect)
                MessagingCenter.Send(this, "MeasurementUnitSelected", item);
            else if (IsSelection)
                ToggleSelection(item);
            else if (!IsNavigating)
            {
                IsNavigating = true;
                // .Value requires the row to have an id.
                MessagingCenter.Send(this, "GoToMeasurementUnitEdit", item.MeasurementUnitId.Value);
            }
        }

        /// <summary>
        /// Behaves like a long press but leaves _isLongPress unset, so a following tap is handled
        /// normally.
        /// </summary>
        public void ExecuteBadgeTapCommand(MeasurementUnitDisplay item)
        {
            if (_isSelect)
            {
                MessagingCenter.Send(this, "MeasurementUnitSelected", item);
                return;
            }
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }
            ToggleSelection(item);
        }

        public void ExecuteEndSelectionCommand()
        {
            // Only rows in the shown collection are reset; the page is then told to clear its own
            // selection.
            foreach (var item in MeasurementUnits.Where(l => l.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
            }
            SelectedCount = 0;
            IsSelection = false;
            NotSelection = true;
            MessagingCenter.Send(this, "MeasurementUnitsDeselectAllItems");
        }

        public void ToggleSelection(MeasurementUnitDisplay item)
        {
            item.IsSelected = !item.IsSelected;
            item.NotSelected = !item.IsSelected;
            item.BackgroundColor = item.IsSelected ? Color.Transparent : Color.White;
            item.IconBackgroundColor = item.IsSelected ? Color.FromHex("#E1F5FE") : Color.WhiteSmoke;
            // The count moves by one per toggle: selecting three rows and then deselecting one
            // leaves 2.
            SelectedCount += item.IsSelected ? 1 : -1;
            // The message name tells the page whether to select or deselect the row in its own
            // view.
            MessagingCenter.Send(this, item.IsSelected ? "MeasurementUnitsSelectItem" : "MeasurementUnitsDeselectItem", item);
        }

        public async void DeleteSelectedMeasurementUnits()
        {
            // Leaves selection mode before deleting; selected rows are taken from the shown
            // collection, so units hidden by the current search are not deleted.
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;
            foreach (var item in MeasurementUnits.Where(l => l.IsSelected).ToList())
                await DeleteOne(item.MeasurementUnitId.Value);
            // Rebuilds once after every delete has finished; units whose delete failed stay in the
            // list.
            ShowMeasurementUnits();
        }

        public async void DeleteMeasurementUnit(int measurementUnitId)
        {
            // Deletes one unit by id; the shown rows are rebuilt afterwards whether or not the
            // delete succeeded.
            await DeleteOne(measurementUnitId);
            ShowMeasurementUnits();
        }

        private async System.Threading.Tasks.Task DeleteOne(int measurementUnitId)
        {
            // The unit leaves MeasurementUnitsList only when the service reports success.
            ServiceResponse response = await DependencyService.Get<IMeasurementUnitsService>().DeleteMeasurementUnit(measurementUnitId);
            if (response.ResponseType == ResponseType.Success)
                MeasurementUnitsList.RemoveAll(l => l.MeasurementUnitId == measurementUnitId);
        }

        /// <summary>
        /// Makes the unit the one new items get; the previous default stops being it.
        /// </summary>
        public async void SetDefault(int measurementUnitId)
        {
            var service = DependencyService.Get<IMeasurementUnitsService>();
            // Updates only the current defaults and the target, one at a time; each keeps its name
            // and is sent with IsDefault true only if it is the target, so with A default and B
            // chosen, A goes with false and B with true.
            foreach (var unit in MeasurementUnitsList.Where(l => l.IsDefault || l.MeasurementUnitId == measurementUnitId))
            {
                var isDefault = unit.MeasurementUnitId == measurementUnitId;
                var response = await service.UpdateMeasurementUnit(new MeasurementUnit { MeasurementUnitId = unit.MeasurementUnitId.Value, Name = unit.Name, IsDefault = isDefault });
                // Each unit's flag changes locally only when its own update succeeds.
                if (response.ResponseType == ResponseType.Success)
                    unit.IsDefault = isDefault;
            }
            // Re-sorting moves the new default to the top.
            ShowMeasurementUnits();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name; no subscribers means no event.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
