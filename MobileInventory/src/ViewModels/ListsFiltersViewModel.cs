/*
 * Backs a sort-and-filter screen for inventory lists, where each option is shown as a tappable
 * chip. The constructor turns the caller's sort fields and string lists into ChipItem collections
 * and marks the chips that match the current settings. The tap commands change only the chips'
 * IsSelected flag and colors. Nothing goes back to the caller's objects until
 * ExecuteApplyFilterCommand copies the chip state into SortFields, SortOrders, ShowDeleted and
 * FilterFields and sends an "ApplyFilters" message. Reset clears the chips and then runs apply as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileInventory.Helpers;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Works in two stages: the chip collections are the editable state, and the lists passed to
    /// the constructor are the committed state that apply overwrites.
    /// </summary>
    public class ListsFiltersViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sort, sort-order and show-deleted chips are single-choice groups. Stock-change, user and
        /// type chips are multi-choice toggles. Apply and reset take no parameter, while every chip
        /// command receives the tapped ChipItem.
        /// </summary>
        public Command ApplyFilterCommand { get; set; }
        public Command SortItemSelectedCommand { get; set; }
        public Command SortOrderSelectedCommand { get; set; }
        public Command ShowDeletedSelectedCommand { get; set; }
        public Command FilterItemStockChangeSelectedCommand { get; set; }
        public Command ResetButtonCommand { get; set; }

        /// <summary>
        /// Holds the start of the date range. Null means no lower bound, and apply writes null back
        /// into FilterFields[1] for it.
        /// </summary>
        private DateTime? filterDateStart = null;
        public DateTime? FilterDateStart
        {
            get => filterDateStart;
            set
            {
                // The event is raised only on a real change, so setting the value the binding
                // already holds triggers no extra notification.
                if (filterDateStart != value)
                {
                    filterDateStart = value;
                    OnPropertyChanged(nameof(FilterDateStart));
                }                    
            }
        }

        /// <summary>
        /// Holds the end of the date range. Null means no upper bound, and apply stores it into
        /// FilterFields[2] the same way as the start date.
        /// </summary>
        private DateTime? filterDateEnd = null;
        public DateTime? FilterDateEnd
        {
            get => filterDateEnd;
            set
            {
                if (filterDateEnd != value)
                {
                    filterDateEnd = value;
                    OnPropertyChanged(nameof(FilterDateEnd));
                }                    
            }
        }

        /// <summary>
        /// Toggle commands for the user and type chip groups. Like the stock-change command, each
        /// receives the tapped ChipItem.
        /// </summary>
        public Command FilterItemUserSelectedCommand { get; set; }
        public Command FilterItemTypeSelectedCommand { get; set; }

        /// <summary>
        /// The constructor stores these as references to the caller's lists, not copies, so apply
        /// changes the caller's SortField objects and FilterField value lists directly.
        /// </summary>
        public List<SortField> SortFields { get; set; }
        public List<SortField> SortOrders { get; set; }
        public List<SortField> ShowDeleted { get; set; }
        public List<FilterField> FilterFields { get; set; }

        /// <summary>
        /// Chip collections bound to the view. Each one is filled once in the constructor and never
        /// has items added or removed afterwards.
        /// </summary>
        public ObservableCollection<ChipItem> SortItems { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<ChipItem> SortOrdersItems { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<ChipItem> ShowDeletedItems { get; set; } = new ObservableCollection<ChipItem>();

        public ObservableCollection<ChipItem> FilterItemsStockChange { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<ChipItem> FilterItemsUser { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<ChipItem> FilterItemsType { get; set; } = new ObservableCollection<ChipItem>();

        /// <summary>
        /// Set to true by every chip handler and by reset. Nothing in this class sets it back to
        /// false, so it records whether the user touched any chip since construction.
        /// </summary>
        public bool HasChangesFilter = false;
        /// <summary>
        /// filterFields is read by position: 0 holds stock-change names, 1 the start date string, 2
        /// the end date string, 3 user names and 4 type names. Entries 1 and 2 must have at least
        /// one element in Value, because Value[0] is read directly.
        /// </summary>
        public ListsFiltersViewModel(List<SortField> sortFields, List<SortField> sortOrders, List<SortField> showDeleted, List<FilterField> filterFields,
            List<string> stockChanges, List<string> users, List<string> types)
        {
            ApplyFilterCommand = new Command(() => ExecuteApplyFilterCommand());
            SortItemSelectedCommand = new Command<ChipItem>((ChipItem sortItem) => ExecuteSortItemSelectedCommand(sortItem));
            SortOrderSelectedCommand = new Command<ChipItem>((ChipItem sortItem) => ExecuteSortOrderSelectedCommand(sortItem));
            ShowDeletedSelectedCommand = new Command<ChipItem>((ChipItem sortItem) => ExecuteShowDeletedSelectedCommand(sortItem));

            FilterItemStockChangeSelectedCommand = new Command<ChipItem>((ChipItem filterItem) => ExecuteFilterItemStockChangeSelectedCommand(filterItem));

            ResetButtonCommand = new Command(() => ExecuteResetButtonCommand());

            FilterItemUserSelectedCommand = new Command<ChipItem>((ChipItem filterItem) => ExecuteFilterItemUserSelectedCommand(filterItem));
            FilterItemTypeSelectedCommand = new Command<ChipItem>((ChipItem filterItem) => ExecuteFilterItemTypeSelectedCommand(filterItem));

            SortFields = sortFields;
            SortOrders = sortOrders;
            ShowDeleted = showDeleted;
            FilterFields = filterFields;

            // Each sort field becomes a chip with the same display name. Apply later finds a chip
            // by that name, so the names tie the chips to their fields. Every chip starts with the
            // gray background and black text.
            foreach (var s in sortFields)
            {
                SortItems.Add(new ChipItem
                {
                    Name = s.DisplayName,
                    IsSelected = s.IsActive,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }

            // Only the first chip whose field was active gets the selected colors. If several
            // fields were active, the later ones keep IsSelected true but stay gray. If none was
            // active, no chip looks selected.
            var sortItem = SortItems.Where(s => s.IsSelected).FirstOrDefault();
            if (sortItem != null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

            foreach (var s in sortOrders)
            {
                SortOrdersItems.Add(new ChipItem
                {
                    Name = s.DisplayName,
                    IsSelected = s.IsActive,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }
            // Same first-active highlighting for the sort-order chips.
            var sortOrderItem = SortOrdersItems.Where(s => s.IsSelected).FirstOrDefault();
            if (sortOrderItem != null)
            {
                sortOrderItem.IsSelected = true;
                sortOrderItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortOrderItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

            foreach (var s in showDeleted)
            {
                ShowDeletedItems.Add(new ChipItem
                {
                    Name = s.DisplayName,
                    IsSelected = s.IsActive,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }
            // Same first-active highlighting for the show-deleted chips.
            var showDeleteditem = ShowDeletedItems.Where(s => s.IsSelected).FirstOrDefault();
            if (showDeleteditem != null)
            {
                showDeleteditem.IsSelected = true;
                showDeleteditem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                showDeleteditem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

            // Stock-change chips start unselected. The loop below then selects those whose name
            // already appears in FilterFields[0].Value.
            foreach (var s in stockChanges)
            {
                FilterItemsStockChange.Add(new ChipItem
                {
                    Name = s,
                    IsSelected = false,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }

            // A null value list means no stock-change filter is stored, so every chip stays
            // unselected. With the list ["In", "Out"] and chips In, Out and Adjust, the In and Out
            // chips are highlighted.
            if (filterFields[0].Value != null)
            {
                foreach (var f in FilterItemsStockChange.Where(f => filterFields[0].Value.Contains(f.Name)).ToList())
                {
                    f.IsSelected = true;
                    f.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                    f.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
                }
            }

            // The stored strings are written by apply with ToShortDateString, and DateTime.Parse
            // reads them back. Both use the current culture, so a saved value round-trips on the
            // same device settings. A null string gives a null date.
            FilterDateStart = (filterFields[1].Value[0]) == null ? null :
                        (DateTime?)DateTime.Parse(filterFields[1].Value[0]);

            FilterDateEnd = (filterFields[2].Value[0]) == null ? null :
                        (DateTime?)DateTime.Parse(filterFields[2].Value[0]);

            foreach (var s in users)
            {
                FilterItemsUser.Add(new ChipItem
                {
                    Name = s,
                    IsSelected = false,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }

            // Marks the user chips whose names appear in FilterFields[3].Value, when that list is
            // not null.
            if (filterFields[3].Value != null)
            {
                foreach (var f in FilterItemsUser.Where(f => filterFields[3].Value.Contains(f.Name)).ToList())
                {
                    f.IsSelected = true;
                    f.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                    f.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
                }
            }

            foreach (var s in types)
            {
                FilterItemsType.Add(new ChipItem
                {
                    Name = s,
                    IsSelected = false,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }

            // Marks the type chips whose names appear in FilterFields[4].Value, when that list is
            // not null.
            if (filterFields[4].Value != null)
            {
                foreach (var f in FilterItemsType.Where(f => filterFields[4].Value.Contains(f.Name)).ToList())
                {
                    f.IsSelected = true;
                    f.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                    f.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
                }
            }
        }


        /// <summary>
        /// Resets the three single-choice groups to their first chip, clears every multi-choice
        /// chip and both dates, then commits the result through apply. The reset reaches the
        /// caller's objects and sends the "ApplyFilters" message without a separate apply tap.
        /// </summary>
        public void ExecuteResetButtonCommand()
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            //sort
            var currsortItem = SortItems.Where(si => si.IsSelected).FirstOrDefault();
            // Taken before the current selection is cleared. If the current chip is also the first
            // one, it is turned off and then back on.
            var firstSortItem = SortItems.FirstOrDefault();
            // The group moves to its first chip only when some chip is selected. For chips A, B, C
            // with B selected, B turns gray and A gets the selected colors. When no chip is
            // selected, the group stays as it is.
            if (currsortItem != null)
            {
                currsortItem.IsSelected = false;
                currsortItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currsortItem.TextColor = Color.Default;

                firstSortItem.IsSelected = true;
                firstSortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                firstSortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
            //sort order
            var currsortOrderItem = SortOrdersItems.Where(si => si.IsSelected).FirstOrDefault();
            // Same move-to-first logic for the sort-order group.
            var firstSortOrderItem = SortOrdersItems.FirstOrDefault();
            if (currsortOrderItem != null)
            {
                currsortOrderItem.IsSelected = false;
                currsortOrderItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currsortOrderItem.TextColor = Color.Default;

                firstSortOrderItem.IsSelected = true;
                firstSortOrderItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                firstSortOrderItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

            //show deleted
            var currshowDeletedItem = ShowDeletedItems.Where(si => si.IsSelected).FirstOrDefault();
            // Same move-to-first logic for the show-deleted group.
            var firstShowDeletedItem = ShowDeletedItems.FirstOrDefault();
            if (currshowDeletedItem != null)
            {
                currshowDeletedItem.IsSelected = false;
                currshowDeletedItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currshowDeletedItem.TextColor = Color.Default;

                firstShowDeletedItem.IsSelected = true;
                firstShowDeletedItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                firstShowDeletedItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

            // Clears every selected stock-change chip. Deselected chips here get Color.Default
            // text instead of the Color.Black used elsewhere.
            foreach (var f in FilterItemsStockChange.Where(f => f.IsSelected).ToList())
            {
                f.IsSelected = false;
                f.BackgroundColor = Color.FromHex("#EEEEEE");
                f.TextColor = Color.Default;
            }

            // Goes through the property setters, so a bound date picker receives the change
            // notification.
            FilterDateStart = null;
            FilterDateEnd = null;

            // Clears the user chips.
            foreach (var f in FilterItemsUser.Where(f => f.IsSelected).ToList())
            {
                f.IsSelected = false;
                f.BackgroundColor = Color.FromHex("#EEEEEE");
                f.TextColor = Color.Default;
            }

            // Clears the type chips.
            foreach (var f in FilterItemsType.Where(f => f.IsSelected).ToList())
            {
                f.IsSelected = false;
                f.BackgroundColor = Color.FromHex("#EEEEEE");
                f.TextColor = Color.Default;
            }

            // Runs last, so the cleared chip state and the null dates are what get written back.
            ExecuteApplyFilterCommand();

        }

        /// <summary>
        /// Writes the chip state back to the caller's objects and then announces it. Each field's
        /// IsActive is set to its chip's IsSelected flag, so fields whose chips are unselected are
        /// switched off.
        /// </summary>
        public void ExecuteApplyFilterCommand()
        {
            foreach (var sortField in SortFields)
            {
                // Each field finds its chip by comparing the chip Name with its DisplayName, and
                // the match is set when the constructor builds the chips.
                if (SortItems.Where(s => s.Name == sortField.DisplayName).FirstOrDefault().IsSelected)
                {
                    sortField.IsActive = true;
                }
                else
                {
                    sortField.IsActive = false;
                }
            }

            // Applies the same name-matched copy to the sort orders.
            foreach (var sortOrder in SortOrders)
            {
                if (SortOrdersItems.Where(s => s.Name == sortOrder.DisplayName).FirstOrDefault().IsSelected)
                {
                    sortOrder.IsActive = true;
                }
                else
                {
                    sortOrder.IsActive = false;
                }
            }

            // Applies the same name-matched copy to the show-deleted options.
            foreach (var showDeleted in ShowDeleted)
            {
                if (ShowDeletedItems.Where(s => s.Name == showDeleted.DisplayName).FirstOrDefault().IsSelected)
                {
                    showDeleted.IsActive = true;
                }
                else
                {
                    showDeleted.IsActive = false;
                }
            }

            // Updates FilterFields[0].Value in place instead of rebuilding it. A selected chip's
            // name is added only if it is missing, and an unselected chip's name is removed if
            // present, so repeated applies add no duplicates. Names in the list that match no chip
            // are left untouched.
            foreach (var f in FilterItemsStockChange)
            {
                if (f.IsSelected)
                {
                    if (!FilterFields[0].Value.Contains(f.Name))
                    {
                        FilterFields[0].Value.Add(f.Name);
                    }
                }
                else
                {
                    if (FilterFields[0].Value.Contains(f.Name))
                    {
                        FilterFields[0].Value.Remove(f.Name);
                    }
                }
            }

            // Dates are stored as culture-dependent short date strings, or null when unset. The
            // constructor parses these strings back.
            FilterFields[1].Value[0] = (FilterDateStart.HasValue) ? FilterDateStart.Value.ToShortDateString() : null;
            FilterFields[2].Value[0] = (FilterDateEnd.HasValue) ? FilterDateEnd.Value.ToShortDateString() : null;

            // Same add-or-remove sync for the user filter, in FilterFields[3].Value.
            foreach (var f in FilterItemsUser)
            {
                if (f.IsSelected)
                {
                    if (!FilterFields[3].Value.Contains(f.Name))
                    {
                        FilterFields[3].Value.Add(f.Name);
                    }
                }
                else
                {
                    if (FilterFields[3].Value.Contains(f.Name))
                    {
                        FilterFields[3].Value.Remove(f.Name);
                    }
                }
            }

            // Same add-or-remove sync for the type filter, in FilterFields[4].Value.
            foreach (var f in FilterItemsType)
            {
                if (f.IsSelected)
                {
                    if (!FilterFields[4].Value.Contains(f.Name))
                    {
                        FilterFields[4].Value.Add(f.Name);
                    }
                }
                else
                {
                    if (FilterFields[4].Value.Contains(f.Name))
                    {
                        FilterFields[4].Value.Remove(f.Name);
                    }
                }
            }

            // Sends the view model itself as the sender, so subscribers listening for
            // "ApplyFilters" from this type can read the updated lists through it.
            MessagingCenter.Send(this, "ApplyFilters");
        }

        /// <summary>
        /// Single-choice selection for the sort group. Tapping a chip moves the highlight to it,
        /// and tapping the chip that is already selected changes nothing, so the group can't be
        /// emptied by a tap.
        /// </summary>
        public void ExecuteSortItemSelectedCommand(ChipItem sortItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            var currsortItem = SortItems.Where(si => si.IsSelected).FirstOrDefault();
            // There are three cases. If another chip is selected, that chip is cleared and the
            // tapped one is selected. If nothing is selected, the tapped chip is selected. If the
            // tapped chip is the current one, neither branch runs.
            if (currsortItem != null && currsortItem != sortItem)
            {
                currsortItem.IsSelected = false;
                currsortItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currsortItem.TextColor = Color.Black;

                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
            else if(currsortItem == null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

        }

        /// <summary>
        /// Same single-choice behavior for the sort-order chips.
        /// </summary>
        public void ExecuteSortOrderSelectedCommand(ChipItem sortItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            var currsortItem = SortOrdersItems.Where(si => si.IsSelected).FirstOrDefault();
            if (currsortItem != null && currsortItem != sortItem)
            {
                currsortItem.IsSelected = false;
                currsortItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currsortItem.TextColor = Color.Black;

                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
            else if (currsortItem == null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

        }

        /// <summary>
        /// Same single-choice behavior for the show-deleted chips.
        /// </summary>
        public void ExecuteShowDeletedSelectedCommand(ChipItem sortItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            var currsortItem = ShowDeletedItems.Where(si => si.IsSelected).FirstOrDefault();
            if (currsortItem != null && currsortItem != sortItem)
            {
                currsortItem.IsSelected = false;
                currsortItem.BackgroundColor = Color.FromHex("#EEEEEE");
                currsortItem.TextColor = Color.Black;

                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
            else if (currsortItem == null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

        }

        /// <summary>
        /// Multi-choice toggle for stock-change chips: a selected chip becomes unselected and an
        /// unselected one becomes selected. Other chips in the group are not touched.
        /// </summary>
        public void ExecuteFilterItemStockChangeSelectedCommand(ChipItem filterItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            // The check is whether the tapped chip is among the currently selected chips. For a
            // chip from this collection, that matches its own IsSelected flag.
            if (FilterItemsStockChange.Where(f => f.IsSelected).ToList().Contains(filterItem))
            {
                filterItem.IsSelected = false;
                filterItem.BackgroundColor = Color.FromHex("#EEEEEE");
                filterItem.TextColor = Color.Black;
            }
            else
            {
                filterItem.IsSelected = true;
                filterItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                filterItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }

        }

        /// <summary>
        /// Multi-choice toggle for user chips, using the same selected-set check.
        /// </summary>
        public void ExecuteFilterItemUserSelectedCommand(ChipItem filterItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            if (FilterItemsUser.Where(f => f.IsSelected).ToList().Contains(filterItem))
            {
                filterItem.IsSelected = false;
                filterItem.BackgroundColor = Color.FromHex("#EEEEEE");
                filterItem.TextColor = Color.Black;
            }
            else
            {
                filterItem.IsSelected = true;
                filterItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                filterItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
        }

        /// <summary>
        /// Multi-choice toggle for type chips, using the same selected-set check.
        /// </summary>
        public void ExecuteFilterItemTypeSelectedCommand(ChipItem filterItem)
        {
            if (!HasChangesFilter)
            {
                HasChangesFilter = true;
            }

            if (FilterItemsType.Where(f => f.IsSelected).ToList().Contains(filterItem))
            {
                filterItem.IsSelected = false;
                filterItem.BackgroundColor = Color.FromHex("#EEEEEE");
                filterItem.TextColor = Color.Black;
            }
            else
            {
                filterItem.IsSelected = true;
                filterItem.BackgroundColor = (Color)App.Current.Resources["PrimaryColor"];
                filterItem.TextColor = (Color)App.Current.Resources["OnPrimaryColor"];
            }
        }

        /// <summary>
        /// With CallerMemberName, a call from inside a property setter could leave out the name.
        /// The date setters pass it explicitly with nameof.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
