/*
 * Builds the page's controls in code: a navigation bar, a scrolling form whose optional inputs
 * start hidden, and previous/next buttons, with text looked up through TranslateText.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;

namespace MobileInventory.Views
{
    public partial class ConfigurationExcelDetailsPage : ContentPage
    {
        private void InitializeComponent()
        {
            var delimiters = new SfRadioGroupKey();

            Shell.SetNavBarIsVisible(this, false);
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            Resources.Add("delimiters", delimiters);

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsViewLocked",
                converter: (IValueConverter)Application.Current.Resources["BoolToOpositeBoolConverter"]));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)Application.Current.Resources["CustomNavigationHeight"] });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Navigation bar
            var navigationGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var cancelButton = new CustomButtonFixedFont
            {
                Text = "\uf00d",
                FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                Style = (Style)Application.Current.Resources["MockToolbarButtonLarge"]
            };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.Clicked += CancelButton_Clicked;
            navigationGrid.Children.Add(cancelButton);

            titleText = new CustomLabelFixedFont
            {
                TextColor = (Color)Application.Current.Resources["OnPrimaryColor"],
                Style = (Style)Application.Current.Resources["ViewTitleLabel"]
            };
            Grid.SetColumn(titleText, 1);
            navigationGrid.Children.Add(titleText);
            mainGrid.Children.Add(navigationGrid);

            // Content
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);
            var contentLayout = new StackLayout
            {
                Padding = (Thickness)Application.Current.Resources["DefaultLayoutMargin"],
                Spacing = (double)Application.Current.Resources["DefaultControlSpacing"]
            };

            var tipFrame = new Frame { CornerRadius = 16 };
            var tipGrid = new Grid();
            tipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            tipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tipGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var tipIcon = new Label
            {
                Text = "\uf05a",
                FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                FontSize = 40,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(tipIcon, 0);
            tipGrid.Children.Add(tipIcon);

            tipLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            Grid.SetColumn(tipLabel, 1);
            tipGrid.Children.Add(tipLabel);
            tipFrame.Content = tipGrid;
            contentLayout.Children.Add(tipFrame);

            uploadButton = new SfButton
            {
                Text = TranslateText("Browse", true),
                Style = (Style)Application.Current.Resources["PrimaryButton"]
            };
            uploadButton.Clicked += UploadButton_Clicked;
            contentLayout.Children.Add(uploadButton);

            var loadedFile = new StackLayout
            {
                Spacing = (double)Application.Current.Resources["SmallControlSpacing"]
            };
            loadedFileLabel = new Label { Text = TranslateText("SelectedFile"), IsVisible = false };
            loadedFile.Children.Add(loadedFileLabel);
            loadedFilePath = new Label { IsVisible = false, FontAttributes = FontAttributes.Bold };
            loadedFile.Children.Add(loadedFilePath);
            contentLayout.Children.Add(loadedFile);

            //Headers switch
            headersSwitchGrid = new Grid();
            headersSwitchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headersSwitchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var headersTapGestureRecognizer = new TapGestureRecognizer();
            headersTapGestureRecognizer.Tapped += HeadersTapGestureRecognizer_Tapped;
            headersSwitchGrid.GestureRecognizers.Add(headersTapGestureRecognizer);

            var headersSwitchLabel = new Label
            {
                Text = TranslateText("FirstRowContainsHeaders"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(headersSwitchLabel, 0);
            headersSwitchGrid.Children.Add(headersSwitchLabel);

            headersSwitch = new Switch { IsToggled = true };
            Grid.SetColumn(headersSwitch, 1);
            headersSwitchGrid.Children.Add(headersSwitch);
            contentLayout.Children.Add(headersSwitchGrid);

            //Separator entry
            separatorEntry = new Xamarin.Forms.Entry();
            separatorEntryLayout = new SfTextInputLayout
            {
                Hint = TranslateText("Separator"),
                HelperText = TranslateText("Required"),
                ShowHelperText = true,
                IsVisible = false,
                InputView = separatorEntry
            };
            contentLayout.Children.Add(separatorEntryLayout);

            //Record delimiter
            recordDelimiterTitle = new Label
            {
                Text = TranslateText("RecordDelimiter"),
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(0, 16, 0, 0),
                IsVisible = false
            };
            contentLayout.Children.Add(recordDelimiterTitle);

            recordDelimiterLayout = new StackLayout { Spacing = 0, IsVisible = false };

            var recordDelimiterCRLFLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            recordDelimiterCRLF = new SfRadioButton
            {
                Text = "CR_LF",
                GroupKey = delimiters,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfRadioButton))
            };
            recordDelimiterCRLFLayout.Children.Add(recordDelimiterCRLF);
            recordDelimiterLayout.Children.Add(recordDelimiterCRLFLayout);

            var recordDelimiterLFLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            recordDelimiterLF = new SfRadioButton
            {
                Text = "LF",
                GroupKey = delimiters,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfRadioButton))
            };
            recordDelimiterLFLayout.Children.Add(recordDelimiterLF);
            recordDelimiterLayout.Children.Add(recordDelimiterLFLayout);
            contentLayout.Children.Add(recordDelimiterLayout);

            // Image width
            imageWidthEntry = new Xamarin.Forms.Entry();
            imageWidthEntryLayout = new SfTextInputLayout
            {
                Hint = TranslateText("ImageWidth"),
                IsVisible = false,
                InputView = imageWidthEntry
            };
            contentLayout.Children.Add(imageWidthEntryLayout);

            // Image height
            imageHeightEntry = new Xamarin.Forms.Entry();
            imageHeightEntryLayout = new SfTextInputLayout
            {
                Hint = TranslateText("ImageHeight"),
                IsVisible = false,
                InputView = imageHeightEntry
            };
            contentLayout.Children.Add(imageHeightEntryLayout);

            scrollView.Content = contentLayout;
            mainGrid.Children.Add(scrollView);

            var optionSeparatorBoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["OptionSeparatorBoxView"]
            };
            Grid.SetRow(optionSeparatorBoxView, 2);
            mainGrid.Children.Add(optionSeparatorBoxView);

            // Previous / next buttons
            var nextGrid = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White };
            Grid.SetRow(nextGrid, 3);
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var previousPage = new SfButton
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black
            };
            Grid.SetColumn(previousPage, 0);
            previousPage.Clicked += PreviousSfButton_Clicked;

            var previousPageGrid = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
            previousPageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            previousPageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var previousIcon = new Label
            {
                Text = "\uf053",
                FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(previousIcon, 0);
            previousPageGrid.Children.Add(previousIcon);
            var previousLabel = new Label
            {
                Text = TranslateText("Previous", true),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(previousLabel, 1);
            previousPageGrid.Children.Add(previousLabel);
            previousPage.Content = previousPageGrid;
            nextGrid.Children.Add(previousPage);

            var nextPage = new SfButton
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black
            };
            Grid.SetColumn(nextPage, 1);
            nextPage.Clicked += NextSfButton_Clicked;

            var nextPageGrid = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
            nextPageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nextPageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var nextLabel = new Label
            {
                Text = TranslateText("Next", true),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nextLabel, 0);
            nextPageGrid.Children.Add(nextLabel);
            var nextIcon = new Label
            {
                Text = "\uf054",
                FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nextIcon, 1);
            nextPageGrid.Children.Add(nextIcon);
            nextPage.Content = nextPageGrid;
            nextGrid.Children.Add(nextPage);
            mainGrid.Children.Add(nextGrid);

            var bottomSeparatorBoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["OptionSeparatorBoxView"]
            };
            Grid.SetRow(bottomSeparatorBoxView, 4);
            mainGrid.Children.Add(bottomSeparatorBoxView);

            Content = mainGrid;
        }

        private static string TranslateText(string text, bool isUpper = false)
        {
            var extension = new TranslateExtension { Text = text, IsUpper = isUpper };
            // Calls ProvideValue directly with a null service provider, so the markup extension is
            // used outside XAML.
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
