/*
 * Builds the page's whole view tree in code, with controls bound by property name to its binding
 * context.
 */
using MobileInventory.Helpers.Behaviors;
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace MobileInventory.Views
{
	public partial class ListAddPage : ContentPage
	{
		/// <summary>
		/// The stock change type template loader gets its enclosing layouts, innermost first, as
		/// parent values.
		/// </summary>
		private void InitializeComponent()
		{
			object Resource(string key) => Application.Current.Resources[key];
			string Translate(TranslateExtension translate) => (string)((Xamarin.Forms.Xaml.IMarkupExtension)translate).ProvideValue(null);

			ListAdd = this;
			Shell.SetNavBarIsVisible(this, false);
			Shell.SetTabBarIsVisible(this, false);
			Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);

			var rootGrid = new Grid { RowSpacing = 0 };
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var headerGrid = new Grid();
			Grid.SetRow(headerGrid, 0);
			headerGrid.BackgroundColor = (Color)Resource("PrimaryColor");
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)Resource("CustomNavigationHeight") });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var closeButton = new CustomButtonFixedFont();
			Grid.SetColumn(closeButton, 0);
			closeButton.Text = "\uF00D";
			closeButton.FontFamily = (string)Resource("FontAwesomeLight");
			closeButton.Clicked += CloseAddListButton_Clicked;
			closeButton.Style = (Style)Resource("MockToolbarButtonLarge");
			headerGrid.Children.Add(closeButton);

			var titleLabel = new CustomLabelFixedFont();
			Grid.SetColumn(titleLabel, 1);
			titleLabel.SetBinding(Label.TextProperty, "TitleText");
			titleLabel.TextColor = (Color)Resource("OnPrimaryColor");
			titleLabel.Style = (Style)Resource("ViewTitleLabel");
			headerGrid.Children.Add(titleLabel);

			var mainButton = new CustomButtonFixedFont();
			Grid.SetColumn(mainButton, 2);
			mainButton.SetBinding(Button.TextProperty, "MainButtonText");
			mainButton.Clicked += NextNewList_Clicked;
			mainButton.Style = (Style)Resource("MockToolbarButtonSmall");
			headerGrid.Children.Add(mainButton);

			rootGrid.Children.Add(headerGrid);

			var scrollView = new ScrollView();
			Grid.SetRow(scrollView, 1);
			scrollView.BackgroundColor = new Color(0.9803921580314636, 0.9803921580314636, 0.9803921580314636, 1);

			var contentStackLayout = new StackLayout();
			contentStackLayout.Spacing = (double)Resource("DefaultControlSpacing");
			contentStackLayout.Padding = (Thickness)Resource("DefaultLayoutMargin");

			var fieldsStackLayout = new StackLayout();
			fieldsStackLayout.Spacing = (double)Resource("DefaultControlSpacing");

			var stockChangeLayout = new StackLayout { Spacing = 0 };
			stockChangeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleStockChangeLayout");

			var typeLabel = new Label();
			typeLabel.Text = Translate(new TranslateExtension { Text = "Type" });
			typeLabel.Style = (Style)Resource("NewListLabel");
			typeLabel.FontSize = 14;
			stockChangeLayout.Children.Add(typeLabel);

			var stockChangeTypeTemplate = new DataTemplate();
			var stockChangeTypesFlexLayout = new FlexLayout();
			stockChangeTypesFlexLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListStockChangeTypes");
			stockChangeTypesFlexLayout.Wrap = FlexWrap.Wrap;
			stockChangeTypesFlexLayout.Padding = new Thickness(0, 0, 0, 12);
			var stockChangeTypeTemplateLoader = new StockChangeTypeTemplate();
			stockChangeTypeTemplateLoader.parentValues = new object[]
			{
				stockChangeTypeTemplate,
				stockChangeTypesFlexLayout,
				stockChangeLayout,
				fieldsStackLayout,
				contentStackLayout,
				scrollView,
				rootGrid,
				this
			};
			stockChangeTypeTemplateLoader.root = this;
			((Xamarin.Forms.Internals.IDataTemplate)stockChangeTypeTemplate).LoadTemplate = stockChangeTypeTemplateLoader.LoadDataTemplate;
			BindableLayout.SetItemTemplate(stockChangeTypesFlexLayout, stockChangeTypeTemplate);
			stockChangeLayout.Children.Add(stockChangeTypesFlexLayout);

			var stockChangeSeparator = new BoxView();
			stockChangeSeparator.Style = (Style)Resource("OptionSeparatorBoxView");
			stockChangeLayout.Children.Add(stockChangeSeparator);

			fieldsStackLayout.Children.Add(stockChangeLayout);

			var nameInputLayout = new SfTextInputLayout();
			nameInputLayout.Hint = Translate(new TranslateExtension { Text = "Name" });
			nameInputLayout.HelperText = Translate(new TranslateExtension { Text = "Required" });
			nameInputLayout.ShowHelperText = true;
			nameEntry = new Entry();
			nameEntry.SetBinding(Entry.TextProperty, "ListName");
			nameEntry.Behaviors.Add(new InvalidCharactersBehavior());
			nameInputLayout.InputView = nameEntry;
			fieldsStackLayout.Children.Add(nameInputLayout);

			var dateInputLayout = new SfTextInputLayout();
			dateInputLayout.Hint = Translate(new TranslateExtension { Text = "Date" });
			var datePicker = new DatePicker();
			datePicker.SetBinding(DatePicker.DateProperty, "ListDate");
			datePicker.Format = "MMM d, yyyy";
			dateInputLayout.InputView = datePicker;
			fieldsStackLayout.Children.Add(dateInputLayout);

			var noteInputLayout = new SfTextInputLayout();
			noteInputLayout.Hint = Translate(new TranslateExtension { Text = "Note" });
			noteEntry = new Editor();
			noteEntry.SetBinding(Editor.TextProperty, "ListNote");
			noteInputLayout.InputView = noteEntry;
			fieldsStackLayout.Children.Add(noteInputLayout);

			contentStackLayout.Children.Add(fieldsStackLayout);

			customFieldsStackLayout = new StackLayout();
			customFieldsStackLayout.Spacing = (double)Resource("DefaultControlSpacing");

			var addCustomFieldButton = new SfButton();
			addCustomFieldButton.Text = Translate(new TranslateExtension { IsUpper = true, Text = "AddCustomField" });
			addCustomFieldButton.SetBinding(SfButton.CommandProperty, "AddCustomFieldCommand");
			addCustomFieldButton.Style = (Style)Resource("SecondaryOutlinedButton");
			customFieldsStackLayout.Children.Add(addCustomFieldButton);

			contentStackLayout.Children.Add(customFieldsStackLayout);

			var optionsFrame = new Frame();
			optionsFrame.Padding = new Thickness(0);
			optionsFrame.HasShadow = false;
			optionsFrame.CornerRadius = (float)Resource("DefaultControlCornerRadius");

			var optionsStackLayout = new StackLayout { Spacing = 0 };

			var userEffectsView = new SfEffectsView();
			userEffectsView.Padding = new Thickness(8, 0, 8, 8);
			userEffectsView.BackgroundColor = Color.White;
			userEffectsView.AnimationCompleted += UserSelectTapGestureRecognizer_Tapped;

			var userGrid = new Grid();
			userGrid.Padding = new Thickness(16, 12, 16, 8);
			userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			userGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			userGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var userCaptionLabel = new Label();
			Grid.SetRow(userCaptionLabel, 0);
			Grid.SetColumn(userCaptionLabel, 0);
			userCaptionLabel.Text = Translate(new TranslateExtension { Text = "User" });
			userCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleUserLabel");
			userGrid.Children.Add(userCaptionLabel);

			var userNameLabel = new Label();
			Grid.SetRow(userNameLabel, 1);
			Grid.SetColumn(userNameLabel, 0);
			userNameLabel.SetBinding(Label.TextProperty, "SelectedUser.Name");
			userNameLabel.SetBinding(Label.TextColorProperty, "SelectedUser.TextColor");
			userNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			userGrid.Children.Add(userNameLabel);

			var userArrowLabel = new Label();
			Grid.SetRow(userArrowLabel, 1);
			Grid.SetColumn(userArrowLabel, 1);
			userArrowLabel.Text = "\uF054";
			userArrowLabel.FontFamily = (string)Resource("FontAwesomeRegular");
			userArrowLabel.Padding = new Thickness(0, 0, 16, 0);
			userArrowLabel.VerticalOptions = LayoutOptions.Center;
			userGrid.Children.Add(userArrowLabel);

			userEffectsView.Content = userGrid;
			optionsStackLayout.Children.Add(userEffectsView);

			var documentSeparator = new BoxView();
			documentSeparator.Style = (Style)Resource("OptionSeparatorBoxView");
			documentSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDocumentSelect");
			optionsStackLayout.Children.Add(documentSeparator);

			var typeEffectsView = new SfEffectsView();
			typeEffectsView.Padding = new Thickness(8, 0, 8, 8);
			typeEffectsView.BackgroundColor = Color.White;
			typeEffectsView.AnimationCompleted += TypeSelectTapGestureRecognizer_Tapped;
			typeEffectsView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDocumentSelect");

			var typeGrid = new Grid();
			typeGrid.Padding = new Thickness(16, 12, 16, 8);
			typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			typeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			typeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var documentCaptionLabel = new Label();
			Grid.SetRow(documentCaptionLabel, 0);
			Grid.SetColumn(documentCaptionLabel, 0);
			documentCaptionLabel.Text = Translate(new TranslateExtension { Text = "Document" });
			documentCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTypeLabel");
			typeGrid.Children.Add(documentCaptionLabel);

			var typeNameLabel = new Label();
			Grid.SetRow(typeNameLabel, 1);
			Grid.SetColumn(typeNameLabel, 0);
			typeNameLabel.SetBinding(Label.TextProperty, "SelectedType.Name");
			typeNameLabel.SetBinding(Label.TextColorProperty, "SelectedType.TextColor");
			typeNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			typeGrid.Children.Add(typeNameLabel);

			var typeArrowLabel = new Label();
			Grid.SetRow(typeArrowLabel, 1);
			Grid.SetColumn(typeArrowLabel, 1);
			typeArrowLabel.Text = "\uF054";
			typeArrowLabel.FontFamily = (string)Resource("FontAwesomeRegular");
			typeArrowLabel.Padding = new Thickness(0, 0, 16, 0);
			typeArrowLabel.VerticalOptions = LayoutOptions.Center;
			typeGrid.Children.Add(typeArrowLabel);

			typeEffectsView.Content = typeGrid;
			optionsStackLayout.Children.Add(typeEffectsView);

			optionsFrame.Content = optionsStackLayout;
			contentStackLayout.Children.Add(optionsFrame);

			scrollView.Content = contentStackLayout;
			rootGrid.Children.Add(scrollView);

			Content = rootGrid;
		}
	}
}
