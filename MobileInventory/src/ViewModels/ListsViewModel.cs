/*
 * Backs a screen that lists stock lists. LoadLists fetches lists from IListsService, looks up user
 * and list-type names and each list's item count, and builds ListDisplay rows into the master
 * ListsList. It then publishes the non-deleted rows through the bound Lists collection.
 * ApplyFilters and SearchLists rebuild Lists from ListsList, so ListsList holds every row and
 * Lists is a derived view that is replaced on each refresh. Selection mode starts on a long press
 * or badge tap and is counted by SelectedCount; delete, restore and export act on both collections
 * and tell the page what happened through MessagingCenter messages. Card subtitles are built from
 * ListsCardFieldOrders, so LoadListsCardFieldsCustomLayout has to run before LoadLists for
 * configured fields to appear.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.ViewModels.BaseViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// IsBusy, inherited from BaseViewModel, guards LoadLists, DeleteList, DeleteSelectedLists and
    /// ReturnDeletedList against overlapping runs, and each of them clears it at the end of its
    /// normal path.
    /// </summary>
    public class ListsViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Set to true before a navigation message is sent and not set back to false anywhere in
        /// this class, so later taps and add requests are ignored until other code resets it.
        /// </summary>
        public bool IsNavigating;
        /// <summary>
        /// True from the constructor; SetInitialFilters builds the filter lists only while it is
        /// true and then clears it, so later calls keep the user's filter choices.
        /// </summary>
        public bool IsFirstFilter;
        private int selectedCount;
        /// <summary>
        /// isSelection and notSelection are kept as opposites: every path here that changes one
        /// also sets the other, so views can bind to either without a converter.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        private bool isCollectionEmpty;
        private bool isListsAndItemsEmpty;
        private bool isLimited;
        private bool isLoading;
        private bool isSearch;
        private string searchText;
        private bool isVisibleClearSearch;
        /// <summary>
        /// Set by the long-press handler so that the tap the same gesture fires next is swallowed
        /// by the tap handler instead of toggling or navigating.
        /// </summary>
        private bool _isLongPress;
        /// <summary>
        /// Lookup caches filled by the Load* helpers that LoadLists awaits. SetListCardFields and
        /// the name lookups read them, and a failed service call leaves the previous value in
        /// place.
        /// </summary>
        private List<ListCustomField> _listCustomFields;
        private List<User> _users;
        private List<ListType> _documents;
        /// <summary>
        /// One source per search request. Each new request cancels the previous one, so only the
        /// latest keystroke's search can replace Lists.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        #endregion

        #region Commands

        /// <summary>
        /// All commands are created in the constructor and forward to the public Execute* methods,
        /// so the same logic can also be called directly.
        /// </summary>
        public Command AddNewListCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }
        public Command ExportSelectedCommand { get; set; }
        public Command EndSelectionCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Number of rows selected; ToggleSelection raises and lowers it, and bulk actions reset it
        /// to zero.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                return selectedCount;
            }
            set
            {
                if (selectedCount != value)
                {
                    selectedCount = value;
                    OnPropertyChanged(nameof(SelectedCount));
                }
            }
        }

        public bool IsSelection
        {
            get
            {
                return isSelection;
            }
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
            get
            {
                return notSelection;
            }
            set
            {
                if (notSelection != value)
                {
                    notSelection = value;
                    OnPropertyChanged(nameof(NotSelection));
                }
            }
        }

        public bool IsCollectionEmpty
        {
            get
            {
                return isCollectionEmpty;
            }
            set
            {
                if (isCollectionEmpty != value)
                {
                    isCollectionEmpty = value;
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                }
            }
        }

        public bool IsListsAndItemsEmpty
        {
            get
            {
                return isListsAndItemsEmpty;
            }
            set
            {
                if (isListsAndItemsEmpty != value)
                {
                    isListsAndItemsEmpty = value;
                    OnPropertyChanged(nameof(IsListsAndItemsEmpty));
                }
            }
        }

        public bool IsLimited
        {
            get
            {
                return isLimited;
            }
            set
            {
                if (isLimited != value)
                {
                    isLimited = value;
                    OnPropertyChanged(nameof(IsLimited));
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public bool IsSearch
        {
            get
            {
                return isSearch;
            }
            set
            {
                if (isSearch != value)
                {
                    isSearch = value;
                    OnPropertyChanged(nameof(IsSearch));
                }
            }
        }

        /// <summary>
        /// Every change of the text starts a new debounced search, so typing never filters
        /// synchronously.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // The clear button is shown only while there is text to clear.
                    IsVisibleClearSearch = !string.IsNullOrEmpty(searchText);
                    SearchLists();
                }
            }
        }

        public bool IsVisibleClearSearch
        {
            get
            {
                return isVisibleClearSearch;
            }
            set
            {
                if (isVisibleClearSearch != value)
                {
                    isVisibleClearSearch = value;
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                }
            }
        }

        /// <summary>
        /// Every row from the last load, deleted ones included. Filters and search read from here,
        /// and Lists holds the same ListDisplay instances, so flag changes on a row show up in
        /// both.
        /// </summary>
        public List<ListDisplay> ListsList { get; set; }

        /// <summary>
        /// Bound collection. Refreshes replace it with a new instance, which is why each
        /// replacement is followed by OnPropertyChanged; delete and restore remove rows from it in
        /// place.
        /// </summary>
        public ObservableCollection<ListDisplay> Lists { get; set; } = new ObservableCollection<ListDisplay>();

        /// <summary>
        /// The Name of each entry must be a ListDisplay property name, because ApplyFilters sorts
        /// by looking the active Name up through reflection.
        /// </summary>
        public List<SortField> SortFields { get; set; }

        /// <summary>
        /// Entries are matched by their localized Name against the Ascending and Descending
        /// resource strings.
        /// </summary>
        public List<SortField> SortOrders { get; set; }

        /// <summary>
        /// Uses SortField only as a name/active pair. The filter and delete code read the single
        /// entry with IsActive set to decide which rows are visible.
        /// </summary>
        public List<SortField> ShowDeleted { get; set; }

        /// <summary>
        /// Read by position in ApplyFilters: index 0 is matched against each row's StockChange
        /// text, 1 and 2 hold the start and end dates, 3 the user names and 4 the list-type names.
        /// </summary>
        public List<FilterField> FilterFields { get; set; }

        /// <summary>
        /// Display order of subtitle fields. It may contain null entries for fields the saved
        /// layout hides.
        /// </summary>
        public List<ListsCardFieldOrder> ListsCardFieldOrders { get; set; } = new List<ListsCardFieldOrder>();

        #endregion

        #region Constructors

        public ListsViewModel()
        {
            AddNewListCommand = new Command(() => ExecuteAddNewListCommand());

            CollectionViewLongPressCommand = new Command<ListDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));

            CollectionViewTapCommand = new Command<ListDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));

            BadgeTapCommand = new Command<ListDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));

            ExportSelectedCommand = new Command(() => ExecuteExportSelectedCommand());

            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());

            // Default state: filters not yet built, selection mode off, and the limit flag copied
            // from the app once at construction.
            IsFirstFilter = true;
            NotSelection = true;
            IsLimited = App.IsLimited;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds ListsList from the database and publishes the default view. A call made while a
        /// load or another busy operation is running returns at once without loading.
        /// </summary>
        public async Task LoadLists()
        {
            if (IsLoading || IsBusy)
                return;

            IsBusy = true;
            IsLoading = true;

            // Cleared before the fetch, so if GetLists fails ListsList ends up empty while Lists
            // keeps its previous rows.
            ListsList = new List<ListDisplay>();

            var response = await DependencyService.Get<IListsService>().GetLists();

            if(response.ResponseType == Models.ResponseType.Success)
            {
                var listsFromDb = (List<List>)response.ResponseObject;

                // The caches must be filled before the loop, because the user and type names and
                // the card subtitle all read them.
                await LoadListCustomFields();
                await LoadUsers();
                await LoadDocuments();

                foreach (var item in listsFromDb)
                {
                    var list = new ListDisplay();

                    list.ListId = item.ListId;
                    list.Title = item.Title;
                    // Stored as a culture-formatted short date string; ApplyFilters parses it back
                    // with DateTime.Parse under the same current culture.
                    list.Date = item.Date.ToShortDateString();
                    // Stored as localized text, so both the icon choice below and the StockChange
                    // filter compare against localized resource strings.
                    list.StockChange = ((StockChange)item.StockChange).GetLocalizedEnum();
                    list.IsSelected = false;
                    list.NotSelected = true;
                    list.BackgroundColor = Color.White;
                    list.IconBackgroundColor = Color.WhiteSmoke;

                    // Picks a glyph string for each of the four stock-change kinds; if the text
                    // matches none of them, ListIcon is left unset.
                    if(list.StockChange == Resources.AppResources.StockChange_Add)
                    {
                        list.ListIcon = "\uf319";
                    }
                    else if (list.StockChange == Resources.AppResources.StockChange_Subtract)
                    {
                        list.ListIcon = "\uf318";
                    }
                    else if (list.StockChange == Resources.AppResources.StockChange_NewStock)
                    {
                        list.ListIcon = "\uf316";
                    }
                    else if (list.StockChange == Resources.AppResources.StockChange_NoChange)
                    {
                        list.ListIcon = "\uf15B";
                    }

                    list.IsDeleted = item.IsDeleted;
                    list.IsExported = item.IsExported;

                    // Unselected rows use the ripple touch effect; ToggleSelection switches it to
                    // None while a row is selected.
                    list.TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.Ripple;

                    if (item.UserId.HasValue)
                    {
                        // If no user matches the id, list.User stays unset and the row does not
                        // match any Users filter value.
                        var user = _users.Where(u => u.UserId == item.UserId).FirstOrDefault();
                        if (user != null)
                            list.User = user.Name;
                    }
                    if (item.TypeId.HasValue)
                    {
                        var document = _documents.Where(d => d.ListTypeId == item.TypeId).FirstOrDefault();
                        if (document != null)
                            list.Type = document.Name;
                    }

                    // One count query per list. If it fails, ItemCount is left as the default, and
                    // export then skips the list as empty.
                    response = await DependencyService.Get<IListsService>().GetListItemsCount(item.ListId);
                    if(response.ResponseType == Models.ResponseType.Success)
                    {
                        list.ItemCount = (int)response.ResponseObject;
                    }

                    // Built from ListsCardFieldOrders; if the layout has not been loaded yet, that
                    // collection is empty and the subtitle is empty.
                    list.ListFields = SetListCardFields(item);

                    ListsList.Add(list);
                }

                // Newest first by ListId, with deleted rows excluded, which matches the defaults
                // SetInitialFilters sets up (ListId, Descending, ShowDeleted No).
                Lists = new ObservableCollection<ListDisplay>(ListsList.Where(l => l.IsDeleted == false).OrderByDescending(l => l.ListId));
                OnPropertyChanged(nameof(Lists));
                IsCollectionEmpty = Lists.Count == 0;
            }

            IsLoading = false;
            IsBusy = false;
        }

        /// <summary>
        /// Asks the page to open the add screen, or reports that the limit is reached when the app
        /// is limited.
        /// </summary>
        public void ExecuteAddNewListCommand()
        {
            if(IsNavigating == false)
            {
                IsNavigating = true;

                //List limit
                if(App.IsLimited)
                {
                    // Counts ListsList, which includes deleted lists. With a limit of 10, eight
                    // active and two deleted lists already reach it.
                    if(ListsList.Count >= App.ListsLimit)
                    {
                        MessagingCenter.Send(this, "ListsLimitReached");
                        return;
                    }
                }

                MessagingCenter.Send(this, "GoToListAddPage");
            }
        }

        /// <summary>
        /// Deletes in two stages: a list not yet flagged is marked deleted, and a list already
        /// flagged is removed for good. The lookup is in Lists, so only a row currently shown can
        /// be deleted.
        /// </summary>
        public async void DeleteList(int listId)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            var list = Lists.Where(l => l.ListId == listId).FirstOrDefault();

            if(list != null)
            {
                if(list.IsDeleted == true)
                {
                    var deleteListResponse = await DependencyService.Get<IListsService>().DeleteListForever(listId);
                    if(deleteListResponse.ResponseType == Models.ResponseType.Success)
                    {
                        // The instance is found in ListsList; because Lists holds the same
                        // instances, removing it from both keeps the two collections in step.
                        Lists.Remove(ListsList.Where(l => l.ListId == listId).FirstOrDefault());
                        ListsList.Remove(ListsList.Where(l => l.ListId == listId).FirstOrDefault());

                        // Awaited only after a permanent removal, not after a soft delete.
                        await DependencyService.Get<IListsService>().CheckListsCountOnDelete();
                    }
                }
                else
                {
                    var changeDeleteStatusResponse = await DependencyService.Get<IListsService>().ChangeListDeleteStatus(listId, true);
                    if (changeDeleteStatusResponse.ResponseType == Models.ResponseType.Success)
                    {
                        list.IsDeleted = true;

                        // A null ShowDeleted means the filters were never built, so the view is
                        // the default non-deleted one and the row is removed. When the active
                        // option is Yes or All, the row stays visible with IsDeleted now true.
                        if(ShowDeleted != null)
                        {
                            if(ShowDeleted.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.ShowDeleted_No)
                            {
                                Lists.Remove(ListsList.Where(l => l.ListId == listId).FirstOrDefault());
                            }
                        }
                        else
                        {
                            Lists.Remove(ListsList.Where(l => l.ListId == listId).FirstOrDefault());
                        }
                    }
                }

                OnPropertyChanged(nameof(Lists));
                // Both emptiness flags are refreshed: one for the visible view and one, from
                // database counts, for whether there are no lists and no items at all.
                IsCollectionEmpty = Lists.Count == 0;
                IsListsAndItemsEmpty = await CheckIfListAndItemsEmpty();
            }

            IsBusy = false;
        }

        /// <summary>
        /// The flag is set before the null check, so the tap that follows is swallowed even when no
        /// item came with the long press.
        /// </summary>
        public void ExecuteCollectionViewLongPressCommand(ListDisplay longPressedItem)
        {
            _isLongPress = true;

            if (longPressedItem is null)
                return;

            // A long press on any row enters selection mode if it is not already on and selects
            // that row.
            if(IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(longPressedItem);
        }

        /// <summary>
        /// Ignores the tap that ends a long press. Otherwise it toggles the row in selection mode,
        /// or opens the list's detail page.
        /// </summary>
        public void ExecuteCollectionViewTapCommand(ListDisplay tappedItem)
        {
            if(_isLongPress)
            {
                _isLongPress = false;
                return;
            }

            if (tappedItem is null)
                return;

            // In selection mode a tap only changes the row's selection and never navigates.
            if(IsSelection == true)
            {
                ToggleSelection(tappedItem);
            }
            else
            {
                if(IsNavigating == false)
                {
                    IsNavigating = true;
                    MessagingCenter.Send(this, "GoToListDetail", tappedItem.ListId);
                }
            }
        }

        /// <summary>
        /// The badge behaves like a long press without the flag, so it enters selection mode and
        /// toggles the row.
        /// </summary>
        public void ExecuteBadgeTapCommand(ListDisplay tappedItem)
        {
            if (tappedItem is null)
                return;

            if(IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(tappedItem);
        }

        /// <summary>
        /// Flips one row's selection together with its colors and touch effect, keeps SelectedCount
        /// in step, and tells the page which row changed.
        /// </summary>
        public void ToggleSelection(ListDisplay item)
        {
            if (item.IsSelected == true)
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                item.TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.Ripple;

                // Keeps the count from going below zero when a row is deselected after the count
                // was already reset, as DeleteSelectedLists does.
                if (SelectedCount != 0)
                    SelectedCount--;

                MessagingCenter.Send(this, "ListsDeselectItem", item);
            }
            else
            {
                item.IsSelected = true;
                item.NotSelected = false;
                item.BackgroundColor = Color.Transparent;
                item.IconBackgroundColor = Color.FromHex("#E1F5FE");
                item.TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.None;

                SelectedCount++;

                MessagingCenter.Send(this, "ListsSelectItem", item);
            }
        }

        /// <summary>
        /// Applies DeleteList's two-stage rule to every selected row in one busy section, then
        /// refreshes the counts and emptiness flags once.
        /// </summary>
        public async void DeleteSelectedLists()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // Selection mode ends and the count is zeroed before the loop. The later
            // ToggleSelection calls then deselect soft-deleted rows while the zero guard keeps
            // SelectedCount at 0.
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;

            // The ToList snapshot lets the loop remove rows from Lists while it iterates.
            foreach (var item in Lists.Where(l => l.IsSelected == true).Reverse().ToList())
            {
                if(item.IsDeleted == true)
                {
                    var response = await DependencyService.Get<IListsService>().DeleteListForever(item.ListId);
                    if(response.ResponseType == Models.ResponseType.Success)
                    {
                        // Permanently removed rows are not passed to ToggleSelection, because they
                        // leave both collections.
                        Lists.Remove(ListsList.Where(l => l.ListId == item.ListId).FirstOrDefault());
                        ListsList.Remove(ListsList.Where(l => l.ListId == item.ListId).FirstOrDefault());
                    }
                }
                else
                {
                    var response = await DependencyService.Get<IListsService>().ChangeListDeleteStatus(item.ListId, true);
                    if (response.ResponseType == Models.ResponseType.Success)
                    {
                        item.IsDeleted = true;
                        if(ShowDeleted != null)
                        {
                            if(ShowDeleted.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.ShowDeleted_No)
                            {
                                Lists.Remove(ListsList.Where(l => l.ListId == item.ListId).FirstOrDefault());
                            }

                            // A soft-deleted row that stays visible under Yes or All is deselected
                            // here so it does not remain highlighted.
                            ToggleSelection(item);
                        }
                        else
                        {
                            Lists.Remove(ListsList.Where(l => l.ListId == item.ListId).FirstOrDefault());
                            ToggleSelection(item);
                        }
                    }
                }
            }

            OnPropertyChanged(nameof(Lists));

            // Awaited once for the whole batch, after every row has been processed.
            await DependencyService.Get<IListsService>().CheckListsCountOnDelete();
            IsCollectionEmpty = Lists.Count == 0;
            IsListsAndItemsEmpty = await CheckIfListAndItemsEmpty();

            IsBusy = false;
        }

        /// <summary>
        /// Exports only selected lists that have items. With three lists selected and one of them
        /// at ItemCount 0, two ids are sent; if none qualify, the page is told the selection is
        /// empty. Selection mode stays on.
        /// </summary>
        public void ExecuteExportSelectedCommand()
        {
            var selectedLists = Lists.Where(l => l.IsSelected && l.ItemCount > 0).Select(l => l.ListId).ToList();

            if(selectedLists.Count > 0)
            {
                MessagingCenter.Send(this, "ExportSelectedLists", selectedLists);
            }
            else
            {
                MessagingCenter.Send(this, "ExportEmptyLists");
            }
        }

        public void ExecuteEndSelectionCommand()
        {
            // SelectedCount is lowered for each row and then forced to zero below, so it ends at
            // zero whatever count it started from.
            foreach (var item in Lists.Where(l => l.IsSelected == true))
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;

                SelectedCount--;
            }

            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;

            // A single message covers every row, so the page does not receive one deselect message
            // per row.
            MessagingCenter.Send(this, "ListsDeselectAllItems");
        }

        /// <summary>
        /// Builds the default sort, order, deleted-view and filter choices once, each group with
        /// exactly one active default where a choice applies.
        /// </summary>
        public void SetInitialFilters()
        {
            if (IsFirstFilter)
            {
                SortFields = new List<SortField>
                {
                    new SortField
                    {
                        // Must match a ListDisplay property name, because sorts other than Date
                        // use reflection on this value.
                        Name = "ListId",
                        DisplayName = Resources.AppResources.Default,
                        IsActive = true,
                        IsDefault = true
                    },
                    new SortField
                    {
                        Name = "Title",
                        DisplayName = Resources.AppResources.Title,
                        IsActive = false,
                        IsDefault = false
                    },
                    new SortField
                    {
                        Name = "Date",
                        DisplayName = Resources.AppResources.Date,
                        IsActive = false,
                        IsDefault = false
                    }
                };
                SortOrders = new List<SortField>
                {
                    new SortField
                    {
                        // Name and DisplayName are both localized text, and ApplyFilters compares
                        // Name with the same resource strings.
                        Name = Resources.AppResources.Descending,
                        DisplayName = Resources.AppResources.Descending,
                        IsActive = true,
                        IsDefault = true
                    },
                    new SortField
                    {
                        Name = Resources.AppResources.Ascending,
                        DisplayName = Resources.AppResources.Ascending,
                        IsActive = false,
                        IsDefault = false
                    }
                };
                // No shows only live lists, Yes shows only deleted lists, and All shows both, as
                // applied in ApplyFilters.
                ShowDeleted = new List<SortField>
                {
                    new SortField()
                    {
                        Name = Resources.AppResources.ShowDeleted_No,
                        DisplayName = Resources.AppResources.ShowDeleted_No,
                        IsActive = true,
                        IsDefault = true,
                    },
                    new SortField()
                    {
                        Name = Resources.AppResources.ShowDeleted_Yes,
                        DisplayName = Resources.AppResources.ShowDeleted_Yes,
                        IsActive = false,
                        IsDefault = false,
                    },
                    new SortField()
                    {
                        Name = Resources.AppResources.ShowDeleted_All,
                        DisplayName = Resources.AppResources.ShowDeleted_All,
                        IsActive = false,
                        IsDefault = false,
                    }
                };
                FilterFields = new List<FilterField>
                {
                    new FilterField
                    {
                        // The order here fixes the indexes ApplyFilters uses. The start and end
                        // dates begin as a single null entry, so Value[0] can be read without a
                        // bounds check and null means no bound.
                        Name = Resources.AppResources.Type,
                        Value = new List<string>()
                    },
                    new FilterField()
                    {
                        Name = Resources.AppResources.StartDate,
                        Value = new List<string>() { null }
                    },
                    new FilterField()
                    {
                        Name = Resources.AppResources.EndDate,
                        Value = new List<string>() { null }
                    },
                    new FilterField()
                    {
                        Name = Resources.AppResources.Users,
                        Value = new List<string>()
                    },
                    new FilterField()
                    {
                        Name = Resources.AppResources.Documents,
                        Value = new List<string>()
                    }
                };

                IsFirstFilter = false;
            }
        }

        /// <summary>
        /// Rebuilds Lists from ListsList using the deleted view, list filters, date bounds and
        /// sort. It does nothing until SetInitialFilters has run, and the result replaces any
        /// search-filtered view.
        /// </summary>
        public void ApplyFilters()
        {
            if ((FilterFields != null) && (SortOrders != null) && (SortFields != null) && (ShowDeleted != null))
            {
                // Starts from a copy of the full set each time, so repeated calls do not narrow
                // earlier results.
                var data = new List<ListDisplay>(ListsList);

                // ShowDeleted All matches neither branch and keeps both live and deleted rows.
                if (ShowDeleted.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.ShowDeleted_No)
                {
                    data = data.Where(l => l.IsDeleted == false).ToList();
                }
                else if (ShowDeleted.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.ShowDeleted_Yes)
                {
                    data = data.Where(l => l.IsDeleted == true).ToList();
                }

                // Within one field a row passes if its value is any listed value; across fields
                // all non-empty filters must pass. An empty Value list means no restriction.
                if (FilterFields[0].Value.Count > 0)
                {
                    data = data.Where(l => FilterFields[0].Value.Contains(l.StockChange)).ToList();
                }
                if (FilterFields[3].Value.Count > 0)
                {
                    data = data.Where(l => FilterFields[3].Value.Contains(l.User)).ToList();
                }
                if (FilterFields[4].Value.Count > 0)
                {
                    data = data.Where(l => FilterFields[4].Value.Contains(l.Type)).ToList();
                }
                // Four cases depending on which date bounds are set. Both bounds are inclusive, so
                // a list dated on the start or end day is kept.
                if ((FilterFields[1].Value[0] != null) && (FilterFields[2].Value[0] != null))
                {
                    // Date is sorted on the parsed value, because the stored string would sort as
                    // text instead of in calendar order.
                    if (SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name == "Date")
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0]) && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderByDescending(l => DateTime.Parse(l.Date)).ToList();
                        }
                        else if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Ascending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0]) && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderBy(l => DateTime.Parse(l.Date)).ToList();
                        }
                    }
                    else
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            // Sorts on the property named by the active SortField, for example
                            // Title or ListId, read through reflection from each row.
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0]) && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderByDescending(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                        else
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0]) && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderBy(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                    }
                }
                else if (FilterFields[1].Value[0] != null)
                {
                    // Only a start date is set, so rows dated on or after it are kept.
                    if (SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name == "Date")
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0])).OrderByDescending(l => DateTime.Parse(l.Date)).ToList();
                        }
                        else if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Ascending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0])).OrderBy(l => DateTime.Parse(l.Date)).ToList();
                        }
                    }
                    else
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0])).OrderByDescending(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                        else
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) >= DateTime.Parse(FilterFields[1].Value[0])).OrderBy(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                    }
                }
                else if (FilterFields[2].Value[0] != null)
                {
                    // Only an end date is set, so rows dated on or before it are kept.
                    if (SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name == "Date")
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderByDescending(l => DateTime.Parse(l.Date)).ToList();
                        }
                        else if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Ascending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderBy(l => DateTime.Parse(l.Date)).ToList();
                        }
                    }
                    else
                    {
                        if (SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending)
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderByDescending(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                        else
                        {
                            data = data.Where(l => l != null && DateTime.Parse(l.Date) <= DateTime.Parse(FilterFields[2].Value[0])).OrderBy(l => l.GetType().GetProperty(SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name).GetValue(l, null)).ToList();
                        }
                    }
                }
                else
                {
                    // No date bounds, so only sorting remains; one key function parses Date and
                    // uses reflection for any other field.
                    var sortField = SortFields.Where(s => s.IsActive == true).FirstOrDefault().Name;
                    Func<ListDisplay, object> sortKey = l => sortField == "Date" ? DateTime.Parse(l.Date) : l.GetType().GetProperty(sortField).GetValue(l, null);
                    data = SortOrders.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.Descending ? data.OrderByDescending(sortKey).ToList() : data.OrderBy(sortKey).ToList();
                }

                // A new collection instance is assigned, so the notification below is needed for
                // bindings to pick it up.
                Lists = new ObservableCollection<ListDisplay>(data);
                OnPropertyChanged(nameof(Lists));
                IsCollectionEmpty = Lists.Count == 0;
            }
        }

        /// <summary>
        /// Returns true only when both counts come back successfully as zero. The items count is
        /// queried only when there are no lists, and any failed call gives false.
        /// </summary>
        public async Task<bool> CheckIfListAndItemsEmpty()
        {
            var response = await DependencyService.Get<IListsService>().GetListsCount();
            if (response.ResponseType == Models.ResponseType.Success && (int)response.ResponseObject == 0)
            {
                response = await DependencyService.Get<IItemsService>().GetItemsCount();
                if (response.ResponseType == Models.ResponseType.Success && (int)response.ResponseObject == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears a list's deleted flag. The row leaves the visible view only when the view shows
        /// deleted lists alone; under All it stays visible, now live.
        /// </summary>
        public async void ReturnDeletedList(int listId)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // Searched in Lists, so only a row currently shown can be restored.
            var list = Lists.Where(l => l.ListId == listId).FirstOrDefault();

            if(list != null)
            {
                var changeDeleteStatusResponse = await DependencyService.Get<IListsService>().ChangeListDeleteStatus(listId, false);
                if (changeDeleteStatusResponse.ResponseType == Models.ResponseType.Success)
                {
                    // Lists and ListsList share the instance, so the restored flag also holds for
                    // later filtering.
                    list.IsDeleted = false;

                    if(ShowDeleted != null)
                    {
                        if (ShowDeleted.Where(s => s.IsActive == true).FirstOrDefault().Name == Resources.AppResources.ShowDeleted_Yes)
                        {
                            Lists.Remove(ListsList.Where(l => l.ListId == listId).FirstOrDefault());
                        }
                    }
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// On failure the cache keeps its previous value, which is null before the first successful
        /// load.
        /// </summary>
        private async Task LoadListCustomFields()
        {
            var response = await DependencyService.Get<ICustomFieldsService>().GetAllListCustomFields();
            if (response.ResponseType == Models.ResponseType.Success)
            {
                _listCustomFields = (List<ListCustomField>)response.ResponseObject;
            }
        }

        private async Task LoadUsers()
        {
            var response = await DependencyService.Get<IUserService>().GetUsers();
            if (response.ResponseType == Models.ResponseType.Success)
            {
                _users = (List<User>)response.ResponseObject;
            }
        }

        private async Task LoadDocuments()
        {
            var response = await DependencyService.Get<IListTypesService>().GetListTypes();
            if (response.ResponseType == Models.ResponseType.Success)
            {
                _documents = (List<ListType>)response.ResponseObject;
            }
        }

        /// <summary>
        /// Builds ListsCardFieldOrders from the layout saved in preferences, where a field's
        /// position in the saved list is its display order. Fields missing from the saved list are
        /// placed after it, numbered from 1001 in a fixed order.
        /// </summary>
        public async Task LoadListsCardFieldsCustomLayout()
        {
            ListsCardFieldOrders = new List<ListsCardFieldOrder>();

            var config = PreferencesHelpers.GetListsCardFieldsCustomLayout();
            var fieldsConfiguration = new List<ListsCardField>();
            if (!string.IsNullOrEmpty(config))
            {
                // An empty or missing preference leaves the configuration empty, so every field
                // counts as not in the configuration and gets a number from 1001 up.
                fieldsConfiguration = JsonConvert.DeserializeObject<List<ListsCardField>>(config);
            }

            // The counter moves on with every call, even for fields found in the configuration.
            // With a saved list of User and Date, Date takes order 1 and User 0, Note gets 1002
            // and Document 1004.
            int notInConfigCounter = 1001;

            ListsCardFieldOrders.Add(SetListCardField("Date", fieldsConfiguration, notInConfigCounter++));
            ListsCardFieldOrders.Add(SetListCardField("Note", fieldsConfiguration, notInConfigCounter++));
            ListsCardFieldOrders.Add(SetListCardField("User", fieldsConfiguration, notInConfigCounter++));
            ListsCardFieldOrders.Add(SetListCardField("Document", fieldsConfiguration, notInConfigCounter++));

            var customFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.List);
            if (customFieldsResponse.ResponseType == Models.ResponseType.Success)
            {
                foreach (var customField in (List<CustomField>)customFieldsResponse.ResponseObject)
                {
                    // The field key is Custom_ followed by the id, which SetListCardFields splits
                    // back out to find the value.
                    ListsCardFieldOrders.Add(SetListCardField("Custom_" + customField.CustomFieldId, fieldsConfiguration, notInConfigCounter++));
                }
            }
        }

        /// <summary>
        /// Returns the field's index in the saved list if it is shown, null if it is saved as
        /// hidden, or the fallback counter if it is not in the saved list.
        /// </summary>
        private ListsCardFieldOrder SetListCardField(string fieldName, List<ListsCardField> fieldsConfiguration, int notInConfigCounter)
        {
            var field = fieldsConfiguration.Where(f => f.FieldName == fieldName).FirstOrDefault();
            if (field != null)
            {
                if (field.IsShown)
                {
                    // Hidden entries also count toward the index, so in a saved list of a hidden
                    // Note then a shown Date, Date gets order 1.
                    return new ListsCardFieldOrder
                    {
                        FieldName = fieldName,
                        Order = fieldsConfiguration.IndexOf(field),
                    };
                }
            }
            else
            {
                return new ListsCardFieldOrder
                {
                    FieldName = fieldName,
                    Order = notInConfigCounter,
                };
            }

            return null;
        }

        /// <summary>
        /// Joins the card's field values in layout order with a bullet separator, skipping null
        /// layout entries and fields that have no value.
        /// </summary>
        private string SetListCardFields(List list)
        {
            var listFields = "";

            foreach (var field in ListsCardFieldOrders.Where(e => e != null).OrderBy(e => e.Order))
            {
                if (field.FieldName == "Date")
                {
                    listFields += list.Date.ToShortDateString();
                }
                else if (field.FieldName == "Note")
                {
                    listFields += list.Note;
                }
                else if (field.FieldName == "User")
                {
                    // Looked up in the cache again, because the list row model holds only the id
                    // and not the name.
                    if (list.UserId.HasValue)
                    {
                        var user = _users.Where(u => u.UserId == list.UserId).FirstOrDefault();
                        if (user != null)
                            listFields += user.Name;
                    }
                }
                else if (field.FieldName == "Document")
                {
                    if (list.TypeId.HasValue)
                    {
                        var document = _documents.Where(d => d.ListTypeId == list.TypeId).FirstOrDefault();
                        if (document != null)
                            listFields += document.Name;
                    }
                }
                else if (field.FieldName.Contains("Custom_"))
                {
                    // Takes the text after the last underscore as the custom field id and matches
                    // the value stored for this list and that field.
                    var customFieldId = field.FieldName.Split('_').LastOrDefault();
                    var listField = _listCustomFields.Where(l => l.CustomFieldId == int.Parse(customFieldId) && l.ListId == list.ListId).FirstOrDefault();
                    if (listField != null)
                        listFields += listField.Value;
                }

                // A separator is added only after text exists and not directly after another
                // separator, so empty fields do not leave double bullets. For a Note of abc, an
                // empty User and a Document named Inv, the text goes abc •, stays the same, then
                // becomes abc • Inv •.
                if (!string.IsNullOrEmpty(listFields) && listFields.TrimEnd().LastOrDefault() != '•')
                {
                    listFields += " • ";
                }
            }

            // Removes the trailing separator, turning abc • Inv • into abc • Inv.
            listFields = listFields.TrimEnd('•', ' ');

            return listFields;
        }

        /// <summary>
        /// Debounced title search over ListsList. Each call cancels the one before, waits 300 ms,
        /// and then replaces Lists with rows whose lowercased title contains every keyword; deleted
        /// rows and filter choices are not taken into account.
        /// </summary>
        public async void SearchLists()
        {
            //Cancel the current search operation
            cancellationTokenSource?.Cancel();
            //Create a new cancellation token source for the new search operation
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                // With no search text, the single empty keyword is contained in every non-null
                // title, so all rows that have a title are shown at once without the delay.
                var searchKeywords = new string[] { "" };
                if (!string.IsNullOrEmpty(searchText))
                {
                    //Wait for a short amount of time before actually performing the search operation
                    await Task.Delay(300, cancellationToken);
                    // Split with null splits on whitespace, and repeated spaces give empty entries
                    // that match any title. For milk  box the keywords are milk, an empty string
                    // and box, which acts as milk and box together.
                    searchKeywords = searchText.ToLower().Split(null);
                }

                //Check if the search operation has been canceled
                if (cancellationToken.IsCancellationRequested)
                    return;

                // The collection change is posted to the main thread, because Lists is bound to
                // the UI.
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Lists = new ObservableCollection<ListDisplay>(ListsList.Where(l => ContainsAll(l?.Title?.ToLower(), searchKeywords)));
                        OnPropertyChanged(nameof(Lists));
                        IsCollectionEmpty = Lists.Count == 0;
                    });
                });
            }
            catch (OperationCanceledException)
            {
                //The search operation was canceled, do nothing
            }
            catch (Exception ex)
            {
                // Errors other than cancellation are passed to the page for display rather than
                // rethrown from this async void method.
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        /// <summary>
        /// True when the word contains every keyword as a substring, and false for a null word. The
        /// check is case-sensitive, so the caller lowercases both sides: stock count with sto and
        /// unt gives true, and with sto and box gives false. An empty keyword array gives true for
        /// any non-null word.
        /// </summary>
        public static bool ContainsAll(string word, string[] keywords)
        {
            var result = true;
            if (word == null)
            {
                result = false;
                return result;
            }

            foreach (var keyword in keywords)
            {
                if (!word.Contains(keyword))
                    result = false;
            }

            return result;
        }

        #endregion
    }
}
