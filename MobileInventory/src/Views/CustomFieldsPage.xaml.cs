/*
 * Code-behind for a page that lists custom fields. It creates its view model as the binding
 * context and uses MessagingCenter to react to messages from that view model, the add/edit view
 * model, popup pages and the shell. These messages drive navigation, error alerts, reloading, and
 * keeping the collection view's multi-selection in step with the view model. Selecting the first
 * item hides the nav bar and dims the status bar, and clearing the selection restores both.
 * selectedCustomField is set by the context-menu button and read by the popup's edit and delete
 * handlers. CleanUp removes every subscription and runs on back press and on the exit messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MobileInventory.Helpers;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFieldsPage : ContentPage
    {
        /// <summary>
        /// Last custom field looked up by contextMenuButton_Clicked; it is null when no field
        /// matched the parsed id.
        /// </summary>
        private CFDisplay selectedCustomField;
        
        public CustomFieldsPage()
        {
            // Every handler below casts BindingContext to CustomFieldsViewModel, so it must stay
            // that type for the page's lifetime.
            BindingContext = new CustomFieldsViewModel();

            InitializeComponent();

            MessagingCenter.Subscribe<CustomFieldsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await this.DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel>(this, "GoToCustomFieldAddPage", async (obj) =>
            {
                // IsNavigating is cleared only after the push finishes, so the flag covers the
                // whole navigation.
                await Navigation.PushAsync(new CustomFieldAddPage());

                (BindingContext as CustomFieldsViewModel).IsNavigating = false;
            });

            // Sent from the add/edit view model, this refreshes the list so changes show when the
            // user returns here.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "ReloadCustomFields", (obj) =>
            {
                (BindingContext as CustomFieldsViewModel).LoadCustomFields();
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel, int>(this, "GoToCustomFieldEdit", async (obj, customFieldId) =>
            {
                await Navigation.PushAsync(new CustomFieldAddPage(customFieldId));

                (BindingContext as CustomFieldsViewModel).IsNavigating = false;
            });

            // Leaves selection mode: it empties the visible selection and restores the nav bar and
            // the default status bar colour. The resource is unboxed through OnPlatform<Color>
            // before the cast to Color.
            MessagingCenter.Subscribe<CustomFieldsViewModel>(this, "CustomFieldsDeselectAllItems", (obj) =>
            {
                customFieldsCollectionView.SelectedItems.Clear();

                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel, CFDisplay>(this, "CustomFieldsSelectItem", (obj, item) =>
            {
                // Only the first selected item switches into selection mode, by hiding the nav bar
                // and dimming the status bar; later additions skip this.
                if (customFieldsCollectionView.SelectedItems.Count == 0)
                {
                    Shell.SetNavBarIsVisible(this, false);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }

                customFieldsCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel, CFDisplay>(this, "CustomFieldsDeselectItem", (obj, item) =>
            {
                customFieldsCollectionView.SelectedItems.Remove(item);

                // Removing the last selected item leaves selection mode: it flips both view-model
                // flags and restores the bars.
                if (customFieldsCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as CustomFieldsViewModel).IsSelection = false;
                    (BindingContext as CustomFieldsViewModel).NotSelection = true;

                    Shell.SetNavBarIsVisible(this, true);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditCustomFieldTapped", async (obj) =>
            {
                // Guards against a context menu opened for an id that matched no field.
                if(selectedCustomField != null)
                {
                    await Navigation.PushAsync(new CustomFieldAddPage(selectedCustomField.CustomFieldId));
                }
            });
            
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteCustomFieldTapped", (obj) =>
            {
                if (selectedCustomField != null)
                {
                    (BindingContext as CustomFieldsViewModel).DeleteCustomField(selectedCustomField.CustomFieldId.Value);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "CustomFieldsSelectAllItems", (obj) =>
            {
                // ToggleSelection flips an item's state, so only unselected items are toggled;
                // otherwise already-selected ones would be deselected.
                foreach (CFDisplay customField in customFieldsCollectionView.ItemsSource)
                {
                    if (!customField.IsSelected)
                        (BindingContext as CustomFieldsViewModel).ToggleSelection(customField);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "CustomFieldsDeselectAllItemsSelection", (obj) =>
            {
                // The mirror of select-all: only selected items are toggled, leaving unselected
                // ones as they are.
                foreach (CFDisplay customField in customFieldsCollectionView.ItemsSource)
                {
                    if (customField.IsSelected)
                        (BindingContext as CustomFieldsViewModel).ToggleSelection(customField);
                }
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<CustomFieldsViewModel>(this, "CleanUpAndExit", async (obj) =>
            {
                CleanUp();

                // Pops only when this page is not the root of the stack, since a root page cannot
                // be popped.
                if (Navigation.NavigationStack.Count > 1)
                    await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                CleanUp();
            });
        }

        /// <summary>
        /// Each Unsubscribe must use the same sender type, argument type and message name as its
        /// Subscribe call, or that subscription stays registered and keeps this page referenced.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<CustomFieldsViewModel, string>(this, "DisplayError");

            MessagingCenter.Unsubscribe<CustomFieldsViewModel>(this, "GoToCustomFieldAddPage");
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "ReloadCustomFields");
            MessagingCenter.Unsubscribe<CustomFieldsViewModel, int>(this, "GoToCustomFieldEdit");

            MessagingCenter.Unsubscribe<CustomFieldsViewModel>(this, "CustomFieldsDeselectAllItems");
            MessagingCenter.Unsubscribe<CustomFieldsViewModel, CFDisplay>(this, "CustomFieldsSelectItem");
            MessagingCenter.Unsubscribe<CustomFieldsViewModel, CFDisplay>(this, "CustomFieldsDeselectItem");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditCustomFieldTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteCustomFieldTapped");

            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "CustomFieldsSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "CustomFieldsDeselectAllItemsSelection");

            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<CustomFieldsViewModel>(this, "CleanUpAndExit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");

            GC.Collect();
        }

        /// <summary>
        /// Drops all subscriptions before the default back handling, so the page stops reacting to
        /// messages once it is gone.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }
        
        async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            int selectedCustomFieldId;
            // Reads the field id from the Label at Children[0] of the Grid two levels above the
            // button, so it depends on the item template's layout. For example, label text "12"
            // gives 12; unparsable text leaves 0.
            int.TryParse((((sender as Button).Parent.Parent as Grid).Children[0] as Label).Text, out selectedCustomFieldId);
            // Stores the match (or null) in the shared field so the popup's edit and delete
            // messages know which field to act on.
            selectedCustomField = (BindingContext as CustomFieldsViewModel).CustomFields.Where(l => l.CustomFieldId == selectedCustomFieldId).FirstOrDefault();

            if (selectedCustomField != null)
            {
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedCustomField, SenderItemType.CustomField, false));
            }
        }

        async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // The prompt inserts the lowercased plural name into the DeleteSelected text; nothing
            // is deleted unless the user answers Yes.
            if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteSelected, AppResources.CustomFields.ToLower()), AppResources.Yes, AppResources.No))
            {
                (BindingContext as CustomFieldsViewModel).DeleteSelectedCustomFields();

                // After deleting, the visible selection is cleared and the bars are restored, the
                // same as leaving selection mode.
                customFieldsCollectionView.SelectedItems.Clear();

                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // Tells the popup whether every item is selected by comparing counts: 5 selected of 5
            // fields passes true, while 3 of 5 passes false.
            if (customFieldsCollectionView.SelectedItems.Count == (BindingContext as CustomFieldsViewModel).CustomFields.Count)
            {
                bool allItemsAreSelected = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(allItemsAreSelected, SenderItemType.CustomField));
            }
            else
            {
                bool allItemsAreSelected = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(allItemsAreSelected, SenderItemType.CustomField));
            }
        }
    }
}
