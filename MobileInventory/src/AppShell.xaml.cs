/*
 * Hosts the app's Shell, registers its push routes and routes broadcast messages to alerts or
 * navigation. The constructor subscribes to messages that show alerts or open a data set.
 * OnBackButtonPressed decides whether a hardware back press closes search, jumps to the lists
 * route, asks to exit or falls through to Shell's default. Flyout handlers close the flyout before
 * calling the matching page helper. CleanUpShell removes every subscription made in the
 * constructor and broadcasts CleanUpOnExit; it runs on a confirmed exit or when
 * BackupRestoreDetailPage sends CleanUpShellOnClose.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using MobileInventory.Views;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Set while the storage picker modal is being pushed, so a repeated tap cannot push a
        /// second copy.
        /// </summary>
        private bool _isNavigating;
        public AppShell()
        {            
            InitializeComponent();

            // Registered routes let GoToAsync with these names push the pages on top of the
            // current shell section.
            Routing.RegisterRoute("ItemAdd", typeof(ListItemAddPage));
            Routing.RegisterRoute("CustomFields", typeof(CustomFieldsPage));
            Routing.RegisterRoute("UserSelect", typeof(UserSelectPage));
            Routing.RegisterRoute("ListDetail", typeof(ListDetailPage));
            
            // Sent messages may arrive off the UI thread, so each alert is marshalled to the main
            // thread before DisplayAlert runs.
            MessagingCenter.Subscribe<App, String>(this, "DisplayError", (obj, errorMessage) => {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
                });
            });
            MessagingCenter.Subscribe<FlyoutHeaderViewModel, String>(this, "DisplayError", (obj, errorMessage) => {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
                });
            });
            // Not marshalled to the main thread; any exception thrown synchronously by GoToDataSet
            // is shown as an error alert instead of escaping the handler.
            MessagingCenter.Subscribe<DataSetsViewModel, DataSets>(this, "GoToSelected", async (obj, page) => {
                try
                {
                    GoToDataSet(page);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                }
            });
            MessagingCenter.Subscribe<App>(this, "AccessExpired", (obj) => {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert(AppResources.AccessExpired, AppResources.AccessExpiredText, AppResources.OK);
                });
            });
            MessagingCenter.Subscribe<App>(this, "CheckPurchasesFailedNoInternet", (obj) => {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert(AppResources.Warning, AppResources.NoInternetText, AppResources.OK);
                });
            });

            // Lets the backup/restore page trigger the same unsubscribe and CleanUpOnExit
            // broadcast as a confirmed exit.
            MessagingCenter.Subscribe<BackupRestoreDetailPage>(this, "CleanUpShellOnClose", (obj) => {
                CleanUpShell();
            });
        }

        protected override bool OnBackButtonPressed()
        {            
            // The root entry of a Shell navigation stack is null, so this branch covers a root
            // page with nothing pushed above it.
            if (Navigation.NavigationStack[0] == null && Navigation.NavigationStack.Count < 2)
            {
                if (!Current.FlyoutIsPresented)
                {
                    // The presented page of the current section decides the action; other root
                    // pages fall through to the exit prompt.
                    if (((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ItemsPage)
                    {
                        // When the items page is in search mode, back closes the search instead of
                        // leaving the page.
                        if ((((((((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage as ItemsPage)).BindingContext as ItemsViewModel)).IsSearch))
                        {
                            MessagingCenter.Send<AppShell>(this, "CloseSearch");
                        }
                        else
                        {
                            // The navigation is started but not awaited; the press is still
                            // reported as handled below.
                            Current.GoToAsync("//lists");
                        }
                    }
                    else if (((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ItemsCheckPage)
                    {
                        Current.GoToAsync("//lists");
                    }
                    else if (((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ListsPage)
                    {
                        // Same pattern as the items page: an open list search is closed first, and
                        // only a second back press offers to exit.
                        if ((((((((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage as ListsPage)).BindingContext as ListsViewModel)).IsSearch))
                        {
                            MessagingCenter.Send<AppShell>(this, "CloseSearchLists");
                        }
                        else
                        {
                            ExitApp();
                        }
                    }
                    else
                    {
                        ExitApp();
                    }
                }
                else
                {
                    // With the flyout open, back only closes it.
                    Current.FlyoutIsPresented = false;
                }
                // Returning true consumes the press so the platform does not run its own back
                // action.
                return true;
            }
            // Reached only with pages pushed; when ListDetailPage is the only pushed page, its
            // cleanup message is sent before Shell pops it.
            if (Navigation.NavigationStack[1] is ListDetailPage && Navigation.NavigationStack.Count < 3)
            {
                MessagingCenter.Send<AppShell>(this, "CleanUpListDetailOnClose");                
                return base.OnBackButtonPressed();
            }
            else if (((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage is ConfigurationSQLConnectionPage)
            {
                // While the connection page reports busy, back presses are swallowed so the page
                // cannot be left mid-operation.
                if ((((((((IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem)?.PresentedPage as ConfigurationSQLConnectionPage)).BindingContext as ConfigurationSQLConnectionViewModel)).IsBusy))
                {
                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            (DataSetsMenuItem.BindingContext as DataSetsViewModel).CheckIfInExpand(args.Current.Location.OriginalString);

            // One stack entry and no modals means the user is back at a root page, so listeners
            // are told to clean up.
            if (Navigation.NavigationStack.Count == 1 && Navigation.ModalStack.Count == 0)
            {
                MessagingCenter.Send<AppShell>(this, "CleanUpOnForceClose");
            }

            base.OnNavigated(args);
        }

        private async void ExitApp()
        {
            // DisplayAlert returns true only when the user picks Yes; No or dismissing leaves the
            // app running.
            bool answer = await DisplayAlert(AppResources.ExitApp, AppResources.ExitAppText, AppResources.Yes,  AppResources.No);
            if (answer)
            {
                // Subscriptions are removed and CleanUpOnExit is broadcast before the platform
                // close call.
                CleanUpShell();
                DependencyService.Get<ICloseApp>().CloseApp();
            }
        }

        private void CleanUpShell()
        {
            // Each Unsubscribe must use the same sender and argument types as its Subscribe, or
            // the subscription stays registered.
            MessagingCenter.Unsubscribe<App, String>(this, "DisplayError");
            MessagingCenter.Unsubscribe<FlyoutHeaderViewModel, String>(this, "DisplayError");
            MessagingCenter.Unsubscribe<DataSetsViewModel, DataSets>(this, "GoToSelected");
            MessagingCenter.Unsubscribe<App>(this, "AccessExpired");
            MessagingCenter.Unsubscribe<App>(this, "CheckPurchasesFailedNoInternet");
            MessagingCenter.Unsubscribe<BackupRestoreDetailPage>(this, "CleanUpShellOnClose");
            MessagingCenter.Send<AppShell>(this, "CleanUpOnExit");
        }

        private async void StorageSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A tap during a pending push returns at once.
            if (_isNavigating)
            {
                return;
            }
            _isNavigating = true;
            try
            {
                await Navigation.PushModalAsync(new StoragesPage(true));
            }
            finally
            {
                // Cleared in finally so a failed push does not leave further taps blocked.
                _isNavigating = false;
            }
        }

        private async void ImportExportConfigurationMenuItem_Clicked(object sender, EventArgs e)
        {
            // The flyout is closed before the helper runs so the target page is not shown behind
            // an open menu.
            Shell.Current.FlyoutIsPresented = false;
            
            ProcessImportExportTransfer(sender);
        }

        private async void ImportDataMenuItem_Clicked(object sender, EventArgs e)
        {
            GoToImportData();
        }

        private async void SettingsMenuItem_Clicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;

            ProcessSettingsPage(sender);
        }

        private async void AboutUsMenuItem_Clicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;

            GoToAboutUs();
        }

        private async void PurchaseOptionsMenuItem_Clicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;

            ProcessFeaturedPurchasesCommand(sender);
        }

        private async void ReleaseNotesMenuItem_Clicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;

            ProcessReleaseNotes(sender);
        }

        private void ExpandButton_Clicked(object sender, EventArgs e)
        {
            // Looks up the expander by name on the tapped element's parent; if the sender is not a
            // VisualElement the whole lookup yields null and the toggle is skipped.
            Expander expander = (sender as VisualElement)?.Parent.FindByName<Expander>("dataSetsExpander");

            if (expander != null)
            {
                expander.IsExpanded = !expander.IsExpanded;
            }
        }
    }
}
