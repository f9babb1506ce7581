/*
 * Hosts the configuration mappings view and turns messages from its view model, and from the
 * export-mapping popup, into alerts, popups and navigation. The constructor builds the view model
 * from the optional configuration and source field list, then subscribes this page to seven
 * MessagingCenter messages. The cancel and restart handlers trim the navigation stack back to the
 * configurations list page, or else to the configuration select page, and then either pop back to
 * it or push a fresh add page. Before leaving, most paths broadcast three clean-up messages and
 * call CleanUp, so this page stops receiving messages once it is gone.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using MobileInventory.Helpers;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationMappingsPage : ContentPage
    {
        public ConfigurationMappingsPage(Configuration configuration = null, List<string> sourceFields = null)
        {
            // The view model is assigned before InitializeComponent, so XAML bindings resolve
            // against it as soon as they are created.
            BindingContext = new ConfigurationMappingsViewModel(configuration, sourceFields);
            
            InitializeComponent();

            // Each subscription is keyed to this page as subscriber, which lets CleanUp remove
            // them by the same sender type, argument type and message name.
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<ConfigurationMappingsViewModel>(this, "CancelAddImportExportConfiguration", async (obj) =>
            {
                // IsEdit false means a new configuration is being added, so the user must confirm
                // before it is discarded; in edit mode the else branch leaves without asking.
                if ((this.BindingContext as ConfigurationMappingsViewModel).IsEdit == false)
                {
                    if (await DisplayAlert(AppResources.Cancel, AppResources.CancelAddConfiguration, AppResources.Yes, AppResources.No))
                    {
                        // These three messages are sent with this page as sender, for any
                        // subscriber registered on ConfigurationMappingsPage under these names.
                        MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                        MessagingCenter.Send(this, "CleanUpSqlConnection");
                        MessagingCenter.Send(this, "CleanUpSqlQuery");

                        // CleanUp runs after the broadcasts, so this handler cannot fire again for
                        // the page being left.
                        CleanUp();

                        //Determines the location of the ImportExportConfigurationsPage in the navigation stack
                        var index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());
                        
                        // IndexOf returns -1 when no configurations page is on the stack, because
                        // FirstOrDefault yields null, and 0 when it is the root page; either case
                        // falls back to the select page.
                        if (index < 1)
                        {
                            //Determines the location of the ImportExportConfigurationSelectPage in the navigation stack
                            index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                        }
                        
                        //Check to see if we can remove the pages between the ImportExportConfigurationsPage and the ConfigurationMappingsPage pages
                        if (Navigation.NavigationStack.Count >= 2 && index > 0 && index < Navigation.NavigationStack.Count - 2)
                        {
                            //This removes the pages in between
                            for (int i = Navigation.NavigationStack.Count - 2; i > index; i--)
                            {
                                // The loop stops before the top entry, which is this page.
                                // Example: stack [Root, Configs, Add, Sql, Mappings] gives count 5
                                // and index 1, and 1 < 3 passes. The loop then removes index 3 and
                                // then index 2, leaving [Root, Configs, Mappings], and PopAsync
                                // lands on Configs. Removing from the highest index down keeps the
                                // lower indexes valid.
                                Navigation.RemovePage(Navigation.NavigationStack[i]);
                            }
                        }

                        //Go back to ImportExportConfigurationsPage
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // In edit mode the same clean-up and stack trimming run, with no confirmation.
                    MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                    MessagingCenter.Send(this, "CleanUpSqlConnection");
                    MessagingCenter.Send(this, "CleanUpSqlQuery");

                    CleanUp();

                    //Determines the location of the ImportExportConfigurationsPage in the navigation stack
                    var index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());

                    if (index < 1)
                    {
                        //Determines the location of the ImportExportConfigurationSelectPage in the navigation stack
                        index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                    }

                    //Check to see if we can remove the pages between the ImportExportConfigurationsPage and the ConfigurationMappingsPage pages
                    if (Navigation.NavigationStack.Count >= 2 && index > 0 && index < Navigation.NavigationStack.Count - 2)
                    {
                        //This removes the pages in between
                        for (int i = Navigation.NavigationStack.Count - 2; i > index; i--)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[i]);
                        }
                    }

                    //Go back to ImportExportConfigurationsPage
                    await Navigation.PopAsync();
                }
            });

            // Only clean-up happens here; the page does no navigation for this message.
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                MessagingCenter.Send(this, "CleanUpSqlConnection");
                MessagingCenter.Send(this, "CleanUpSqlQuery");
                CleanUp();
            });

            // The selected mapping item is handed to the popup, which later replies with
            // "EditedExportMapping".
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel, FieldConnectItem>(this, "GoToEditExportMapping", async(obj, fieldConnectItem) =>
            {
                await Navigation.PushPopupAsync(new EditExportMappingPopupPage(fieldConnectItem));
            });

            MessagingCenter.Subscribe<EditExportMappingPopupPage, FieldConnectItem>(this, "EditedExportMapping", async (obj, fieldConnectItem) =>
            {
                // The popup is closed only when one is open, so a reply with no popup shown does
                // nothing.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await Navigation.PopPopupAsync();
            });

            MessagingCenter.Subscribe<ConfigurationMappingsViewModel>(this, "NavigateBack", async (obj) =>
            {
                // Unlike cancel, this path unsubscribes without broadcasting the three clean-up
                // messages.
                CleanUp();

                // The guard skips PopAsync on an empty stack.
                if (Navigation.NavigationStack.Count > 0)
                    await Navigation.PopAsync();
            });

            // Restart trims the stack the same way as cancel, but then pushes a new add page
            // instead of popping.
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel, Configuration>(this, "RestartImportExportConfiguration", async (obj, ieConfiguration) =>
            {
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                MessagingCenter.Send(this, "CleanUpSqlConnection");
                MessagingCenter.Send(this, "CleanUpSqlQuery");

                CleanUp();

                //Determines the location of the ImportExportConfigurationsPage in the navigation stack
                var index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());

                if (index < 1)
                {
                    //Determines the location of the ImportExportConfigurationSelectPage in the navigation stack
                    index = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                }

                //Check to see if we can remove the pages between the ImportExportConfigurationsPage and the ConfigurationMappingsPage pages
                if (Navigation.NavigationStack.Count >= 2 && index > 0 && index < Navigation.NavigationStack.Count - 2)
                {
                    //This removes the pages in between
                    for (int i = Navigation.NavigationStack.Count - 2; i > index; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }

                // This page is not removed. After the earlier example the stack is [Root, Configs,
                // Mappings, new Add], so this page stays beneath the new one.
                await Navigation.PushAsync(new ImportExportConfigurationAddPage(false, ieConfiguration));
            });
        }

        /// <summary>
        /// The generic arguments match those used in the constructor, because MessagingCenter
        /// matches by sender type, argument type and name. A mismatch would leave that subscription
        /// in place.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel>(this, "CancelAddImportExportConfiguration");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel>(this, "CleanUpOnClose");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel, FieldConnectItem>(this, "GoToEditExportMapping");
            MessagingCenter.Unsubscribe<EditExportMappingPopupPage, FieldConnectItem>(this, "EditedExportMapping");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel>(this, "NavigateBack");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel, Configuration>(this, "RestartImportExportConfiguration");
        }

        /// <summary>
        /// A hardware back press removes the subscriptions but sends none of the three clean-up
        /// messages.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Tapping the headers area flips the headersSwitch defined in XAML, so the whole row acts
        /// as a toggle.
        /// </summary>
        void ExportHeadersTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            headersSwitch.IsToggled = !headersSwitch.IsToggled;            
        }
    }
}
