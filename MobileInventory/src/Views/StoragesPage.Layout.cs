/*
 * Builds the storages page in code: it hides the Shell chrome and stacks a navigation header and a
 * selection bar in the same top grid row. The selection bar is added second, so it draws over the
 * header, and it shows only while IsSelection is true. Below them sits a bound storage list, and a
 * floating add button is pinned bottom-right above everything. The helper methods resolve
 * resources, per-platform values and translated text.
 */
using MobileInventory.ViewModels;
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.Views;
using MobileInventory.Helpers.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Syncfusion.ListView.XForms;

using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataControls.ListView;


using Rg.Plugins.Popup.Services;

namespace MobileInventory.Views
{
    public partial class StoragesPage : ContentPage
    {
        private StoragesPage Storages;
        private Grid navigationGrid;
        private CustomButtonFixedFont backButton;
        private CollectionView storagesCollectionView;
        private FloatingActionButton addStorageFab;


        /// <summary>
        /// Storages must be set before the bindings are created.
        /// </summary>
        private void InitializeComponent()
        {
            Storages = this;

            Xamarin.Forms.Shell.SetNavBarIsVisible(this, false);
            Xamarin.Forms.Shell.SetTabBarIsVisible(this, false);
            Xamarin.Forms.Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

            var rootLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("CustomNavigationHeight") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Navigation header
            navigationGrid = new Grid
            {
                BackgroundColor = (Color)FindResource("PrimaryColor")
            };
            Grid.SetRow(navigationGrid, 0);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            backButton = new CustomButtonFixedFont();
            Grid.SetColumn(backButton, 0);
            backButton.Text = (string)PlatformValue("\uF060", "\uF053");
            backButton.FontFamily = (string)FindResource("FontAwesomeRegular");
            backButton.Clicked += BackButton_Clicked;
            backButton.Style = (Style)PlatformValue(FindResource("MockToolbarButtonMedium"), FindResource("MockToolbarButtonLarge"));
            navigationGrid.Children.Add(backButton);

            var titleLabel = new CustomLabelFixedFont();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Text = Translate("Storages");
            titleLabel.TextColor = (Color)FindResource("OnPrimaryColor");
            titleLabel.Style = (Style)FindResource("ViewTitleLabel");
            navigationGrid.Children.Add(titleLabel);

            mainGrid.Children.Add(navigationGrid);

            // Selection bar
            var selectionGrid = new Grid();
            Grid.SetRow(selectionGrid, 0);
            selectionGrid.SetBinding(IsVisibleProperty, "IsSelection");
            selectionGrid.BackgroundColor = Color.Gray;
            selectionGrid.ColumnSpacing = 1;
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            selectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var endSelectionButton = new CustomButtonFixedFont();
            Grid.SetColumn(endSelectionButton, 0);
            endSelectionButton.Text = (string)PlatformValue("\uF060", "\uF053");
            endSelectionButton.FontFamily = (string)FindResource("FontAwesomeLight");
            endSelectionButton.SetBinding(Xamarin.Forms.Button.CommandProperty, "EndSelectionCommand");
            endSelectionButton.Style = (Style)PlatformValue(FindResource("SelectedToolbarButton"), FindResource("SelectedToolbarButtonLarge"));
            selectionGrid.Children.Add(endSelectionButton);

            var selectedCountLayout = new FlexLayout { Wrap = FlexWrap.NoWrap };
            Grid.SetColumn(selectedCountLayout, 1);

            var selectedCountLabel = new CustomLabelFixedFont();
            selectedCountLabel.SetBinding(Label.TextProperty, "SelectedCount");
            selectedCountLabel.TextColor = Color.White;
            selectedCountLabel.Style = (Style)FindResource("ViewTitleLabel");
            selectedCountLabel.Margin = new Thickness(0, 0, 2, 0);
            selectedCountLayout.Children.Add(selectedCountLabel);

            var selectedLabel = new CustomLabelFixedFont();
            selectedLabel.Text = Translate("Selected");
            selectedLabel.TextColor = Color.White;
            selectedLabel.Style = (Style)FindResource("ViewTitleLabel");
            selectedCountLayout.Children.Add(selectedLabel);

            selectionGrid.Children.Add(selectedCountLayout);

            var deleteSelectedButton = new CustomButtonFixedFont();
            Grid.SetColumn(deleteSelectedButton, 2);
            deleteSelectedButton.Text = "\uF2ED";
            deleteSelectedButton.FontFamily = (string)FindResource("FontAwesomeLight");
            deleteSelectedButton.Clicked += DeleteSelectedButton_Clicked;
            deleteSelectedButton.Style = (Style)FindResource("SelectedToolbarButton");
            selectionGrid.Children.Add(deleteSelectedButton);

            var moreOptionsButton = new CustomButtonFixedFont();
            Grid.SetColumn(moreOptionsButton, 3);
            moreOptionsButton.Text = "\uF142";
            moreOptionsButton.FontFamily = (string)FindResource("FontAwesomeLight");
            moreOptionsButton.Clicked += MoreOptionsMenu_Clicked;
            moreOptionsButton.Style = (Style)FindResource("SelectedToolbarButton");
            selectionGrid.Children.Add(moreOptionsButton);

            mainGrid.Children.Add(selectionGrid);

            // Storage list
            storagesCollectionView = new CollectionView();
            Grid.SetRow(storagesCollectionView, 1);
            storagesCollectionView.SetBinding(Xamarin.Forms.ItemsView.ItemsSourceProperty, "Storages");
            storagesCollectionView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            storagesCollectionView.Footer = new StackLayout { HeightRequest = 75 };
            mainGrid.Children.Add(storagesCollectionView);

            rootLayout.Children.Add(mainGrid);

            // Add button
            addStorageFab = new FloatingActionButton();
            addStorageFab.BackgroundColor = (Color)FindResource("PrimaryColor");
            addStorageFab.IsVisible = true;
            AbsoluteLayout.SetLayoutFlags(addStorageFab, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addStorageFab, new Rectangle(1, 1, -1, -1));
            addStorageFab.SetValue(FloatingActionButton.ImageSourceProperty, ImageSource.FromFile("ic_action_add.png"));
            addStorageFab.SetBinding(FloatingActionButton.CommandProperty, "AddStorageCommand");
            addStorageFab.Margin = new Thickness(16);
            rootLayout.Children.Add(addStorageFab);

            Content = rootLayout;
        }

        private object FindResource(string key)
        {
            // Page-level resources win over application-wide ones.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Xamarin.Forms.Application.Current.Resources[key];
        }

        private static object PlatformValue(object android, object ios)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return ios;
                // On other platforms the callers' casts yield null, so the affected text and style
                // stay unset.
                default:
                    return null;
            }
        }

        private static string Translate(string text)
        {
            // A null service provider is passed to ProvideValue.
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }
    }
}
