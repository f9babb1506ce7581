/*
 * Backs a category picker with two modes. When no list of names is given (isSelectForAdd), it
 * loads all categories and any tap picks a single one. Otherwise it loads only the named
 * categories and allows multi-select toggling. Categories whose ids are in currentSelection start
 * selected and are listed first, then the rest by name. Changing SearchText filters CategoriesList
 * after a 300 ms debounce that uses a CancellationTokenSource. Outcomes leave through
 * MessagingCenter: a single pick sends CategorySelected plus CleanUpOnClose, and toggling sends
 * AddTappedToSelected or RemoveTappedFromSelected.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Threading;

using MobileInventory.Data.Interfaces;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    public class CategorySelectViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled once after loading with the same CategoryDisplay instances held in Categories;
        /// ToggleSelection does not update it.
        /// </summary>
        private ObservableCollection<object> selectedCategories;
        private bool isSearch;
        private string searchText;
        private bool isVisibleClearSearch;
        private bool isSelectForAdd;
        private bool isSelection;
        private bool isSelectButtonVisible;
        /// <summary>
        /// Only the CategoryId of each entry is read, and each one must have a value.
        /// </summary>
        private List<CategoryDisplay> currentSelection;

        /// <summary>
        /// Belongs to the most recent SearchItems call; a newer call cancels it so that only the
        /// last pending search runs.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Full unfiltered list. Search results are always rebuilt from this list, never from the
        /// current Categories.
        /// </summary>
        public List<CategoryDisplay> CategoriesList { get; set; }

        public ObservableCollection<object> SelectedCategories
        {
            get => selectedCategories;
            set
            {
                if (selectedCategories != value)
                {
                    selectedCategories = value;
                    OnPropertyChanged(nameof(SelectedCategories));
                }
            }
        }
        /// <summary>
        /// Starts as the preselected items and is then changed by ToggleSelection.
        /// </summary>
        public List<CategoryDisplay> SelectedCategoriesList { get; set; }

        public bool IsSearch
        {
            get => isSearch;
            set
            {
                if (isSearch != value)
                {
                    isSearch = value;
                    OnPropertyChanged(nameof(IsSearch));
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
                    OnPropertyChanged(nameof(SearchText));
                    // Every change of text, including clearing it, starts a new SearchItems call.
                    IsVisibleClearSearch = !string.IsNullOrEmpty(searchText);
                    SearchItems();
                }
            }
        }
        public bool IsVisibleClearSearch
        {
            get => isVisibleClearSearch;
            set
            {
                if (isVisibleClearSearch != value)
                {
                    isVisibleClearSearch = value;
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                }
            }
        }
        public bool IsSelectForAdd
        {
            get => isSelectForAdd;
            set
            {
                if (isSelectForAdd != value)
                {
                    isSelectForAdd = value;
                    OnPropertyChanged(nameof(IsSelectForAdd));
                }
            }
        }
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
        public bool IsSelectButtonVisible
        {
            get => isSelectButtonVisible;
            set
            {
                if (isSelectButtonVisible != value)
                {
                    isSelectButtonVisible = value;
                    OnPropertyChanged(nameof(IsSelectButtonVisible));
                }
            }
        }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }

        public ObservableCollection<CategoryDisplay> Categories { get; set; } = new ObservableCollection<CategoryDisplay>();

        /// <summary>
        /// currentSelection must be non-null because Count is read. The backing fields are set
        /// directly, so no PropertyChanged is raised for these initial values.
        /// </summary>
        public CategorySelectViewModel(List<CategoryDisplay> currentSelection, List<string> categoriesToDisplay)
        {
            CollectionViewLongPressCommand = new Command<CategoryDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<CategoryDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<CategoryDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));

            this.currentSelection = currentSelection;

            // A null categoriesToDisplay means single-pick mode over all categories.
            isSelectForAdd = categoriesToDisplay == null;
            // With two preselected items, selection mode and the select button start on; with one
            // or none, both start off.
            isSelectButtonVisible = currentSelection.Count > 1;
            isSelection = currentSelection.Count > 1;

            // Async void, so the lists are still empty when the constructor returns.
            LoadCategories(categoriesToDisplay);
        }

        public async void LoadCategories(List<string> categoriesToDisplay)
        {
            // Stays empty if the service call fails, which produces empty lists below rather than
            // an exception.
            List<Category> categoriesListDb = new List<Category>();

            if (categoriesToDisplay == null)
            {
                ServiceResponse response = await DependencyService.Get<ICategoriesService>().GetCategories();

                if (response.ResponseType == ResponseType.Success)
                {
                    categoriesListDb = (List<Category>)response.ResponseObject;
                }
            }
            else
            {
                ServiceResponse response = await DependencyService.Get<ICategoriesService>().GetCertainCategories(categoriesToDisplay);

                if (response.ResponseType == ResponseType.Success)
                {
                    categoriesListDb = (List<Category>)response.ResponseObject;
                }
            }

            var currentlySelectedItemIds = new List<int>();

            foreach (CategoryDisplay item in currentSelection)
            {
                currentlySelectedItemIds.Add(item.CategoryId.Value);
            }

            CategoriesList = new List<CategoryDisplay>();

            foreach (Category item in categoriesListDb)
            {
                var category = new CategoryDisplay();

                category.CategoryId = item.CategoryId;
                category.Name = item.Name;
                category.IsSelected = currentlySelectedItemIds.Contains(item.CategoryId) ? true : false;
                category.NotSelected = !currentlySelectedItemIds.Contains(item.CategoryId);
                category.IconBackgroundColor = Color.WhiteSmoke;
                // First letter of the name, upper-cased: "books" gives "B". The name must be
                // non-empty.
                category.IconText = item.Name.First().ToString().ToUpper();
                category.TextColor = Color.Black;

                CategoriesList.Add(category);
            }

            // Selected items come first, then alphabetical order within each group. With "Tools"
            // selected and "Books" and "Art" not, the order is Tools, Art, Books.
            Categories = new ObservableCollection<CategoryDisplay>(CategoriesList
                                                                  .OrderByDescending(u => u.IsSelected)
                                                                  .ThenBy(u => u.Name));

            OnPropertyChanged(nameof(Categories));

            SelectedCategoriesList = Categories.Where(t => t.IsSelected)
                                               .ToList();

            SelectedCategories = new ObservableCollection<object>();

            foreach (CategoryDisplay item in SelectedCategoriesList)
            {
                // The lookup by id returns the instance already in Categories, so
                // SelectedCategories shares objects with the displayed list.
                SelectedCategories.Add(Categories.Where(t => t.CategoryId == item.CategoryId)
                                                 .First());
            }
        }

        /// <summary>
        /// In single-pick mode a long press does nothing; otherwise it turns on selection mode and
        /// toggles the item.
        /// </summary>
        public void ExecuteCollectionViewLongPressCommand(CategoryDisplay longPressedItem)
        {
            if (isSelectForAdd == false)
            {
                if (IsSelection == false)
                {
                    IsSelection = true;
                }
                ToggleSelection(longPressedItem);
            }
        }

        /// <summary>
        /// While selection mode is active, a tap toggles the item. Otherwise it picks the item and
        /// closes, in both modes.
        /// </summary>
        public void ExecuteCollectionViewTapCommand(CategoryDisplay tappedItem)
        {
            if (isSelectForAdd == false)
            {
                if (IsSelection == true)
                {
                    ToggleSelection(tappedItem);
                }
                else
                {
                    if (tappedItem.IsSelected == true)
                    {
                        // Tapping an item that is already selected sends a new CategoryDisplay
                        // instead. It has no CategoryId and carries the localized "Categories"
                        // name in grey (9E9E9E).
                        MessagingCenter.Send(this, "CategorySelected", new CategoryDisplay() { Name = MobileInventory.Resources.AppResources.Categories, TextColor = Color.FromHex("9E9E9E") });
                    }
                    else
                    {
                        MessagingCenter.Send(this, "CategorySelected", tappedItem);
                    }
                    MessagingCenter.Send(this, "CleanUpOnClose");
                }
            }
            else
            {
                if (tappedItem.IsSelected == true)
                {
                    MessagingCenter.Send(this, "CategorySelected", new CategoryDisplay() { Name = MobileInventory.Resources.AppResources.Categories, TextColor = Color.FromHex("9E9E9E") });
                }
                else
                {
                    MessagingCenter.Send(this, "CategorySelected", tappedItem);
                }
                MessagingCenter.Send(this, "CleanUpOnClose");
            }
        }

        /// <summary>
        /// A badge tap starts selection mode in multi-select mode; in single-pick mode it behaves
        /// like a plain tap.
        /// </summary>
        public void ExecuteBadgeTapCommand(CategoryDisplay tappedItem)
        {
            if (isSelectForAdd == false)
            {
                if (IsSelection == false)
                {
                    IsSelection = true;
                }
                ToggleSelection(tappedItem);
            }
            else
            {
                if (tappedItem.IsSelected == true)
                {
                    MessagingCenter.Send(this, "CategorySelected", new CategoryDisplay() { Name = MobileInventory.Resources.AppResources.Categories, TextColor = Color.FromHex("9E9E9E") });
                }
                else
                {
                    MessagingCenter.Send(this, "CategorySelected", tappedItem);
                }
                MessagingCenter.Send(this, "CleanUpOnClose");
            }
        }



        /// <summary>
        /// Changes only the item's flags and SelectedCategoriesList, leaving colors untouched.
        /// Listeners learn of the change from the add or remove message.
        /// </summary>
        public void ToggleSelection(CategoryDisplay tappedItem)
        {
            if (tappedItem.IsSelected == true)
            {
                tappedItem.IsSelected = false;
                tappedItem.NotSelected = true;
                SelectedCategoriesList.Remove(tappedItem);
                MessagingCenter.Send(this, "RemoveTappedFromSelected", tappedItem);
            }
            else
            {
                tappedItem.IsSelected = true;
                tappedItem.NotSelected = false;
                SelectedCategoriesList.Add(tappedItem);
                MessagingCenter.Send(this, "AddTappedToSelected", tappedItem);
            }
        }



        /// <summary>
        /// Debounces searching. Each call cancels the previous token, so typing "b" then "bo"
        /// quickly cancels the "b" call during its delay. That cancellation throws
        /// OperationCanceledException, which is caught silently, and only "bo" is applied 300 ms
        /// later.
        /// </summary>
        public async void SearchItems()
        {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    // Empty text skips the delay, so clearing the search restores the full list at
                    // once while still cancelling any pending filter.
                    await Task.Delay(300, cancellationToken);
                }

                // Catches a cancellation that arrived after the delay finished but before
                // execution resumed here.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(searchText))
                {
                    // Matching is case-insensitive through ToLower and keeps CategoriesList's load
                    // order rather than putting selected items first. "OO" matches both "Tools"
                    // and "Books".
                    Categories = new ObservableCollection<CategoryDisplay>(CategoriesList.Where(u => u.Name.ToLower().Contains(searchText.ToLower())));
                }
                else
                {
                    Categories = new ObservableCollection<CategoryDisplay>(CategoriesList
                                                                          .OrderByDescending(u => u.IsSelected)
                                                                          .ThenBy(u => u.Name));
                }

                OnPropertyChanged(nameof(Categories));
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                // Any other failure is reported as a DisplayError message carrying the exception
                // text.
                MessagingCenter.Send(this, "DisplayError", e.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
