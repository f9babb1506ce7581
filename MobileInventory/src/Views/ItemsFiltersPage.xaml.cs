/*
 * Builds the items filter screen around an ItemsFiltersViewModel made from the sort, filter,
 * category and tag lists passed to the constructor. The constructor adds a tappable Categories row
 * and a Tags row below the XAML content, but only when those lists are non-empty. Tapping a row
 * pushes a modal picker. The picker answers through MessagingCenter messages, whose handlers
 * rewrite the view model's selected lists and summary text and then pop the picker. Apply, Reset,
 * Close and the back button each send a message to listeners, unsubscribe through CleanUp and,
 * when ItemsPage.IsMainActive is false and a modal is open, pop this page.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Syncfusion.XForms.EffectsView;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemsFiltersPage : ContentPage
	{
        /// <summary>
        /// Set while a picker push is in progress, so a second tap during that await is ignored
        /// instead of pushing another picker; it is cleared once the push completes.
        /// </summary>
        private bool isNavigation = false;

		public ItemsFiltersPage(List<Helpers.SortField> sortFields, List<Helpers.SortField> sortOrders, List<Helpers.FilterField> filterFields, List<string> categories, List<string> tags)
		{
			// The view model must be the binding context before InitializeComponent so the XAML
			// bindings resolve against it; the rows below must come after InitializeComponent
			// because mainStackLayout exists only once the XAML is loaded.
			BindingContext = new ItemsFiltersViewModel(sortFields, sortOrders, filterFields, categories, tags);
			InitializeComponent();
			var ic = BindingContext as ItemsFiltersViewModel;

			if (ic.Categories.Count > 0)
            {
				SfEffectsView CategorySelectSfEffectsView = new SfEffectsView
				{
					Padding = new Thickness(8, 0, 8, 8),
				};

				// The picker opens when the ripple animation finishes, not on the raw touch, so
				// the effect plays out before navigation starts.
				CategorySelectSfEffectsView.AnimationCompleted += CategorySelectTapGestureRecognizer_Tapped;

				Grid CategorySelectGrid = new Grid
				{
					Padding = new Thickness(16, 12, 16, 8),
				};

				CategorySelectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				CategorySelectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// The first row is a fixed 20 units high for the small heading, and the second row
				// sizes to the summary text.
				CategorySelectGrid.RowDefinitions.Add(new RowDefinition { Height = (20) });
				CategorySelectGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


				Label CategoriesLabel = new Label
				{
					Text = MobileInventory.Resources.AppResources.Categories,
				};
				// The heading shows only while categories are selected; otherwise the summary line
				// itself shows the placeholder word.
				CategoriesLabel.SetBinding(IsVisibleProperty, nameof(ItemsFiltersViewModel.IsVisibleCategoryLabel));
				CategorySelectGrid.Children.Add(CategoriesLabel, 0, 0);

			

				Label StringCategoriesLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				};
				// Both text and color come from the same CategoryDisplay object, so the handlers
				// below restyle the summary by assigning a new object: black text for real
				// choices, and the placeholder color with the resource word when nothing is
				// chosen.
				StringCategoriesLabel.SetBinding(Label.TextProperty, nameof(ItemsFiltersViewModel.SelectedCategoriesString) + "." + nameof(CategoryDisplay.Name));
				StringCategoriesLabel.SetBinding(Label.TextColorProperty, nameof(ItemsFiltersViewModel.SelectedCategoriesString) + "." + nameof(CategoryDisplay.TextColor));
				CategorySelectGrid.Children.Add(StringCategoriesLabel, 0, 1);

				Label IconCalegoriesSortLabel = new Label
				{
					Text = "\xf054",
					FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
					Padding = new Thickness(0, 0, 16, 0),
					VerticalOptions = LayoutOptions.Center,
				};
			
				// Children.Add takes column then row, so the icon sits in the Auto-width column
				// beside the summary.
				CategorySelectGrid.Children.Add(IconCalegoriesSortLabel, 1, 1);

				CategorySelectSfEffectsView.Content = CategorySelectGrid;
				mainStackLayout.Children.Add(CategorySelectSfEffectsView);

				// A separator follows each added row so that the rows stay visually apart.
				BoxView CatSelectSortBoxView = new BoxView
				{
					Style = Application.Current.Resources["OptionSeparatorBoxView"] as Style,
				};
				mainStackLayout.Children.Add(CatSelectSortBoxView);
			}

			// The Tags row mirrors the Categories row and has the same layout, bindings and tap
			// behavior.
			if (ic.Tags.Count > 0)
			{
				SfEffectsView TagsSelectSfEffectsView = new SfEffectsView
				{
					Padding = new Thickness(8, 0, 8, 8),
				};

				TagsSelectSfEffectsView.AnimationCompleted += TagsSelectTapGestureRecognizer_Tapped;

				Grid TagsSelectGrid = new Grid
				{
					Padding = new Thickness(16, 12, 16, 8),
				};

				TagsSelectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				TagsSelectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				TagsSelectGrid.RowDefinitions.Add(new RowDefinition { Height = (20) });
				TagsSelectGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


				Label TagsLabel = new Label
				{
					Text = MobileInventory.Resources.AppResources.Tags,
				};
				TagsLabel.SetBinding(IsVisibleProperty, nameof(ItemsFiltersViewModel.IsVisibleTagsLabel));
				TagsSelectGrid.Children.Add(TagsLabel, 0, 0);



				Label StringTagsLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				};
				StringTagsLabel.SetBinding(Label.TextProperty, nameof(ItemsFiltersViewModel.SelectedTagsString) + "." + nameof(TagDisplay.Name));
				StringTagsLabel.SetBinding(Label.TextColorProperty, nameof(ItemsFiltersViewModel.SelectedTagsString) + "." + nameof(TagDisplay.TextColor));
				TagsSelectGrid.Children.Add(StringTagsLabel, 0, 1);

				Label IconSortLabel = new Label
				{
					Text = "\xf054",
					FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
					Padding = new Thickness(0, 0, 16, 0),
					VerticalOptions = LayoutOptions.Center,
				};
			
				TagsSelectGrid.Children.Add(IconSortLabel, 1, 1);

				TagsSelectSfEffectsView.Content = TagsSelectGrid;
				mainStackLayout.Children.Add(TagsSelectSfEffectsView);

				BoxView TagsSelectSortBoxView = new BoxView
				{
					Style = Application.Current.Resources["OptionSeparatorBoxView"] as Style,
				};
				mainStackLayout.Children.Add(TagsSelectSortBoxView);
			}

			// Lets the view model raise error alerts without holding a page reference.
			MessagingCenter.Subscribe<ItemsFiltersViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
			{
				await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
			});

            // Multi-select result. The summary is rebuilt as a comma-joined list; for tags A and
            // B, Name starts null, so no comma is added before A, giving "A", then "A,B". Each
            // entry is copied as a new TagDisplay carrying only TagId and Name.
            MessagingCenter.Subscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected", async (obj, selectedTags) =>
			{
				(BindingContext as ItemsFiltersViewModel).HasChangesFilter = true;

				// An empty selection resets to the placeholder state rather than leaving an empty
				// black summary.
				if (selectedTags.Count > 0)
				{
					(BindingContext as ItemsFiltersViewModel).SelectedTagsString = new TagDisplay
					{
						TextColor = Color.Black
					};
					(BindingContext as ItemsFiltersViewModel).SelectedTags = new List<TagDisplay>();

					foreach (var p in selectedTags)
					{
						if (!string.IsNullOrWhiteSpace((BindingContext as ItemsFiltersViewModel).SelectedTagsString.Name))
						{
							(BindingContext as ItemsFiltersViewModel).SelectedTagsString.Name += ",";
						}
						(BindingContext as ItemsFiltersViewModel).SelectedTagsString.Name += p.Name;
						(BindingContext as ItemsFiltersViewModel).SelectedTags.Add(new TagDisplay { TagId = p.TagId, Name = p.Name });
					}

					(BindingContext as ItemsFiltersViewModel).IsVisibleTagsLabel = true;
				}
				else
				{
					(BindingContext as ItemsFiltersViewModel).SelectedTagsString = new TagDisplay
					{
						Name = MobileInventory.Resources.AppResources.Tags,
						TextColor = Color.FromHex("9E9E9E"),
					};
					(BindingContext as ItemsFiltersViewModel).SelectedTags = new List<TagDisplay>();
					(BindingContext as ItemsFiltersViewModel).IsVisibleTagsLabel = false;
				}

				// Closes the modal picker that sent the result, returning to this page.
				await Navigation.PopModalAsync();
			});

			// Single-select result. A tag whose Name equals the localized Tags word is treated as
			// choosing none and resets to the placeholder state.
			MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected", async (obj, selectedTag) =>
			{
				(BindingContext as ItemsFiltersViewModel).HasChangesFilter = true;

				// Any other tag replaces the whole selection with that one tag.
				if (selectedTag.Name != MobileInventory.Resources.AppResources.Tags)
				{
					(BindingContext as ItemsFiltersViewModel).SelectedTagsString = new TagDisplay
					{
						TextColor = Color.Black
					};
					(BindingContext as ItemsFiltersViewModel).SelectedTags = new List<TagDisplay>();

					(BindingContext as ItemsFiltersViewModel).SelectedTagsString.Name += selectedTag.Name;
					(BindingContext as ItemsFiltersViewModel).SelectedTags.Add(new TagDisplay { TagId = selectedTag.TagId, Name = selectedTag.Name });

					(BindingContext as ItemsFiltersViewModel).IsVisibleTagsLabel = true;
				}
				else
				{
					(BindingContext as ItemsFiltersViewModel).SelectedTagsString = new TagDisplay
					{
						Name = MobileInventory.Resources.AppResources.Tags,
						TextColor = Color.FromHex("9E9E9E"),
					};
					(BindingContext as ItemsFiltersViewModel).SelectedTags = new List<TagDisplay>();
					(BindingContext as ItemsFiltersViewModel).IsVisibleTagsLabel = false;
				}

				await Navigation.PopModalAsync();
			});


			// Category counterpart of the multi-select tag handler, and it joins names in the same
			// way.
			MessagingCenter.Subscribe<CategorySelectPage, List<CategoryDisplay>>(this, "CategoriesSelected", async (obj, selectedCategories) =>
			{
				(BindingContext as ItemsFiltersViewModel).HasChangesFilter = true;

				if (selectedCategories.Count > 0)
				{
					(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString = new CategoryDisplay
					{
						TextColor = Color.Black
					};
					(BindingContext as ItemsFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();

					foreach (var p in selectedCategories)
					{
						if (!string.IsNullOrWhiteSpace((BindingContext as ItemsFiltersViewModel).SelectedCategoriesString.Name))
						{
							(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString.Name += ",";
						}
						(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString.Name += p.Name;
						(BindingContext as ItemsFiltersViewModel).SelectedCategories.Add(new CategoryDisplay { CategoryId = p.CategoryId, Name = p.Name });
					}

					(BindingContext as ItemsFiltersViewModel).IsVisibleCategoryLabel = true;
				}
				else
				{
					(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString = new CategoryDisplay
					{
						Name = MobileInventory.Resources.AppResources.Categories,
						TextColor = Color.FromHex("9E9E9E"),
					};
					(BindingContext as ItemsFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();
					(BindingContext as ItemsFiltersViewModel).IsVisibleCategoryLabel = false;
				}

				await Navigation.PopModalAsync();
			});

			// Category counterpart of the single-select tag handler; the localized Categories word
			// marks "none".
			MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected", async (obj, selectedCategory) =>
			{
				(BindingContext as ItemsFiltersViewModel).HasChangesFilter = true;

				if (selectedCategory.Name != MobileInventory.Resources.AppResources.Categories)
				{
					(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString = new CategoryDisplay
					{
						TextColor = Color.Black
					};
					(BindingContext as ItemsFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();

					(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString.Name += selectedCategory.Name;
					(BindingContext as ItemsFiltersViewModel).SelectedCategories.Add(new CategoryDisplay { CategoryId = selectedCategory.CategoryId, Name = selectedCategory.Name });

					(BindingContext as ItemsFiltersViewModel).IsVisibleCategoryLabel = true;
				}
				else
				{
					(BindingContext as ItemsFiltersViewModel).SelectedCategoriesString = new CategoryDisplay
					{
						Name = MobileInventory.Resources.AppResources.Categories,
						TextColor = Color.FromHex("9E9E9E"),
					};
					(BindingContext as ItemsFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();
					(BindingContext as ItemsFiltersViewModel).IsVisibleCategoryLabel = false;
				}

				await Navigation.PopModalAsync();
			});
		}

		/// <summary>
		/// Removes all five subscriptions made in the constructor. The type arguments and message
		/// names must match the Subscribe calls exactly, or the handlers stay registered.
		/// </summary>
		private void CleanUp()
        {
			MessagingCenter.Unsubscribe<ItemsFiltersViewModel, string>(this, "DisplayError");
			MessagingCenter.Unsubscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected");
			MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected");
			MessagingCenter.Unsubscribe<CategorySelectPage, List<CategoryDisplay>>(this, "CategoriesSelected");
			MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected");
		}

		/// <summary>
		/// Back press always notifies listeners that the filters closed unapplied and drops the
		/// subscriptions.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			MessagingCenter.Send<ItemsFiltersPage>(this, "ItemsFiltersClosedWithoutApply");
			
			CleanUp();

			// When ItemsPage.IsMainActive is true, returning true stops the platform from
			// navigating back.
			if (ItemsPage.IsMainActive)
			{
				return true; //Cancel back button
			}
			else
			{
				return base.OnBackButtonPressed();
			}
		}

		/// <summary>
		/// Leaving is blocked when the user refuses to discard: the page stays open and keeps its
		/// subscriptions.
		/// </summary>
		private async void CloseFiltersButton_Clicked(object sender, EventArgs e)
		{
			// Confirmation is asked only when a picker handler has set HasChangesFilter.
			if ((BindingContext as ItemsFiltersViewModel).HasChangesFilter)
			{
				var discardChanges = await DisplayAlert(MobileInventory.Resources.AppResources.DiscardChanges, MobileInventory.Resources.AppResources.DiscardChangesText, MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No);
				if (discardChanges)
				{
					(BindingContext as ItemsFiltersViewModel).HasChangesFilter = false;
					// The flag is cleared before notifying, so the view model no longer reports
					// pending changes.
					MessagingCenter.Send<ItemsFiltersPage>(this, "ItemsFiltersClosedWithoutApply");
				}
				else
				{
					return;
				}
			}
			else
			{
				MessagingCenter.Send<ItemsFiltersPage>(this, "ItemsFiltersClosedWithoutApply");
			}

			// Unsubscribed once the page is closing, so the page never takes further picker
			// results after this.
			CleanUp();
			
			// The page pops itself only when it is the top modal outside the main ItemsPage mode;
			// otherwise listeners of the close message handle the page.
			if (!ItemsPage.IsMainActive && Navigation.ModalStack.Count > 0)
			{
				await Navigation.PopModalAsync();
			}
		}

        /// <summary>
        /// Passes the current selection and the full category list so the picker opens with the
        /// existing choices.
        /// </summary>
        private async void CategorySelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (!isNavigation)
            {
				isNavigation = true;
				await Navigation.PushModalAsync(new CategorySelectPage((BindingContext as ItemsFiltersViewModel).SelectedCategories, (BindingContext as ItemsFiltersViewModel).Categories));
				isNavigation = false;
			}	
		}

		/// <summary>
		/// Tag counterpart of the category tap handler, with the same guard.
		/// </summary>
		private async void TagsSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (!isNavigation)
            {
				isNavigation = true;
				await Navigation.PushModalAsync(new TagSelectPage((BindingContext as ItemsFiltersViewModel).SelectedTags, (BindingContext as ItemsFiltersViewModel).Tags));
				isNavigation = false;
			}
		}

		/// <summary>
		/// The view model applies its state before the message goes out, so receivers of
		/// ApplyFiltersItems see the new filter.
		/// </summary>
		private async void ApplyFiltersButton_Clicked(object sender, EventArgs e)
		{
			CleanUp();
			(BindingContext as ItemsFiltersViewModel).ApplyFilter();
			MessagingCenter.Send<ItemsFiltersPage>(this, "ApplyFiltersItems");

			// This uses the same self-pop condition as the close button.
			if (!ItemsPage.IsMainActive && Navigation.ModalStack.Count > 0)
			{
				await Navigation.PopModalAsync();
			}
		}

		/// <summary>
		/// Reset clears the view model's filter, then applies it, and then announces it. Listeners
		/// therefore get the cleared filter through the same ApplyFiltersItems message as a normal
		/// apply.
		/// </summary>
		private async void ResetFiltersButton_Clicked(object sender, EventArgs e)
		{
			CleanUp();
			(BindingContext as ItemsFiltersViewModel).ResetFilter();
			(BindingContext as ItemsFiltersViewModel).ApplyFilter();
			MessagingCenter.Send<ItemsFiltersPage>(this, "ApplyFiltersItems");
			
			// This uses the same self-pop condition as apply and close.
			if (!ItemsPage.IsMainActive && Navigation.ModalStack.Count > 0)
			{
				await Navigation.PopModalAsync();
			}
		}

		/// <summary>
		/// The method is async void because it awaits a delay; exceptions from the platform service
		/// are not observed by any caller.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Only iOS gets the status bar recolor. There the page waits 100 ms and then asks the
			// ISystemColorChanger service to use the app's PrimaryColor resource.
			if (Device.RuntimePlatform == "iOS")
			{
				await Task.Delay(100);
				DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
			}
		}
    }
}
