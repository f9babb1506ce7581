using MobileInventory.ViewModels;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemFieldsConfigurationPage : ContentPage
    {
        public ItemFieldsConfigurationPage()
        {
            // The binding context is set before InitializeComponent, so the bindings in the XAML
            // resolve against this view model when they are first built.
            BindingContext = new ItemFieldsConfigurationViewModel();

            InitializeComponent();

            // Message to close the page on a save, this does not check for changes
            MessagingCenter.Subscribe<ItemFieldsConfigurationViewModel>(this, "CloseItemFieldsConfigurationPageOnSave", async (obj) =>
            {
                // Unsubscribe before popping so a second close message cannot pop the page twice.
                // Every path that leaves the page calls CleanUp, because the subscriptions hold
                // this page by reference.
                CleanUp();
                // Guards PopAsync against an empty navigation stack.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            });
            // Message to close the page, unsaved changes are checked first
            MessagingCenter.Subscribe<ItemFieldsConfigurationViewModel>(this, "CloseItemFieldsConfigurationPage", async (obj) =>
            {
                // The view model raises this message from its close request, so unsaved changes
                // are checked here rather than in the view model.
                if ((BindingContext as ItemFieldsConfigurationViewModel).HasChanges == true)
                {
                    ChangesDiscardCheck();
                }
                else
                {
                    CleanUp();
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                }
            });
        }

        /// <summary>
        /// Unsubscribe from the MessageCenter messages. This removes the message subscriptions.
        /// </summary>
        private void CleanUp()
        {
            // Unsubscribe the messages
            MessagingCenter.Unsubscribe<ItemFieldsConfigurationViewModel>(this, "CloseItemFieldsConfigurationPageOnSave");
            MessagingCenter.Unsubscribe<ItemFieldsConfigurationViewModel>(this, "CloseItemFieldsConfigurationPage");
        }

        /// <summary>
        /// Covers the hardware back key only; the Shell back arrow goes through BackCommand in the
        /// XAML instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as ItemFieldsConfigurationViewModel).HasChanges == true)
            {
                ChangesDiscardCheck();
                // in all cases, we must return true here to prevent the normal back key actions
                // the real code for backing out of the page is in the ChangesDiscardCheck that is
                // called from the middle of this system event

                return true;
            }
            // There are no changes to back out, so let the operating system do the back
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Check if changes should be discarded
        /// </summary>
        private async void ChangesDiscardCheck()
        {
            // Both the back button and the close message end here, and nothing happens on No, so
            // the page stays open. HasChanges is cleared first so the pop is not stopped again by
            // the changes check.
            if (await DisplayAlert(MobileInventory.Resources.AppResources.DiscardChanges, MobileInventory.Resources.AppResources.DiscardChangesText,
                    MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No))
            {
                (BindingContext as ItemFieldsConfigurationViewModel).HasChanges = false;
                // This now allows the back out and should leave the page
                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
