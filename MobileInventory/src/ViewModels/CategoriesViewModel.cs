/*
 * Backs the category list page: it loads categories from ICategoriesService through
 * DependencyService, wraps each one in a CategoryDisplay and shows them by descending CategoryId.
 * Taps, long presses and badge taps drive a multi-select mode. Entering that mode flips
 * IsSelection and NotSelection as a pair, and ToggleSelection restyles an item, adjusts
 * SelectedCount and reports each change through MessagingCenter. Navigation, ending the selection
 * and exiting are only signalled as messages. Deletions call the service and remove the item from
 * both Categories and CategoriesList on success.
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
    public class CategoriesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// isSelection and notSelection are opposites: every place in this class that sets one also
        /// sets the other to its inverse.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        /// <summary>
        /// Raised through the SelectedCount setter, so each ++ or -- notifies listeners separately.
        /// </summary>
        private int selectedCount;

        /// <summary>
        /// Unsorted master list, rebuilt by LoadCategories and kept in step with Categories when
        /// deletions succeed.
        /// </summary>
        public List<CategoryDisplay> CategoriesList { get; set; }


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

        public Command AddCategoryCommand { get; set; }
        public Command EndSelectionCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }
        public Command BackCommand { get; set; }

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
        /// The whole collection is replaced after loading, and the auto-property raises nothing
        /// itself. That is why OnPropertyChanged(nameof(Categories)) is called by hand after each
        /// replacement.
        /// </summary>
        public ObservableCollection<CategoryDisplay> Categories { get; set; } = new ObservableCollection<CategoryDisplay>();

        /// <summary>
        /// Once true, add and edit requests are ignored until something sets it back to false; this
        /// class only sets it to true.
        /// </summary>
        public bool IsNavigating;

        public CategoriesViewModel()
        {
            AddCategoryCommand = new Command(() => ExecuteAddCategoryCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Command<CategoryDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<CategoryDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<CategoryDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));
            BackCommand = new Command(() => ExecuteBackCommand());

            // isSelection already defaults to false, so only NotSelection needs setting to reach
            // the non-selection state.
            NotSelection = true;

            // LoadCategories is async void, so the constructor returns with Categories still
            // empty; the loaded list arrives later through PropertyChanged.
            LoadCategories();
        }
        public async void LoadCategories()
        {
            // CategoriesList is cleared even if the service call fails; in that case Categories
            // keeps its previous contents.
            CategoriesList = new List<CategoryDisplay>();

            ServiceResponse response = await DependencyService.Get<ICategoriesService>().GetCategories();

            if (response.ResponseType == ResponseType.Success)
            {
                // On success, ResponseObject is expected to be a List<Category>; the cast throws
                // otherwise.
                foreach (Category item in (List<Category>)response.ResponseObject)
                {
                    var categoryDisplay = new CategoryDisplay();

                    categoryDisplay.CategoryId = item.CategoryId;
                    categoryDisplay.Name = item.Name;
                    // The badge is the first character of the name, upper-cased: "tools" gives
                    // "T". First() needs a non-empty name.
                    categoryDisplay.BadgeText = item.Name.First().ToString().ToUpper();
                    categoryDisplay.IsSelected = false;
                    categoryDisplay.NotSelected = true;
                    categoryDisplay.BackgroundColor = Color.White;
                    categoryDisplay.IconBackgroundColor = Color.WhiteSmoke;
                    categoryDisplay.TouchDownEffect = SfEffects.None;

                    CategoriesList.Add(categoryDisplay);
                }

                // Newest ids come first. For ids 3, 7 and 5, the display order is 7, 5, 3.
                Categories = new ObservableCollection<CategoryDisplay>(CategoriesList.OrderByDescending(l => l.CategoryId));

                OnPropertyChanged(nameof(Categories));
            }
        }

        public void ExecuteAddCategoryCommand()
        {
            if (IsNavigating == false)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToCategoryAddPage");
            }
        }

        /// <summary>
        /// Set by a long press and cleared by the next tap. If a tap event follows the long press,
        /// it is swallowed instead of toggling the same item straight back.
        /// </summary>
        private bool _isLongPress;

        public void ExecuteCollectionViewLongPressCommand(CategoryDisplay longPressedItem)
        {
            _isLongPress = true;

            if (IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(longPressedItem);
        }

        public void ExecuteCollectionViewTapCommand(CategoryDisplay tappedItem)
        {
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
                    // CategoryId is nullable, so .Value requires the tapped item to have an id.
                    MessagingCenter.Send(this, "GoToCategoryEdit", tappedItem.CategoryId.Value);
                }
            }
        }

        /// <summary>
        /// Unlike a long press, a badge tap does not set _isLongPress, so the next ordinary tap is
        /// handled normally.
        /// </summary>
        public void ExecuteBadgeTapCommand(CategoryDisplay tappedItem)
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
            // ToList takes a snapshot before items are modified. SelectedCount drops by one per
            // item: three selected items bring it from 3 to 0.
            foreach (CategoryDisplay item in Categories.Where(l => l.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                SelectedCount--;
            }

            IsSelection = false;
            NotSelection = true;

            // One deselect-all message is sent instead of a CategoriesDeselectItem message per
            // item.
            MessagingCenter.Send(this, "CategoriesDeselectAllItems");
        }

        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CleanUpAndExit");
        }




        /// <summary>
        /// Flips one item between the selected look (transparent background, light-blue icon,
        /// ripple effect) and the plain look. SelectedCount moves by one, and a select or deselect
        /// message carries the item.
        /// </summary>
        public void ToggleSelection(CategoryDisplay item)
        {
            if (item.IsSelected)
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                item.TouchDownEffect = SfEffects.None;
                SelectedCount--;
                MessagingCenter.Send(this, "CategoriesDeselectItem", item);
            }
            else
            {
                item.IsSelected = true;
                item.NotSelected = false;
                item.BackgroundColor = Color.Transparent;
                item.IconBackgroundColor = Color.FromHex("#E1F5FE");
                item.TouchDownEffect = SfEffects.Ripple;
                SelectedCount++;
                MessagingCenter.Send(this, "CategoriesSelectItem", item);
            }
        }

        /// <summary>
        /// The selection flags and SelectedCount are reset before any delete runs. The deletes are
        /// then awaited one after another. An item whose delete fails stays in both lists with
        /// IsSelected still true.
        /// </summary>
        public async void DeleteSelectedCategories()
        {
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;

            // Reverse().ToList() copies the selected items into a separate list, so removing them
            // from Categories inside the loop does not disturb the iteration.
            foreach (CategoryDisplay item in Categories.Where(l => l.IsSelected).Reverse().ToList())
            {
                ServiceResponse response = await DependencyService.Get<ICategoriesService>().DeleteCategory(item.CategoryId.Value);

                if (response.ResponseType == ResponseType.Success)
                {
                    // Items are matched by CategoryId rather than by reference. If none matches,
                    // FirstOrDefault gives null and Remove just returns false.
                    Categories.Remove(Categories.Where(l => l.CategoryId == item.CategoryId).FirstOrDefault());
                    CategoriesList.Remove(CategoriesList.Where(l => l.CategoryId == item.CategoryId).FirstOrDefault());
                }
            }
            OnPropertyChanged(nameof(Categories));
        }

        /// <summary>
        /// Deletes a single category by id. The local lists change only when the service reports
        /// success.
        /// </summary>
        public async void DeleteCategory(int categoryId)
        {
            ServiceResponse response = await DependencyService.Get<ICategoriesService>().DeleteCategory(categoryId);

            if (response.ResponseType == ResponseType.Success)
            {
                Categories.Remove(Categories.Where(l => l.CategoryId == categoryId).FirstOrDefault());
                CategoriesList.Remove(CategoriesList.Where(l => l.CategoryId == categoryId).FirstOrDefault());
            }
            // Raised whether or not the delete succeeded.
            OnPropertyChanged(nameof(Categories));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller in this class passes nameof(...) explicitly. The CallerMemberName default
        /// only applies when the argument is left out.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
