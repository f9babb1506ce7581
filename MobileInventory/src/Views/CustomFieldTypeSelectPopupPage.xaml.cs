/*
 * A popup that lets the user pick either a custom field type or what the field is for, and writes
 * the choice into the CustomFieldAddViewModel it shares with the caller. The constructor chooses
 * which radio group to show, then subscribes two handlers to one message name, told apart by
 * sender type. Each handler unsubscribes both, clears other selected entries, stores the choice
 * and closes the popup.
 */
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFieldTypeSelectPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public CustomFieldTypeSelectPopupPage(CustomFieldAddViewModel customFieldAddViewModel, bool isTypeSelect)
        {
            BindingContext = customFieldAddViewModel;
            InitializeComponent();

            // When isTypeSelect is true, the visibility set in the XAML is left as it is.
            if (!isTypeSelect)
            {
                typeSelectLabel.IsVisible = false;
                typeSelectRadioButtons.IsVisible = false;
                forSelectLabel.IsVisible = true;
                forSelectRadioButtons.IsVisible = true;
            }
            MessagingCenter.Subscribe<CustomFieldTypeDisplay, string>(this, "CloseCustomFieldTypeSelectPopup", async (obj, selectedType) =>
            {
                // Unsubscribing first stops a later message from running this handler again while
                // the popup is closing.
                CleanUp();
                // ToList copies the matches before IsSelected changes, so only entries named
                // selectedType stay selected. IsTextField then becomes true only if the matching
                // type has Id 0; with no match, null is not 0, so it is false.
                foreach (var c in (BindingContext as CustomFieldAddViewModel).CustomFieldTypes.Where(c => c.IsSelected && c.Name != selectedType).ToList())
                {
                    c.IsSelected = false;
                }
                (BindingContext as CustomFieldAddViewModel).SelectedType = selectedType;
                (BindingContext as CustomFieldAddViewModel).IsTextField = (BindingContext as CustomFieldAddViewModel).CustomFieldTypes.Where(c => c.Name == selectedType).FirstOrDefault()?.Id == 0;
                // Skips the pop when no popup is open.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            });
            // Same message name, but only senders of type CustomFieldForDisplay reach this
            // handler.
            MessagingCenter.Subscribe<CustomFieldForDisplay, string>(this, "CloseCustomFieldTypeSelectPopup", async (obj, selectedFor) =>
            {
                CleanUp();
                foreach (var c in (BindingContext as CustomFieldAddViewModel).CustomFieldFors.Where(c => c.IsSelected && c.Name != selectedFor).ToList())
                {
                    c.IsSelected = false;
                }
                (BindingContext as CustomFieldAddViewModel).SelectedCustomFieldFor = selectedFor;
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<CustomFieldTypeDisplay, string>(this, "CloseCustomFieldTypeSelectPopup");
            MessagingCenter.Unsubscribe<CustomFieldForDisplay, string>(this, "CloseCustomFieldTypeSelectPopup");
        }

        protected override void OnDisappearing()
        {
            // Removes the handlers whenever the popup closes, including by cancel.
            CleanUp();
            base.OnDisappearing();
        }

        /// <summary>
        /// Closes; OnDisappearing then unsubscribes the handlers from this page.
        /// </summary>
        private async void cancelSfButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
    }
}
