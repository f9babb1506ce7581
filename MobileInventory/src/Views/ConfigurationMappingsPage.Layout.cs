/*
 * Builds the mappings page in code as a seven-row grid. It holds a header, a tip, an
 * export-headers switch shown only for Excel export, a reorderable destination-field list and
 * back/save buttons, all bound by property name to the binding context.
 */
#pragma warning disable RECS0026 // Possible unassigned object created by 'new'
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace MobileInventory.Views
{
	public partial class ConfigurationMappingsPage : ContentPage
	{
		private void InitializeComponent()
		{
			Mappings = this;
			Shell.SetNavBarIsVisible(this, false);
			Shell.SetTabBarIsVisible(this, false);
			Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

			Resources.Add("headerTemplate", new ControlTemplate(CreateHeaderTemplate));
			var popupViewStyle = new Style(typeof(PickerPopupContentView));
			popupViewStyle.Setters.Add(new Setter { Property = PickerContentView.BackgroundColorProperty, Value = Color.White });
			Resources.Add("popupViewStyle", popupViewStyle);

			var rootGrid = new Grid { RowSpacing = 0 };
			var navigationRow = new RowDefinition();
			navigationRow.SetValue(RowDefinition.HeightProperty, Resource("CustomNavigationHeight"));
			rootGrid.RowDefinitions.Add(navigationRow);
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Navigation header
			var headerGrid = new Grid();
			Grid.SetRow(headerGrid, 0);
			headerGrid.SetValue(VisualElement.BackgroundColorProperty, Resource("PrimaryColor"));
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var cancelButton = new CustomButtonFixedFont();
			Grid.SetColumn(cancelButton, 0);
			cancelButton.Text = "\uF00D";
			cancelButton.SetValue(Button.FontFamilyProperty, Resource("FontAwesomeLight"));
			cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
			cancelButton.Style = (Style)Resource("MockToolbarButtonLarge");
			headerGrid.Children.Add(cancelButton);

			var titleLabel = new CustomLabelFixedFont();
			Grid.SetColumn(titleLabel, 1);
			titleLabel.Text = Translate("Mappings");
			titleLabel.SetValue(Label.TextColorProperty, Resource("OnPrimaryColor"));
			titleLabel.Style = (Style)Resource("ViewTitleLabel");
			headerGrid.Children.Add(titleLabel);
			rootGrid.Children.Add(headerGrid);

			// Tip
			var tipFrame = new Frame { CornerRadius = 16, Margin = new Thickness(16, 8) };
			Grid.SetRow(tipFrame, 1);
			var tipGrid = new Grid();
			tipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			tipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			tipGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var tipIconLabel = new Label { Text = "\uF05A" };
			Grid.SetColumn(tipIconLabel, 0);
			tipIconLabel.SetValue(Label.FontFamilyProperty, Resource("FontAwesomeLight"));
			tipIconLabel.FontSize = 40;
			tipIconLabel.VerticalOptions = LayoutOptions.Center;
			tipGrid.Children.Add(tipIconLabel);

			var tipLabel = new Label();
			Grid.SetColumn(tipLabel, 1);
			tipLabel.SetBinding(Label.TextProperty, "TipText");
			tipLabel.VerticalTextAlignment = TextAlignment.Center;
			tipGrid.Children.Add(tipLabel);
			tipFrame.Content = tipGrid;
			rootGrid.Children.Add(tipFrame);

			// Export headers option
			var exportHeadersGrid = new Grid { Padding = new Thickness(16, 8) };
			Grid.SetRow(exportHeadersGrid, 2);
			exportHeadersGrid.SetBinding(VisualElement.IsVisibleProperty, "IsExcelExport");
			exportHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			exportHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			var exportHeadersTap = new TapGestureRecognizer();
			exportHeadersTap.Tapped += ExportHeadersTapGestureRecognizer_Tapped;
			exportHeadersGrid.GestureRecognizers.Add(exportHeadersTap);

			var exportHeadersLabel = new Label();
			Grid.SetColumn(exportHeadersLabel, 0);
			exportHeadersLabel.Text = Translate("ExportHeaders");
			exportHeadersLabel.VerticalOptions = LayoutOptions.Center;
			exportHeadersGrid.Children.Add(exportHeadersLabel);

			headersSwitch = new Switch();
			Grid.SetColumn(headersSwitch, 1);
			headersSwitch.SetBinding(Switch.IsToggledProperty, "ExportWithHeaders");
			exportHeadersGrid.Children.Add(headersSwitch);
			rootGrid.Children.Add(exportHeadersGrid);

			// Destination fields
			destinationFieldsListView = new RadListView();
			Grid.SetRow(destinationFieldsListView, 3);
			destinationFieldsListView.SetBinding(RadListView.ItemsSourceProperty, "DestinationFields");
			destinationFieldsListView.SetValue(RadListView.IsItemsReorderEnabledProperty, true);
			destinationFieldsListView.SetValue(RadListView.SelectionModeProperty, Telerik.XamarinForms.DataControls.ListView.SelectionMode.None);
			destinationFieldsListView.SetValue(RadListView.ItemTemplateProperty, new DataTemplate(CreateDestinationFieldTemplate));
			rootGrid.Children.Add(destinationFieldsListView);

			var topSeparator = new BoxView();
			Grid.SetRow(topSeparator, 4);
			topSeparator.Style = (Style)Resource("OptionSeparatorBoxView");
			rootGrid.Children.Add(topSeparator);

			// Bottom navigation
			var bottomGrid = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White };
			Grid.SetRow(bottomGrid, 5);
			bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var leftButton = new SfButton();
			Grid.SetColumn(leftButton, 0);
			leftButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
			leftButton.SetValue(SfButton.TextColorProperty, Color.Black);
			leftButton.SetBinding(SfButton.CommandProperty, "NavigationLeftButtonCommand");
			var leftContent = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
			leftContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			leftContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var leftIconLabel = new Label { Text = "\uF053" };
			Grid.SetColumn(leftIconLabel, 0);
			leftIconLabel.SetValue(Label.FontFamilyProperty, Resource("FontAwesomeRegular"));
			leftIconLabel.VerticalOptions = LayoutOptions.Center;
			leftContent.Children.Add(leftIconLabel);

			var leftTextLabel = new Label();
			Grid.SetColumn(leftTextLabel, 1);
			leftTextLabel.SetBinding(Label.TextProperty, "NavigationLeftButtonText");
			leftTextLabel.HorizontalTextAlignment = TextAlignment.Start;
			leftTextLabel.VerticalOptions = LayoutOptions.Center;
			leftContent.Children.Add(leftTextLabel);
			leftButton.SetValue(SfButton.ContentProperty, leftContent);
			bottomGrid.Children.Add(leftButton);

			var saveButton = new SfButton();
			Grid.SetColumn(saveButton, 1);
			saveButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
			saveButton.SetValue(SfButton.TextColorProperty, Color.Black);
			saveButton.SetBinding(SfButton.CommandProperty, "SaveCommand");
			var saveContent = new Grid { ColumnSpacing = 16, Padding = new Thickness(16) };
			saveContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			saveContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var saveTextLabel = new Label();
			Grid.SetColumn(saveTextLabel, 0);
			saveTextLabel.Text = Translate("Save", true);
			saveTextLabel.HorizontalTextAlignment = TextAlignment.End;
			saveTextLabel.VerticalOptions = LayoutOptions.Center;
			saveContent.Children.Add(saveTextLabel);

			var saveIconLabel = new Label { Text = "\uF054" };
			Grid.SetColumn(saveIconLabel, 1);
			saveIconLabel.SetValue(Label.FontFamilyProperty, Resource("FontAwesomeRegular"));
			saveIconLabel.VerticalOptions = LayoutOptions.Center;
			saveContent.Children.Add(saveIconLabel);
			saveButton.SetValue(SfButton.ContentProperty, saveContent);
			bottomGrid.Children.Add(saveButton);
			rootGrid.Children.Add(bottomGrid);

			var bottomSeparator = new BoxView();
			Grid.SetRow(bottomSeparator, 6);
			bottomSeparator.Style = (Style)Resource("OptionSeparatorBoxView");
			rootGrid.Children.Add(bottomSeparator);

			Content = rootGrid;
		}

		/// <summary>
		/// Looks in the page's own resources first, so a page key hides an application key with the
		/// same name.
		/// </summary>
		private object Resource(string key)
		{
			if (Resources.TryGetValue(key, out var value))
			{
				return value;
			}
			return Application.Current.Resources[key];
		}

		private static string Translate(string text, bool isUpper = false)
		{
			var extension = new TranslateExtension { Text = text, IsUpper = isUpper };
			// Runs the translation markup extension directly, outside XAML, so no service provider
			// is passed.
			return (string)((Xamarin.Forms.Xaml.IMarkupExtension)extension).ProvideValue(null);
		}
	}
}

#pragma warning restore RECS0026 // Possible unassigned object created by 'new'
