/*
 * Builds the category picker page in code: a header row where the search frame, shown while
 * IsSearch is true, overlaps the navigation bar in the same grid row, a multi-select list bound to
 * Categories and SelectedCategories, and a bottom Select button. Styles, colors and sizes come
 * from FromResources, and visible text comes from Translate.
 */
using System.Collections.Generic;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class CategorySelectPage : ContentPage
    {
        private CategorySelectPage CategorySelect;
        private Grid mainGrid;
        private Grid navigationGrid;
        private Frame searchFrame;
        private CustomEntry searchEntry;
        private CollectionView categoriesCollectionView;

        public CategorySelectPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            CategorySelect = this;
            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#EEEEEE") });
            commonStates.States.Add(selectedState);
            var effectsViewStyle = new Style(typeof(SfEffectsView));
            effectsViewStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { commonStates }
            });
            Resources.Add(effectsViewStyle);

            mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = FromResources<GridLength>("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            navigationGrid = new Grid { BackgroundColor = FromResources<Color>("PrimaryColor") };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var closeButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = FromResources<string>("FontAwesomeLight"),
                Style = FromResources<Style>("MockToolbarButtonLarge")
            };
            Grid.SetColumn(closeButton, 0);
            closeButton.Clicked += CloseCategorySelectButton_Clicked;
            navigationGrid.Children.Add(closeButton);

            var titleLabel = new CustomLabelFixedFont
            {
                Text = Translate("Categories"),
                TextColor = FromResources<Color>("OnPrimaryColor"),
                Style = FromResources<Style>("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            navigationGrid.Children.Add(titleLabel);

            var addButton = new CustomButtonFixedFont
            {
                Text = Translate("Add", true),
                Style = FromResources<Style>("MockToolbarButtonSmall")
            };
            Grid.SetColumn(addButton, 2);
            addButton.Clicked += AddCategoryButton_Clicked;
            addButton.SetBinding(IsVisibleProperty, "IsSelectForAdd");
            navigationGrid.Children.Add(addButton);

            var startSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = FromResources<string>("FontAwesomeLight"),
                Style = FromResources<Style>("MockToolbarButtonMedium")
            };
            Grid.SetColumn(startSearchButton, 3);
            startSearchButton.Clicked += StartSearchButton_Clicked;
            navigationGrid.Children.Add(startSearchButton);

            mainGrid.Children.Add(navigationGrid);

            searchFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = true,
                BackgroundColor = Color.FromHex("#FAFAFA")
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetBinding(IsVisibleProperty, "IsSearch");

            var searchGrid = new Grid { ColumnSpacing = 1 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = FromResources<GridLength>("CustomNavigationHeight") });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var endSearchButton = new CustomButtonFixedFont
            {
                Text = ForPlatform("\uF060", "\uF053"),
                FontFamily = FromResources<string>("FontAwesomeLight"),
                Style = ForPlatform(FromResources<Style>("SearchToolbarButton"), FromResources<Style>("SearchToolbarButtonLarge"))
            };
            Grid.SetColumn(endSearchButton, 0);
            endSearchButton.Clicked += EndSearchButton_Clicked;
            searchGrid.Children.Add(endSearchButton);

            searchEntry = new CustomEntry { Placeholder = Translate("Search") };
            Grid.SetColumn(searchEntry, 1);
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = FromResources<string>("FontAwesomeLight"),
                Style = FromResources<Style>("SearchToolbarButton")
            };
            Grid.SetColumn(clearSearchButton, 2);
            clearSearchButton.Clicked += ClearSearchButton_Clicked;
            clearSearchButton.SetBinding(IsVisibleProperty, "IsVisibleClearSearch");
            searchGrid.Children.Add(clearSearchButton);

            searchFrame.Content = searchGrid;
            mainGrid.Children.Add(searchFrame);

            categoriesCollectionView = new CollectionView { SelectionMode = SelectionMode.Multiple };
            Grid.SetRow(categoriesCollectionView, 1);
            categoriesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Categories");
            categoriesCollectionView.SetBinding(SelectableItemsView.SelectedItemsProperty, "SelectedCategories");

            var categoryTemplateLoader = new CategoryItemTemplateLoader { root = this };
            var categoryTemplate = new DataTemplate(categoryTemplateLoader.LoadDataTemplate);
            categoryTemplateLoader.parentValues = new object[] { categoryTemplate, categoriesCollectionView, mainGrid, this };
            categoriesCollectionView.ItemTemplate = categoryTemplate;

            var emptyGrid = new Grid { Padding = FromResources<Thickness>("DefaultLayoutMargin") };
            emptyGrid.SetBinding(IsVisibleProperty, new Binding("Categories", converter: new ListIsNullOrEmptyConverter()));
            emptyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var noCategoriesLabel = new Label
            {
                Text = Translate("NoCategoriesInDb"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            emptyGrid.Children.Add(noCategoriesLabel);
            categoriesCollectionView.EmptyView = emptyGrid;
            mainGrid.Children.Add(categoriesCollectionView);

            var selectButton = new Button
            {
                Text = Translate("Select"),
                BackgroundColor = FromResources<Color>("PrimaryColor"),
                TextColor = FromResources<Color>("OnPrimaryColor")
            };
            Grid.SetRow(selectButton, 2);
            selectButton.SetBinding(IsVisibleProperty, "IsSelectButtonVisible");
            selectButton.Clicked += SelectButton_Clicked;
            mainGrid.Children.Add(selectButton);

            Content = mainGrid;
        }

        private T FromResources<T>(string key)
        {
            // Page resources are checked before application resources, so a key defined on the
            // page wins over an application-wide one.
            if (Resources.TryGetValue(key, out var value)
                || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
            {
                return (T)value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private static string Translate(string text, bool isUpper = false)
        {
            var extension = new TranslateExtension { Text = text, IsUpper = isUpper };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        /// <summary>
        /// Platforms other than Android and iOS get default(T), which is null for the strings and
        /// styles passed here.
        /// </summary>
        private static T ForPlatform<T>(T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    return default(T);
            }
        }
    }
}
