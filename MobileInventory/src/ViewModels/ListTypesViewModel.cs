using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

using Xamarin.Forms;
using Syncfusion.XForms.EffectsView;

using MobileInventory.Models;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Resources;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// View model for the list-types screen. Navigation and view updates go out as MessagingCenter
    /// messages from this instance, so the view must subscribe with this type as the sender. Tap
    /// opens an item, and long press or badge tap enters bulk-selection mode.
    /// </summary>
    public class ListTypesViewModel : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// IsSelection and NotSelection are kept as opposites. Every place that sets one also sets
        /// the other.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        private int selectedCount;

        /// <summary>
        /// This class only ever sets this to true, to block a second navigation. It has to be
        /// cleared from outside before another navigation can start.
        /// </summary>
        public bool IsNavigating;
        /// <summary>
        /// Set by a long press so that the tap event which follows it is swallowed instead of
        /// toggling the item a second time.
        /// </summary>
        private bool _isLongPress;

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the list of list type objects read from the database. The call to the database is
        ///     asynchronous.
        /// </summary>
        public List<ListTypeDisplay> ListTypesList { get; set; }

        /// <summary>
        ///     Gets or sets the list types to be displayed by the view. It is a
        ///     observable collection so the view will update when the
        ///     collection is changed.
        /// </summary>
        public ObservableCollection<ListTypeDisplay> ListTypes { get; set; } =
                   new ObservableCollection<ListTypeDisplay>();

        /// <summary>
        ///     Gets or sets a value if we are in selection mode in the collection view and or toolbar items are visible.
        /// </summary>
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

        /// <summary>
        ///     Gets or sets a value if any items are not selected in the collection view.
        /// </summary>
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

        /// <summary>
        ///     Gets or sets a value for how many values are selected.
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

        public Command AddListTypeCommand { get; set; }
        public Command EndSelectionCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }
        public Command BackCommand { get; set; }

        #endregion

        #region Constructors
        
        /// <summary>
        /// public constructor
        /// </summary>
        public ListTypesViewModel()
        {
            // create the commands - messy anon function due to XAML parser limitations
            AddListTypeCommand = new Command(() => ExecuteAddListTypeCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Command<ListTypeDisplay>((ListTypeDisplay longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<ListTypeDisplay>((ListTypeDisplay tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<ListTypeDisplay>((ListTypeDisplay tappedItem) => ExecuteBadgeTapCommand(tappedItem));
            BackCommand = new Command(() => ExecuteBackCommand());

            // Sets the starting state to match IsSelection's default of false.
            NotSelection = true;

            // load the list types
            LoadListTypes();
        }

        #endregion

        #region Setup Code

        /// <summary>
        ///     Loads list types from the database.
        /// </summary>
        public async void LoadListTypes()
        {
            // create a new list
            ListTypesList = new List<ListTypeDisplay>();

            // see if we have any list types
            ServiceResponse response = await DependencyService.Get<IListTypesService>().GetListTypes();

            // success
            if (response.ResponseType == ResponseType.Success)
            {
                // enumerate the list types
                foreach (ListType listType in (List<ListType>)response.ResponseObject)
                {
                    // set the object settings
                    ListTypeDisplay listTypeDisplay = new ListTypeDisplay()
                    {
                        ListTypeId = listType.ListTypeId,
                        Name = listType.Name,
                        StockChange = (StockChange?) listType.StockChange
                    };

                    // build the list type stock change
                    if (listTypeDisplay.StockChange != null)
                    {
                        // The icon is chosen by comparing localized text against the four resource
                        // strings. A value that matches none of them leaves StockChangeIcon unset.
                        if (listTypeDisplay.StockChange.GetLocalizedEnum() == AppResources.StockChange_Add)
                        {
                            listTypeDisplay.StockChangeIcon = "\uF319";
                        }
                        else if (listTypeDisplay.StockChange.GetLocalizedEnum() == AppResources.StockChange_Subtract)
                        {
                            listTypeDisplay.StockChangeIcon = "\uF318";
                        }
                        else if (listTypeDisplay.StockChange.GetLocalizedEnum() == AppResources.StockChange_NewStock)
                        {
                            listTypeDisplay.StockChangeIcon = "\uF316";
                        }
                        else if (listTypeDisplay.StockChange.GetLocalizedEnum() == AppResources.StockChange_NoChange)
                        {
                            listTypeDisplay.StockChangeIcon = "\uF15B";
                        }
                    }

                    // Requires a non-empty Name, because First() throws on an empty string. For
                    // example, "bolts" gives the badge "B".
                    listTypeDisplay.BadgeText = listType.Name.First().ToString().ToUpper();

                    listTypeDisplay.IsSelected = false;
                    // NotSelected always mirrors IsSelected so the view can bind to either without
                    // a converter.
                    listTypeDisplay.NotSelected = true;

                    // set some base values - our things is to make the settings dark on light or light on dark then alter the background
                    listTypeDisplay.BackgroundColor = Color.White;
                    // These are the unselected colours. ToggleSelection and
                    // ExecuteEndSelectionCommand restore the same pair.
                    listTypeDisplay.IconBackgroundColor = Color.WhiteSmoke;

                    // set the touch effect
                    listTypeDisplay.TouchDownEffect = SfEffects.None;

                    // add the list type display object to the list
                    ListTypesList.Add(listTypeDisplay);
                }

                // load the observable collection
                ListTypes = new ObservableCollection<ListTypeDisplay>(ListTypesList.OrderByDescending(l => l.ListTypeId));

                // tell the view the lists have changed
                OnPropertyChanged(nameof(ListTypes));
            }
        }

        #endregion

        #region Command Execution Code

        /// <summary>
        /// perform addition of a new list type
        /// </summary>
        public void ExecuteAddListTypeCommand()
        {
            // Stops repeated taps from sending the navigation message more than once.
            if (!IsNavigating)
            {
                // set that we are navigating
                IsNavigating = true;

                // notify that we are navigating so view exits
                MessagingCenter.Send(this, "GoToListTypeAddPage");
            }
        }

        /// <summary>
        ///     Executes the collection view long press command.
        /// </summary>
        public void ExecuteCollectionViewLongPressCommand(ListTypeDisplay longPressedItem)
        {
            // The next tap is ignored however much later it arrives. A long press with no
            // following tap event therefore makes the next real tap do nothing.
            _isLongPress = true;

            // if this is the first press disable navigation so we can bulk select
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }

            // toggle the selected item
            ToggleSelection(longPressedItem);
        }

        /// <summary>
        ///     Executes the collection view tap command.
        /// </summary>
        public void ExecuteCollectionViewTapCommand(ListTypeDisplay tappedItem)
        {
            // deal with long press/tap bug that is in syncfusion collection view
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }

            // In selection mode a tap toggles the item, and it never navigates. Outside it,
            // ListTypeId must have a value, because .Value throws on null.
            if (IsSelection)
            {
                // toggle tapped item
                ToggleSelection(tappedItem);
            }
            else
            {
                // if we are not navigating, navigate to show the activity
                if (!IsNavigating)
                {
                    // set that we are navigating
                    IsNavigating = true;

                    // notify that we are navigating so view exits
                    MessagingCenter.Send(this, "GoToListTypeEdit", tappedItem.ListTypeId.Value);
                }
            }
        }

        /// <summary>
        /// handle the badge tap on the collection view
        /// </summary>
        public void ExecuteBadgeTapCommand(ListTypeDisplay tappedItem)
        {
            // if this is the first press disable navigation so we can bulk select
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }

            // toggle the selected item
            ToggleSelection(tappedItem);
        }

        /// <summary>
        /// end selection mode
        /// </summary>
        public void ExecuteEndSelectionCommand()
        {
            // enumerate all selected items
            foreach (ListTypeDisplay s in ListTypes.Where(l => l.IsSelected).ToList())
            {
                // set the selection values
                s.IsSelected = false;
                s.NotSelected = true;

                // set some base values - our things is to make the settings dark on light or light on dark then alter the background
                s.BackgroundColor = Color.White;
                s.IconBackgroundColor = Color.WhiteSmoke;

                // Decremented once per item cleared, so it ends at 0 only when it matched the
                // number of selected items.
                SelectedCount -= 1;
            }

            // we are no selection mode
            IsSelection = false;
            // The message below lets the view clear its own selection state, which is separate
            // from the IsSelected flags reset here.
            NotSelection = true;

            // tell the view the lists have changed
            MessagingCenter.Send(this, "ListTypesDeselectAllItems");
        }

        /// <summary>
        /// close the view cleaning up the memory
        /// </summary>
        public void ExecuteBackCommand()
        {
            // tell the view the lists have changed
            MessagingCenter.Send(this, "CleanUpAndExit");
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// toggle the selected item
        /// </summary>
        public void ToggleSelection(ListTypeDisplay item)
        {
            // deselct item
            if (item.IsSelected)
            {
                // set the selection values
                item.IsSelected = false;
                item.NotSelected = true;

                // set some base values - our things is to make the settings dark on light or light on dark then alter the background
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;

                // remove the touch effect
                item.TouchDownEffect = SfEffects.None;

                SelectedCount -= 1;

                // tell the view the lists have changed
                MessagingCenter.Send(this, "ListTypeDeselectItem", item);
            }

            // select item
            else
            {
                // set the selection values
                item.IsSelected = true;
                item.NotSelected = false;

                // set some base values - our things is to make the settings dark on light or light on dark then alter the background
                item.BackgroundColor = Color.Transparent;
                // This is the selected-state tint. Deselecting puts back WhiteSmoke.
                item.IconBackgroundColor = Color.FromHex("#E1F5FE");

                // set the touch effect
                item.TouchDownEffect = SfEffects.BoundedRipple;

                // SelectedCount changes only here and when selection is cleared, so it tracks how
                // many items have IsSelected set.
                SelectedCount += 1;

                // tell the view the lists have changed
                MessagingCenter.Send(this, "ListTypeSelectItem", item);
            }
        }

        /// <summary>
        /// async void cannot be awaited, so callers get control back before any delete finishes.
        /// Exceptions from the service are not returned to them.
        /// </summary>
        public async void DeleteSelectedListTypes()
        {
            // Selection mode ends before the deletes run. The items' IsSelected flags are left set
            // because the loop below reads them to find what to delete.
            IsSelection = false;
            NotSelection = true;

            SelectedCount = 0;

            // enumerate the selected items
            foreach (ListTypeDisplay i in ListTypes.Where(l => l.IsSelected).Reverse().ToList())
            {
                // Deletes are awaited one at a time. The ToList snapshot lets items be removed
                // from ListTypes inside the loop, which would throw if the live collection were
                // enumerated. A failed delete leaves the item in both lists, still marked
                // IsSelected.
                ServiceResponse deleteResponse = await DependencyService.Get<IListTypesService>().DeleteListType(i.ListTypeId.Value);

                // success
                if (deleteResponse.ResponseType == ResponseType.Success)
                {
                    // ListTypes was built from the same instances as ListTypesList, so the object
                    // found here is the one held by ListTypes. A missing id passes null, and
                    // Remove then just returns false.
                    ListTypes.Remove(ListTypesList.Where(l => l.ListTypeId == i.ListTypeId).FirstOrDefault());
                    // The lookup repeats against the unchanged ListTypesList, so it finds the same
                    // instance that was just removed from ListTypes.
                    ListTypesList.Remove(ListTypesList.Where(l => l.ListTypeId == i.ListTypeId).FirstOrDefault());
                }
            }

            // notify change
            OnPropertyChanged(nameof(ListTypes));
        }

        /// <summary>
        /// Deletes a single list type by id. On failure both lists stay as they were, but the
        /// change notification is still raised.
        /// </summary>
        public async void DeleteListType(int listTypeId)
        {
            // delete item
            ServiceResponse deleteResponse = await DependencyService.Get<IListTypesService>().DeleteListType(listTypeId);

            // success
            if (deleteResponse.ResponseType == ResponseType.Success)
            {
                ListTypes.Remove(ListTypesList.Where(l => l.ListTypeId == listTypeId).FirstOrDefault());
                ListTypesList.Remove(ListTypesList.Where(l => l.ListTypeId == listTypeId).FirstOrDefault());
            }

            // notify change
            OnPropertyChanged(nameof(ListTypes));
        }

        /// <summary>
        /// property changed handler
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
