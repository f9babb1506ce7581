/*
 * Code-behind for the page that shows inventory lists: it sets a ListsViewModel as the binding
 * context and reacts to MessagingCenter messages from view models, popups, other pages and the
 * shell. These messages drive navigation to the add, detail, export and purchase pages, reloads of
 * the lists after changes made elsewhere, and keeping the CollectionView's SelectedItems in step
 * with the view model's selection mode. A card's context menu button stores the tapped list in
 * selectedList, and the context-menu message handlers then act on that stored list. CleanUp
 * removes every subscription the constructor makes; it runs on the shell's exit message and on a
 * back press outside search.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListsPage : ContentPage
    {
        /// <summary>
        /// Set by contextMenuButton_Clicked to the list whose card menu was tapped, or to null when
        /// no list has the parsed id; the context-menu handlers do nothing while it is null.
        /// </summary>
        ListDisplay selectedList;

        /// <summary>
        /// Set to true when the filters page is closed without applying filters.
        /// </summary>
        private bool _shouldntReloadItems = false;
        /// <summary>
        /// Put back as the CollectionView's EmptyView whenever search closes, whether through the
        /// shell message or the back button.
        /// </summary>
        private object emptyView = null;

        public ListsPage()
        {
            // Every handler below casts BindingContext to ListsViewModel, so it must stay that
            // type for the page's lifetime.
            BindingContext = new ListsViewModel();

            InitializeComponent();
            // Cards come from ListCardTemplateLoader.LoadDataTemplate, which gets this page both
            // as root and as its only parent value.
            listsCollectionView.ItemTemplate = new DataTemplate(new ListCardTemplateLoader { root = this, parentValues = new object[] { this } }.LoadDataTemplate);

            MessagingCenter.Subscribe<ListsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<ListsViewModel>(this, "GoToListAddPage", async (obj) =>
            {
                // A null id opens ListAddPage for a new list; the edit handler passes an existing
                // ListId instead. IsNavigating is cleared once the push completes so the next
                // navigation request is accepted.
                await Navigation.PushAsync(new ListAddPage(null));
                (BindingContext as ListsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ListAddViewModel>(this, "ReloadLists", async (obj) =>
            {
                // After an add or edit, the lists are reloaded, and the filters are applied again
                // unless IsFirstFilter is still true, so the reloaded data stays filtered.
                await (BindingContext as ListsViewModel).LoadLists();

                if (!(BindingContext as ListsViewModel).IsFirstFilter)
                    (BindingContext as ListsViewModel).ApplyFilters();
            });

            #region Context Menu Message Center
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditListTapped", (obj) =>
            {
                if (selectedList != null)
                {
                    // The IsNavigating check keeps a second tap from starting another navigation
                    // while this one is flagged.
                    if (!(this.BindingContext as ListsViewModel).IsNavigating)
                    {
                        (BindingContext as ListsViewModel).IsNavigating = true;
                        this.Navigation.PushAsync(new ListAddPage(selectedList.ListId));

                        (BindingContext as ListsViewModel).IsNavigating = false;
                    }
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteListTapped", (obj) =>
            {
                if (selectedList != null)
                {
                    (BindingContext as ListsViewModel).DeleteList(selectedList.ListId);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuExportListTapped", async (obj) =>
            {
                if (selectedList != null)
                {
                    // Export is allowed only when ListsList holds an entry with the selected id
                    // and ItemCount above zero. For example, a list with 0 items falls through to
                    // the "can't export empty list" alert, and so does a null ListsList, because
                    // the null comparison yields false.
                    if (((BindingContext as ListsViewModel).ListsList?.Where(l => l.ListId == selectedList?.ListId && l.ItemCount > 0).Count() > 0))
                    {
                        if (!(this.BindingContext as ListsViewModel).IsNavigating)
                        {
                            (BindingContext as ListsViewModel).IsNavigating = true;

                            // A single-list export passes a one-element id list, the same form
                            // ExportSelectedLists uses for a multi-list export.
                            await Navigation.PushAsync(new ExportListPage(new List<int>() { selectedList.ListId }));

                            (BindingContext as ListsViewModel).IsNavigating = false;
                        }

                    }
                    else
                    {
                        await DisplayAlert(AppResources.ExportFailed, AppResources.CantExportEmptyList, AppResources.OK);
                    }
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuItemsListTapped", (obj) =>
            {
                if (selectedList != null)
                {
                    if (!(this.BindingContext as ListsViewModel).IsNavigating)
                    {
                        (BindingContext as ListsViewModel).IsNavigating = true;

                        this.Navigation.PushAsync(new ListDetailPage(selectedList.ListId));

                        (BindingContext as ListsViewModel).IsNavigating = false;
                    }
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuReturnListTapped", (obj) =>
            {
                if (selectedList != null)
                {
                    (BindingContext as ListsViewModel).ReturnDeletedList(selectedList.ListId);
                }
            });
            #endregion

            #region Selection
            // Select Item
            MessagingCenter.Subscribe<ListsViewModel, ListDisplay>(this, "ListsSelectItem", (obj, item) =>
            {
                if (listsCollectionView.SelectedItems != null)
                {
                    // A count of zero before the add means this is the first selected item, so the
                    // status bar turns dim gray to mark selection mode.
                    if (listsCollectionView.SelectedItems.Count == 0)
                    {
                        DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                    }

                    listsCollectionView.SelectedItems.Add(item);
                }
            });
            // Deselect item
            MessagingCenter.Subscribe<ListsViewModel, ListDisplay>(this, "ListsDeselectItem", (obj, item) =>
            {
                if (listsCollectionView.SelectedItems != null)
                {
                    listsCollectionView.SelectedItems.Remove(item);

                    // Once the last item is removed, the view model leaves selection mode and the
                    // status bar goes back to its default color.
                    if (listsCollectionView.SelectedItems.Count == 0)
                    {
                        (BindingContext as ListsViewModel).IsSelection = false;
                        (BindingContext as ListsViewModel).NotSelection = true;

                        // The resource is stored as OnPlatform<Color>, so it is cast to that first
                        // and then converted to the platform's Color value.
                        DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                    }
                }
            });
            // Deselect all item
            MessagingCenter.Subscribe<ListsViewModel>(this, "ListsDeselectAllItems", (obj) =>
            {
                listsCollectionView.SelectedItems.Clear();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            // More Options
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ListsSelectAllItems", (obj) =>
            {
                // Only unselected items are toggled, so items that are already selected are not
                // flipped back off. Each toggle goes through the view model rather than
                // SelectedItems directly.
                foreach (ListDisplay item in listsCollectionView.ItemsSource)
                {
                    if (item.IsSelected == false)
                        (BindingContext as ListsViewModel).ToggleSelection(item);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ListsDeselectAllItemsSelection", (obj) =>
            {
                // Mirror of select-all: only selected items are toggled, leaving unselected ones
                // untouched.
                foreach (ListDisplay item in listsCollectionView.ItemsSource)
                {
                    if (item.IsSelected == true)
                        (BindingContext as ListsViewModel).ToggleSelection(item);
                }
            });

            #endregion

            MessagingCenter.Subscribe<ListsFiltersViewModel>(this, "ApplyFilters", ApplyFilters);

            MessagingCenter.Subscribe<ListsFiltersPage>(this, "ListsFiltersClosedWithoutApply", async (obj) =>
            {
                // The filters page was dismissed without applying, so this flag is set and the
                // modal is popped. The count check avoids calling PopModalAsync on an empty modal
                // stack.
                _shouldntReloadItems = true;

                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync();
            });

            MessagingCenter.Subscribe<ListsViewModel, int>(this, "GoToListDetail", async (obj, listId) =>
            {
                await Navigation.PushAsync(new ListDetailPage(listId));

                (BindingContext as ListsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ListDetailPage, int>(this, "DeleteListFromDetail", async (obj, listId) =>
            {
                (BindingContext as ListsViewModel).DeleteList(listId);

                if (Navigation.NavigationStack.Count > 0)
                    await Navigation.PopAsync();
            });

            // Lists are reloaded after a storage change. Unlike the add/edit reload, filters are
            // not re-applied here.
            MessagingCenter.Subscribe<StoragesViewModel>(this, "ReloadListsAfterStorageChange", async (obj) =>
            {
                await (BindingContext as ListsViewModel).LoadLists();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                // The shell's exit message runs the same unsubscribing as a back press outside
                // search.
                CleanUp();
            });

            MessagingCenter.Subscribe<ListDetailViewModel>(this, "ReloadLists", async (obj) =>
            {
                await (BindingContext as ListsViewModel).LoadLists();
            });

            MessagingCenter.Subscribe<ListsViewModel, List<int>>(this, "ExportSelectedLists", async (obj, listIds) =>
            {
                await Navigation.PushAsync(new ExportListPage(listIds));

                (BindingContext as ListsViewModel).ExecuteEndSelectionCommand();
            });

            MessagingCenter.Subscribe<ExportListViewModel>(this, "ReloadLists", async (obj) =>
            {
                await (BindingContext as ListsViewModel).LoadLists();
            });

            MessagingCenter.Subscribe<ListsViewModel>(this, "ExportEmptyLists", async (obj) =>
            {
                await DisplayAlert(AppResources.ExportFailed, AppResources.CantExportEmptyLists, AppResources.OK);
            });

            MessagingCenter.Subscribe<ListsViewModel>(this, "ListsLimitReached", async (obj) =>
            {
                // The alert text inserts App.ListsLimit into the localized message. The accept
                // button, "buy license", returns true and opens the purchase page; Cancel returns
                // false and only falls through.
                if (await DisplayAlert(AppResources.LimitedAccess, string.Format(AppResources.ListsLimitReachedText, App.ListsLimit), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper()))
                {
                    await Navigation.PushAsync(new PurchaseOptionsPage());
                }

                (BindingContext as ListsViewModel).IsNavigating = false;
            });

            // Purchase page and App send the same message name; both handlers copy App.IsLimited
            // into the view model so the lists page reflects the current license state.
            MessagingCenter.Subscribe<PurchaseOptionsPage>(this, "UpdateIsLimitedOnLists", (obj) =>
            {
                (this.BindingContext as ListsViewModel).IsLimited = App.IsLimited;
            });

            MessagingCenter.Subscribe<App>(this, "UpdateIsLimitedOnLists", (obj) =>
            {
                (this.BindingContext as ListsViewModel).IsLimited = App.IsLimited;
            });

            MessagingCenter.Subscribe<AppShell>(this, "CloseSearchLists", (obj) =>
            {
                // Closing search: the entry loses focus, and the search frame slides to Width + 1
                // so it is fully off the right edge while the navigation grid returns to x 0, both
                // over 300 ms. The animations are started together, and the handler does not wait
                // for them before resetting the search state.
                searchEntry.Unfocus();

                Task.WhenAll(
                    searchFrame.TranslateTo(this.Width + 1, 0, 300, Easing.Linear),
                    navigationGrid.TranslateTo(0, 0, 300, Easing.Linear));

                (BindingContext as ListsViewModel).IsSearch = false;
                (BindingContext as ListsViewModel).SearchText = null;

                // The EmptyView that StartSearchButton_Clicked saved in emptyView is put back when
                // search closes.
                listsCollectionView.EmptyView = emptyView;

                // The search frame is lowered beneath the other children of mainGrid and the tab
                // bar is shown again, matching the state before search opened.
                this.mainGrid.LowerChild(this.searchFrame);

                Shell.SetTabBarIsVisible(this, true);
            });
        }

        /// <summary>
        /// Each Unsubscribe must use the same sender type, argument type and message name as its
        /// Subscribe. MessagingCenter matches on all three, so the three "ReloadLists"
        /// subscriptions, which differ only by sender type, each need their own call.
        /// </summary>
        private void CleanUp()
        {
            #region Message center unsubscribe
            MessagingCenter.Unsubscribe<ListsViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ListsViewModel>(this, "GoToListAddPage");
            MessagingCenter.Unsubscribe<ListAddViewModel>(this, "ReloadLists");

            // Context Menu
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditListTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteListTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuExportListTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuItemsListTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuReturnListTapped");

            // Selection
            MessagingCenter.Unsubscribe<ListsViewModel, ListDisplay>(this, "ListsSelectItem");
            MessagingCenter.Unsubscribe<ListsViewModel, ListDisplay>(this, "ListsDeselectItem");
            MessagingCenter.Unsubscribe<ListsViewModel>(this, "ListsDeselectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ListsSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ListsDeselectAllItemsSelection");

            MessagingCenter.Unsubscribe<ListsFiltersViewModel>(this, "ApplyFilters");
            MessagingCenter.Unsubscribe<ListsFiltersPage>(this, "ListsFiltersClosedWithoutApply");

            MessagingCenter.Unsubscribe<ListsViewModel, int>(this, "GoToListDetail");
            MessagingCenter.Unsubscribe<ListDetailPage, int>(this, "DeleteListFromDetail");

            MessagingCenter.Unsubscribe<StoragesViewModel>(this, "ReloadListsAfterStorageChange");

            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");

            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "ReloadLists");

            MessagingCenter.Unsubscribe<ListsViewModel, List<int>>(this, "ExportSelectedLists");

            MessagingCenter.Unsubscribe<ExportListViewModel>(this, "ReloadLists");

            MessagingCenter.Unsubscribe<ListsViewModel>(this, "ExportEmptyLists");

            MessagingCenter.Unsubscribe<ListsViewModel>(this, "ListsLimitReached");

            MessagingCenter.Unsubscribe<PurchaseOptionsPage>(this, "UpdateIsLimitedOnLists");
            MessagingCenter.Unsubscribe<App>(this, "UpdateIsLimitedOnLists");

            MessagingCenter.Unsubscribe<AppShell>(this, "CloseSearchLists");
            #endregion

            GC.Collect();
        }

        protected override bool OnBackButtonPressed()
        {
            // While search is open, the back button only closes search, using the same steps as
            // the CloseSearchLists handler. Returning true consumes the press so the page stays
            // open.
            if ((BindingContext as ListsViewModel).IsSearch)
            {
                searchEntry.Unfocus();

                Task.WhenAll(
                    searchFrame.TranslateTo(this.Width + 1, 0, 300, Easing.Linear),
                    navigationGrid.TranslateTo(0, 0, 300, Easing.Linear));

                (BindingContext as ListsViewModel).IsSearch = false;
                (BindingContext as ListsViewModel).SearchText = null;

                listsCollectionView.EmptyView = emptyView;

                this.mainGrid.LowerChild(this.searchFrame);

                Shell.SetTabBarIsVisible(this, true);

                return true;
            }
            else
            {
                // Outside search, the back press is treated as leaving the page: subscriptions are
                // removed before the default back handling runs.
                CleanUp();
            }

            return base.OnBackButtonPressed();
        }

        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // IsBusy guards against a second tap opening another popup while the first one is
            // being pushed; it is cleared only after the push returns.
            if ((this.BindingContext as ListsViewModel).IsBusy)
                return;

            (this.BindingContext as ListsViewModel).IsBusy = true;
            {
                // This will cast the sender button to a button type
                // Then this button's parent's parent will return the outer grid
                // Grid.Children then returns the array of objects and cast the [0] to a label to get its int value 
                if (int.TryParse((((sender as Button).Parent.Parent as Grid).Children[0] as Label).Text, out int selectedListId))
                {
                    // find the item with the id, must SEARCH THE OBCOLLECTION NOT JUST THE TEXT
                    selectedList = (this.BindingContext as ListsViewModel).Lists.Where(l => l.ListId == selectedListId).FirstOrDefault();

                    if (selectedList != null)
                    {
                        // Deleted lists get a popup of type DeletedList, which leads to the
                        // restore action; other lists get the normal List menu.
                        if (selectedList.IsDeleted)
                            await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedList, SenderItemType.DeletedList, false));
                        else
                            await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedList, SenderItemType.List, false));
                    }
                }
            }
            (this.BindingContext as ListsViewModel).IsBusy = false;
        }

        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // Nothing changes unless the user confirms with Yes.
            if (await DisplayAlert(AppResources.Delete, AppResources.DeleteListsText, AppResources.Yes, AppResources.No))
            {
                (this.BindingContext as ListsViewModel).DeleteSelectedLists();

                // The view model deletes the selected lists, then the page clears the
                // CollectionView selection itself and restores the default status bar color.
                this.listsCollectionView.SelectedItems.Clear();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // The popup is told whether every list is already selected, judged by comparing
            // SelectedItems.Count with Lists.Count. For example, 5 of 5 selected passes true and 3
            // of 5 passes false.
            if (listsCollectionView.SelectedItems.Count == (this.BindingContext as ListsViewModel).Lists.Count)
            {
                bool SelectAlltext = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(SelectAlltext, SenderItemType.List));
            }
            else
            {
                bool SelectAlltext = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(SelectAlltext, SenderItemType.List));
            }

        }


    }
}
