/*
 * Popup for choosing where one export field maps: to the first destination option, shown as a
 * fixed label, or to the second, shown as an editable column name. Tapping a choice writes
 * ConnectedField on the shared item at once. OK or completing the entry also copies the typed text
 * into the second option, makes that the new restore point and sends "EditedExportMapping" with
 * the item through MessagingCenter. Cancel puts the restore point back and closes the popup. Which
 * choice is selected is read back from columnFrameInner.IsVisible.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileInventory.Helpers;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExportMappingPopupPage : PopupPage
    {
        /// <summary>
        /// The caller's own object, not a copy, so every change made here is visible to the caller
        /// even before OK or Cancel.
        /// </summary>
        FieldConnectItem _fieldConnectItem;

        /// <summary>
        /// ConnectedField as it stood when the popup opened or was last confirmed; Cancel puts it back.
        /// </summary>
        string _originalConnectedField;
        
        public EditExportMappingPopupPage(FieldConnectItem fieldConnectItem)
        {
            _fieldConnectItem = fieldConnectItem;
            _originalConnectedField = fieldConnectItem.ConnectedField;
            
            InitializeComponent();
            
            // DestinationOptions needs at least two entries, or these indexes throw.
            unmappedLabel.Text = fieldConnectItem.DestinationOptions[0];
            columnEntry.Text = fieldConnectItem.DestinationOptions[1];

            // If ConnectedField matches neither option, neither branch runs and the frames keep
            // the look set in XAML.
            if (fieldConnectItem.ConnectedField == fieldConnectItem.DestinationOptions[0])
            {
                unmappedFrameOuter.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                unmappedFrameOuter.BorderColor = (Color)Application.Current.Resources["PrimaryColor"];
                unmappedFrameInner.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                unmappedFrameInner.IsVisible = true;
                columnFrameOuter.BackgroundColor = Color.LightGray;
                columnFrameOuter.BorderColor = Color.LightGray;
                columnFrameInner.BackgroundColor = Color.LightGray;
                columnFrameInner.IsVisible = false;
            }
            else if (fieldConnectItem.ConnectedField == fieldConnectItem.DestinationOptions[1])
            {
                unmappedFrameOuter.BackgroundColor = Color.LightGray;
                unmappedFrameOuter.BorderColor = Color.LightGray;
                unmappedFrameInner.BackgroundColor = Color.LightGray;
                unmappedFrameInner.IsVisible = false;
                columnFrameOuter.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                columnFrameOuter.BorderColor = (Color)Application.Current.Resources["PrimaryColor"];
                columnFrameInner.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                columnFrameInner.IsVisible = true;
            }
        }

        async void CancelButton_Clicked(System.Object sender, System.EventArgs e)
        {
            _fieldConnectItem.ConnectedField = _originalConnectedField;
            // The pop is only attempted when some popup is on the stack.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsync(true);
            }
        }

        void OkButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // The typed text is stored even when the unmapped choice is selected; it becomes
            // ConnectedField only when the column choice is selected. Example: options
            // ["Unmapped","Qty"], column selected, user types "Quantity": options[1] and
            // ConnectedField both become "Quantity".
            _fieldConnectItem.DestinationOptions[1] = columnEntry.Text;

            if (columnFrameInner.IsVisible)
            {
                _fieldConnectItem.ConnectedField = _fieldConnectItem.DestinationOptions[1];
            }
            
            // Moving the restore point here means a later Cancel returns to this confirmed value,
            // not to the one the popup opened with.
            _originalConnectedField = _fieldConnectItem.ConnectedField;
            MessagingCenter.Send(this, "EditedExportMapping", _fieldConnectItem);
        }

        /// <summary>
        /// Same commit as OK, run when the user finishes editing the entry.
        /// </summary>
        void columnEntry_Completed(System.Object sender, System.EventArgs e)
        {
            _fieldConnectItem.DestinationOptions[1] = columnEntry.Text;

            if (columnFrameInner.IsVisible)
            {
                _fieldConnectItem.ConnectedField = _fieldConnectItem.DestinationOptions[1];
            }

            _originalConnectedField = _fieldConnectItem.ConnectedField;
            MessagingCenter.Send(this, "EditedExportMapping", _fieldConnectItem);
        }

        void UnmappedTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            unmappedFrameOuter.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            unmappedFrameOuter.BorderColor = (Color)Application.Current.Resources["PrimaryColor"];
            unmappedFrameInner.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            unmappedFrameInner.IsVisible = true;
            columnFrameOuter.BackgroundColor = Color.LightGray;
            columnFrameOuter.BorderColor = Color.LightGray;
            columnFrameInner.BackgroundColor = Color.LightGray;
            columnFrameInner.IsVisible = false;
            // This choice is written to the shared item at once; Cancel restores the earlier value.
            _fieldConnectItem.ConnectedField = _fieldConnectItem.DestinationOptions[0];
        }

        void ColumnTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            unmappedFrameOuter.BackgroundColor = Color.LightGray;
            unmappedFrameOuter.BorderColor = Color.LightGray;
            unmappedFrameInner.BackgroundColor = Color.LightGray;
            unmappedFrameInner.IsVisible = false;
            columnFrameOuter.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            columnFrameOuter.BorderColor = (Color)Application.Current.Resources["PrimaryColor"];
            columnFrameInner.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            columnFrameInner.IsVisible = true;
            // Uses the option as last stored, so text typed but not yet confirmed by OK or
            // Completed is not applied here.
            _fieldConnectItem.ConnectedField = _fieldConnectItem.DestinationOptions[1];
        }
    }
}
