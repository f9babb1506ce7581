/*
 * Drives a single form for adding or editing a category. A non-null id switches to edit mode, sets
 * a localized title and loads the existing category asynchronously; null means add. Saving checks
 * the name, updates or inserts through ICategoriesService, and then messages which list to reload
 * depending on isFromSelect. CleanUpOnClose is sent after a save and after the missing-name error,
 * but not when an edit is saved before its category has loaded.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using MobileInventory.Data.Interfaces;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    public class CategoryAddViewModel : INotifyPropertyChanged
    {
        private string categoryName;
        private string viewTitle;
        /// <summary>
        /// Fixed in the constructor: true when an id was passed, so saves go to UpdateCategory
        /// instead of InsertCategory.
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// Decides whether a successful save sends ReloadCategoriesListFromSelect or
        /// ReloadCategoriesList.
        /// </summary>
        private bool isFromSelect;
        /// <summary>
        /// The loaded Category that an edit mutates and saves; it stays null until LoadCategory
        /// succeeds with a non-null object.
        /// </summary>
        private Category editCategory;

        public string CategoryName
        {
            get => categoryName;
            set
            {
                if (categoryName != value)
                {
                    categoryName = value;
                    OnPropertyChanged(nameof(CategoryName));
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
        public Command SaveCategoryCommand { get; set; }

        public CategoryAddViewModel(int? categoryId, bool isFromSelect)
        {
            this.isFromSelect = isFromSelect;

            if (categoryId != null)
            {
                isEdit = true;
                // Formats the localized "edit" pattern with the localized word for category.
                ViewTitle = string.Format(MobileInventory.Resources.AppResources.EditWithParameter, MobileInventory.Resources.AppResources.Category);
                // Not awaited: the constructor returns before CategoryName is filled in, and the
                // SaveCategoryCommand is created right after.
                LoadCategory((int)categoryId);
            }
            else
            {
                isEdit = false;
                ViewTitle = string.Format(MobileInventory.Resources.AppResources.AddWithParameter, MobileInventory.Resources.AppResources.Category);
            }
            SaveCategoryCommand = new Command(() => ExecuteSaveCategoryCommand());
        }

        public async void LoadCategory(int categoryId)
        {
            ServiceResponse response = await DependencyService.Get<ICategoriesService>().GetCategory(categoryId);

            if (response.ResponseType == ResponseType.Success)
            {
                // A successful response with a null object leaves editCategory null, so a later
                // save in edit mode does nothing.
                editCategory = response.ResponseObject != null ? (Category)response.ResponseObject : null;

                // The null-conditional sets CategoryName to null when no category came back.
                CategoryName = editCategory?.Name;
            }
        }

        public async void ExecuteSaveCategoryCommand()
        {
            // Checks the backing field, which the CategoryName setter keeps current. A
            // whitespace-only name such as "  " passes this check.
            if (!string.IsNullOrEmpty(categoryName))
            {
                if (isEdit)
                {
                    // editCategory is null until LoadCategory has finished with a category, so
                    // nothing is saved before that.
                    if (editCategory == null)
                    {
                        return;
                    }
                    editCategory.Name = categoryName;

                    // The service result is not inspected; the reload message below is sent either
                    // way.
                    await DependencyService.Get<ICategoriesService>().UpdateCategory(editCategory);
                }
                else
                {
                    // A new Category gets only its Name here; any id is left for the service to
                    // assign.
                    Category category = new Category
                    {
                        Name = categoryName
                    };
                    await DependencyService.Get<ICategoriesService>().InsertCategory(category);
                }
                if (isFromSelect)
                {
                    MessagingCenter.Send(this, "ReloadCategoriesListFromSelect");
                }
                else
                {
                    MessagingCenter.Send(this, "ReloadCategoriesList");
                }
            }
            else
            {
                MessagingCenter.Send(this, "DisplayError", MobileInventory.Resources.AppResources.CategoryNameRequired);
            }

            // Also reached after the DisplayError branch, so the error message and the close
            // message go out together.
            MessagingCenter.Send(this, "CleanUpOnClose");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Raises PropertyChanged with the given name; every caller here passes nameof(...)
            // explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
