/*
 * Builds the app shell's look and navigation in code: a base style with the theme colors, a
 * selected-row highlight for flyout rows, flyout templates, hidden routed pages, a flyout item
 * whose three tabs appear as separate rows, and a series of menu items. The static helpers give
 * every tab and menu item translated text and a font icon.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using MobileInventory.Views;
using System;
using Xamarin.Forms;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Kept as a field, unlike the other menu items built here, so it stays reachable after
        /// construction.
        /// </summary>
        MenuItem DataSetsMenuItem;

        void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var baseStyle = new Style(typeof(Element));
            baseStyle.Setters.Add(new Setter { Property = Shell.BackgroundColorProperty, Value = Application.Current.Resources["PrimaryColor"] });
            baseStyle.Setters.Add(new Setter { Property = Shell.ForegroundColorProperty, Value = Application.Current.Resources["OnPrimaryColor"] });
            baseStyle.Setters.Add(new Setter { Property = Shell.TitleColorProperty, Value = Application.Current.Resources["OnPrimaryColor"] });
            baseStyle.Setters.Add(new Setter { Property = Shell.DisabledColorProperty, Value = Color.FromHex("#B4FFFFFF") });
            baseStyle.Setters.Add(new Setter { Property = Shell.UnselectedColorProperty, Value = Color.FromHex("#95FFFFFF") });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarBackgroundColorProperty, Value = Color.White });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarForegroundColorProperty, Value = Application.Current.Resources["PrimaryColor"] });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarUnselectedColorProperty, Value = Color.SlateGray });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarTitleColorProperty, Value = Application.Current.Resources["PrimaryColor"] });
            resources.Add("BaseStyle", baseStyle);

            var shellItemStyle = new Style(typeof(ShellItem))
            {
                BasedOn = baseStyle,
                ApplyToDerivedTypes = true
            };
            resources.Add(shellItemStyle);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#EEEEEE") });
            commonStates.States.Add(selectedState);

            var flyoutItemStyle = new Style(typeof(Grid));
            flyoutItemStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { commonStates } });
            resources.Add("FlyoutItemStyle", flyoutItemStyle);

            Resources = resources;

            Title = "MobileInventory";
            FlyoutBackgroundColor = Device.RuntimePlatform == Device.iOS ? Color.White : Color.Default;
            FlyoutVerticalScrollMode = ScrollMode.Auto;

            FlyoutHeaderTemplate = new DataTemplate(CreateFlyoutHeaderView);
            FlyoutFooterTemplate = new DataTemplate(CreateFlyoutFooterView);
            ItemTemplate = new DataTemplate(CreateFlyoutRow);
            MenuItemTemplate = new DataTemplate(CreateMenuItemView);

            var tipsItem = new ShellItem { Route = "tips" };
            Shell.SetItemTemplate(tipsItem, new DataTemplate(CreateTipsFlyoutItemView));
            tipsItem.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(TipsPage)) });
            Items.Add(tipsItem);

            var purchaseOptionsItem = new ShellItem { Route = "puchaseOptions" };
            purchaseOptionsItem.SetBinding(Shell.FlyoutItemIsVisibleProperty, "ShouldCheckLicense");
            purchaseOptionsItem.BindingContext = new FlyoutHeaderViewModel();
            Shell.SetItemTemplate(purchaseOptionsItem, new DataTemplate(CreatePurchaseOptionsFlyoutItemView));
            purchaseOptionsItem.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(PurchaseOptionsPage)) });
            Items.Add(purchaseOptionsItem);

            var licenseCheckFailItem = new ShellItem { Route = "licenseCheckFail" };
            Shell.SetItemTemplate(licenseCheckFailItem, new DataTemplate(CreateLicenseCheckFailFlyoutItemView));
            licenseCheckFailItem.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(LicensingCheckFailPage)) });
            Items.Add(licenseCheckFailItem);

            var inventoryItem = new FlyoutItem { FlyoutDisplayOptions = FlyoutDisplayOptions.AsMultipleItems };
            inventoryItem.Items.Add(BuildTab("Lists", "lists", "\uF328", typeof(ListsPage)));
            inventoryItem.Items.Add(BuildTab("Items", "items", "\uF1B3", typeof(ItemsPage)));
            inventoryItem.Items.Add(BuildTab("CheckItems", "checkItems", "\uF002", typeof(ItemsCheckPage)));
            Items.Add(inventoryItem);

            Items.Add(BuildMenuItem("ImportExportConfigurations", "\uF883", ImportExportConfigurationMenuItem_Clicked));
            Items.Add(BuildMenuItem("ImportData", "\uF0FE", ImportDataMenuItem_Clicked));

            DataSetsMenuItem = new MenuItem
            {
                StyleId = "DataSetsMenuItem",
                BindingContext = new DataSetsViewModel()
            };
            Shell.SetMenuItemTemplate(DataSetsMenuItem, new DataTemplate(CreateDataSetsMenuItemView));
            Items.Add(DataSetsMenuItem);

            var purchaseOptionsMenuItem = BuildMenuItem("PurchaseOptions", "\uF07A", PurchaseOptionsMenuItem_Clicked);
            purchaseOptionsMenuItem.SetBinding(Shell.FlyoutItemIsVisibleProperty, "ShouldCheckLicense");
            purchaseOptionsMenuItem.BindingContext = new FlyoutHeaderViewModel();
            Items.Add(purchaseOptionsMenuItem);

            Items.Add(BuildMenuItem("Settings", "\uF013", SettingsMenuItem_Clicked));
            Items.Add(BuildMenuItem("AboutUs", "\uF2BB", AboutUsMenuItem_Clicked));
            Items.Add(BuildMenuItem("ReleaseNotes", "\uF1DA", ReleaseNotesMenuItem_Clicked));
        }

        static Tab BuildTab(string titleKey, string route, string glyph, Type pageType)
        {
            var tab = new Tab
            {
                Title = TranslateExtension.GetValueFromDictionary(titleKey),
                Route = route,
                Icon = BuildIcon(glyph)
            };
            // The page is given by type through a template, so Shell can create it when the tab is
            // shown.
            tab.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(pageType) });
            return tab;
        }

        static MenuItem BuildMenuItem(string textKey, string glyph, EventHandler clicked)
        {
            var menuItem = new MenuItem { Text = TranslateExtension.GetValueFromDictionary(textKey) };
            // The handler is attached once per built item.
            menuItem.Clicked += clicked;
            menuItem.IconImageSource = BuildIcon(glyph);
            return menuItem;
        }

        static FontImageSource BuildIcon(string glyph)
        {
            var icon = new FontImageSource();
            icon.SetDynamicResource(FontImageSource.FontFamilyProperty, "FontAwesomeRegular");
            icon.Glyph = glyph;
            // On iOS the icon is black, on Android slate gray, and elsewhere it uses the default
            // color.
            icon.Color = Device.RuntimePlatform == Device.iOS
                ? Color.Black
                : Device.RuntimePlatform == Device.Android ? Color.SlateGray : Color.Default;
            icon.Size = 24;
            return icon;
        }
    }
}
