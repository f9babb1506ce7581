/*
 * Builds the measurement units page in code: a two-row grid whose top row stacks standard,
 * selection and search toolbars shown by bound flags, a bound list below, and a floating add
 * button pinned bottom-right by an absolute layout.
 */
using MobileInventory.Helpers.Controls;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileInventory.Views
{
    public partial class MeasurementUnitsPage : ContentPage
    {
        private MeasurementUnitsPage MeasurementUnits;
        private Grid mainGrid;
        private Grid navigationGrid;
        private CustomButtonFixedFont backButton;
        private Frame searchFrame;
        private CustomEntry searchEntry;
        private CollectionView measurementUnitsCollectionView;
        private FloatingActionButton addMeasurementUnitFab;

        /// <summary>
        /// All three toolbars share row 0, so their visibility bindings decide which one shows.
        /// </summary>
        private void InitializeComponent()
        {
            MeasurementUnits = this;

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FAFAFA") });
            commonStates.States.Add(selectedState);
            var effectsViewStyle = new Style(typeof(SfEffectsView));
            effectsViewStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { commonStates } });
            Resources = new ResourceDictionary { effectsViewStyle };

            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            mainGrid = new Grid { StyleId = "mainGrid", RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GetResource<GridLength>("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Standard toolbar
            navigationGrid = new Grid { StyleId = "navigationGrid", BackgroundColor = GetResource<Color>("PrimaryColor") };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            backButton = new CustomButtonFixedFont
            {
                StyleId = "backButton",
                Text = PlatformValue("\uF060", "\uF053"),
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = PlatformValue(GetResource<Style>("MockToolbarButtonMedium"), GetResource<Style>("MockToolbarButtonLarge"))
            };
            Grid.SetColumn(backButton, 0);
            backButton.Clicked += BackButton_Clicked;
            navigationGrid.Children.Add(backButton);

            var titleLabel = new CustomLabelFixedFont
            {
                Text = Translate("MeasurementUnits"),
                TextColor = GetResource<Color>("OnPrimaryColor"),
                Style = GetResource<Style>("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            navigationGrid.Children.Add(titleLabel);

            var addButton = new CustomButtonFixedFont
            {
                Text = Translate("Add", true),
                Style = GetResource<Style>("MockToolbarButtonSmall")
            };
            Grid.SetColumn(addButton, 2);
            addButton.Clicked += AddMeasurementUnitButton_Clicked;
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelectForAdd");
            navigationGrid.Children.Add(addButton);

            var startSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = GetResource<Style>("MockToolbarButtonMedium")
            };
            Grid.SetColumn(startSearchButton, 3);
            startSearchButton.Clicked += StartSearchButton_Clicked;
            startSearchButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelectForAdd");
            navigationGrid.Children.Add(startSearchButton);

            mainGrid.Children.Add(navigationGrid);

            // Selection toolbar
            var selectionGrid = new Grid { BackgroundColor = Color.Gray, ColumnSpacing = 1 };
            Grid.SetRow(selectionGrid, 0);
            selectionGrid.SetBinding(VisualElement.IsVisibleProperty, "IsSelection");
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var endSelectionButton = new CustomButtonFixedFont
            {
                Text = PlatformValue("\uF060", "\uF053"),
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = PlatformValue(GetResource<Style>("SelectedToolbarButton"), GetResource<Style>("SelectedToolbarButtonLarge"))
            };
            Grid.SetColumn(endSelectionButton, 0);
            endSelectionButton.SetBinding(Button.CommandProperty, "EndSelectionCommand");
            selectionGrid.Children.Add(endSelectionButton);

            var selectedLayout = new FlexLayout { Wrap = FlexWrap.NoWrap };
            Grid.SetColumn(selectedLayout, 1);
            var selectedCountLabel = new CustomLabelFixedFont
            {
                TextColor = Color.White,
                Style = GetResource<Style>("ViewTitleLabel"),
                Margin = new Thickness(0, 0, 2, 0)
            };
            selectedCountLabel.SetBinding(Label.TextProperty, "SelectedCount");
            selectedLayout.Children.Add(selectedCountLabel);
            var selectedLabel = new CustomLabelFixedFont
            {
                Text = Translate("Selected"),
                TextColor = Color.White,
                Style = GetResource<Style>("ViewTitleLabel")
            };
            selectedLayout.Children.Add(selectedLabel);
            selectionGrid.Children.Add(selectedLayout);

            var deleteSelectedButton = new CustomButtonFixedFont
            {
                Text = "\uF2ED",
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = GetResource<Style>("SelectedToolbarButton")
            };
            Grid.SetColumn(deleteSelectedButton, 2);
            deleteSelectedButton.Clicked += DeleteSelectedButton_Clicked;
            selectionGrid.Children.Add(deleteSelectedButton);

            var moreOptionsButton = new CustomButtonFixedFont
            {
                Text = "\uF142",
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = GetResource<Style>("SelectedToolbarButton")
            };
            Grid.SetColumn(moreOptionsButton, 3);
            moreOptionsButton.Clicked += MoreOptionsMenu_Clicked;
            selectionGrid.Children.Add(moreOptionsButton);

            mainGrid.Children.Add(selectionGrid);

            // Search toolbar
            searchFrame = new Frame
            {
                StyleId = "searchFrame",
                Padding = new Thickness(0),
                HasShadow = true,
                BackgroundColor = Color.FromHex("#FAFAFA")
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetBinding(VisualElement.IsVisibleProperty, "IsSearch");

            var searchGrid = new Grid { ColumnSpacing = 1 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GetResource<GridLength>("CustomNavigationHeight") });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var endSearchButton = new CustomButtonFixedFont
            {
                Text = PlatformValue("\uF060", "\uF053"),
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = PlatformValue(GetResource<Style>("SearchToolbarButton"), GetResource<Style>("SearchToolbarButtonLarge"))
            };
            Grid.SetColumn(endSearchButton, 0);
            endSearchButton.Clicked += EndSearchButton_Clicked;
            searchGrid.Children.Add(endSearchButton);

            searchEntry = new CustomEntry
            {
                StyleId = "searchEntry",
                Placeholder = Translate("Search")
            };
            Grid.SetColumn(searchEntry, 1);
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = GetResource<string>("FontAwesomeLight"),
                Style = GetResource<Style>("SearchToolbarButton")
            };
            Grid.SetColumn(clearSearchButton, 2);
            clearSearchButton.Clicked += ClearSearchButton_Clicked;
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleClearSearch");
            searchGrid.Children.Add(clearSearchButton);

            searchFrame.Content = searchGrid;
            mainGrid.Children.Add(searchFrame);

            // Measurement unit list
            measurementUnitsCollectionView = new CollectionView
            {
                StyleId = "measurementUnitsCollectionView",
                ItemTemplate = new DataTemplate(LoadItemTemplate),
                Footer = new StackLayout { HeightRequest = 75 }
            };
            Grid.SetRow(measurementUnitsCollectionView, 1);
            measurementUnitsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "MeasurementUnits");
            mainGrid.Children.Add(measurementUnitsCollectionView);

            rootLayout.Children.Add(mainGrid);

            addMeasurementUnitFab = new FloatingActionButton
            {
                StyleId = "addMeasurementUnitFab",
                IsVisible = true,
                Margin = new Thickness(16)
            };
            addMeasurementUnitFab.BackgroundColor = GetResource<Color>("PrimaryColor");
            AbsoluteLayout.SetLayoutFlags(addMeasurementUnitFab, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addMeasurementUnitFab, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            addMeasurementUnitFab.SetValue(FloatingActionButton.ImageSourceProperty, ImageSource.FromFile("ic_action_add.png"));
            addMeasurementUnitFab.SetBinding(FloatingActionButton.CommandProperty, "AddMeasurementUnitCommand");
            rootLayout.Children.Add(addMeasurementUnitFab);

            Content = rootLayout;
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Any platform other than Android or iOS gets default(T), such as null for a string or
        /// Style.
        /// </summary>
        private static T PlatformValue<T>(T android, T iOS)
        {
            if (Device.RuntimePlatform == Device.Android)
                return android;
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            return default(T);
        }

        private static string Translate(string text, bool isUpper = false)
        {
            // Passing null as the service provider here means the extension must not need one.
            return (string)((IMarkupExtension)new TranslateExtension { Text = text, IsUpper = isUpper }).ProvideValue(null);
        }
    }
}
