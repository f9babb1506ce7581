/*
 * Looks up items by scanned or typed code and shows the examined item's fields through an
 * ItemsCheckViewModel. The constructor builds the field rows in code, attaches a Zebra DataWedge
 * scanner when that preference is on, and subscribes to MessagingCenter messages from view models,
 * the shell and popups. CleanUp removes those subscriptions and the scan handler. Codes reach the
 * view model's CheckScannedItem by three routes: a trailing newline in the search entry, the
 * camera scanner, and DataWedge events gated by _acceptScannedBarcode. OnAppearing and the toggle
 * button switch between keyboard and scan mode, and the flags shouldntFocusEntry and
 * isCameraSearchSuccess make the next OnAppearing skip that setup.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsCheckPage : ContentPage
    {
        /// <summary>
        /// shouldntFocusEntry is set before opening the edit page, photo preview or an item
        /// selection, and isCameraSearchSuccess after a camera code is passed on; the next
        /// OnAppearing reads each flag and clears it.
        /// </summary>
        bool shouldntFocusEntry = false, isCameraSearchSuccess = false;

        ISoftwareKeyboardService softwarekeyboardservice;
        /// <summary>
        /// Set while SearchInNewPageButton_Clicked awaits its push, so a second tap in that time
        /// opens no second ItemsPage.
        /// </summary>
        bool isNavigating = false;
        IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// The gate for HandleOnScanDataCollected: it is set true wherever the scanner is resumed
        /// and false where it is suspended, so scans outside scan mode or while the page is hidden
        /// are dropped.
        /// </summary>
        bool _acceptScannedBarcode;

        public ItemsCheckPage()
        {
            softwarekeyboardservice = App.Softwarekeyboardservice;

            // The view model is assigned before InitializeComponent so the XAML bindings find it,
            // and the constructor then reads it back as bindingContext.
            BindingContext = new ItemsCheckViewModel();

            InitializeComponent();

            var bindingContext = BindingContext as ItemsCheckViewModel;

            var examineItemsStackLayout = new StackLayout { Spacing = 0 };
            // BindableLayout creates one row from the template below for each entry in
            // ExamineItemsFullFields and binds the row to that entry.
            BindableLayout.SetItemsSource(examineItemsStackLayout, bindingContext.ExamineItemsFullFields);
            var examineItemTemplate = new DataTemplate(() =>
            {
                var examinedItemFieldStackLayout = new StackLayout { Spacing = 0 };

                // Row visibility is bound to the entry's FieldValue through
                // StringEmptyToBoolConverter.
                examinedItemFieldStackLayout.SetBinding(IsVisibleProperty, new Binding("FieldValue", converter: new Helpers.StringEmptyToBoolConverter()));

                var fieldNameAndValueGrid = new Grid { ColumnSpacing = 0, Padding = new Thickness(0, 4) };
                fieldNameAndValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                fieldNameAndValueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var fieldNameLabel = new Label();
                fieldNameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                fieldNameAndValueGrid.Children.Add(fieldNameLabel);

                Label fieldValueLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                fieldValueLabel.SetBinding(Label.TextProperty, new Binding("FieldValue"));
                // Name sits in column 0 and the value in column 1, right-aligned; both columns are
                // Star, so each gets half the width.
                fieldNameAndValueGrid.Children.Add(fieldValueLabel, 1, 0);

                examinedItemFieldStackLayout.Children.Add(fieldNameAndValueGrid);


                var separator = new BoxView();
                // The ResourceDictionary indexer throws KeyNotFoundException if the
                // "OptionSeparatorBoxView" key is missing.
                separator.Style = (Style)Application.Current.Resources["OptionSeparatorBoxView"];

                examinedItemFieldStackLayout.Children.Add(separator);

                return examinedItemFieldStackLayout;
            });
            BindableLayout.SetItemTemplate(examineItemsStackLayout, examineItemTemplate);

            checkItemFieldsStackLayout.Children.Add(examineItemsStackLayout);

            // DataWedge is used only on a Zebra device with the preference on; otherwise
            // _dataWedgeScanner stays null, and each later scanner branch checks for null before
            // use.
            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }

            // MessagingCenter matches on sender type and message name, so each subscription here
            // needs a matching Unsubscribe in CleanUp.
            MessagingCenter.Subscribe<ItemsCheckViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<ItemsCheckViewModel, string>(this, "DisplayItemNotFound", async (obj, warningMessage) =>
            {
                await DisplayAlert(AppResources.ItemNotFound, warningMessage, AppResources.OK);

                // DataWedgeScannedItem suspends the scanner before each lookup, so after the
                // not-found alert is dismissed the scanner is resumed here, but only in scan mode;
                // the entry is set read-only while DataWedge supplies input.
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() && (BindingContext as ItemsCheckViewModel).IsScanMode)
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();

                    searchEntry.IsReadOnly = true;
                }
            });

            MessagingCenter.Subscribe<ItemsCheckViewModel>(this, "SelectFirstItemFromDbItemAdd", (obj) =>
            {
                // FirstOrDefault gives null when ItemsFromDb is empty, which clears the selection.
                itemsFromDbCollectionView.SelectedItem = (BindingContext as ItemsCheckViewModel).ItemsFromDb.FirstOrDefault();
            });

            // ItemsPage sends the chosen item. Focus is skipped on return, the scanner is resumed
            // in scan mode, and the modal is popped only when the top modal is an ItemsPage; that
            // pop is not awaited.
            MessagingCenter.Subscribe<ItemsViewModel, ItemDisplay>(this, "ItemSelectedItemCheck", (obj, selectedItem) =>
            {
                (BindingContext as ItemsCheckViewModel).ExecuteSelectItemFromDbOnTapCommand(selectedItem);
                shouldntFocusEntry = true;

                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() && (BindingContext as ItemsCheckViewModel).IsScanMode)
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();

                    searchEntry.IsReadOnly = true;
                }

                if (Navigation.ModalStack.Count > 0)
                    if (Navigation.ModalStack.LastOrDefault() is ItemsPage)
                        Navigation.PopModalAsync();
            });

            // CleanUp also removes this subscription, so the message runs it at most once per
            // subscription.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<ItemsCheckViewModel>(this, "RefocusEntry", (obj) =>
            {
                // The focus call is posted to the main thread, since nothing here fixes the thread
                // the message arrives on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    searchEntry.Focus();
                });
            });

            // After the edit page closes, the fields are filled again from the view model's item
            // so edits show.
            MessagingCenter.Subscribe<ItemAddViewModel>(this, "CloseItemAddFromExamine", async (obj) =>
            {
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync();

                (BindingContext as ItemsCheckViewModel).FillItemFields();
            });

            // The same message name comes from two sender types, so it needs two subscriptions
            // here and in CleanUp.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemsCheck", (obj) =>
            {
                (BindingContext as ItemsCheckViewModel).LoadCustomFields();
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel>(this, "ReloadCustomFieldsItemsCheck", (obj) =>
            {
                (BindingContext as ItemsCheckViewModel).LoadCustomFields();
            });

            // Unlike the other resume points, this one does not check IsScanMode.
            MessagingCenter.Subscribe<ItemsCheckViewModel>(this, "ReenableDataWedgeScanner", (obj) =>
            {
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();

                    searchEntry.IsReadOnly = true;
                }
            });

            // The flag stops the next OnAppearing from reapplying the input mode when the edit
            // page closes.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditExamineItemTapped", async (obj) =>
            {
                if ((BindingContext as ItemsCheckViewModel).ExaminedItem != null)
                {
                    shouldntFocusEntry = true;
                    await Navigation.PushModalAsync(new ItemAddPage((BindingContext as ItemsCheckViewModel).ExaminedItem));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteExamineItemTapped", (obj) =>
            {
                if ((BindingContext as ItemsCheckViewModel).ExaminedItem != null)
                {
                    (BindingContext as ItemsCheckViewModel).DeleteExaminedItem();
                }
            });
        }

        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<ItemsCheckViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ItemsCheckViewModel, string>(this, "DisplayItemNotFound");
            MessagingCenter.Unsubscribe<ItemsCheckViewModel>(this, "SelectFirstItemFromDbItemAdd");
            MessagingCenter.Unsubscribe<ItemsViewModel, ItemDisplay>(this, "ItemSelectedItemCheck");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<ItemsCheckViewModel>(this, "RefocusEntry");
            MessagingCenter.Unsubscribe<ItemAddViewModel>(this, "CloseItemAddFromExamine");
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemsCheck");
            MessagingCenter.Unsubscribe<CustomFieldsViewModel>(this, "ReloadCustomFieldsItemsCheck");
            MessagingCenter.Unsubscribe<ItemsCheckViewModel>(this, "ReenableDataWedgeScanner");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditExamineItemTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteExamineItemTapped");
            // Detaches only the handler; the scanner object and its state are left as they are.
            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }

            GC.Collect();
        }

        /// <summary>
        /// Scans that arrive while the gate is closed are dropped.
        /// </summary>
        void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {
            if (_acceptScannedBarcode)
                DataWedgeScannedItem(data);
        }

        /// <summary>
        /// If the keyboard service reports the soft keyboard as visible, the entry hides it;
        /// otherwise the platform keyboard helper is called. The Shell flyout is then opened.
        /// </summary>
        void OpenFlyoutButton_Clicked(object sender, EventArgs e)
        {
            if (softwarekeyboardservice.IsKeyboardVisible)
            {
                searchEntry.HideKeyboard();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            }

            Shell.Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// Text ending in Environment.NewLine counts as a submitted code: the last character is
        /// removed and the rest goes to CheckScannedItem. With NewLine "\n", "ABC123\n" becomes
        /// "ABC123". Empty or whitespace-only text is not submitted.
        /// </summary>
        void searchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                string sub = e.NewTextValue.Last().ToString();

                if (sub == Environment.NewLine)
                {
                    (BindingContext as ItemsCheckViewModel).CheckScannedItem(e.NewTextValue.Remove(e.NewTextValue.Length - 1));
                }
            }
            else if (!string.IsNullOrWhiteSpace(e.OldTextValue))
            {
                // When the text is cleared and the old text ended with a newline, the entry takes
                // focus again for the next code.
                string sub = e.OldTextValue.Last().ToString();

                if (sub == Environment.NewLine)
                {
                    searchEntry.Focus();
                }
            }
        }

        void keyboardScannerToggleButton_Clicked(object sender, EventArgs e)
        {
            ToogleInputMethod();
        }

        /// <summary>
        /// Flips IsScanMode. Leaving scan mode allows the soft keyboard, suspends DataWedge, makes
        /// the entry writable and shows the keyboard. Entering scan mode does the reverse and hides
        /// the keyboard.
        /// </summary>
        void ToogleInputMethod()
        {
            if ((BindingContext as ItemsCheckViewModel).IsScanMode)
            {
                searchEntry.ShowVirtualKeyboardOnFocus = true;
                searchEntry.Placeholder = AppResources.SearchItem;
                keyboardScannerToggleButton.Text = "\uF02A";
                (BindingContext as ItemsCheckViewModel).IsScanMode = false;

                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();

                    searchEntry.IsReadOnly = false;
                }

                searchEntry.ShowKeyboard();
            }
            else
            {
                searchEntry.ShowVirtualKeyboardOnFocus = false;
                // The placeholder depends on whether DataWedge is in use.
                searchEntry.Placeholder = App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() ?
                AppResources.WaitingForScan :
                AppResources.ScanItem;
                keyboardScannerToggleButton.Text = "\uF11C";
                (BindingContext as ItemsCheckViewModel).IsScanMode = true;

                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();

                    searchEntry.IsReadOnly = true;
                }

                searchEntry.HideKeyboard();
            }
        }

        /// <summary>
        /// Both camera and flashlight permission are checked, and requested if not granted;
        /// scanning starts only when both are granted, otherwise an error alert is shown.
        /// </summary>
        async void CameraBatchSearchButton_Clicked(object sender, EventArgs e)
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            var flashlightStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();

            if (flashlightStatus != PermissionStatus.Granted)
            {
                flashlightStatus = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (cameraStatus == PermissionStatus.Granted && flashlightStatus == PermissionStatus.Granted)
            {
                var batchCode = await DependencyService.Get<ICustomBarcodeScanner>().Scan();

                // A null result from the scanner is ignored.
                if (batchCode != null)
                {
                    // GetBarcodeEndTrimBy characters are cut from the end: trim 2 on "12345678"
                    // (length 8) sends "123456". A trim equal to the length sends an empty string,
                    // and a longer trim shows a toast instead.
                    if (PreferencesHelpers.GetBarcodeEndTrimBy() <= batchCode.Length)
                    {
                        // Set so that the following OnAppearing leaves the input mode as it is.
                        isCameraSearchSuccess = true;
                        (BindingContext as ItemsCheckViewModel).CheckScannedItem(batchCode.Substring(0, batchCode.Length - PreferencesHelpers.GetBarcodeEndTrimBy()));
                    }
                    else
                    {
                        // The toast is posted to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode);
                        });
                    }
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        void ClearBatchSearchButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ItemsCheckViewModel).SearchText = null;
        }

        async void SearchInNewPageButton_Clicked(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                // The flag is set before the keyboard is hidden and cleared only after the push
                // completes.
                isNavigating = true;

                if (softwarekeyboardservice.IsKeyboardVisible)
                {
                    searchEntry.HideKeyboard();
                }
                else
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                }

                await Navigation.PushModalAsync(new ItemsPage(false, false, true));
                isNavigating = false;
            }
        }

        void imageTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Stops the preview's return from refocusing the entry.
            shouldntFocusEntry = true;

            DependencyService.Get<IPreviewPhoto>().PreviewPhoto((BindingContext as ItemsCheckViewModel).EditImagePath);
        }

        /// <summary>
        /// The fields configuration is loaded before FillItemFields, so the refill uses it. Then
        /// either the default input mode is applied, or, if shouldntFocusEntry is set, the flag is
        /// cleared and only the scanner is resumed.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await (BindingContext as ItemsCheckViewModel).LoadExamineItemsFieldsConfiguration();

            if ((BindingContext as ItemsCheckViewModel).ExaminedItem != null)
            {
                (BindingContext as ItemsCheckViewModel).FillItemFields();
            }

            if (!shouldntFocusEntry)
            {
                // The mode setup is posted to the main thread 500 ms later;
                // BeginInvokeOnMainThread returns at once, so this await ends when the work is
                // queued, not when it runs.
                await System.Threading.Tasks.Task.Run(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(500);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // There are three cases. A keyboard default with no camera result gives
                        // keyboard mode with focus. A camera result only clears its flag. Anything
                        // else gives scan mode.
                        if (PreferencesHelpers.GetDefaultInputMethod() == InputMethod.Keyboard.ToString() && !isCameraSearchSuccess)
                        {
                            searchEntry.Placeholder = AppResources.SearchItem;
                            keyboardScannerToggleButton.Text = "\uF02A";
                            searchEntry.ShowVirtualKeyboardOnFocus = true;
                            (BindingContext as ItemsCheckViewModel).IsScanMode = false;
                            searchEntry.IsReadOnly = false;

                            searchEntry.Focus();
                        }
                        else if (isCameraSearchSuccess)
                        {
                            isCameraSearchSuccess = false;
                        }
                        else
                        {
                            searchEntry.Placeholder = App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() ?
                                AppResources.WaitingForScan :
                                AppResources.ScanItem;
                            keyboardScannerToggleButton.Text = "\uF11C";
                            (BindingContext as ItemsCheckViewModel).IsScanMode = true;

                            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                // Creates the scanner here if the preference was turned on after
                                // construction; the null check keeps the handler from being added
                                // twice.
                                if (_dataWedgeScanner == null)
                                {
                                        _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                                        _dataWedgeScanner.EnableIntentScanning();
                                        _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
                                }

                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();

                                searchEntry.IsReadOnly = true;
                            }
                            else
                            {
                                searchEntry.IsReadOnly = false;

                                searchEntry.Focus();
                            }
                        }
                    });
                });
            }
            else
            {
                shouldntFocusEntry = false;

                // On return from another screen the input mode is not reapplied, and the scanner
                // is resumed only in scan mode.
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() && (BindingContext as ItemsCheckViewModel).IsScanMode)
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                }
            }
        }

        protected override void OnDisappearing()
        {
            if (softwarekeyboardservice.IsKeyboardVisible)
            {
                searchEntry.HideKeyboard();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            }

            // Closes the gate and suspends the scanner, so scans made while another page is on top
            // do not reach this page.
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();
            }

            base.OnDisappearing();
        }

        async void ContextMenuButton_Clicked(object sender, EventArgs e)
        {
            // IsBusy stops a second tap from opening another popup while the push is awaited.
            if ((BindingContext as ItemsCheckViewModel).IsBusy)
                return;

            (BindingContext as ItemsCheckViewModel).IsBusy = true;

            searchEntry.Unfocus();

            // The popup's edit and delete choices return through the ContextMenu messages
            // subscribed in the constructor.
            await Navigation.PushPopupAsync(new ContextMenuPopupPage((BindingContext as ItemsCheckViewModel).ExaminedItem, SenderItemType.ExamineItem, false));

            (BindingContext as ItemsCheckViewModel).IsBusy = false;
        }

        /// <summary>
        /// The scanner is suspended before the lookup while _acceptScannedBarcode stays true. No
        /// further scans arrive until a resume point runs: the not-found message,
        /// ReenableDataWedgeScanner, an item selection, OnAppearing or the toggle.
        /// </summary>
        void DataWedgeScannedItem(DataWedgeScannedEventArgs args)
        {
            DataWedgeHelpers.SuspendScanner();

            (BindingContext as ItemsCheckViewModel).CheckScannedItem(args.Data);
        }
    }
}
