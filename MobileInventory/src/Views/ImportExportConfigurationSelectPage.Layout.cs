/*
 * Builds the configuration list page in code: a navigation bar with a search bar overlaid in the
 * same row, a bound list with an empty view, and a floating add button.
 */
using MobileInventory.Helpers;
using MobileInventory.Helpers.Controls;
using MobileInventory.Models;
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ImportExportConfigurationSelectPage : ContentPage
    {
        #region Private & Public Fields

        #endregion
        #region Constructor
        #endregion

        /// <summary>
        /// Resources are looked up on the page first, then on the application; platforms other than
        /// Android and iOS get default values.
        /// </summary>
        private void InitializeComponent()
        {
            object FindResource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            T OnPlatform<T>(T android, T iOS)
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

            string Translate(string text, bool isUpper = false)
            {
                return (string)new TranslateExtension { Text = text, IsUpper = isUpper }.ProvideValue(null);
            }

            IEConfSelect = this;
            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Main grid: navigation bar and the configuration list
            mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Navigation bar
            navigationGrid = new Grid
            {
                BackgroundColor = (Color)FindResource("PrimaryColor"),
                ColumnSpacing = 0
            };
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            Grid.SetRow(navigationGrid, 0);

            var backButton = new CustomButtonFixedFont
            {
                Text = OnPlatform("\uF060", "\uF053"),
                FontFamily = (string)FindResource("FontAwesomeRegular")
            };
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = OnPlatform(
                (Style)FindResource("MockToolbarButtonMedium"),
                (Style)FindResource("MockToolbarButtonLarge"));
            backButton.BackgroundColor = Color.Transparent;
            Grid.SetColumn(backButton, 0);
            navigationGrid.Children.Add(backButton);

            var titleLabel = new CustomLabelFixedFont
            {
                Text = Translate("Configurations"),
                TextColor = (Color)FindResource("OnPrimaryColor"),
                Style = (Style)FindResource("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            navigationGrid.Children.Add(titleLabel);

            var startSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = (string)FindResource("FontAwesomeLight")
            };
            startSearchButton.Clicked += StartSearchButton_Clicked;
            startSearchButton.Style = (Style)FindResource("MockToolbarButtonMedium");
            startSearchButton.SetBinding(IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: (IValueConverter)FindResource("BoolToOpositeBoolConverter")));
            Grid.SetColumn(startSearchButton, 2);
            navigationGrid.Children.Add(startSearchButton);

            mainGrid.Children.Add(navigationGrid);

            // Search bar
            searchFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = true
            };
            Grid.SetRow(searchFrame, 0);
            searchFrame.SetBinding(IsVisibleProperty, new Binding("IsSearch"));
            searchFrame.BackgroundColor = Color.FromRgb(250, 250, 250);

            var searchGrid = new Grid { ColumnSpacing = 1 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("CustomNavigationHeight") });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var endSearchButton = new CustomButtonFixedFont
            {
                Text = OnPlatform("\uF060", "\uF053"),
                FontFamily = (string)FindResource("FontAwesomeLight")
            };
            endSearchButton.Clicked += EndSearchButton_Clicked;
            endSearchButton.Style = OnPlatform(
                (Style)FindResource("SearchToolbarButton"),
                (Style)FindResource("SearchToolbarButtonLarge"));
            Grid.SetColumn(endSearchButton, 0);
            searchGrid.Children.Add(endSearchButton);

            searchEntry = new CustomEntry();
            Grid.SetColumn(searchEntry, 1);
            searchEntry.SetBinding(Entry.TextProperty, new Binding("SearchText"));
            searchEntry.Placeholder = Translate("Search");
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = (string)FindResource("FontAwesomeLight")
            };
            clearSearchButton.Clicked += ClearSearchButton_Clicked;
            clearSearchButton.Style = (Style)FindResource("SearchToolbarButton");
            clearSearchButton.SetBinding(IsVisibleProperty, new Binding("IsVisibleClearSearch"));
            Grid.SetColumn(clearSearchButton, 2);
            searchGrid.Children.Add(clearSearchButton);

            searchFrame.Content = searchGrid;
            mainGrid.Children.Add(searchFrame);

            // Configuration list
            importExportConfigurationsCollectionView = new CollectionView();
            Grid.SetRow(importExportConfigurationsCollectionView, 1);
            importExportConfigurationsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Configurations"));
            importExportConfigurationsCollectionView.SelectionMode = SelectionMode.None;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ConfigurationItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, importExportConfigurationsCollectionView, mainGrid, rootLayout, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            importExportConfigurationsCollectionView.ItemTemplate = itemTemplate;

            importExportConfigurationsCollectionView.Footer = new StackLayout { HeightRequest = 75 };

            // Empty view
            var emptyViewGrid = new Grid();
            emptyViewGrid.SetBinding(IsVisibleProperty,
                new Binding("Configurations", converter: new ListIsNullOrEmptyConverter()));
            emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var emptyViewStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = (double)FindResource("DefaultControlSpacing"),
                Padding = (Thickness)FindResource("EmptyViewPadding")
            };
            Grid.SetRow(emptyViewStack, 0);

            emptyViewStack.Children.Add(new Label
            {
                Text = "\uF328",
                Style = (Style)FindResource("EmptyViewIcon")
            });

            emptyViewStack.Children.Add(new Label
            {
                Text = Translate("NothingInConfigurations"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });

            var emptyViewAddConfigurationSfButton = new SfButton
            {
                Text = Translate("AddNewConfiguration", true),
                Style = (Style)FindResource("EmptyViewButton")
            };
            emptyViewAddConfigurationSfButton.Clicked += EmptyViewAddConfigurationSfButton_Clicked;
            emptyViewStack.Children.Add(emptyViewAddConfigurationSfButton);

            emptyViewGrid.Children.Add(emptyViewStack);
            importExportConfigurationsCollectionView.EmptyView = emptyViewGrid;

            mainGrid.Children.Add(importExportConfigurationsCollectionView);
            rootLayout.Children.Add(mainGrid);

            // Floating add button
            addImportExportConfigurationFab = new FloatingActionButton();
            addImportExportConfigurationFab.BackgroundColor = (Color)FindResource("PrimaryColor");
            addImportExportConfigurationFab.SetBinding(IsVisibleProperty,
                new Binding("IsCollectionEmpty", converter: (IValueConverter)FindResource("BoolToOpositeBoolConverter")));
            AbsoluteLayout.SetLayoutFlags(addImportExportConfigurationFab, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addImportExportConfigurationFab,
                new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            addImportExportConfigurationFab.SetValue(FloatingActionButton.ImageSourceProperty, ImageSource.FromFile("ic_action_add.png"));
            addImportExportConfigurationFab.SetBinding(FloatingActionButton.CommandProperty, new Binding("AddImportExportConfigurationCommand"));
            addImportExportConfigurationFab.Margin = new Thickness(16);
            rootLayout.Children.Add(addImportExportConfigurationFab);

            Content = rootLayout;
        }
    }
}
