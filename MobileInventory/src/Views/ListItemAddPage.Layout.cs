/*
 * Builds the page's view tree in code: a header with cancel, title and save, a search panel shown
 * only when NotEdit is true, a scrollable quantity field, and a floating camera button. Controls
 * bind by name to the binding context's properties and commands. The event handlers wired here use
 * the controls kept in fields.
 */
using MobileInventory.Helpers.Controls;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ListItemAddPage : ContentPage
    {
        private ListItemAddPage ListItemAdd;
        private Frame entryFrame;
        private CustomKeyboardlessEntry searchEntry;
        private CustomButtonFixedFont keyboardScannerToggleButton;
        private CollectionView itemsFromDbCollectionView;
        private StackLayout fieldsStackLayout;
        private CustomNumericEntry quantityEntry;

        public ListItemAddPage()
        {
            InitializeComponent();

        }

        private static T StaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key, bool isUpper = false)
        {
            // Calls the translate markup extension directly, with no service provider, to get a
            // localized string.
            IMarkupExtension translation = new TranslateExtension { Text = key, IsUpper = isUpper };
            return (string)translation.ProvideValue(null);
        }

        private void InitializeComponent()
        {
            ListItemAdd = this;

            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            BackgroundColor = Device.RuntimePlatform == Device.iOS
                ? StaticResource<Color>("DarkerBackgroundColor")
                : Color.Default;

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#EEEEEE") });
            commonStates.States.Add(selectedState);
            var visualStateGroups = new VisualStateGroupList();
            visualStateGroups.Add(commonStates);
            var effectsViewStyle = new Style(typeof(SfEffectsView));
            effectsViewStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = visualStateGroups });
            Resources.Add(effectsViewStyle);

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = StaticResource<GridLength>("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid { BackgroundColor = StaticResource<Color>("PrimaryColor") };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var cancelButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = StaticResource<string>("FontAwesomeLight"),
                Style = StaticResource<Style>("MockToolbarButtonLarge")
            };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetBinding(Button.CommandProperty, "CancelAddNewItemCommand");
            headerGrid.Children.Add(cancelButton);

            var titleLabel = new CustomLabelFixedFont
            {
                TextColor = StaticResource<Color>("OnPrimaryColor"),
                Style = StaticResource<Style>("ViewTitleLabel")
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, "TitleText");
            headerGrid.Children.Add(titleLabel);

            var saveButton = new CustomButtonFixedFont
            {
                Style = StaticResource<Style>("MockToolbarButtonSmall")
            };
            Grid.SetColumn(saveButton, 2);
            saveButton.SetBinding(Button.TextProperty, "MainButtonText");
            saveButton.SetBinding(Button.CommandProperty, "SaveNewItemCommand");
            headerGrid.Children.Add(saveButton);

            mainGrid.Children.Add(headerGrid);

            // Search panel
            var searchPanel = new StackLayout
            {
                BackgroundColor = StaticResource<Color>("PrimaryColor"),
                Padding = new Thickness(8, 0, 8, 8)
            };
            Grid.SetRow(searchPanel, 1);
            searchPanel.SetBinding(VisualElement.IsVisibleProperty, "NotEdit");

            entryFrame = new Frame
            {
                Padding = new Thickness(8),
                BorderColor = Color.White
            };

            var entryFrameContent = new StackLayout { Spacing = 0 };

            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            searchEntry = new CustomKeyboardlessEntry
            {
                FontSize = StaticResource<double>("BatchSearchFontSize"),
                Placeholder = Translate("BatchSearchItem"),
                ReturnType = ReturnType.Done
            };
            Grid.SetColumn(searchEntry, 0);
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchEntry.SetBinding(Entry.ReturnCommandProperty, "SelectItemFromDbOnReturnCommand");
            searchEntry.SetValue(CustomKeyboardlessEntry.ShowVirtualKeyboardOnFocusProperty, false);
            searchEntry.TextChanged += searchEntry_TextChanged;
            searchEntry.Focused += searchEntry_Focused;
            searchEntry.Unfocused += searchEntry_Unfocused;
            searchGrid.Children.Add(searchEntry);

            var loadingIndicator = new ActivityIndicator
            {
                Color = StaticResource<Color>("PlaceholderColor")
            };
            Grid.SetColumn(loadingIndicator, 1);
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "AreItemsFromDbLoading");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "AreItemsFromDbLoading");
            searchGrid.Children.Add(loadingIndicator);

            keyboardScannerToggleButton = new CustomButtonFixedFont
            {
                Text = "\uF02A",
                FontFamily = StaticResource<string>("FontAwesomeLight"),
                Style = StaticResource<Style>("BatchSearchToolbarButton"),
                Padding = new Thickness(2, 0)
            };
            Grid.SetColumn(keyboardScannerToggleButton, 2);
            keyboardScannerToggleButton.Clicked += keyboardScannerToggleButton_Clicked;
            keyboardScannerToggleButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleOtherBatchSearch");
            searchGrid.Children.Add(keyboardScannerToggleButton);

            var cameraBatchSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF030",
                Style = StaticResource<Style>("BatchSearchToolbarButton")
            };
            Grid.SetColumn(cameraBatchSearchButton, 3);
            cameraBatchSearchButton.SetDynamicResource(Button.FontFamilyProperty, "FontAwesomeLight");
            cameraBatchSearchButton.Clicked += CameraBatchSearchButton_Clicked;
            cameraBatchSearchButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleOtherBatchSearch");
            searchGrid.Children.Add(cameraBatchSearchButton);

            var clearBatchSearchButton = new CustomButtonFixedFont
            {
                Text = "\uF00D",
                FontFamily = StaticResource<string>("FontAwesomeLight"),
                Style = StaticResource<Style>("BatchSearchToolbarButton")
            };
            Grid.SetColumn(clearBatchSearchButton, 4);
            clearBatchSearchButton.Clicked += ClearBatchSearchButton_Clicked;
            clearBatchSearchButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleClearBatchSearch");
            searchGrid.Children.Add(clearBatchSearchButton);

            var searchInNewPageButton = new CustomButtonFixedFont
            {
                Text = "\uF002",
                FontFamily = StaticResource<string>("FontAwesomeLight"),
                Style = StaticResource<Style>("BatchSearchToolbarButton")
            };
            Grid.SetColumn(searchInNewPageButton, 4);
            searchInNewPageButton.Clicked += SearchInNewPageButton_Clicked;
            searchInNewPageButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleOtherBatchSearch");
            searchGrid.Children.Add(searchInNewPageButton);

            entryFrameContent.Children.Add(searchGrid);

            itemsFromDbCollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                EmptyView = Translate("SearchEmptyItem")
            };
            itemsFromDbCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ItemsFromDb");
            itemsFromDbCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItemFromDb");
            itemsFromDbCollectionView.SetBinding(VisualElement.IsVisibleProperty, "IsBatchSearchActive");
            itemsFromDbCollectionView.ItemTemplate = new DataTemplate(CreateItemFromDbTemplate);
            entryFrameContent.Children.Add(itemsFromDbCollectionView);

            entryFrame.Content = entryFrameContent;
            searchPanel.Children.Add(entryFrame);
            mainGrid.Children.Add(searchPanel);

            // Fields
            var fieldsScrollView = new ScrollView();
            Grid.SetRow(fieldsScrollView, 2);

            var fieldsContainer = new StackLayout
            {
                Spacing = StaticResource<double>("DefaultControlSpacing"),
                Padding = StaticResource<Thickness>("DefaultLayoutMargin")
            };

            fieldsStackLayout = new StackLayout
            {
                Spacing = StaticResource<double>("DefaultControlSpacing")
            };

            var quantityInputLayout = new SfTextInputLayout
            {
                Hint = Translate("Quantity"),
                ErrorText = Translate("Required"),
                TrailingViewPosition = ViewPosition.Inside
            };
            quantityInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "IsQuantityEntryEmpty");

            var quantityCalculatorButton = new Button
            {
                Text = "\uF1EC",
                FontFamily = StaticResource<string>("FontAwesomeLight"),
                HeightRequest = 42,
                WidthRequest = 42,
                CornerRadius = 50,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#3A3A3A"),
                FontSize = 20
            };
            quantityCalculatorButton.Clicked += QuantityCalculatorButton_Clicked;
            quantityInputLayout.TrailingView = quantityCalculatorButton;

            quantityEntry = new CustomNumericEntry
            {
                Keyboard = Keyboard.Numeric
            };
            quantityEntry.SetBinding(Entry.TextProperty, "Quantity");
            quantityEntry.SetValue(MyEntry.ListIndexProperty, -1);
            quantityEntry.SetBinding(Entry.ReturnTypeProperty, "QuantityReturnType");
            quantityEntry.SetBinding(Entry.ReturnCommandProperty, "QuantityReturnCommand");
            quantityInputLayout.InputView = quantityEntry;

            fieldsStackLayout.Children.Add(quantityInputLayout);
            fieldsContainer.Children.Add(fieldsStackLayout);

            var addCustomFieldButton = new Button
            {
                Text = Translate("AddCustomField", true),
                BackgroundColor = StaticResource<Color>("OnPrimaryColor"),
                TextColor = StaticResource<Color>("PrimaryColor"),
                Margin = new Thickness(0, 8)
            };
            addCustomFieldButton.SetBinding(Button.CommandProperty, "AddCustomFieldCommand");
            fieldsContainer.Children.Add(addCustomFieldButton);

            fieldsScrollView.Content = fieldsContainer;
            mainGrid.Children.Add(fieldsScrollView);

            rootLayout.Children.Add(mainGrid);

            // Camera search button
            var cameraFab = new FloatingActionButton
            {
                BackgroundColor = StaticResource<Color>("PrimaryColor"),
                Margin = new Thickness(16)
            };
            cameraFab.SetBinding(VisualElement.IsVisibleProperty, "IsCameraFabVisible");
            AbsoluteLayout.SetLayoutFlags(cameraFab, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(cameraFab, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            cameraFab.SetValue(FloatingActionButton.ImageSourceProperty, ImageSource.FromFile("ic_camera_FFFFFF.png"));
            cameraFab.SetBinding(FloatingActionButton.CommandProperty, "CameraSearchCommand");
            rootLayout.Children.Add(cameraFab);

            Content = rootLayout;
        }
    }
}
