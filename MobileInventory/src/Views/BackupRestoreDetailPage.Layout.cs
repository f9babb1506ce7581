/*
 * Builds the backup/restore page's interface in code. It adds a helper banner, a backup section of
 * three icon-text-switch rows, a restore section with a browse button and an initially hidden
 * file-name area, a main action button, and an activity indicator overlay. The fields keep the
 * controls that the wired handlers and other members change after construction. Handlers are
 * attached here, so none of them can fire before InitializeComponent runs.
 */
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class BackupRestoreDetailPage : ContentPage
    {
        Label helperTextLabel;
        StackLayout backupLayout;
        Switch settingsSwitch;
        Switch databaseSwitch;
        SfEffectsView configurationsEffectView;
        Label configurationsIcon;
        Label configurationsText;
        /// <summary>
        /// Starts toggled but disabled and greyed; PropertyChanged is also subscribed so changes
        /// such as IsEnabled reach a handler.
        /// </summary>
        Switch configurationsSwitch;
        StackLayout restoreLayout;
        StackLayout restoreFileLayout;
        Label restoreFileNameLabel;
        SfButton mainButton;
        /// <summary>
        /// Shares pageGrid's single cell with mainStackLayout and is added last, so it draws on
        /// top; it spins but stays hidden until shown.
        /// </summary>
        ActivityIndicator backupRestoreActivityIndicator;

        /// <summary>
        /// Disables the Shell flyout and tab bar and binds the back button to BackCommand on the
        /// BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            Shell.SetTabBarIsVisible(this, false);

            BackButtonBehavior backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, new Binding("BackCommand"));
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            StackLayout mainStackLayout = new StackLayout
            {
                Padding = (Thickness)Application.Current.Resources["DefaultLayoutMargin"],
                Spacing = (double)Application.Current.Resources["DefaultControlSpacing"]
            };

            #region Helper Layout
            Label helperIconLabel = new Label
            {
                Text = "\uF05A",
                FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                FontSize = 40,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(helperIconLabel, 0);

            helperTextLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            Grid.SetColumn(helperTextLabel, 1);

            Grid helperGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            helperGrid.Children.Add(helperIconLabel);
            helperGrid.Children.Add(helperTextLabel);

            Frame helperFrame = new Frame { CornerRadius = 16f, Content = helperGrid };
            mainStackLayout.Children.Add(helperFrame);
            #endregion

            #region Backup Layout
            backupLayout = new StackLayout { Spacing = (double)Application.Current.Resources["SmallControlSpacing"] };

            SfEffectsView settingsEffectsView = new SfEffectsView();
            settingsEffectsView.AnimationCompleted += settingsSfEffectsView_AnimationCompleted;
            settingsEffectsView.CornerRadius = new Thickness(8);
            settingsSwitch = new Switch { IsToggled = true };
            settingsSwitch.Toggled += settingsSwitch_Toggled;
            settingsEffectsView.Content = CreateSettingRow(CreateIconLabel("\uF013"), CreateTextLabel("Settings"), settingsSwitch);
            backupLayout.Children.Add(settingsEffectsView);

            SfEffectsView databaseEffectsView = new SfEffectsView();
            databaseEffectsView.AnimationCompleted += databaseSfEffectsView_AnimationCompleted;
            databaseEffectsView.CornerRadius = new Thickness(8);
            databaseSwitch = new Switch { IsToggled = true };
            databaseSwitch.Toggled += databaseSwitch_Toggled;
            databaseEffectsView.Content = CreateSettingRow(CreateIconLabel("\uF1C0"), CreateTextLabel("Database"), databaseSwitch);
            backupLayout.Children.Add(databaseEffectsView);

            configurationsEffectView = new SfEffectsView();
            configurationsEffectView.AnimationCompleted += configurationsSfEffectsView_AnimationCompleted;
            configurationsEffectView.CornerRadius = new Thickness(8);
            configurationsEffectView.TouchDownEffects = SfEffects.Highlight;
            configurationsIcon = CreateIconLabel("\uF883");
            configurationsIcon.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
            configurationsText = CreateTextLabel("ImportExportConfigurations");
            configurationsText.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
            configurationsSwitch = new Switch { IsToggled = true, IsEnabled = false };
            configurationsSwitch.Toggled += configurationsSwitch_Toggled;
            configurationsSwitch.PropertyChanged += configurationsSwitch_PropertyChanged;
            configurationsEffectView.Content = CreateSettingRow(configurationsIcon, configurationsText, configurationsSwitch);
            backupLayout.Children.Add(configurationsEffectView);

            mainStackLayout.Children.Add(backupLayout);
            #endregion

            #region Restore Layout
            restoreLayout = new StackLayout { Spacing = (double)Application.Current.Resources["DefaultControlSpacing"] };

            SfButton pickRestoreFileButton = new SfButton { Text = Translate("Browse") };
            pickRestoreFileButton.Clicked += pickRestoreFileButton_Clicked;
            pickRestoreFileButton.Style = (Style)Application.Current.Resources["SecondaryOutlinedButton"];
            restoreLayout.Children.Add(pickRestoreFileButton);

            restoreFileLayout = new StackLayout
            {
                IsVisible = false,
                Spacing = (double)Application.Current.Resources["SmallControlSpacing"]
            };
            restoreFileLayout.Children.Add(new Label { Text = Translate("SelectedRestoreFile") });
            restoreFileNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            restoreFileLayout.Children.Add(restoreFileNameLabel);
            restoreLayout.Children.Add(restoreFileLayout);

            mainStackLayout.Children.Add(restoreLayout);
            #endregion

            #region Main Button
            mainButton = new SfButton { Text = Translate("Backup") };
            mainButton.Clicked += mainButton_Clicked;
            mainButton.Style = (Style)Application.Current.Resources["PrimaryButton"];
            mainButton.Padding = (Thickness)Application.Current.Resources["DefaultLayoutMargin"];

            VisualStateGroup commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            VisualState disabledState = new VisualState { Name = "Disabled" };
            disabledState.Setters.Add(new Setter
            {
                Property = SfButton.BackgroundColorProperty,
                Value = Application.Current.Resources["DisabledBackgroundColor"]
            });
            commonStates.States.Add(disabledState);
            VisualStateManager.GetVisualStateGroups(mainButton).Add(commonStates);

            mainStackLayout.Children.Add(mainButton);
            #endregion

            Grid pageGrid = new Grid();
            pageGrid.Children.Add(mainStackLayout);

            backupRestoreActivityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = false
            };
            pageGrid.Children.Add(backupRestoreActivityIndicator);

            Content = pageGrid;
        }

        static string Translate(string key)
        {
            // Calls the markup extension directly with a null service provider, outside XAML, and
            // casts its result to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static Label CreateIconLabel(string glyph)
        {
            Label label = new Label { Text = glyph };
            // A dynamic resource keeps tracking later changes to the font family, unlike the Style
            // read once below.
            label.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
            label.Style = (Style)Application.Current.Resources["SettingLabel"];

            // Other platforms keep the font size from the SettingLabel style.
            if (Device.RuntimePlatform == Device.Android)
                label.FontSize = 16;
            else if (Device.RuntimePlatform == Device.iOS)
                label.FontSize = 17;

            return label;
        }

        static Label CreateTextLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                Style = (Style)Application.Current.Resources["SettingLabel"]
            };
        }

        static Grid CreateSettingRow(Label iconLabel, Label textLabel, Switch settingSwitch)
        {
            // The icon column is fixed at 18 units, the text takes the remaining width, and the
            // switch sizes to itself.
            Grid grid = new Grid
            {
                Padding = (Thickness)Application.Current.Resources["SmallLayoutMargin"],
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(18) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Grid.SetColumn(iconLabel, 0);
            grid.Children.Add(iconLabel);
            Grid.SetColumn(textLabel, 1);
            grid.Children.Add(textLabel);
            Grid.SetColumn(settingSwitch, 2);
            grid.Children.Add(settingSwitch);

            return grid;
        }
    }
}
