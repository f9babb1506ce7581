/*
 * Builds, in code, the visual tree for one row of the configuration list: an effects view around a
 * four-column grid holding a selection badge, name and note text, a type icon and a separator.
 * LoadDataTemplate returns that tree, binding row content to the item and sending tap, long-press
 * and badge-tap commands to the page's BindingContext. Two helpers walk parentValues in order, one
 * to find the page by name and one to look up resources, with application resources as the
 * resource fallback.
 */
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Views;

public partial class ImportExportConfigurationSelectPage : ContentPage
{
	private sealed partial class ConfigurationRowTemplateLoader
	{
		internal object LoadDataTemplate()
		{
			// The found page is the binding source for the command bindings below, so their paths
			// resolve against the page's BindingContext rather than the row item.
			object page = FindByName("IEConfSelect");

			var effectsView = new SfEffectsView
			{
				Padding = new Thickness(16, 16, 16, 0),
				CornerRadius = new Thickness(0),
				LongPressEffects = SfEffects.Selection
			};
			// Each command gets the row item itself as its parameter through the "." binding, so
			// the handler knows which configuration was pressed.
			effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: page));
			effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
			effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: page));
			effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));
			// The converter turns the item's IsSelected flag into the row background color.
			effectsView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolToSelectionColorConverter")));

			var grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(40) },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			// This hidden label keeps ConfigurationId in the row's tree. It sits in column 0 and,
			// by default, row 0.
			var idLabel = new Label { IsVisible = false };
			Grid.SetColumn(idLabel, 0);
			idLabel.SetBinding(Label.TextProperty, new Binding("ConfigurationId"));
			grid.Children.Add(idLabel);

			// CornerRadius is unboxed from a resource, so that key must resolve: FindResource
			// returns null when nothing matches, and unboxing null to float throws.
			var badgeFrame = new Frame
			{
				WidthRequest = 40,
				CornerRadius = (float)FindResource("ListBadgeCornerRadius"),
				HasShadow = false,
				Padding = new Thickness(1, 0, 0, 0)
			};
			Grid.SetColumn(badgeFrame, 1);
			Grid.SetRow(badgeFrame, 0);
			badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));

			var badgeTap = new TapGestureRecognizer();
			badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: page));
			badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			badgeFrame.GestureRecognizers.Add(badgeTap);

			var badgeGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			// The image and the check label share the badge grid's single cell. Their visibility
			// bindings on NotSelected and IsSelected make one replace the other when the item's
			// selection changes.
			var badgeImage = new Image { Aspect = Aspect.AspectFill };
			badgeImage.SetBinding(Image.SourceProperty, new Binding("BadgeIcon"));
			badgeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
			badgeGrid.Children.Add(badgeImage);

			var checkLabel = new Label
			{
				Text = "\uF00C",
				FontFamily = (string)FindResource("FontAwesomeLight"),
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				TextColor = Color.FromHex("#1E88E5")
			};
			checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
			badgeGrid.Children.Add(checkLabel);

			badgeFrame.Content = badgeGrid;
			grid.Children.Add(badgeFrame);

			var textGrid = new Grid
			{
				Padding = new Thickness(16, 0),
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.Center,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			Grid.SetColumn(textGrid, 2);
			Grid.SetRow(textGrid, 0);
			// Spanning rows 0 and 1 lets the name and note use the space beside and below the
			// 40-unit badge row.
			Grid.SetRowSpan(textGrid, 2);

			var nameLabel = new Label
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(nameLabel, 0);
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			textGrid.Children.Add(nameLabel);

			var noteLabel = new Label();
			Grid.SetRow(noteLabel, 1);
			noteLabel.SetBinding(Label.TextProperty, new Binding("Note"));
			// The note line is shown or hidden by the converter's result for the Note string.
			noteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Note", converter: (IValueConverter)FindResource("StringEmptyToBoolConverter")));
			textGrid.Children.Add(noteLabel);

			grid.Children.Add(textGrid);

			var typeStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetColumn(typeStack, 3);
			Grid.SetRow(typeStack, 0);

			var typeLabel = new Label { FontFamily = (string)FindResource("FontAwesomeRegular") };
			typeLabel.SetBinding(Label.TextProperty, new Binding("TypeIcon"));
			typeStack.Children.Add(typeLabel);

			grid.Children.Add(typeStack);

			var separator = new BoxView { Style = (Style)FindResource("ListItemsSeparatorBoxView") };
			Grid.SetRow(separator, 2);
			Grid.SetColumn(separator, 2);
			// Row 2, spanning columns 2 and 3, starts the separator under the text and leaves the
			// badge columns without a line.
			Grid.SetColumnSpan(separator, 2);
			grid.Children.Add(separator);

			effectsView.Content = grid;
			return effectsView;
		}

		private object FindByName(string name)
		{
			// Returns the first non-null match, so earlier entries in parentValues take
			// precedence. Entries that are not bindable, or that have no name scope, are skipped.
			foreach (object parent in parentValues)
			{
				if (parent is BindableObject bindable)
				{
					INameScope scope = NameScope.GetNameScope(bindable);
					object found = scope?.FindByName(name);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		private object FindResource(string key)
		{
			foreach (object parent in parentValues)
			{
				// Only VisualElement entries with a resource dictionary are searched, and the
				// first one holding the key wins. For example, a key defined on both the page and
				// the application yields the page's value.
				if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
				{
					return value;
				}
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
			{
				return appValue;
			}
			// Returns null when no dictionary has the key, and the callers above cast the result
			// directly.
			return null;
		}
	}
}
