/*
 * Code-behind for a Xamarin.Forms page that adds an import, export or update configuration through
 * an ImportExportConfigurationAddViewModel. The constructor creates the view model and subscribes
 * this page to MessagingCenter messages: error text from the view model is shown as an alert, a
 * provider picked on the modal select page is copied into the view model, and navigation requests
 * push the Excel, SQL, CSV or JSON detail page. Later pages send "CleanUpConfigurationAdd" to make
 * this page drop its subscriptions, which the back button and Cancel also do through CleanUp. The
 * isNavigation flag and the view model's IsViewLocked guard against overlapping navigation.
 */
using System;
using System.Linq;
using MobileInventory.Models;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportConfigurationAddPage : ContentPage
    {
        /// <summary>
        /// Set while the provider select modal is being pushed, so a second tap during the push
        /// does not open another one.
        /// </summary>
        bool isNavigation;

        public ImportExportConfigurationAddPage(bool isAddExport, Configuration configuration = null)
        {
            // Assigned before InitializeComponent, so the bindings the XAML creates attach to this
            // view model.
            BindingContext = new ImportExportConfigurationAddViewModel(isAddExport, configuration);
           
            InitializeComponent();

            // Every subscription in this constructor uses this page as subscriber and has a
            // matching Unsubscribe in CleanUp; a new message added here needs one there too.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, string>(this, "DisplayError",
                async (obj, errorMessage) =>
                {
                    await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
                });

            // The label shows only when the chosen provider's name differs from the Provider
            // resource text. The pop is skipped when the modal stack is empty, because the select
            // page was pushed modally.
            MessagingCenter.Subscribe<ConfigurationProviderSelectViewModel, ImportExportConfigurationProviderDisplay>(this, "ProviderSelected",
                async (obj, selectedProvider) =>
                {
                    (BindingContext as ImportExportConfigurationAddViewModel).SelectedProvider = selectedProvider;
                    (BindingContext as ImportExportConfigurationAddViewModel).IsVisibleProviderLabel = selectedProvider.Name != MobileInventory.Resources.AppResources.Provider ? true : false;

                    if (Navigation.ModalStack.Count > 0)
                        await Navigation.PopModalAsync();
                });

            // Once the detail page has been pushed, IsViewLocked is cleared so this page responds
            // to back presses again.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToExcelImportConfigurationDetails",
                async (obj, excelConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationExcelDetailsPage(excelConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            // Excel import and export both open ConfigurationExcelDetailsPage.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToExcelExportConfigurationDetails",
                async (obj, excelConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationExcelDetailsPage(excelConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            // SQL import, export and update all open ConfigurationSQLConnectionPage.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLImportConfigurationDetails",
                async (obj, sqlConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationSQLConnectionPage(sqlConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLExportConfigurationDetails",
                async (obj, sqlConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationSQLConnectionPage(sqlConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLUpdateConfigurationDetails",
                async (obj, sqlConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationSQLConnectionPage(sqlConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            // CSV export also opens ConfigurationExcelDetailsPage.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToCsvExportConfigurationDetails",
                async (obj, csvConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationExcelDetailsPage(csvConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToJsonExportConfigurationDetails",
                async (obj, jsonConfiguration) =>
                {
                    await Navigation.PushAsync(new ConfigurationJsonDetailPage(jsonConfiguration));
                    (BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;
                });

            // MessagingCenter matches on sender type as well as message name, so each of the five
            // pages that send "CleanUpConfigurationAdd" needs its own subscription.
            MessagingCenter.Subscribe<ConfigurationExcelDetailsPage>(this, "CleanUpConfigurationAdd",
                (obj) =>
                {
                    CleanUp();
                });

            MessagingCenter.Subscribe<ConfigurationMappingsPage>(this, "CleanUpConfigurationAdd",
                (obj) =>
                {
                    CleanUp();
                });

            MessagingCenter.Subscribe<ConfigurationSQLConnectionPage>(this, "CleanUpConfigurationAdd",
                (obj) =>
                {
                    CleanUp();
                });

            MessagingCenter.Subscribe<ConfigurationSQLQueryPage>(this, "CleanUpConfigurationAdd",
                (obj) =>
                {
                    CleanUp();
                });

            MessagingCenter.Subscribe<ConfigurationJsonDetailPage>(this, "CleanUpConfigurationAdd",
                (obj) =>
                {
                    CleanUp();
                });
        }

        /// <summary>
        /// Removes each of the fourteen subscriptions made in the constructor. It is reached from
        /// the back button, the Cancel button and the "CleanUpConfigurationAdd" message.
        /// </summary>
        void CleanUp()
        {
            //Unsubscribe messages
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ConfigurationProviderSelectViewModel, ImportExportConfigurationProviderDisplay>(this, "ProviderSelected");

            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToExcelImportConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToExcelExportConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLImportConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLExportConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToSQLUpdateConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToCsvExportConfigurationDetails");
            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel, Configuration>(this, "GoToJsonExportConfigurationDetails");


            MessagingCenter.Unsubscribe<ConfigurationExcelDetailsPage>(this, "CleanUpConfigurationAdd");
            MessagingCenter.Unsubscribe<ConfigurationMappingsPage>(this, "CleanUpConfigurationAdd");
            MessagingCenter.Unsubscribe<ConfigurationSQLConnectionPage>(this, "CleanUpConfigurationAdd");
            MessagingCenter.Unsubscribe<ConfigurationSQLQueryPage>(this, "CleanUpConfigurationAdd");
            MessagingCenter.Unsubscribe<ConfigurationJsonDetailPage>(this, "CleanUpConfigurationAdd");
        }

        /// <summary>
        /// Opens the provider select page modally for the configuration type that is currently
        /// checked.
        /// </summary>
        async void SelectProviderTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
           
            if (!isNavigation)
            {
                isNavigation = true;

                // Starts as Import, so Import is kept when no box is checked. When several are
                // checked, the first in the order Import, Export, Update wins.
                ImportExportConfigurationType importExportConfigurationType = ImportExportConfigurationType.Import;
                if ((BindingContext as ImportExportConfigurationAddViewModel).IsImportChecked)
                {
                    importExportConfigurationType = ImportExportConfigurationType.Import;
                }
                else if ((BindingContext as ImportExportConfigurationAddViewModel).IsExportChecked)
                {
                    importExportConfigurationType = ImportExportConfigurationType.Export;
                }
                else if ((BindingContext as ImportExportConfigurationAddViewModel).IsUpdateChecked)
                {
                    importExportConfigurationType = ImportExportConfigurationType.Update;
                }

                // The current selection is passed so the select page can start from it. The flag
                // is reset only after the push completes.
                await Navigation.PushModalAsync(new ConfigurationProviderSelectPage((BindingContext as ImportExportConfigurationAddViewModel).SelectedProvider, importExportConfigurationType));
                isNavigation = false;
            }
        }

        /// <summary>
        /// A true return consumes the back press. While the view is locked it is ignored; otherwise
        /// the page is locked, its subscriptions are removed, the base handler runs and the lock is
        /// released. Returning false lets the system finish the back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((base.BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked)
                return true;

            (base.BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = true;
            CleanUp();
            base.OnBackButtonPressed();
            (base.BindingContext as ImportExportConfigurationAddViewModel).IsViewLocked = false;

            return false;
        }


        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returns to the page that started the flow and drops the pages in between. The target is
        /// the first ImportExportConfigurationsPage on the stack. If none is found (-1) or it is
        /// the root (0), the first ImportExportConfigurationSelectPage is used instead.
        /// </summary>
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            var importExportConfigurationsPageIndex = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());
            if (importExportConfigurationsPageIndex < 1)
                importExportConfigurationsPageIndex = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());

            // Pages are removed only when the target sits above the root and below the page
            // beneath this one. For example, with stack [Root, ConfigsPage, A, B, This], Count is
            // 5 and the index is 1; since 1 < 3, the loop runs i = 3 and 2 and removes B, then A.
            if (Navigation.NavigationStack.Count >= 2 && importExportConfigurationsPageIndex > 0 && importExportConfigurationsPageIndex < Navigation.NavigationStack.Count - 2)
            {
                // Removal runs from Count - 2, the page just beneath this one, down to the page
                // above the target. This page stays on the stack for PopAsync.
                for (int i = Navigation.NavigationStack.Count - 2; i > importExportConfigurationsPageIndex; i--)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
            }

            // With the intermediate pages removed, popping this page shows the target page. In the
            // example the stack becomes [Root, ConfigsPage]. If no target was found, this just
            // goes back one page.
            await Navigation.PopAsync();
        }
    }
}
