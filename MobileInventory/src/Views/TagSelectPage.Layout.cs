/*
 * Builds the tag-selection page in code: a top bar with close, add and search buttons, a search
 * bar in the same top row that is added later and so draws over the bar when IsSearch is true, a
 * multi-select tag list and a select button. Visibility, text and selection come from bindings to
 * the binding context's properties, and clicks are routed to the page's handlers.
 */
using MobileInventory.Models;
using MobileInventory.ViewModels;
using Syncfusion.XlsIO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;
using Xamarin.CommunityToolkit.Converters;

namespace MobileInventory.Views
{
    public partial class TagSelectPage : ContentPage
    {
        private TagSelectPage TagSelect;
        private Grid mainGrid;
        private Grid navigationGrid;
        private Frame searchFrame;
        private CustomEntry searchEntry;
        private CollectionView tagsCollectionView;

        public TagSelectPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            TagSelect = this;
            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Xamarin.Forms.Color.FromHex("#EEEEEE")
            });
            commonStates.States.Add(selectedState);
            var effectsViewStyle = new Xamarin.Forms.Style(typeof(Syncfusion.XForms.EffectsView.SfEffectsView));
            effectsViewStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { commonStates }
            });
            Resources.Add(effectsViewStyle);

            mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GetResource<GridLength>("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Navigation bar
            navigationGrid = new Grid { BackgroundColor = GetResource<Xamarin.Forms.Color>("PrimaryColor") };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var closeButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = GetResource<string>("FontAwesomeLight")
            };
            Grid.SetColumn(closeButton, 0);
            closeButton.Clicked += CloseTagSelectButton_Clicked;
            closeButton.Style = GetResource<Xamarin.Forms.Style>("MockToolbarButtonLarge");
            navigationGrid.Children.Add(closeButton);

            var titleLabel = new CustomLabelFixedFont
            {
                Text = Translate("Tags"),
                TextColor = GetResource<Xamarin.Forms.Color>("OnPrimaryColor"),
                Style = GetResource<Xamarin.Forms.Style>("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            navigationGrid.Children.Add(titleLabel);

            var addButton = new CustomButtonFixedFont { Text = Translate("Add", true) };
            Grid.SetColumn(addButton, 2);
            addButton.Clicked += AddTagButton_Clicked;
            addButton.Style = GetResource<Xamarin.Forms.Style>("MockToolbarButtonSmall");
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelectForAdd");
            navigationGrid.Children.Add(addButton);

            var startSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = GetResource<string>("FontAwesomeLight")
            };
            Grid.SetColumn(startSearchButton, 3);
            startSearchButton.Clicked += StartSearchButton_Clicked;
            startSearchButton.Style = GetResource<Xamarin.Forms.Style>("MockToolbarButtonMedium");
            navigationGrid.Children.Add(startSearchButton);

            mainGrid.Children.Add(navigationGrid);

            // Search bar
            searchFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = true
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetBinding(VisualElement.IsVisibleProperty, "IsSearch");
            searchFrame.BackgroundColor = Xamarin.Forms.Color.FromHex("#FAFAFA");

            var searchGrid = new Grid { ColumnSpacing = 1 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GetResource<GridLength>("CustomNavigationHeight") });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var endSearchButton = new CustomButtonFixedFont
            {
                Text = PlatformValue("\uF060", "\uF053"),
                FontFamily = GetResource<string>("FontAwesomeLight")
            };
            Grid.SetColumn(endSearchButton, 0);
            endSearchButton.Clicked += EndSearchButton_Clicked;
            endSearchButton.Style = PlatformValue(
                GetResource<Xamarin.Forms.Style>("SearchToolbarButton"),
                GetResource<Xamarin.Forms.Style>("SearchToolbarButtonLarge"));
            searchGrid.Children.Add(endSearchButton);

            searchEntry = new CustomEntry();
            Grid.SetColumn(searchEntry, 1);
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchEntry.Placeholder = Translate("Search");
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = GetResource<string>("FontAwesomeLight")
            };
            Grid.SetColumn(clearSearchButton, 2);
            clearSearchButton.Clicked += ClearSearchButton_Clicked;
            clearSearchButton.Style = GetResource<Xamarin.Forms.Style>("SearchToolbarButton");
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleClearSearch");
            searchGrid.Children.Add(clearSearchButton);

            searchFrame.Content = searchGrid;
            mainGrid.Children.Add(searchFrame);

            // Tag list
            tagsCollectionView = new CollectionView();
            Grid.SetRow(tagsCollectionView, 1);
            tagsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Tags");
            tagsCollectionView.SetBinding(SelectableItemsView.SelectedItemsProperty, "SelectedTags");
            tagsCollectionView.SelectionMode = Xamarin.Forms.SelectionMode.Multiple;
            tagsCollectionView.ItemTemplate = new DataTemplate(LoadTagTemplate);

            var emptyViewGrid = new Grid { Padding = GetResource<Thickness>("DefaultLayoutMargin") };
            emptyViewGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Tags", converter: new ListIsNullOrEmptyConverter()));
            emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var noTagsLabel = new Label
            {
                Text = Translate("NoTagsInDb"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            emptyViewGrid.Children.Add(noTagsLabel);
            tagsCollectionView.EmptyView = emptyViewGrid;

            mainGrid.Children.Add(tagsCollectionView);

            // Select button
            var selectButton = new Xamarin.Forms.Button();
            Grid.SetRow(selectButton, 2);
            selectButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelectButtonVisible");
            selectButton.Text = Translate("Select");
            selectButton.BackgroundColor = GetResource<Xamarin.Forms.Color>("PrimaryColor");
            selectButton.TextColor = GetResource<Xamarin.Forms.Color>("OnPrimaryColor");
            selectButton.Clicked += SelectButton_Clicked;
            mainGrid.Children.Add(selectButton);

            Content = mainGrid;
        }

        private static T GetResource<T>(string key)
        {
            var value = Application.Current.Resources[key];
            // OnPlatform<T> and OnIdiom<T> convert implicitly to T, so returning them yields the
            // current platform's or idiom's value; anything else is cast directly.
            if (value is OnPlatform<T> platformValue)
                return platformValue;
            if (value is OnIdiom<T> idiomValue)
                return idiomValue;
            return (T)value;
        }

        private static T PlatformValue<T>(T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                // Other platforms get default(T), such as null for a glyph string or a style.
                default:
                    return default(T);
            }
        }

        private static string Translate(string text, bool isUpper = false)
        {
            return (string)new TranslateExtension { Text = text, IsUpper = isUpper }.ProvideValue(null);
        }
    }
}
