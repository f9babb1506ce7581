/*
 * Builds the item form's input controls at runtime, in an order taken from a saved field
 * configuration. A JSON string from preferences is deserialized into ItemField entries. SetField
 * turns each built-in field name and each custom field ID into an ItemFieldOrder. Non-null results
 * are sorted by Order, and each one gets a matching control appended to fieldsStackLayout.
 * Controls bind to property paths on the ListItemAddViewModel that serves as BindingContext. Most
 * built-in inputs are also kept in page fields such as nameEntry, barcodeEntry and noteEntry. The
 * barcode and code entries share the _acceptScannedBarcode flag with the DataWedge scanner
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileInventory.Resources;
using MobileInventory.Helpers.Classes;
using MobileInventory.Data.Interfaces;
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Views
{
    public partial class ListItemAddPage : ContentPage
    {
        #region LoadFields
        /// <summary>
        /// Being async void, the method returns to its caller at the first await, and callers
        /// cannot await it. Controls built after the custom-field request or the polling loop are
        /// added to the page later.
        /// </summary>
        private async void LoadFields()
        {
            // With no saved configuration (null or empty string), fieldsConfiguration stays an
            // empty list. SetField still runs for every field and receives that empty list.
            var itemFieldsStr = PreferencesHelpers.GetItemFieldsConfiguration();
            var fieldsConfiguration = new List<ItemField>();

            if (!string.IsNullOrEmpty(itemFieldsStr))
            {
                fieldsConfiguration = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemField>>(itemFieldsStr);
            }

            var fields = new List<ItemFieldOrder>();

            // Each SetField call takes the next counter value in the order of the calls below.
            // Barcode gets 1001, Name 1002 and so on up to Tags at 1010, and the first custom
            // field gets 1011.
            int notInConfigCounter = 1001;

            fields.Add(SetField("Barcode", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Name", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Code", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Price", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Stock", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Note", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("PredefinedQuantity", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("MeasurementUnit", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Category", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Tags", fieldsConfiguration, notInConfigCounter++));

            // If the request does not report Success, no custom fields are added. Only the ten
            // built-in fields are then laid out, and no error is shown here.
            var customFieldsForItemResponse = await Xamarin.Forms.DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);

            if (customFieldsForItemResponse.ResponseType == ResponseType.Success)
            {
                // ResponseObject is cast directly to List<CustomField>, so a successful response
                // must carry that exact list type.
                foreach (CustomField customField in (List<CustomField>)customFieldsForItemResponse.ResponseObject)
                {
                    // Custom fields are named "Custom_" followed by their numeric ID. The loop
                    // below relies on that prefix to recognise them and on the text after the last
                    // underscore to find the ID.
                    fields.Add(SetField("Custom_" + customField.CustomFieldId, fieldsConfiguration, notInConfigCounter++));
                }
            }

            // Null results from SetField are dropped before sorting. LINQ's OrderBy is stable, so
            // two fields with equal Order keep the insertion order above, with Barcode ahead of
            // Name.
            foreach (ItemFieldOrder field in fields.Where(f => f != null).OrderBy(f => f.Order))
            {
                if (field.FieldName.Contains("Custom_"))
                {
                    // For "Custom_17" the split gives "Custom" and "17", and the last part, "17",
                    // is the ID. int.Parse below throws a FormatException if that part is not a
                    // whole number.
                    var fieldId = field.FieldName.Split('_').LastOrDefault();

                    // The loop polls every 50 ms until the view model's CustomFields list holds at
                    // least one entry, so the lookup by ID below runs against a filled list. UI
                    // work resumes after each delay.
                    while ((BindingContext as ListItemAddViewModel).CustomFields.Count == 0)
                    {
                        await Task.Delay(50);
                    }

                    var customField = (BindingContext as ListItemAddViewModel).CustomFields.Where(c => c.CustomFieldId == int.Parse(fieldId)).FirstOrDefault();

                    // A configured custom field whose ID is not in the view model's list is
                    // skipped, and no control is added for it.
                    if (customField != null)
                    {
                        var stackLayout = new StackLayout();

                        // The items source is a lazy query that matches only this field's ID.
                        // BindableLayout therefore creates one template instance per matching
                        // item, normally one. Within the template, the item is the binding context
                        // for Name, CFValue, Keyboard and CustomFieldIndex.
                        BindableLayout.SetItemsSource(stackLayout, (BindingContext as ListItemAddViewModel).CustomFields.Where(c => c.CustomFieldId == customField.CustomFieldId));

                        // The template picks its input type from the captured customField, not
                        // from the bound item; both have the same ID. If none of IsEntry,
                        // IsNumeric or IsDatePicker is set, the layout shows only the hint with no
                        // input view.
                        DataTemplate itemTemplate = new DataTemplate(() =>
                        {
                            SfTextInputLayout sfTextInputLayout = new SfTextInputLayout();

                            sfTextInputLayout.SetBinding(SfTextInputLayout.HintProperty, "Name");

                            if (customField.IsEntry)
                            {
                                MyEntry entry = new MyEntry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
                                entry.SetBinding(Entry.TextProperty, "CFValue");
                                entry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                                // CustomFieldIndex goes into ListIndex here and, for scannable
                                // fields, into the camera button's ListIndex as well. The entry
                                // and the button for one field therefore carry the same index.
                                entry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");

                                sfTextInputLayout.InputView = entry;

                                if (customField.IsScannable)
                                {
                                    MySfButton cameraButton = new MySfButton()
                                    {
                                        HeightRequest = 42,
                                        WidthRequest = 42,
                                        CornerRadius = 50,
                                        BackgroundColor = Color.Transparent,
                                        Text = "\uF030",
                                        FontFamily = Device.RuntimePlatform == "Android" ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : Device.RuntimePlatform == "iOS" ? "FontAwesome5Pro-Light" : "",
                                        TextColor = Color.FromHex("#3A3A3A"),
                                        FontSize = 20
                                    };

                                    cameraButton.SetBinding(MySfButton.ListIndexProperty, "CustomFieldIndex");

                                    cameraButton.Clicked += MySfButton_Clicked;

                                    sfTextInputLayout.TrailingView = cameraButton;
                                    sfTextInputLayout.TrailingViewPosition = ViewPosition.Inside;

                                    // Only scannable text custom fields get these focus handlers;
                                    // numeric and date custom fields have none.
                                    entry.Focused += MyEntry_Focused;
                                    entry.Unfocused += MyEntry_Unfocused;
                                }
                            }
                            else if (customField.IsNumeric)
                            {
                                CustomNumericEntry numericEntry = new CustomNumericEntry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
                                numericEntry.SetBinding(Entry.TextProperty, "CFValue");
                                numericEntry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                                numericEntry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");

                                sfTextInputLayout.InputView = numericEntry;
                            }
                            else if (customField.IsDatePicker)
                            {
                                // The date picker binds CFValue to NullableDate instead of a Text
                                // property. Its placeholder is set to an empty string.
                                CustomNullableDatePicker datePicker = new CustomNullableDatePicker() { Placeholder = "" };

                                datePicker.SetBinding(CustomNullableDatePicker.NullableDateProperty, "CFValue");
                                datePicker.SetBinding(CustomNullableDatePicker.ListIndexProperty, "CustomFieldIndex");

                                sfTextInputLayout.InputView = datePicker;
                            }

                            return sfTextInputLayout;
                        });

                        BindableLayout.SetItemTemplate(stackLayout, itemTemplate);

                        fieldsStackLayout.Children.Add(stackLayout);
                    }
                }
                else if (field.FieldName == "Name")
                {
                    var nameInput = new SfTextInputLayout();
                    nameInput.Hint = AppResources.Name;

                    // The entry is stored in the page field nameEntry, so other page code can
                    // reach this control after the form is built. Each call to LoadFields replaces
                    // the stored reference.
                    nameEntry = new Entry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
                    nameEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    nameInput.InputView = nameEntry;

                    fieldsStackLayout.Children.Add(nameInput);
                }
                else if (field.FieldName == "Barcode" || field.FieldName == "Code")
                {
                    var codeInput = new SfTextInputLayout();
                    codeInput.Hint = field.FieldName == "Barcode" ? AppResources.Barcode : AppResources.Code;

                    if (field.FieldName == "Barcode")
                    {
                        barcodeEntry = new Entry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
                        barcodeEntry.SetBinding(Entry.TextProperty, field.FieldName);

                        // Scanning is turned on only while this entry has focus, and only when all
                        // four conditions hold: the view model is in edit mode, the scanner object
                        // exists, App.IsZebraDevice is set, and the DataWedge preference is on.
                        barcodeEntry.Focused += (s, e) =>
                        {
                            if ((BindingContext as ListItemAddViewModel).IsEdit && _dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                // The flag is set before the scanner resumes, so a scan that
                                // arrives at once already finds _acceptScannedBarcode true.
                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();
                            }
                        };

                        // On unfocus the flag is cleared and the scanner is suspended under the
                        // same four conditions. A focus followed by an unfocus therefore leaves
                        // both back in their prior state.
                        barcodeEntry.Unfocused += (s, e) =>
                        {
                            if ((BindingContext as ListItemAddViewModel).IsEdit && _dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = false;
                                DataWedgeHelpers.SuspendScanner();
                            }
                        };

                        codeInput.InputView = barcodeEntry;
                    }
                    else
                    {
                        codeEntry = new Entry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
                        codeEntry.SetBinding(Entry.TextProperty, field.FieldName);

                        // The code entry shares the same _acceptScannedBarcode flag and scanner
                        // calls as the barcode entry. Moving focus from one to the other suspends
                        // the scanner, then resumes it.
                        codeEntry.Focused += (s, e) =>
                        {
                            if ((BindingContext as ListItemAddViewModel).IsEdit && _dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();
                            }
                        };

                        codeEntry.Unfocused += (s, e) =>
                        {
                            if ((BindingContext as ListItemAddViewModel).IsEdit && _dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = false;
                                DataWedgeHelpers.SuspendScanner();
                            }
                        };

                        codeInput.InputView = codeEntry;
                    }

                    // Unlike the custom-field camera button, this is a plain SfButton with no
                    // ListIndex. The target field is chosen by which click handler is attached
                    // below.
                    SfButton cameraButton = new SfButton()
                    {
                        HeightRequest = 42,
                        WidthRequest = 42,
                        CornerRadius = 50,
                        BackgroundColor = Color.Transparent,
                        Text = "\uF030",
                        FontFamily = Device.RuntimePlatform == "Android" ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : Device.RuntimePlatform == "iOS" ? "FontAwesome5Pro-Light" : "",
                        TextColor = Color.FromHex("#3A3A3A"),
                        FontSize = 20
                    };

                    if (field.FieldName == "Barcode")
                    {
                        cameraButton.Clicked += cameraBarcodeEntryButton_Clicked;
                    }
                    else
                    {
                        cameraButton.Clicked += cameraCodeEntryButton_Clicked;
                    }

                    codeInput.TrailingView = cameraButton;
                    codeInput.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(codeInput);
                }
                else if (field.FieldName == "Price")
                {
                    var priceInput = new SfTextInputLayout();
                    priceInput.Hint = AppResources.Price;

                    priceEntry = new CustomNumericEntry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, Keyboard = Keyboard.Numeric, ListIndex = -1 };
                    // The selection is posted to the main thread so it is applied after the
                    // platform has handled the focus event. For a price of "12.50" the cursor
                    // moves to 0 with a selection length of 5, selecting the whole value; empty
                    // text gives length 0.
                    priceEntry.Focused += (s, e) => { Device.BeginInvokeOnMainThread(() => { priceEntry.CursorPosition = 0; priceEntry.SelectionLength = !string.IsNullOrEmpty(priceEntry.Text) ? priceEntry.Text.Length : 0; }); ; };
                    priceEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    priceInput.InputView = priceEntry;

                    Label localCurrencyLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                    // The trailing label shows the view model's LocalCurrency beside the price
                    // input.
                    localCurrencyLabel.SetBinding(Label.TextProperty, "LocalCurrency");

                    priceInput.TrailingView = localCurrencyLabel;
                    priceInput.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(priceInput);
                }
                else if (field.FieldName == "Stock")
                {
                    var stockInput = new SfTextInputLayout();
                    stockInput.Hint = AppResources.Stock;

                    // Stock is bound but read-only, so it is shown and cannot be typed into here.
                    stockEntry = new Entry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, Keyboard = Keyboard.Numeric, IsReadOnly = true };
                    stockEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    stockInput.InputView = stockEntry;

                    fieldsStackLayout.Children.Add(stockInput);
                }
                else if (field.FieldName == "Note")
                {
                    var noteInput = new SfTextInputLayout();
                    noteInput.Hint = AppResources.Note;

                    noteEntry = new Editor();
                    noteEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    noteEntry.Focused += noteEntry_Focused;
                    noteEntry.Unfocused += noteEntry_Unfocused;
                    // The editor's focus and text handlers are attached before the clear button
                    // exists. The button is created right after, within this same synchronous
                    // block.
                    noteEntry.TextChanged += noteEntry_TextChanged;

                    noteInput.InputView = noteEntry;

                    // The clear button's first visibility comes from the editor's Text at this
                    // moment. Later changes are left to the editor's event handlers attached
                    // above.
                    noteEntryClearButton = new SfButton()
                    {
                        HeightRequest = 42,
                        WidthRequest = 42,
                        CornerRadius = 50,
                        BackgroundColor = Color.Transparent,
                        Text = "\uF00D",
                        FontFamily = Device.RuntimePlatform == "Android" ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : Device.RuntimePlatform == "iOS" ? "FontAwesome5Pro-Light" : "",
                        TextColor = Color.FromHex("#3A3A3A"),
                        FontSize = 20,
                        IsVisible = !string.IsNullOrEmpty(noteEntry.Text)
                    };

                    noteEntryClearButton.Clicked += noteEntryClearButton_Clicked;

                    noteInput.TrailingView = noteEntryClearButton;
                    noteInput.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(noteInput);
                }
                else if (field.FieldName == "MeasurementUnit" || field.FieldName == "Category" || field.FieldName == "Tags")
                {
                    Frame selectFieldFrame = new Frame();
                    selectFieldFrame.Padding = new Thickness(0);
                    selectFieldFrame.HasShadow = false;
                    // The resource is cast to float, so DefaultControlCornerRadius must be stored
                    // as a float. Any other type throws InvalidCastException here.
                    selectFieldFrame.CornerRadius = (float)Application.Current.Resources["DefaultControlCornerRadius"];

                    SfEffectsView selectFieldEffectsView = new SfEffectsView()
                    {
                        Padding = new Thickness(8, 0, 8, 8),
                        BackgroundColor = Color.White
                    };

                    // The selection handler is attached to AnimationCompleted, not to a tap. It
                    // runs once the effects view's touch animation has finished.
                    if (field.FieldName == "MeasurementUnit")
                    {
                        selectFieldEffectsView.AnimationCompleted += MeasurementUnitSelectTapGestureRecognizer_Tapped;
                    }
                    else if (field.FieldName == "Category")
                    {
                        selectFieldEffectsView.AnimationCompleted += CategorySelectTapGestureRecognizer_Tapped;
                    }
                    else if (field.FieldName == "Tags")
                    {
                        selectFieldEffectsView.AnimationCompleted += TagsSelectTapGestureRecognizer_Tapped;
                    }

                    // The grid is two by two. Row 0, 20 units high, holds the header. Row 1 holds
                    // the selected value in the star column and the arrow in the auto-sized
                    // column.
                    var grid = new Grid();
                    grid.Padding = new Thickness(16, 12, 16, 8);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var selectFieldHeaderLabel = new Label();

                    var selectFieldLabel = new Label() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };

                    var selectFieldArrowLabel = new Label { Text = "\uF054", FontFamily = Device.RuntimePlatform == "Android" ? "Font Awesome 5 Pro-Regular-400.otf#Font Awesome 5 Pro-Regular-400" : Device.RuntimePlatform == "iOS" ? "FontAwesome5Pro-Regular" : "", Padding = new Thickness(0, 0, 16, 0), VerticalOptions = LayoutOptions.Center };

                    if (field.FieldName == "MeasurementUnit")
                    {
                        selectFieldHeaderLabel.Text = AppResources.MeasurementUnit;
                        // The header's visibility comes from the view model, so the header can be
                        // hidden while the value label still shows text.
                        selectFieldHeaderLabel.SetBinding(IsVisibleProperty, "IsVisibleMeasurementUnitLabel");
                        // The value label takes both its text and its color from the selected
                        // object's Name and TextColor. A Selected* object that is null leaves the
                        // label empty.
                        selectFieldLabel.SetBinding(Label.TextProperty, "SelectedMeasurementUnit.Name");
                        selectFieldLabel.SetBinding(Label.TextColorProperty, "SelectedMeasurementUnit.TextColor");
                    }
                    else if (field.FieldName == "Category")
                    {
                        selectFieldHeaderLabel.Text = AppResources.Category;
                        selectFieldHeaderLabel.SetBinding(IsVisibleProperty, "IsVisibleCategoryLabel");
                        selectFieldLabel.SetBinding(Label.TextProperty, "SelectedCategory.Name");
                        selectFieldLabel.SetBinding(Label.TextColorProperty, "SelectedCategory.TextColor");
                    }
                    else if (field.FieldName == "Tags")
                    {
                        selectFieldHeaderLabel.Text = AppResources.Tags;
                        selectFieldHeaderLabel.SetBinding(IsVisibleProperty, "IsVisibleTagsLabel");
                        // Tags follow the same pattern through SelectedTagsString, which must
                        // expose Name and TextColor like the measurement unit and category
                        // selections.
                        selectFieldLabel.SetBinding(Label.TextProperty, "SelectedTagsString.Name");
                        selectFieldLabel.SetBinding(Label.TextColorProperty, "SelectedTagsString.TextColor");
                    }

                    // Header and value share column 0, in rows 0 and 1. The arrow sits in column 1
                    // of row 1, aligned with the value and not the header.
                    grid.Children.Add(selectFieldHeaderLabel, 0, 0);
                    grid.Children.Add(selectFieldLabel, 0, 1);
                    grid.Children.Add(selectFieldArrowLabel, 1, 1);

                    selectFieldEffectsView.Content = grid;

                    selectFieldFrame.Content = selectFieldEffectsView;

                    fieldsStackLayout.Children.Add(selectFieldFrame);
                }
                else if (field.FieldName == "PredefinedQuantity")
                {
                    var predefinedQuantityInput = new SfTextInputLayout();
                    predefinedQuantityInput.Hint = AppResources.PredefinedQuantity;

                    // Predefined quantity, like stock, uses a numeric keyboard but is read-only.
                    // It only displays the bound value.
                    predefinedQuantityEntry = new Entry() { ReturnType = ReturnType.Next, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, Keyboard = Keyboard.Numeric, IsReadOnly = true };
                    predefinedQuantityEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    predefinedQuantityInput.InputView = predefinedQuantityEntry;

                    fieldsStackLayout.Children.Add(predefinedQuantityInput);
                }
            }
        }
        #endregion
    }
}
