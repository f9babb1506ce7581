/*
 * Builds the page for adding a list. The XAML part holds the fixed fields, and the constructor
 * adds a generated block of custom-field inputs. For each field, the control type (text entry,
 * numeric entry or nullable date picker) is chosen from the ListAddViewModel it creates as
 * BindingContext. Barcodes reach entries in two ways. On Zebra devices with the DataWedge
 * preference on, scans go to whichever of the name entry or a scannable custom entry has focus. A
 * camera button beside each scannable entry runs a camera scan. Picker choices, errors, save
 * outcomes and custom-field reloads arrive as MessagingCenter messages, and CleanUp must run
 * before the page is left so those subscriptions and the scan handler are released.
 */
using MobileInventory.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MobileInventory.ViewModels;
using MobileInventory.Resources;
using Syncfusion.XForms.TextInputLayout;
using System.Windows.Input;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListAddPage : ContentPage
    {
        /// <summary>
        /// Set while a selection modal is being pushed, so a second tap cannot push another one; it
        /// is cleared once the push completes, not when the modal closes.
        /// </summary>
        bool isNavigation;

        /// <summary>
        /// These four lists are static so other code can reach this page's controls. The
        /// constructor replaces them with fresh lists and sets the matching lists on
        /// ListItemAddPage and ItemAddPage to null. Lookups match controls by ListIndex, which is
        /// bound to each field's CustomFieldIndex.
        /// </summary>
        public static List<MyEntry> MyEntries = null;
        public static List<MyLabel> MyLabels = null;
        public static List<CustomNullableDatePicker> MyDatePickers = null;
        public static List<MySfButton> MySfButtons = null;

        /// <summary>
        /// Assigned only on Zebra devices with DataWedge enabled. Every scanner-related handler
        /// checks it for null first, so elsewhere it stays null and scanning does nothing.
        /// </summary>
        readonly IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// True only while the name entry or a scannable custom entry has focus under DataWedge;
        /// HandleOnScanDataCollected drops scans while it is false.
        /// </summary>
        bool _acceptScannedBarcode = false;
        /// <summary>
        /// Tells a focused scannable custom entry apart from the name entry;
        /// _focusedCustomEntryIndex holds that entry's ListIndex and falls back to 0 on unfocus.
        /// </summary>
        bool _customEntryFocused = false;
        int _focusedCustomEntryIndex = 0;

        public ListAddPage(int? listId = null)
        {
            BindingContext = new ListAddViewModel(listId);

            MyEntries = new List<MyEntry>();

            if(ListItemAddPage.MyEntries != null)
            {
                ListItemAddPage.MyEntries = null;
            }

            if(ItemAddPage.MyEntries != null)
            {
                ItemAddPage.MyEntries = null;
            }

            MyLabels = new List<MyLabel>();

            if (ListItemAddPage.MyLabels != null)
            {
                ListItemAddPage.MyLabels = null;
            }

            if (ItemAddPage.MyLabels != null)
            {
                ItemAddPage.MyLabels = null;
            }

            MyDatePickers = new List<CustomNullableDatePicker>();

            if (ListItemAddPage.MyDatePickers != null)
            {
                ListItemAddPage.MyDatePickers = null;
            }

            if (ItemAddPage.MyDatePickers != null)
            {
                ItemAddPage.MyDatePickers = null;
            }

            MySfButtons = new List<MySfButton>();

            if(ListItemAddPage.MySfButtons != null)
            {
                ListItemAddPage.MySfButtons = null;
            }
            
            if (ItemAddPage.MySfButtons != null)
            {
                ItemAddPage.MySfButtons = null;
            }

            InitializeComponent();

            // These handlers read _dataWedgeScanner when the event fires, so they see the scanner
            // that is assigned further down in the constructor.
            nameEntry.Focused += (s, e) =>
            {
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                }
            };

            nameEntry.Unfocused += (s, e) =>
            {
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();
                }
            };
            
            var listAddBindingContext = BindingContext as ListAddViewModel;

            var stackLayout = new StackLayout
            {
                Spacing = (double)Application.Current.Resources["DefaultControlSpacing"],
                Padding = new Thickness(0, 8)
            };

            // The generated block hides itself when the view model reports no custom fields.
            stackLayout.SetBinding(IsVisibleProperty, "HasCustomFields");

            BindableLayout.SetItemsSource(stackLayout, listAddBindingContext.CustomFields);

            // Counter shared by every template call: the nth call builds the control for
            // CustomFields[n], so this relies on the layout creating one view per item, in order.
            // A field that is none of entry, numeric or date still advances the counter and gets
            // an input with no InputView.
            var index = 0;
            var template = new DataTemplate(() =>
            {
                var input = new SfTextInputLayout();

                input.SetBinding(SfTextInputLayout.HintProperty, "Name");

                // The checks run in this order, so a field flagged both IsEntry and IsNumeric gets
                // a plain MyEntry.
                if (listAddBindingContext.CustomFields[index].IsEntry)
                {
                    var entry = new MyEntry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                    };
                    entry.Completed += MyEntry_Completed;

                    entry.SetBinding(Entry.TextProperty, "CFValue");
                    entry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                    // ListIndex ties this entry to its field's position; MyEntry_Completed,
                    // DataWedge scans and the camera button all find entries by this value.
                    entry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");
                    
                    input.InputView = entry;

                    if (listAddBindingContext.CustomFields[index].IsScannable)
                    {
                        // Camera-scan button shown inside the entry's trailing edge. Its ListIndex
                        // binds to the same CustomFieldIndex as the entry, which is how
                        // MySfButton_Clicked finds the entry to fill.
                        var sfButton = new MySfButton
                        {
                            HeightRequest = 42,
                            WidthRequest = 42,
                            CornerRadius = new Thickness(50),
                            BackgroundColor = Color.Transparent,
                            Text = "\uF030",
                            FontFamily = Device.RuntimePlatform == "Android" ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : Device.RuntimePlatform == "iOS" ? "FontAwesome5Pro-Light" : "",
                            TextColor = Color.FromHex("#3A3A3A"),
                            FontSize = 20
                        };

                        sfButton.SetBinding(MySfButton.ListIndexProperty, "CustomFieldIndex");
                        sfButton.Clicked += MySfButton_Clicked;

                        input.TrailingView = sfButton;
                        input.TrailingViewPosition = Syncfusion.XForms.TextInputLayout.ViewPosition.Inside;

                        // Only scannable entries get these focus handlers, so DataWedge scans
                        // never land in non-scannable custom entries.
                        entry.Focused += MyEntry_Focused;
                        entry.Unfocused += MyEntry_Unfocused;
                    }
                }
                else if (listAddBindingContext.CustomFields[index].IsNumeric)
                {
                    var entry = new CustomNumericEntry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                    };
                    entry.Completed += MyEntry_Completed;

                    entry.SetBinding(Entry.TextProperty, "CFValue");
                    entry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                    entry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");

                    input.InputView = entry;
                }
                else if (listAddBindingContext.CustomFields[index].IsDatePicker)
                {
                    var datePicker = new CustomNullableDatePicker()
                    {
                        Placeholder = ""
                    };

                    // Leaving the picker moves focus on to the next entry, as Completed does for
                    // entries.
                    datePicker.Unfocused += MyDatePicker_Unfocused;

                    datePicker.SetBinding(CustomNullableDatePicker.NullableDateProperty, "CFValue");
                    datePicker.SetBinding(CustomNullableDatePicker.ListIndexProperty, "CustomFieldIndex");
                    
                    input.InputView = datePicker;
                }

                index++;

                return input;
            });

            BindableLayout.SetItemTemplate(stackLayout, template);

            // Inserted at position 0 so the custom fields come before whatever the XAML already
            // placed in customFieldsStackLayout.
            customFieldsStackLayout.Children.Insert(0, stackLayout);

            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                // Intent scanning is enabled once per page instance; the handler attached here is
                // detached in CleanUp.
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }            

            MessagingCenter.Subscribe<ListAddViewModel, string>(this, "DisplayError", async (ListAddViewModel obj, string errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });  
            
            // A null selection leaves the current user unchanged but still closes the picker. The
            // user label shows only when the chosen user has a UserId. The modal-stack check
            // avoids popping when no modal is open.
            MessagingCenter.Subscribe<UserSelectViewModel, UserDisplay>(this, "UserSelected", async (UserSelectViewModel obj, UserDisplay selectedUser) =>
            {
                if(selectedUser != null)
                {
                    (BindingContext as ListAddViewModel).SelectedUser = selectedUser;
                    (BindingContext as ListAddViewModel).IsVisibleUserLabel = selectedUser.UserId.HasValue ? true : false;
                }
                
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });

            MessagingCenter.Subscribe<ListTypeSelectViewModel, ListTypeDisplay>(this, "ListTypeSelected", async (ListTypeSelectViewModel obj, ListTypeDisplay selectedlistType) =>
            {
                (BindingContext as ListAddViewModel).SelectedType = selectedlistType;
                (BindingContext as ListAddViewModel).IsVisibleTypeLabel = selectedlistType.ListTypeId.HasValue ? true : false;

                // When the list type fixes a stock change, the chip whose Name equals the enum's
                // localized text is selected through the view model and the manual stock-change
                // chooser is hidden; otherwise the chooser is shown so the user picks one.
                if (selectedlistType.StockChange.HasValue)
                {
                    ChipItem chipItem = (BindingContext as ListAddViewModel).ListStockChangeTypes.Where(l => l.Name == ((Enum)selectedlistType.StockChange).GetLocalizedEnum()).FirstOrDefault();

                    (BindingContext as ListAddViewModel).ExecuteListStockChangeTypeSelectedCommand(chipItem);

                    (BindingContext as ListAddViewModel).IsVisibleStockChangeLayout = false;
                }
                else
                {
                    (BindingContext as ListAddViewModel).IsVisibleStockChangeLayout = true;
                }

                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });
            
            // Pushes the detail page first, then removes this page from the stack, so going back
            // from the detail page skips the add form.
            MessagingCenter.Subscribe<ListAddViewModel, int>(this, "GoToListDetailPage", async (ListAddViewModel obj, int selectedListId) =>
            {
                CleanUp();

                await Navigation.PushAsync(new ListDetailPage(selectedListId));
                
                if (Navigation.NavigationStack.Count != 0)
                {
                    Navigation.RemovePage(this);
                }
            });

            MessagingCenter.Subscribe<ListAddViewModel>(this, "PopListAdd", async (ListAddViewModel obj) =>
            {
                CleanUp();

                await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<ListAddViewModel>(this, "PushCustomFieldAddPageListAdd", async (ListAddViewModel obj) =>
            {
                // IsNavigating is reset after the modal push completes, which lets the view model
                // accept another navigation request.
                await Navigation.PushModalAsync(new CustomFieldAddPage(null, false, true));

                (BindingContext as ListAddViewModel).IsNavigating = false;
            });

            // Sent by the custom-field editor so this page's field list is reloaded from the view
            // model.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsListAdd", (CustomFieldAddViewModel obj) =>
            {
                (BindingContext as ListAddViewModel).ReloadCustomFields();
            });
        }
        
        /// <summary>
        /// Releases every MessagingCenter subscription made in the constructor, plus the DataWedge
        /// scan handler. Each exit path (back button, close button, PopListAdd, GoToListDetailPage)
        /// calls it before navigating; without it, messages could still reach this page after it
        /// has been left.
        /// </summary>
        void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<UserSelectViewModel, UserDisplay>(this, "UserSelected");
            MessagingCenter.Unsubscribe<ListTypeSelectViewModel, ListTypeDisplay>(this, "ListTypeSelected");

            MessagingCenter.Unsubscribe<ListAddViewModel, int>(this, "GoToListDetailPage");

            MessagingCenter.Unsubscribe<ListAddViewModel>(this, "PopListAdd");

            MessagingCenter.Unsubscribe<ListAddViewModel>(this, "PushCustomFieldAddPageListAdd");

            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsListAdd");

            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }
        }

        /// <summary>
        /// DataWedge raises this for every code it reads, but a scan is applied only while
        /// _acceptScannedBarcode is set. The name entry takes priority. Otherwise the text goes to
        /// the MyEntry whose ListIndex equals _focusedCustomEntryIndex: an index of 2, for example,
        /// fills the entry bound to field 2.
        /// </summary>
        private void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {
            if (_acceptScannedBarcode)
            {
                if (nameEntry.IsFocused)
                {
                    nameEntry.Text = data.Data;
                }
                else if (_customEntryFocused)
                {
                    MyEntries.Where(m => m.ListIndex == _focusedCustomEntryIndex).FirstOrDefault().Text = data.Data;
                }
            }
        }
        
        /// <summary>
        /// Hardware back button: releases the subscriptions, then lets the base class decide
        /// whether to navigate.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The save itself is delegated to the view model; this handler does not navigate on its
        /// own.
        /// </summary>
        void NextNewList_Clicked(System.Object sender, System.EventArgs e)
        {
            (BindingContext as ListAddViewModel).SaveList();
        }

        async void CloseAddListButton_Clicked(Object sender, EventArgs e)
        {
            CleanUp();

            await Navigation.PopAsync();
        }
        
        async void UserSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The flag blocks a second push while the first one is still in progress.
            if(isNavigation == false)
            {
                isNavigation = true;
                await Navigation.PushModalAsync(new UserSelectPage((BindingContext as ListAddViewModel).SelectedUser));
                isNavigation = false;
            }            
        }
        
        async void TypeSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if(isNavigation == false)
            {
                isNavigation = true;
                await Navigation.PushModalAsync(new ListTypeSelectPage((BindingContext as ListAddViewModel).SelectedType));
                isNavigation = false;
            }            
        }

        /// <summary>
        /// Focus moves to the entry whose ListIndex is one higher, so Completed on field 2 focuses
        /// field 3. If that position holds a date picker or nothing, no entry matches and focus
        /// stays where it is.
        /// </summary>
        void MyEntry_Completed(object sender, EventArgs e)
        {
            // Objectif: passer au MyEntry suivant une fois le MyEntry actuel rempli

            var myEntryNext = MyEntries.Where(m => m.ListIndex == (sender as MyEntry).ListIndex + 1).FirstOrDefault();

            if (myEntryNext != null)
            {
                myEntryNext.SetFocusMyEntry();                
            }
        }

        /// <summary>
        /// Only scannable entries reach this handler; the index recorded here is what
        /// HandleOnScanDataCollected uses to pick the target entry.
        /// </summary>
        void MyEntry_Focused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = true;
                DataWedgeHelpers.ResumeScanner();

                _customEntryFocused = true;
                _focusedCustomEntryIndex = (sender as MyEntry).ListIndex;
            }
        }

        /// <summary>
        /// Clears the routing state, so a later scan with no eligible entry focused is dropped.
        /// </summary>
        void MyEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();

                _customEntryFocused = false;
                _focusedCustomEntryIndex = 0;
            }
        }
        
        void MyDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Objectif: passer au Entry suivant une fois le MyDatePicker actuel rempli

            var myEntryNext = MyEntries.Where(m => m.ListIndex == (sender as CustomNullableDatePicker).ListIndex + 1).FirstOrDefault();

            // There is no match when the next field is not a MyEntry or the picker is the last
            // field, and then focus is left as is.
            if (myEntryNext != null)
            {
                myEntryNext.SetFocusMyEntry();
            }
        }

        /// <summary>
        /// Camera and flashlight permissions are each checked and requested if missing. The scan
        /// runs only when both end up granted; otherwise an error alert is shown.
        /// </summary>
        async void MySfButton_Clicked(object sender, EventArgs e)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            PermissionStatus statusFlashlight = await Permissions.CheckStatusAsync<Permissions.Flashlight>();

            if (statusFlashlight != PermissionStatus.Granted)
            {
                statusFlashlight = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (status == PermissionStatus.Granted && statusFlashlight == PermissionStatus.Granted)
            {
                var result = await DependencyService.Get<ICustomBarcodeScanner>().Scan();

                // A null result leaves the entry unchanged. The button is found in MySfButtons by
                // the sender's ListIndex, and the entry with that same index receives the scanned
                // text.
                if (result != null)
                {
                    var mySfButton = MySfButtons.Where(m => m.ListIndex == (sender as MySfButton).ListIndex).FirstOrDefault();

                    MyEntries.Where(m => m.ListIndex == mySfButton.ListIndex).FirstOrDefault().Text = result;
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }
    }
}
