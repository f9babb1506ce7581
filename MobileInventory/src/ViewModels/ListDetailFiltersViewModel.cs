/*
 * Backs a filter screen for a list. It turns the given sort fields and sort orders into chip items
 * and moves the highlight between chips as they are tapped. It also shows the category and tag
 * filter values as comma-joined labels. The constructor builds the chips and starts
 * LoadCategoriesAndTags, which resolves each filter value through the category and tag services.
 * ResetFilter returns the screen to its first chips and empty filters, and ApplyFilter copies the
 * on-screen state back into the SortField and FilterField objects passed in. FilterFields is read
 * by position: index 0 holds categories and index 1 holds tags.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Only the two visibility flags and the two summary display objects raise PropertyChanged
    /// through this class; the lists and public fields change without notification.
    /// </summary>
    public class ListDetailFiltersViewModel : INotifyPropertyChanged
    {
        #region Events and EventHandlers

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Commands 
        /// <summary>
        /// Both commands are created as Command&lt;ChipItem&gt; in the constructor, so the bound
        /// command parameter must be a ChipItem.
        /// </summary>
        public Command SortItemSelectedCommand { get; set; }
        public Command SortOrderSelectedCommand { get; set; }
        #endregion
        #region DataMembers
        private bool isVisibleCategoryLabel;
        private bool isVisibleTagsLabel;
        /// <summary>
        /// Its Name carries the comma-joined category values, or the placeholder text when there
        /// are no category values.
        /// </summary>
        private CategoryDisplay selectedCategoriesString;
        private TagDisplay selectedTagsString;
        /// <summary>
        /// True only while category values are shown; LoadCategoriesAndTags and ResetFilter set it.
        /// </summary>
        public bool IsVisibleCategoryLabel
        {
            get { return isVisibleCategoryLabel; }
            set
            {
                if (isVisibleCategoryLabel != value)
                {
                    isVisibleCategoryLabel = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsVisibleTagsLabel
        {
            get { return isVisibleTagsLabel; }
            set
            {
                if (isVisibleTagsLabel != value)
                {
                    isVisibleTagsLabel = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Holds one chip per SortField, in the same order. ApplyFilter matches chips back to
        /// fields by DisplayName, so if two fields share a DisplayName, both map to the first chip.
        /// </summary>
        public ObservableCollection<ChipItem> SortItems { get; set; } = new ObservableCollection<ChipItem>();
        public ObservableCollection<ChipItem> SortOrdersItems { get; set; } = new ObservableCollection<ChipItem>();
        public List<SortField> SortFields { get; set; }
        public List<SortField> SortOrders { get; set; }
        public List<FilterField> FilterFields { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Tags { get; set; }
        public CategoryDisplay SelectedCategoriesString
        {
            get { return selectedCategoriesString; }
            set
            {
                if (selectedCategoriesString != value)
                {
                    selectedCategoriesString = value;
                    OnPropertyChanged();
                }
            }
        }
        public TagDisplay SelectedTagsString
        {
            get { return selectedTagsString; }
            set
            {
                if (selectedTagsString != value)
                {
                    selectedTagsString = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Holds only the values whose service lookup succeeded; ApplyFilter writes these names
        /// back into FilterFields.
        /// </summary>
        public List<CategoryDisplay> SelectedCategories = new List<CategoryDisplay>();
        public List<TagDisplay> SelectedTags = new List<TagDisplay>();
        /// <summary>
        /// Set true by the first sort tap or reset. Nothing in this class sets it back to false, so
        /// it records whether any tap or reset happened since construction.
        /// </summary>
        public bool HasChangesFilter = false;
        #endregion
        #region Constructors
        /// <summary>
        /// The sortFields, sortOrders and filterFields lists are kept by reference, so ApplyFilter
        /// later writes into the same objects the caller passed.
        /// </summary>
        public ListDetailFiltersViewModel(List<SortField> sortFields, List<SortField> sortOrders, List<FilterField> filterFields, List<string> categories, List<string> tags)
        {
            SortItemSelectedCommand = new Command<ChipItem>((sortItem) =>
            {
                ExecuteSortItemSelectedCommand(sortItem);
            });
            SortOrderSelectedCommand = new Command<ChipItem>((sortItem) =>
            {
                ExecuteSortOrderSelectedCommand(sortItem);
            });
            SortFields = sortFields;
            SortOrders = sortOrders;
            FilterFields = filterFields;
            Categories = categories;
            Tags = tags;
            // Every chip starts with the unselected grey background and black text, and takes
            // IsSelected from the field's IsActive.
            foreach (SortField sortField in sortFields)
            {
                SortItems.Add(new ChipItem
                {
                    Name = sortField.DisplayName,
                    IsSelected = sortField.IsActive,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }
            // Only the first active chip gets the primary colors. If several fields are active,
            // the later ones keep IsSelected true but stay grey.
            var sortItem = SortItems.Where(s => s.IsSelected == true).FirstOrDefault();

            if (sortItem != null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            foreach (SortField sortField in sortOrders)
            {
                SortOrdersItems.Add(new ChipItem
                {
                    Name = sortField.DisplayName,
                    IsSelected = sortField.IsActive,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    TextColor = Color.Black
                });
            }
            var sortOrder = SortOrdersItems.Where(s => s.IsSelected == true).FirstOrDefault();
            if (sortOrder != null)
            {
                sortOrder.IsSelected = true;
                sortOrder.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortOrder.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            // The constructor returns before the category and tag lookups finish;
            // SelectedCategories and SelectedTags fill in as each service call completes, and
            // Loading ends when both are full.
            Loading = LoadCategoriesAndTags();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Completes when LoadCategoriesAndTags finishes; a caller can await it before reading
        /// SelectedCategories or SelectedTags.
        /// </summary>
        public Task Loading;
        /// <summary>
        /// Runs the category block, then the tag block. Each block awaits one service call per
        /// value, one after another, so three values mean three sequential lookups.
        /// </summary>
        public async Task LoadCategoriesAndTags()
        {
            // FilterFields must hold at least two entries, with categories at index 0. With no
            // category values, the else branch shows the grey placeholder and hides the label.
            if (FilterFields[0].Value.Count > 0)
            {
                IsVisibleCategoryLabel = true;
                SelectedCategories = new List<CategoryDisplay>();
                // The setter raises PropertyChanged once, at this assignment. The Name appends
                // below change that same object, so any later refresh of the joined text depends
                // on CategoryDisplay itself.
                SelectedCategoriesString = new CategoryDisplay
                {
                    TextColor = Color.Black
                };
                foreach (string categoryString in FilterFields[0].Value) //categories
                {
                    // The comma goes before every value except the first, so the values Tools and
                    // Paint give Tools,Paint.
                    if (!string.IsNullOrWhiteSpace(SelectedCategoriesString.Name))
                    {
                        SelectedCategoriesString.Name += ",";
                    }
                    SelectedCategoriesString.Name += categoryString;
                    // The value is appended to the label before the lookup. A value whose lookup
                    // fails still shows in the label but is left out of SelectedCategories.
                    var response = await DependencyService.Get<ICategoriesService>().GetCategory(categoryString);
                    if (response.ResponseType == ResponseType.Success)
                    {
                        // A successful response with no object still adds the entry, with a null
                        // CategoryId.
                        Category category = response.ResponseObject == null ? null : (Category)response.ResponseObject;
                        SelectedCategories.Add(new CategoryDisplay
                        {
                            CategoryId = category?.CategoryId,
                            Name = categoryString
                        });
                    }
                }
            }
            else
            {
                SelectedCategories = new List<CategoryDisplay>();
                SelectedCategoriesString = new CategoryDisplay
                {
                    Name = Resources.AppResources.Categories,
                    TextColor = Color.FromHex("9E9E9E")
                };
                IsVisibleCategoryLabel = false;
            }
            // Uses the same steps as the category block, with FilterFields[1] and the tags
            // service.
            if (FilterFields[1].Value.Count > 0)
            {
                IsVisibleTagsLabel = true;
                SelectedTags = new List<TagDisplay>();
                SelectedTagsString = new TagDisplay
                {
                    TextColor = Color.Black
                };
                foreach (string tagString in FilterFields[1].Value) //tags
                {
                    if (!string.IsNullOrWhiteSpace(SelectedTagsString.Name))
                    {
                        SelectedTagsString.Name += ",";
                    }
                    SelectedTagsString.Name += tagString;
                    var response = await DependencyService.Get<ITagsService>().GetTag(tagString);
                    if (response.ResponseType == ResponseType.Success)
                    {
                        Tag tag = response.ResponseObject == null ? null : (Tag)response.ResponseObject;
                        SelectedTags.Add(new TagDisplay
                        {
                            TagId = tag?.TagId,
                            Name = tagString
                        });
                    }
                }
            }
            else
            {
                SelectedTags = new List<TagDisplay>();
                SelectedTagsString = new TagDisplay
                {
                    Name = Resources.AppResources.Tags,
                    TextColor = Color.FromHex("9E9E9E")
                };
                IsVisibleTagsLabel = false;
            }
        }
        /// <summary>
        /// Changes only the on-screen state; the SortField and FilterField objects keep their
        /// values until ApplyFilter runs.
        /// </summary>
        public void ResetFilter()
        {
            if (HasChangesFilter == false)
            {
                HasChangesFilter = true;
            }
            var sortItem = SortItems.Where(si => si.IsSelected == true).FirstOrDefault();
            var sortStart = SortItems.FirstOrDefault();
            // When no chip in the group is selected, nothing changes here and the group stays
            // without a highlight.
            if (sortItem != null)
            {
                sortItem.IsSelected = false;
                sortItem.BackgroundColor = Color.FromHex("#EEEEEE");
                sortItem.TextColor = Color.Default;
                // If the first chip was already the selected one, it is cleared above and set
                // again here, so it ends up highlighted.
                sortStart.IsSelected = true;
                sortStart.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortStart.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            var sortOrder = SortOrdersItems.Where(si => si.IsSelected == true).FirstOrDefault();
            var sortOrderStart = SortOrdersItems.FirstOrDefault();
            if (sortOrder != null)
            {
                sortOrder.IsSelected = false;
                sortOrder.BackgroundColor = Color.FromHex("#EEEEEE");
                sortOrder.TextColor = Color.Default;
                sortOrderStart.IsSelected = true;
                sortOrderStart.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortOrderStart.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            // Returns both selections to the same placeholder state LoadCategoriesAndTags uses
            // when there are no filter values.
            SelectedCategories = new List<CategoryDisplay>();
            SelectedCategoriesString = new CategoryDisplay
            {
                Name = Resources.AppResources.Categories,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleCategoryLabel = false;
            SelectedTags = new List<TagDisplay>();
            SelectedTagsString = new TagDisplay
            {
                Name = Resources.AppResources.Tags,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleTagsLabel = false;
        }
        /// <summary>
        /// Turns each chip's IsSelected into IsActive on the shared SortField objects, matching by
        /// DisplayName. Then it replaces both filter value lists with the names in
        /// SelectedCategories and SelectedTags.
        /// </summary>
        public void ApplyFilter()
        {
            foreach (SortField sortField in SortFields)
            {
                var sortItem = SortItems.Where(s => s.Name == sortField.DisplayName).FirstOrDefault();
                if (sortItem.IsSelected)
                {
                    sortField.IsActive = true;
                }
                else
                {
                    sortField.IsActive = false;
                }
            }
            foreach (SortField sortOrder in SortOrders)
            {
                var sortOrderItem = SortOrdersItems.Where(s => s.Name == sortOrder.DisplayName).FirstOrDefault();
                if (sortOrderItem.IsSelected)
                {
                    sortOrder.IsActive = true;
                }
                else
                {
                    sortOrder.IsActive = false;
                }
            }
            // A new list replaces the old one rather than clearing it, so anything still holding
            // the previous Value list keeps the old contents.
            FilterFields[0].Value = new List<string>();
            foreach (CategoryDisplay categoryDisplay in SelectedCategories)
            {
                FilterFields[0].Value.Add(categoryDisplay.Name);
            }
            FilterFields[1].Value = new List<string>();
            foreach (TagDisplay tagDisplay in SelectedTags)
            {
                FilterFields[1].Value.Add(tagDisplay.Name);
            }
        }
        /// <summary>
        /// Moves the highlight to the tapped chip. Example: with A selected, tapping B turns A grey
        /// and gives B the primary colors. Tapping B again changes nothing, so a tap never leaves
        /// the group empty.
        /// </summary>
        public void ExecuteSortItemSelectedCommand(ChipItem sortItem)
        {
            if (HasChangesFilter == false)
            {
                HasChangesFilter = true;
            }
            var itemToUpdate = SortItems.Where(si => si.IsSelected == true).FirstOrDefault();
            if (itemToUpdate != null && itemToUpdate != sortItem)
            {
                itemToUpdate.IsSelected = false;
                itemToUpdate.BackgroundColor = Color.FromHex("#EEEEEE");
                itemToUpdate.TextColor = Color.Black;
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            else if (itemToUpdate == null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
        }
        /// <summary>
        /// Applies the same rules as ExecuteSortItemSelectedCommand to the sort order chips.
        /// </summary>
        public void ExecuteSortOrderSelectedCommand(ChipItem sortItem)
        {
            if (HasChangesFilter == false)
            {
                HasChangesFilter = true;
            }
            var itemToUpdate = SortOrdersItems.Where(si => si.IsSelected == true).FirstOrDefault();
            if (itemToUpdate != null && itemToUpdate != sortItem)
            {
                itemToUpdate.IsSelected = false;
                itemToUpdate.BackgroundColor = Color.FromHex("#EEEEEE");
                itemToUpdate.TextColor = Color.Black;
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
            else if (itemToUpdate == null)
            {
                sortItem.IsSelected = true;
                sortItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                sortItem.TextColor = (Color)Application.Current.Resources["OnPrimaryColor"];
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so the setters above call
        /// this without arguments.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
