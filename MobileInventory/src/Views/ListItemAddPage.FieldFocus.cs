/*
 * Supports the item-add page by ordering configured fields, putting initial focus on a field
 * chosen in preferences, and opening a calculator seeded with the current quantity. Focus
 * selection matches the stored preference string to a built-in entry or to a custom-field entry,
 * found through the view model's CustomFields and the page's MyEntries. Both the focus and
 * calculator paths cast BindingContext to ListItemAddViewModel, so that context must be set first.
 */
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Helpers.Controls;
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ListItemAddPage : ContentPage
    {
        #region Utilities
        /// <summary>
        /// Returns the field's index within fieldsConfiguration when it is present and used, null
        /// when present but unused, and notInConfigCounter when it is absent or the list is null;
        /// with configuration [A, B(used)], "B" gets Order 1.
        /// </summary>
        private ItemFieldOrder SetField(string fieldName, List<ItemField> fieldsConfiguration, int notInConfigCounter)
        {
            var field = fieldsConfiguration?.Where(f => f.FieldName == fieldName).FirstOrDefault();
            if (field != null)
            {
                if (field.IsUsed)
                    return new ItemFieldOrder { FieldName = fieldName, Order = fieldsConfiguration.IndexOf(field) };
            }
            else
                return new ItemFieldOrder { FieldName = fieldName, Order = notInConfigCounter };
            return null;
        }


        private void FocusFieldSelectedToBeFocusedOnNewListItem()
        {
            string focusedFieldOnNewListItem = PreferencesHelpers.GetFocusedFieldOnNewListItem();
            // Quantity and Note only take focus, while Barcode, Name, Code, Price and matched
            // custom entries also have their whole text selected.
            switch (focusedFieldOnNewListItem)
            {
                case "Quantity":
                    (quantityEntry).Focus();

                    break;
                case "Barcode":
                    (barcodeEntry).Focus();
                    // Moving the cursor to 0 and selecting the full length means typing replaces
                    // the current value; empty or null text gives a zero-length selection.
                    barcodeEntry.CursorPosition = 0;
                    barcodeEntry.SelectionLength = string.IsNullOrEmpty(barcodeEntry.Text) ? 0 : barcodeEntry.Text.Length;
                    break;
                case "Name":
                    (nameEntry).Focus();
                    nameEntry.CursorPosition = 0;
                    nameEntry.SelectionLength = string.IsNullOrEmpty(nameEntry.Text) ? 0 : nameEntry.Text.Length;
                    break;
                case "Code":
                    (codeEntry).Focus();
                    codeEntry.CursorPosition = 0;
                    codeEntry.SelectionLength = string.IsNullOrEmpty(codeEntry.Text) ? 0 : codeEntry.Text.Length;
                    break;
                case "Price":
                    (priceEntry).Focus();
                    priceEntry.CursorPosition = 0;
                    priceEntry.SelectionLength = string.IsNullOrEmpty(priceEntry.Text) ? 0 : priceEntry.Text.Length;
                    break;
                case "Note":
                    (noteEntry).Focus();

                    break;
                default:
                    // For "Custom_12" the part after the last underscore, "12", is parsed and
                    // matched to CustomFieldId; that field's CustomFieldIndex then picks the
                    // MyEntry with the same ListIndex.
                    if (focusedFieldOnNewListItem.Contains("Custom_"))
                    {
                        string id = focusedFieldOnNewListItem.Split('_').LastOrDefault();
                        if ((this.BindingContext as ListItemAddViewModel).CustomFields.Where(c => c.CustomFieldId == int.Parse(id)).FirstOrDefault() is CustomFieldDisplay customField)
                        {

                            MyEntry customEntry = MyEntries.Where(m => m.ListIndex == customField.CustomFieldIndex).FirstOrDefault();
                            if (customEntry != null)
                            {
                                customEntry.SetFocusMyEntry();
                                customEntry.CursorPosition = 0;
                                customEntry.SelectionLength = string.IsNullOrEmpty(customEntry.Text) ? 0 : customEntry.Text.Length;

                            }

                        }

                    }
                    break;

            }
        }


        async void QuantityCalculatorButton_Clicked(object sender, EventArgs e)
        {
            NumberStyles style = NumberStyles.AllowCurrencySymbol |
               NumberStyles.AllowDecimalPoint |
               NumberStyles.AllowLeadingSign |
               NumberStyles.AllowLeadingWhite |
               NumberStyles.AllowThousands |
               NumberStyles.AllowTrailingSign |
               NumberStyles.AllowTrailingWhite;
            CultureInfo provider = CultureInfo.CreateSpecificCulture("en-US");

            // Commas are turned into dots and parsed with en-US rules, so "1,5" becomes 1.5; a
            // null or unparsable quantity opens the calculator with null instead.
            if (double.TryParse((this.BindingContext as ListItemAddViewModel).Quantity?.Replace(",", "."), style, provider, out double quantity))
            {

                await Navigation.PushModalAsync(new Calculator(quantity));
            }
            else
            {
                await Navigation.PushModalAsync(new Calculator(null));
            }

        }
        #endregion
    }
}
