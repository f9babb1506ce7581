/*
 * Builds the configurations page's view tree in code, with three top bars sharing grid row 0 and
 * their visibility bound to view-model flags, a list with an empty view, and a floating add button
 * laid over it. The helpers below resolve resources, per-platform values and translated text.
 */
using MobileInventory.Helpers.Controls;
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ImportExportConfigurationsPage : ContentPage
    {
        private void InitializeComponent()
        {
            ImportExportConfigurations = this;

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#EEEEEE") });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            commonStates.States.Add(selectedState);
            var visualStateGroups = new VisualStateGroupList();
            visualStateGroups.Add(commonStates);
            var effectsViewStyle = new Style(typeof(SfEffectsView));
            effectsViewStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = visualStateGroups });
            var resources = new ResourceDictionary();
            resources.Add(effectsViewStyle);
            Resources = resources;

            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindStaticResource("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Navigation bar
            navigationGrid = new Grid
            {
                BackgroundColor = (Color)FindStaticResource("PrimaryColor"),
                ColumnSpacing = 0
            };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var backButton = new CustomButtonFixedFont
            {
                Text = (string)OnPlatform("\uF060", "\uF053"),
                FontFamily = (string)FindStaticResource("FontAwesomeRegular")
            };
            Grid.SetColumn(backButton, 0);
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = (Style)OnPlatform(FindStaticResource("MockToolbarButtonMedium"), FindStaticResource("MockToolbarButtonLarge"));
            navigationGrid.Children.Add(backButton);

            var titleLabel = new CustomLabelFixedFont
            {
                Text = Translate("Configurations"),
                TextColor = (Color)FindStaticResource("OnPrimaryColor"),
                Style = (Style)FindStaticResource("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            navigationGrid.Children.Add(titleLabel);

            var startSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(startSearchButton, 2);
            startSearchButton.Clicked += StartSearchButton_Clicked;
            startSearchButton.Style = (Style)FindStaticResource("MockToolbarButtonMedium");
            startSearchButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: (IValueConverter)FindStaticResource("BoolToOpositeBoolConverter")));
            navigationGrid.Children.Add(startSearchButton);

            var importButton = new CustomButtonFixedFont
            {
                Text = "\uF56F",
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(importButton, 3);
            importButton.SetBinding(Button.CommandProperty, new Binding("ImportConfigurationCommand"));
            importButton.Style = (Style)FindStaticResource("MockToolbarButtonMedium");
            navigationGrid.Children.Add(importButton);

            mainGrid.Children.Add(navigationGrid);

            // Search bar
            searchFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = true,
                BackgroundColor = Color.FromHex("#FAFAFA")
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearch"));

            var searchGrid = new Grid { ColumnSpacing = 1 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindStaticResource("CustomNavigationHeight") });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var endSearchButton = new CustomButtonFixedFont
            {
                Text = (string)OnPlatform("\uF060", "\uF053"),
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(endSearchButton, 0);
            endSearchButton.Clicked += EndSearchButton_Clicked;
            endSearchButton.Style = (Style)OnPlatform(FindStaticResource("SearchToolbarButton"), FindStaticResource("SearchToolbarButtonLarge"));
            searchGrid.Children.Add(endSearchButton);

            searchEntry = new CustomEntry();
            Grid.SetColumn(searchEntry, 1);
            searchEntry.SetBinding(Entry.TextProperty, new Binding("SearchText"));
            searchEntry.Placeholder = Translate("Search");
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(clearSearchButton, 2);
            clearSearchButton.Clicked += ClearSearchButton_Clicked;
            clearSearchButton.Style = (Style)FindStaticResource("SearchToolbarButton");
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleClearSearch"));
            searchGrid.Children.Add(clearSearchButton);

            searchFrame.Content = searchGrid;
            mainGrid.Children.Add(searchFrame);

            // Selection bar
            var selectionGrid = new Grid
            {
                BackgroundColor = Color.Gray,
                ColumnSpacing = 1
            };
            Grid.SetRow(selectionGrid, 0);
            selectionGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelection"));
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var endSelectionButton = new CustomButtonFixedFont
            {
                Text = (string)OnPlatform("\uF060", "\uF053"),
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(endSelectionButton, 0);
            endSelectionButton.SetBinding(Button.CommandProperty, new Binding("EndSelectionCommand"));
            endSelectionButton.Style = (Style)OnPlatform(FindStaticResource("SelectedToolbarButton"), FindStaticResource("SelectedToolbarButtonLarge"));
            selectionGrid.Children.Add(endSelectionButton);

            var selectedCountLayout = new FlexLayout { Wrap = FlexWrap.NoWrap };
            Grid.SetColumn(selectedCountLayout, 1);

            var selectedCountLabel = new CustomLabelFixedFont { TextColor = Color.White };
            selectedCountLabel.SetBinding(Label.TextProperty, new Binding("SelectedCount"));
            selectedCountLabel.Style = (Style)FindStaticResource("ViewTitleLabel");
            selectedCountLabel.Margin = new Thickness(0, 0, 2, 0);
            selectedCountLayout.Children.Add(selectedCountLabel);

            var selectedLabel = new CustomLabelFixedFont
            {
                Text = Translate("Selected"),
                TextColor = Color.White,
                Style = (Style)FindStaticResource("ViewTitleLabel")
            };
            selectedCountLayout.Children.Add(selectedLabel);

            selectionGrid.Children.Add(selectedCountLayout);

            var deleteSelectedButton = new CustomButtonFixedFont
            {
                Text = "\uF2ED",
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(deleteSelectedButton, 2);
            deleteSelectedButton.Clicked += DeleteSelectedButton_Clicked;
            deleteSelectedButton.Style = (Style)FindStaticResource("SelectedToolbarButton");
            selectionGrid.Children.Add(deleteSelectedButton);

            var moreOptionsButton = new CustomButtonFixedFont
            {
                Text = "\uF142",
                FontFamily = (string)FindStaticResource("FontAwesomeLight")
            };
            Grid.SetColumn(moreOptionsButton, 3);
            moreOptionsButton.Clicked += MoreOptionsMenu_Clicked;
            moreOptionsButton.Style = (Style)FindStaticResource("SelectedToolbarButton");
            selectionGrid.Children.Add(moreOptionsButton);

            mainGrid.Children.Add(selectionGrid);

            // Configurations list
            importExportConfigurationsCollectionView = new CollectionView { SelectionMode = SelectionMode.None };
            Grid.SetRow(importExportConfigurationsCollectionView, 1);
            importExportConfigurationsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Configurations"));

            var itemTemplateLoader = new ConfigurationItemTemplateLoader();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, importExportConfigurationsCollectionView, mainGrid, rootLayout, this };
            itemTemplateLoader.root = this;
            importExportConfigurationsCollectionView.ItemTemplate = itemTemplate;

            importExportConfigurationsCollectionView.Footer = new StackLayout { HeightRequest = 75 };

            var emptyViewGrid = new Grid();
            emptyViewGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Configurations", converter: new ListIsNullOrEmptyConverter()));
            emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var emptyViewLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = (double)FindStaticResource("DefaultControlSpacing"),
                Padding = (Thickness)FindStaticResource("EmptyViewPadding")
            };
            Grid.SetRow(emptyViewLayout, 0);

            var emptyViewIcon = new Label
            {
                Text = "\uF328",
                Style = (Style)FindStaticResource("EmptyViewIcon")
            };
            emptyViewLayout.Children.Add(emptyViewIcon);

            var emptyViewLabel = new Label
            {
                Text = Translate("NothingInConfigurations"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            emptyViewLayout.Children.Add(emptyViewLabel);

            var emptyViewAddConfigurationSfButton = new SfButton
            {
                Text = Translate("AddNewConfiguration", true),
                Style = (Style)FindStaticResource("EmptyViewButton")
            };
            emptyViewAddConfigurationSfButton.Clicked += EmptyViewAddConfigurationSfButton_Clicked;
            emptyViewLayout.Children.Add(emptyViewAddConfigurationSfButton);

            emptyViewGrid.Children.Add(emptyViewLayout);
            importExportConfigurationsCollectionView.EmptyView = emptyViewGrid;

            mainGrid.Children.Add(importExportConfigurationsCollectionView);
            rootLayout.Children.Add(mainGrid);

            // Add button
            addImportExportConfigurationFab = new FloatingActionButton();
            addImportExportConfigurationFab.BackgroundColor = (Color)FindStaticResource("PrimaryColor");
            addImportExportConfigurationFab.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: (IValueConverter)FindStaticResource("BoolToOpositeBoolConverter")));
            AbsoluteLayout.SetLayoutFlags(addImportExportConfigurationFab, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addImportExportConfigurationFab, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            addImportExportConfigurationFab.SetValue(FloatingActionButton.ImageSourceProperty, ImageSource.FromFile("ic_action_add.png"));
            addImportExportConfigurationFab.SetBinding(FloatingActionButton.CommandProperty, new Binding("AddImportExportConfigurationCommand"));
            addImportExportConfigurationFab.Margin = new Thickness(16);
            rootLayout.Children.Add(addImportExportConfigurationFab);

            Content = rootLayout;
        }

        private object FindStaticResource(string key)
        {
            // Page-level resources win over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static object OnPlatform(object android, object iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    // On any other platform this yields null, so the casts at the call sites give
                    // null text or styles.
                    return null;
            }
        }

        private static string Translate(string text, bool isUpper = false)
        {
            var translate = new TranslateExtension { Text = text };
            if (isUpper)
                translate.IsUpper = true;
            // No service provider is passed, so the extension must produce its text without one.
            return (string)((IMarkupExtension)translate).ProvideValue(null);
        }
    }
}
