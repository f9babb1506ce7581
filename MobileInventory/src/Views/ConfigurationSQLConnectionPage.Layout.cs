/*
 * Builds in code a form for SQL connection settings: one choice between separate server, database,
 * username and password fields or a custom connection string, plus test, cancel, previous and next
 * buttons. Controls bind by name to the binding context's properties and commands.
 */
namespace MobileInventory.Views;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;
using Telerik.XamarinForms.DataControls.ListView;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;

public partial class ConfigurationSQLConnectionPage : ContentPage
{
    private Entry serverEntry;
    private Entry databaseEntry;
    private Entry usernameEntry;
    private Entry passwordEntry;

    public ConfigurationSQLConnectionPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
        Resources.Add("options", new SfRadioGroupKey());

        var rootGrid = new Grid { RowSpacing = 0 };
        rootGrid.SetBinding(IsEnabledProperty, new Binding("IsViewLocked", converter: GetResource<IValueConverter>("BoolToOpositeBoolConverter")));
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GetResource<GridLength>("CustomNavigationHeight") });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // header
        var headerGrid = new Grid { BackgroundColor = GetResource<Color>("PrimaryColor") };
        Grid.SetRow(headerGrid, 0);
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var cancelButton = new CustomButtonFixedFont
        {
            Text = "\uF00D",
            FontFamily = GetResource<string>("FontAwesomeLight")
        };
        cancelButton.Clicked += CancelButton_Clicked;
        cancelButton.Style = GetResource<Style>("MockToolbarButtonLarge");
        Grid.SetColumn(cancelButton, 0);
        headerGrid.Children.Add(cancelButton);

        var titleLabel = new CustomLabelFixedFont
        {
            Text = Translate("ConnectionProperties"),
            TextColor = GetResource<Color>("OnPrimaryColor"),
            Style = GetResource<Style>("ViewTitleLabel")
        };
        Grid.SetColumn(titleLabel, 1);
        headerGrid.Children.Add(titleLabel);
        rootGrid.Children.Add(headerGrid);

        // connection options
        var formLayout = new StackLayout
        {
            Spacing = GetResource<double>("DefaultControlSpacing"),
            Padding = GetResource<Thickness>("DefaultLayoutMargin")
        };

        var optionsLayout = new StackLayout { Spacing = 0 };

        var predefinedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        predefinedLayout.SetBinding(IsVisibleProperty, "IsQueryVisible");
        var predefinedRadioButton = new SfRadioButton
        {
            Text = Translate("PredefinedFields"),
            GroupKey = GetResource<SfRadioGroupKey>("options")
        };
        predefinedRadioButton.SetBinding(SfRadioButton.IsCheckedProperty, "IsPredefinedSelected");
        predefinedRadioButton.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfRadioButton));
        predefinedLayout.Children.Add(predefinedRadioButton);
        optionsLayout.Children.Add(predefinedLayout);

        var customLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        customLayout.SetBinding(IsVisibleProperty, "IsTableVisible");
        var customRadioButton = new SfRadioButton
        {
            Text = Translate("CustomConnectionString"),
            GroupKey = GetResource<SfRadioGroupKey>("options")
        };
        customRadioButton.SetBinding(SfRadioButton.IsCheckedProperty, "IsCustomSelected");
        customRadioButton.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfRadioButton));
        customLayout.Children.Add(customRadioButton);
        optionsLayout.Children.Add(customLayout);
        formLayout.Children.Add(optionsLayout);

        // connection fields
        var fieldsGrid = new Grid();

        var predefinedFieldsLayout = new StackLayout { Spacing = GetResource<double>("DefaultControlSpacing") };
        predefinedFieldsLayout.SetBinding(IsVisibleProperty, "IsPredefinedSelected");

        serverEntry = new Entry { ReturnType = ReturnType.Next, Keyboard = Keyboard.Default };
        serverEntry.SetBinding(Entry.TextProperty, "Server");
        predefinedFieldsLayout.Children.Add(CreateTextInputLayout("ServerNameAddress", "IsServerEntryEmpty", serverEntry));

        databaseEntry = new Entry { ReturnType = ReturnType.Next, Keyboard = Keyboard.Default };
        databaseEntry.SetBinding(Entry.TextProperty, "Database");
        predefinedFieldsLayout.Children.Add(CreateTextInputLayout("Database", "IsDatabaseEntryEmpty", databaseEntry));

        usernameEntry = new Entry { ReturnType = ReturnType.Next, Keyboard = Keyboard.Default };
        usernameEntry.SetBinding(Entry.TextProperty, "Username");
        predefinedFieldsLayout.Children.Add(CreateTextInputLayout("Username", "IsUsernameEntryEmpty", usernameEntry));

        passwordEntry = new Entry
        {
            Keyboard = Keyboard.Default,
            IsPassword = true,
            ReturnType = ReturnType.Done
        };
        passwordEntry.SetBinding(Entry.TextProperty, "Password");
        passwordEntry.SetBinding(Entry.ReturnCommandProperty, "NextCommand");
        var passwordLayout = CreateTextInputLayout("Password", "IsPasswordEntryEmpty", passwordEntry);
        passwordLayout.EnablePasswordVisibilityToggle = true;
        predefinedFieldsLayout.Children.Add(passwordLayout);
        fieldsGrid.Children.Add(predefinedFieldsLayout);

        var connectionStringEditor = new Editor { Keyboard = Keyboard.Default };
        connectionStringEditor.SetBinding(Editor.TextProperty, "CustomConnectionString");
        var connectionStringLayout = CreateTextInputLayout("CustomConnectionString", "IsCustomConnectionStringEntryEmpty", connectionStringEditor);
        connectionStringLayout.SetBinding(IsVisibleProperty, "IsCustomSelected");
        fieldsGrid.Children.Add(connectionStringLayout);
        formLayout.Children.Add(fieldsGrid);

        var testConnectionButton = new SfButton
        {
            Text = Translate("TestConnection", true),
            Style = GetResource<Style>("SecondaryOutlinedButton")
        };
        testConnectionButton.SetBinding(SfButton.CommandProperty, "TestConnectionCommand");
        formLayout.Children.Add(testConnectionButton);

        // busy overlay
        var busyFrame = new Frame
        {
            Padding = GetResource<Thickness>("DefaultLayoutMargin"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Color.FromRgba(0, 0, 0, 128),
            WidthRequest = 100,
            CornerRadius = GetResource<float>("DefaultControlCornerRadius")
        };
        busyFrame.SetBinding(IsVisibleProperty, "IsBusy");
        var busyLayout = new StackLayout { Spacing = GetResource<double>("SmallControlSpacing") };
        busyLayout.Children.Add(new ActivityIndicator { IsRunning = true, Color = Color.White });
        busyLayout.Children.Add(new Label
        {
            Text = Translate("Testing"),
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Color.White
        });
        busyFrame.Content = busyLayout;

        var contentGrid = new Grid();
        contentGrid.Children.Add(formLayout);
        contentGrid.Children.Add(busyFrame);

        var scrollView = new ScrollView { Content = contentGrid };
        Grid.SetRow(scrollView, 1);
        rootGrid.Children.Add(scrollView);

        var topSeparator = new BoxView { Style = GetResource<Style>("OptionSeparatorBoxView") };
        Grid.SetRow(topSeparator, 2);
        rootGrid.Children.Add(topSeparator);

        // navigation
        var navigationGrid = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White };
        Grid.SetRow(navigationGrid, 3);
        navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var previousButton = new SfButton { BackgroundColor = Color.Transparent, TextColor = Color.Black };
        Grid.SetColumn(previousButton, 0);
        previousButton.Clicked += PreviousSfButton_Clicked;
        var previousGrid = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
        previousGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        previousGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        var previousIcon = new Label
        {
            Text = "\uF053",
            FontFamily = GetResource<string>("FontAwesomeRegular"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(previousIcon, 0);
        previousGrid.Children.Add(previousIcon);
        var previousLabel = new Label
        {
            Text = Translate("Previous", true),
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(previousLabel, 1);
        previousGrid.Children.Add(previousLabel);
        previousButton.Content = previousGrid;
        navigationGrid.Children.Add(previousButton);

        var nextButton = new SfButton { BackgroundColor = Color.Transparent, TextColor = Color.Black };
        Grid.SetColumn(nextButton, 1);
        nextButton.SetBinding(SfButton.CommandProperty, "NextCommand");
        var nextGrid = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
        nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var nextLabel = new Label
        {
            Text = Translate("Next", true),
            HorizontalTextAlignment = TextAlignment.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(nextLabel, 0);
        nextGrid.Children.Add(nextLabel);
        var nextIcon = new Label
        {
            Text = "\uF054",
            FontFamily = GetResource<string>("FontAwesomeRegular"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(nextIcon, 1);
        nextGrid.Children.Add(nextIcon);
        nextButton.Content = nextGrid;
        navigationGrid.Children.Add(nextButton);
        rootGrid.Children.Add(navigationGrid);

        var bottomSeparator = new BoxView { Style = GetResource<Style>("OptionSeparatorBoxView") };
        Grid.SetRow(bottomSeparator, 4);
        rootGrid.Children.Add(bottomSeparator);

        Content = rootGrid;
    }

    /// <summary>
    /// Shows the "Required" error text whenever the bound flag is true.
    /// </summary>
    private static SfTextInputLayout CreateTextInputLayout(string hintKey, string hasErrorPath, View inputView)
    {
        var layout = new SfTextInputLayout
        {
            Hint = Translate(hintKey),
            ErrorText = Translate("Required")
        };
        layout.SetBinding(SfTextInputLayout.HasErrorProperty, hasErrorPath);
        layout.InputView = inputView;
        return layout;
    }

    private static string Translate(string key, bool isUpper = false)
    {
        return (string)new TranslateExtension { Text = key, IsUpper = isUpper }.ProvideValue(null);
    }

    /// <summary>
    /// Page resources win over application resources. A missing key yields default(T), such as 0
    /// for a double.
    /// </summary>
    private T GetResource<T>(string key)
    {
        if (Resources.TryGetValue(key, out var value)
            || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
        {
            return (T)value;
        }
        return default(T);
    }
}
