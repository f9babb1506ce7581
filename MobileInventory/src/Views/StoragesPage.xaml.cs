/*
 * Shows the list of storages and works in two modes: normal management, or, when `_isSelect` is
 * true, a picker that closes once a storage is chosen. Nearly all coordination with its view
 * model, the context-menu and selection popups, the add/edit page and the shell runs through
 * MessagingCenter subscriptions registered in `InitializePage` and removed together in `CleanUp`.
 * Multi-selection state is split between the collection view's `SelectedItems` and the view
 * model's `IsSelection`/`NotSelection` flags, with the status bar colour showing whether selection
 * is active. Context-menu replies are matched against `selectedStorage` and `contextMenuPopup`,
 * which are set when the menu is opened.
 */
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoragesPage : ContentPage
    {
        /// <summary>
        /// Storage picked through a row's context-menu button; the context-menu message handlers
        /// read it, and it keeps its value after the popup closes.
        /// </summary>
        private StorageDisplay selectedStorage;
        /// <summary>
        /// Popup instance this page last opened; handlers act only when the message sender is this
        /// same instance.
        /// </summary>
        private ContextMenuPopupPage contextMenuPopup;
        /// <summary>
        /// Must be set before `InitializePage` runs, because the view model is built from it there.
        /// </summary>
        private bool _isSelect;

        public StoragesPage()
        {
            InitializePage();
        }

        public StoragesPage(bool isSelect)
        {
            // Assigned before `InitializePage` so that the view model and the back-button and FAB
            // setup see the selection mode.
            _isSelect = isSelect;

            InitializePage();
        }

        private void InitializePage()
        {
            // The view model is created with the same mode flag, so it knows whether choosing a
            // storage should end the picker.
            BindingContext = new StoragesViewModel(_isSelect);
            InitializeComponent();


            // Both branches give the back button the same platform-dependent glyph and style;
            // picker mode differs only in hiding the add-storage button.
            if (_isSelect)
            {
                backButton.Text = Device.RuntimePlatform == Device.iOS ? "\uF053" : "\uF060";
                backButton.Style = Device.RuntimePlatform == Device.iOS ? (Style)Application.Current.Resources["MockToolbarButtonLarge"] : (Style)Application.Current.Resources["MockToolbarButtonMedium"];

                addStorageFab.IsVisible = false;
            }
            else
            {
                backButton.Text = Device.RuntimePlatform == Device.iOS ? "\uF053" : "\uF060";
                backButton.Style = Device.RuntimePlatform == Device.iOS ? (Style)Application.Current.Resources["MockToolbarButtonLarge"] : (Style)Application.Current.Resources["MockToolbarButtonMedium"];
            }



            // Each subscription is keyed by sender type, argument type and message name, and
            // `CleanUp` must unsubscribe with exactly the same type arguments for the registration
            // to be removed.
            MessagingCenter.Subscribe<StoragesViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<StoragesViewModel>(this, "GoToStorageAddPage", async (obj) =>
            {
                // A null id opens the add page for a new storage, while the edit handler below
                // passes an id. `IsNavigating` is cleared only after the push completes.
                await Navigation.PushAsync(new StorageAddPage(null));
                (BindingContext as StoragesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<StoragesViewModel, int>(this, "GoToStorageEdit", async (obj, storageId) =>
            {
                await Navigation.PushAsync(new StorageAddPage(storageId));
                (BindingContext as StoragesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<StoragesViewModel>(this, "StoragesDeselectAllItems", (obj) =>
            {
                storagesCollectionView.SelectedItems.Clear();
                // The resource holds an `OnPlatform<Color>`, so it is cast to that type first and
                // then converted to the current platform's `Color`.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<StoragesViewModel, StorageDisplay>(this, "StoragesSelectItem", (obj, item) =>
            {
                // The count is checked before the item is added, so zero means this is the first
                // selection and the status bar is dimmed only once.
                if (storagesCollectionView.SelectedItems.Count == 0)
                {
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }

                storagesCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<StoragesViewModel, StorageDisplay>(this, "StoragesDeselectItem", (obj, item) =>
            {
                // When the last selected item is removed, selection mode is ended on the view
                // model and the default status bar colour is restored.
                storagesCollectionView.SelectedItems.Remove(item);

                if (storagesCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as StoragesViewModel).IsSelection = false;
                    (BindingContext as StoragesViewModel).NotSelection = true;

                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditStorageTapped", (obj) =>
            {
                // Both checks are needed: a storage must have been chosen via the context menu,
                // and the message must come from the popup this page opened.
                if (selectedStorage != null && obj == contextMenuPopup)
                {
                    Navigation.PushAsync(new StorageAddPage(selectedStorage.StorageId));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteStorageTapped", (obj) =>
            {
                if (selectedStorage != null && obj == contextMenuPopup)
                {
                    (BindingContext as StoragesViewModel).DeleteStorage(selectedStorage.StorageId.Value);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsCurrentStorageTapped", (obj) =>
            {
                if (selectedStorage != null && obj == contextMenuPopup)
                {
                    (BindingContext as StoragesViewModel).SetCurrentStorage(selectedStorage.StorageId.Value);
                    // Besides updating the view model, the flyout is told the new current
                    // storage's name.
                    MessagingCenter.Send<StoragesPage, string>(this, "StorageSelectedFlyout", selectedStorage.Name);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "StoragesSelectAllItems", (obj) =>
            {
                // Only unselected items are toggled, and they go through the view model's
                // `ToggleSelection` rather than being added to `SelectedItems` here.
                foreach (StorageDisplay item in storagesCollectionView.ItemsSource)
                {
                    if (!item.IsSelected)
                    {
                        (BindingContext as StoragesViewModel).ToggleSelection(item);
                    }
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "StoragesDeselectAllItemsSelection", (obj) =>
            {
                // Mirror of select-all: only items that are currently selected are toggled back
                // through the view model.
                foreach (StorageDisplay item in storagesCollectionView.ItemsSource)
                {
                    if (item.IsSelected)
                    {
                        (BindingContext as StoragesViewModel).ToggleSelection(item);
                    }
                }
            });

            // Sent by the add/edit view model. The list is reloaded, then the add/edit page on top
            // of this one is popped.
            MessagingCenter.Subscribe<StorageAddViewModel>(this, "ReloadStoragesList", (obj) =>
            {
                (BindingContext as StoragesViewModel).LoadStorages();
                Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<StoragesViewModel, string>(this, "StorageSelected", (obj, storageName) =>
            {
                // In picker mode a selection finishes the page: it unsubscribes, sends the name to
                // the flyout, closes the modal if one is open and hides the flyout. In normal mode
                // the list is only reloaded.
                if (_isSelect)
                {
                    CleanUp();
                    MessagingCenter.Send<StoragesPage, string>(this, "StorageSelectedFlyout", storageName);
                    if (Navigation.ModalStack.Count > 0)
                    {
                        Navigation.PopModalAsync();
                    }
                    Shell.Current.FlyoutIsPresented = false;
                }
                else
                {
                    (BindingContext as StoragesViewModel).LoadStorages();
                }
            });

            // Both shell messages do the same thing: drop every subscription this page holds.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                CleanUp();
            });
        }

        /// <summary>
        /// Removes all fifteen subscriptions made in `InitializePage`, including its own cleanup
        /// messages, then forces a garbage collection.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<StoragesViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<StoragesViewModel>(this, "GoToStorageAddPage");
            MessagingCenter.Unsubscribe<StoragesViewModel, int>(this, "GoToStorageEdit");
            MessagingCenter.Unsubscribe<StoragesViewModel>(this, "StoragesDeselectAllItems");
            MessagingCenter.Unsubscribe<StoragesViewModel, StorageDisplay>(this, "StoragesSelectItem");
            MessagingCenter.Unsubscribe<StoragesViewModel, StorageDisplay>(this, "StoragesDeselectItem");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditStorageTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteStorageTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsCurrentStorageTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "StoragesSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "StoragesDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<StorageAddViewModel>(this, "ReloadStoragesList");
            MessagingCenter.Unsubscribe<StoragesViewModel, string>(this, "StorageSelected");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");
            GC.Collect();
        }


        protected override bool OnBackButtonPressed()
        {
            // The hardware back button also unsubscribes, so handlers are not left registered for
            // a page that is leaving.
            CleanUp();

            return base.OnBackButtonPressed();
        }





        /// <summary>
        /// The storage id is read from the text of the first child label of the grid two levels
        /// above the tapped button. `TryParse` leaves the id at 0 if the text is not a number, and
        /// if no storage matches, `selectedStorage` is null and no popup opens.
        /// </summary>
        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            int selectedStorageId;
            Int32.TryParse((((sender as Button).Parent.Parent as Grid).Children[0] as Label).Text, out selectedStorageId);
            selectedStorage = (BindingContext as StoragesViewModel).Storages.Where(l => l.StorageId == selectedStorageId).FirstOrDefault();

            if (selectedStorage != null)
            {
                // The popup is told whether this is the only storage, for example when
                // `Storages.Count` is 1.
                var isLastStorage = (BindingContext as StoragesViewModel).Storages.Count == 1 ? true : false;

                contextMenuPopup = new ContextMenuPopupPage(selectedStorage, SenderItemType.Storage, isLastStorage);
                await Navigation.PushPopupAsync(contextMenuPopup, true);
            }
        }

        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // Deletion is allowed only if at least one storage stays unselected. For example, with
            // 3 storages and 2 selected the count is 1, so the confirmation is shown; with all 3
            // selected it is 0, so the warning appears instead.
            if ((BindingContext as StoragesViewModel).Storages.Where(s => s.IsSelected != true).Count() >= 1)
            {
                if (await DisplayAlert(AppResources.Delete, String.Format(AppResources.DeleteSelected, AppResources.Storages.ToLower()) + Environment.NewLine + AppResources.StorageConnectedWillBeDeleted, AppResources.Yes, AppResources.No))
                {
                    (BindingContext as StoragesViewModel).DeleteSelectedStorages();
                    // After deletion, the selection is cleared and the default status bar colour
                    // is restored, since no `StoragesDeselectItem` messages are handled here.
                    storagesCollectionView.SelectedItems.Clear();
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            }
            else
            {
                await DisplayAlert(AppResources.Warning, AppResources.CantDeleteAllStorages, AppResources.OK);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // The popup receives true only when every storage is selected, such as 4 selected out
            // of 4 storages.
            if (storagesCollectionView.SelectedItems.Count == (BindingContext as StoragesViewModel).Storages.Count)
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(true, SenderItemType.Storage), true);
            }
            else
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(false, SenderItemType.Storage), true);
            }
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            // Subscriptions are removed before leaving. Picker mode closes the modal it was shown
            // in, while normal mode pops the navigation stack.
            CleanUp();

            if (_isSelect)
            {
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            }
            else
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only on iOS, the status bar is set to `PrimaryColor` after a 100 ms wait once the
            // page appears.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
