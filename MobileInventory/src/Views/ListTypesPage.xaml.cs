/*
 * Code-behind for a page listing list types, driven mostly by MessagingCenter messages from its
 * view model, two popup pages, the add/edit view model and the shell. Messages from
 * ListTypesViewModel trigger error alerts, navigation to the add/edit page and changes to the
 * collection view's multi-selection. While anything is selected, the Shell nav bar is hidden and
 * the status bar is dim gray; an empty selection restores both. The context-menu button stores the
 * tapped row in selectedListType, which the later edit and delete popup messages act on. All
 * subscriptions are made in the constructor and removed together by CleanUp.
 */
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class ListTypesPage : ContentPage
    {
        /// <summary>
        /// Row picked through the context-menu button and read by the edit and delete popup
        /// handlers. It is null if the row's id matched no list type.
        /// </summary>
        ListTypeDisplay selectedListType;

        public ListTypesPage()
        {
            // The view model is set before InitializeComponent, so it is in place when the XAML
            // loads. Every handler below casts BindingContext back to ListTypesViewModel.
            BindingContext = new ListTypesViewModel();
            InitializeComponent();

            MessagingCenter.Subscribe<ListTypesViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<ListTypesViewModel>(this, "GoToListTypeAddPage", async obj =>
            {
                // IsNavigating is cleared only after the push has completed.
                await Navigation.PushAsync(new ListTypeAddPage());
                (BindingContext as ListTypesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ListTypesViewModel, int>(this, "GoToListTypeEdit", async (obj, listTypeId) =>
            {
                await Navigation.PushAsync(new ListTypeAddPage(listTypeId));
                (BindingContext as ListTypesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ListTypesViewModel>(this, "ListTypesDeselectAllItems", obj =>
            {
                (listTypesCollectionView).SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                // The default status bar color is stored as an OnPlatform<Color> resource, so it
                // is cast through that type to get a Color.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<ListTypesViewModel, ListTypeDisplay>(this, "ListTypeSelectItem", (obj, item) =>
            {
                // The count is checked before Add, so zero means this is the first selected item
                // and the page switches into selection mode.
                if (listTypesCollectionView.SelectedItems.Count == 0)
                {
                    Shell.SetNavBarIsVisible(this, false);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }

                listTypesCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<ListTypesViewModel, ListTypeDisplay>(this, "ListTypeDeselectItem", (obj, item) =>
            {
                listTypesCollectionView.SelectedItems.Remove(item);

                // Removing the last selected item flips the view model's IsSelection and
                // NotSelection flags back and restores the bars.
                if (listTypesCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as ListTypesViewModel).IsSelection = false;
                    (BindingContext as ListTypesViewModel).NotSelection = true;
                    Shell.SetNavBarIsVisible(this, true);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditListTypeTapped", obj =>
            {
                if (selectedListType != null)
                {
                    // Unlike the view-model-driven navigation above, this push is not awaited.
                    Navigation.PushAsync(new ListTypeAddPage(selectedListType.ListTypeId));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteListTypeTapped", obj =>
            {
                if (selectedListType != null)
                {
                    (BindingContext as ListTypesViewModel).DeleteListType(selectedListType.ListTypeId.Value);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ListTypesSelectAllItems", obj =>
            {
                // Select-all goes through the view model's ToggleSelection for each item whose
                // IsSelected is false, so already-selected items are left as they are.
                foreach (ListTypeDisplay item in listTypesCollectionView.ItemsSource)
                {
                    if (item.IsSelected == false)
                        (BindingContext as ListTypesViewModel).ToggleSelection(item);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ListTypesDeselectAllItemsSelection", obj =>
            {
                foreach (ListTypeDisplay item in listTypesCollectionView.ItemsSource)
                {
                    // This mirrors select-all: only items with IsSelected true are toggled.
                    if (item.IsSelected == true)
                        (BindingContext as ListTypesViewModel).ToggleSelection(item);
                }
            });

            // Sent after an add or edit. The list is reloaded and the add page popped.
            MessagingCenter.Subscribe<ListTypeAddViewModel>(this, "ReloadListTypesList", obj =>
            {
                (BindingContext as ListTypesViewModel).LoadListTypes();
                Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<ListTypesViewModel>(this, "CleanUpAndExit", async (obj) =>
            {
                // CleanUp runs before the pop, so the handlers are gone before the page leaves the
                // stack.
                CleanUp();
                await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                CleanUp();
            });
        }

        /// <summary>
        /// Each Unsubscribe must match its Subscribe in sender type, argument type and message
        /// name, or that handler stays registered. The fourteen calls here pair one-to-one with the
        /// constructor's subscriptions.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListTypesViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ListTypesViewModel>(this, "GoToListTypeAddPage");
            MessagingCenter.Unsubscribe<ListTypesViewModel, int>(this, "GoToListTypeEdit");
            MessagingCenter.Unsubscribe<ListTypesViewModel>(this, "ListTypesDeselectAllItems");
            MessagingCenter.Unsubscribe<ListTypesViewModel, ListTypeDisplay>(this, "ListTypeSelectItem");
            MessagingCenter.Unsubscribe<ListTypesViewModel, ListTypeDisplay>(this, "ListTypeDeselectItem");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditListTypeTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteListTypeTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ListTypesSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ListTypesDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<ListTypeAddViewModel>(this, "ReloadListTypesList");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<ListTypesViewModel>(this, "CleanUpAndExit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");
            GC.Collect();
        }

        protected override bool OnBackButtonPressed()
        {
            // Cleanup happens before the default back handling.
            CleanUp();
            return base.OnBackButtonPressed();
        }

        async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // The button sits two parents below a Grid whose first child is a Label holding the
            // list type id as text.
            Grid grid = (sender as Button).Parent.Parent as Grid;
            // A failed parse leaves the id at 0. Text "7" gives 7, which is then matched against
            // ListTypes. No match leaves selectedListType null, so no popup opens.
            int.TryParse((grid.Children[0] as Label).Text, out int selectedListTypeId);
            selectedListType = (BindingContext as ListTypesViewModel).ListTypes.Where(l => l.ListTypeId == selectedListTypeId).FirstOrDefault();

            if (selectedListType != null)
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedListType, SenderItemType.ListType));
        }

        async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // The confirmation text fills the DeleteSelected format with the lowercased Documents
            // resource.
            if (await DisplayAlert(AppResources.Delete, String.Format(AppResources.DeleteSelected, AppResources.Documents.ToLower()), AppResources.Yes, AppResources.No))
            {
                (BindingContext as ListTypesViewModel).DeleteSelectedListTypes();
                // After deletion, the selection is cleared directly and the bars are restored.
                // This does not go through the deselect message.
                listTypesCollectionView.SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // Tells the popup whether every list type is selected. For example, 5 selected of 5
            // gives true, while 3 of 5 gives false.
            if (listTypesCollectionView.SelectedItems.Count == (BindingContext as ListTypesViewModel).ListTypes.Count)
            {
                bool selectAll = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.ListType));
            }
            else
            {
                bool selectAll = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.ListType));
            }
        }
    }
}
