/*
 * Builds in code the view for one category row: an SfEffectsView wrapping a grid with a hidden id
 * label, a tappable badge, a name label and a separator. Data bindings resolve against the row's
 * item, while command bindings point at the page's BindingContext and pass the item as parameter.
 * FindResource supplies the converter, corner radius, font and style, so those keys must exist in
 * page or application resources.
 */
using Xamarin.Forms;
using MobileInventory.Services;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;

namespace MobileInventory.Views
{
	public partial class CategorySelectPage : ContentPage
	{

		private object FindResource(string key)
		{
			// Page resources win; the application dictionary is consulted only when the page has
			// no such key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private object LoadCategoryItemTemplate()
		{
			var effectsView = new SfEffectsView();
			effectsView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
			effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0));
			// With source set to the page, the path reaches the page's view model rather than the
			// row item; the "." parameter then hands that item to the command.
			effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: this));
			effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
			effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: this));
			effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));
			effectsView.SetValue(SfEffectsView.LongPressEffectsProperty, SfEffects.Selection);
			// Row background follows the item's IsSelected through the converter looked up by key.
			effectsView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolToSelectionColorConverter")));

			var itemGrid = new Grid
			{
				Padding = new Thickness(16, 16, 16, 0)
			};
			// Columns: 0 holds the hidden id, 1 the badge, 2 the name taking the remaining width;
			// row 0 is fixed at 50 to match the badge width, row 1 holds the separator.
			itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Invisible, so the Auto column 0 takes no width while CategoryId stays bound in the
			// tree.
			var categoryIdLabel = new Label
			{
				IsVisible = false
			};
			Grid.SetColumn(categoryIdLabel, 0);
			categoryIdLabel.SetBinding(Label.TextProperty, new Binding("CategoryId"));
			itemGrid.Children.Add(categoryIdLabel);

			var badgeFrame = new Frame
			{
				WidthRequest = 50,
				CornerRadius = (float)FindResource("ListBadgeLargeCornerRadius"),
				HasShadow = false,
				Padding = new Thickness(1, 0, 0, 0)
			};
			Grid.SetColumn(badgeFrame, 1);
			badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));

			// Badge taps go to a separate BadgeTapCommand, again with the item as parameter.
			var badgeTap = new TapGestureRecognizer();
			badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: this));
			badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			badgeFrame.GestureRecognizers.Add(badgeTap);

			var badgeGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var iconLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			iconLabel.SetBinding(Label.TextProperty, new Binding("IconText"));
			// iconLabel and checkLabel share one cell; binding them to NotSelected and IsSelected
			// shows one at a time only if the item keeps those values opposite.
			iconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
			badgeGrid.Children.Add(iconLabel);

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
			itemGrid.Children.Add(badgeFrame);

			var nameLabel = new Label
			{
				FontSize = 16,
				Padding = new Thickness(16, 0),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(nameLabel, 2);
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			itemGrid.Children.Add(nameLabel);

			var separator = new BoxView
			{
				Style = (Style)FindResource("ListItemsSeparatorBoxView")
			};
			// Placed only under column 2, so the line starts below the name, not the badge.
			Grid.SetRow(separator, 1);
			Grid.SetColumn(separator, 2);
			Grid.SetColumnSpan(separator, 1);
			itemGrid.Children.Add(separator);

			effectsView.Content = itemGrid;
			return effectsView;
		}
	}
}
