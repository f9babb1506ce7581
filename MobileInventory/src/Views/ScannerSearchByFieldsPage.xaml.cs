/*
 * Xamarin.Forms page that creates its own view model and closes when that view model publishes
 * either of two messages. The save message closes at once, while the plain close message and the
 * back button first ask the user to confirm discarding when HasChanges is true. Each path that
 * leaves the page unsubscribes both messages first.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class ScannerSearchByFieldsPage : ContentPage
    {
        public ScannerSearchByFieldsPage()
        {
            this.BindingContext = new ScannerSearchByFieldsViewModel();
            InitializeComponent();

            MessagingCenter.Subscribe<ScannerSearchByFieldsViewModel>(this, "CloseScannerSearchByFiedlsPageOnSave", async (obj) =>
            {
                CleanUp();
                // Popping only when the stack is non-empty avoids calling PopAsync with nothing to
                // remove.
                if (Navigation.NavigationStack.Count > 0)
                    await Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<ScannerSearchByFieldsViewModel>(this, "CloseScannerSearchByFiedlsPage", async (obj) =>
            {
                if ((this.BindingContext as ScannerSearchByFieldsViewModel).HasChanges == true)
                    ChangesDiscardCheck();
                else
                {
                    CleanUp();
                    if (Navigation.NavigationStack.Count > 0)
                        await Navigation.PopAsync();
                }
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ScannerSearchByFieldsViewModel>(this, "CloseScannerSearchByFiedlsPageOnSave");
            MessagingCenter.Unsubscribe<ScannerSearchByFieldsViewModel>(this, "CloseScannerSearchByFiedlsPage");
        }

        /// <summary>
        /// Returning true cancels the default back navigation, so the page stays open while the
        /// discard prompt awaits an answer.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((this.BindingContext as ScannerSearchByFieldsViewModel).HasChanges == true)
            {
                ChangesDiscardCheck();
                return true;
            }
            else
            {
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// If the user answers No, nothing changes and the page remains open with its edits.
        /// </summary>
        private async void ChangesDiscardCheck()
        {
            if (await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No))
            {
                (this.BindingContext as ScannerSearchByFieldsViewModel).HasChanges = false;
                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                    await Navigation.PopAsync();
            }
        }
    }
}
