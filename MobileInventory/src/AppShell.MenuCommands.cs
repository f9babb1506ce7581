using System;
using System.Collections.Concurrent;
using Xamarin.Forms;
using MobileInventory.Views;
using System.Linq;
using Plugin.InAppBilling;
using MobileInventory.Services;
using Xamarin.Essentials;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Opens the purchase options page from the flyout; if that page is already somewhere in
        /// the stack, returns to the root first so only one copy exists. The other handlers follow
        /// the same steps for their own page.
        /// </summary>
        async void ProcessFeaturedPurchasesCommand(object sender)
        {
            // When the target page is already the presented page, nothing is pushed and only the
            // flyout closes. Shell.Current.CurrentItem is not null-checked in the first test, so
            // the later null-conditionals do not guard it.
            if (Shell.Current.CurrentItem.CurrentItem != null && !(((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is PurchaseOptionsPage))
            {
                if (!_isNavigating)
                {
                    // Set before the first await, so a repeat tap arriving while the pops and push
                    // are pending finds the flag set and is ignored rather than pushing a second
                    // page.
                    _isNavigating = true;

                    // Pop to the root page if a PurchaseOptionsPage is already on the stack
                    if (Navigation.NavigationStack.Where(p => p is PurchaseOptionsPage).FirstOrDefault() != null)
                    {
                        // Signal the pages to clean up
                        MessagingCenter.Send(this, "CleanUpOnForceClose");
                        // The clean-up message goes out before the pop, so subscribed pages handle
                        // it while they are still on the stack.
                        await Navigation.PopToRootAsync();
                    }

                    // Navigate to the purchase options page
                    await Navigation.PushAsync(new PurchaseOptionsPage());
                    Shell.Current.FlyoutIsPresented = false;

                    // Reached only if both awaits complete; if either throws, the flag stays true
                    // and every later tap on any of these four items is ignored.
                    _isNavigating = false; // Reset flag after navigation is complete
                }
            }
            else
            {
                Shell.Current.FlyoutIsPresented = false;
            }
        }

        async void ProcessReleaseNotes(object sender)
        {
            // Presented page is already release notes, so only the flyout is closed.
            if (Shell.Current.CurrentItem.CurrentItem != null && !(((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ReleaseNotesPage))
            {
                if (!_isNavigating)
                {
                    _isNavigating = true;

                    // Pop to the root page if a ReleaseNotesPage is already on the stack
                    if (Navigation.NavigationStack.Where(p => p is ReleaseNotesPage).FirstOrDefault() != null)
                    {
                        // Signal the pages to clean up
                        MessagingCenter.Send(this, "CleanUpOnForceClose");
                        await Navigation.PopToRootAsync();
                    }

                    // Navigate to the release notes page
                    await Navigation.PushAsync(new ReleaseNotesPage());
                    Shell.Current.FlyoutIsPresented = false;

                    _isNavigating = false; // Reset flag after navigation is complete
                }
            }
            else
            {
                Shell.Current.FlyoutIsPresented = false;
            }
        }

        async void ProcessImportExportTransfer(object sender)
        {
            // Presented page is already import/export, so only the flyout is closed.
            if (Shell.Current.CurrentItem.CurrentItem != null && !(((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ImportExportConfigurationsPage))
            {
                if (!_isNavigating)
                {
                    _isNavigating = true;

                    // Pop to the root page if an ImportExportConfigurationsPage is already on the stack
                    if (Navigation.NavigationStack.Where(p => p is ImportExportConfigurationsPage).FirstOrDefault() != null)
                    {
                        // Signal the pages to clean up
                        MessagingCenter.Send(this, "CleanUpOnForceClose");
                        await Navigation.PopToRootAsync();
                    }

                    // Navigate to the ImportExportConfigurationsPage
                    await Navigation.PushAsync(new ImportExportConfigurationsPage());
                    Shell.Current.FlyoutIsPresented = false;

                    _isNavigating = false; // Reset flag after navigation is complete
                }
            }
            else
            {
                Shell.Current.FlyoutIsPresented = false;
            }
        }

        async void ProcessSettingsPage(object sender)
        {
            // Presented page is already settings, so only the flyout is closed.
            if (Shell.Current.CurrentItem.CurrentItem != null && !(((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is SettingsPage))
            {
                if (!_isNavigating)
                {
                    _isNavigating = true;

                    // Pop to the root page if a SettingsPage is already on the stack
                    if (Navigation.NavigationStack.Where(p => p is SettingsPage).FirstOrDefault() != null)
                    {
                        // Signal the pages to clean up
                        MessagingCenter.Send(this, "CleanUpOnForceClose");
                        await Navigation.PopToRootAsync();
                    }

                    // Navigate to the SettingsPage
                    await Navigation.PushAsync(new SettingsPage());
                    Shell.Current.FlyoutIsPresented = false;

                    _isNavigating = false; // Reset flag after navigation is complete
                }
            }
            else
            {
                Shell.Current.FlyoutIsPresented = false;
            }        
        }
    }
}
