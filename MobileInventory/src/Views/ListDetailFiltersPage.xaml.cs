/*
 * Runs a modal filter page whose view model is built from the given sort, filter, category and tag
 * lists, and adds category and tag picker rows in code only when those lists are non-empty.
 * Tapping a row opens a selection page modally. That page's result returns through MessagingCenter
 * messages, whose handlers rewrite the view model's selection and display text, set
 * HasChangesFilter and pop the selection page. Closing, applying, resetting and the back button
 * each call CleanUp to drop all five subscriptions. Close announces
 * ListDetailFiltersClosedWithoutApply, while apply and reset first await the view model's Loading
 * task and then send ApplyFiltersListDetail.
 */
using MobileInventory.Helpers;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ListDetailFiltersPage : ContentPage
    {
        /// <summary>
        /// Keeps a second selection page from being pushed while a push is still in progress. The
        /// tap handlers set it before PushModalAsync and clear it once that call completes.
        /// </summary>
        bool isNavigation = false;

        public ListDetailFiltersPage(List<SortField> sortFields, List<SortField> sortOrders, List<FilterField> filterFields, List<string> categories,  List<string> tags)
        {
            // The view model is assigned before InitializeComponent, so bindings declared in the
            // XAML find it as soon as they are created. The row-building code below also reads its
            // Categories and Tags.
            BindingContext = new ListDetailFiltersViewModel(sortFields, sortOrders, filterFields, categories, tags);
            InitializeComponent();
            var viewModel = BindingContext as ListDetailFiltersViewModel;

            // With no categories, neither the category row nor its separator is added, so the user
            // has no way to open CategorySelectPage.
            if (viewModel.Categories.Count > 0)
            {
                // The effects view wraps the whole row so that a touch shows the effect over the
                // row before anything happens.
                var categoriesLayout = new SfEffectsView
                {
                    Padding = new Thickness(8, 0, 8, 8)
                };



                // Navigation is tied to AnimationCompleted rather than to a tap, so the selection
                // page opens only after the touch effect has finished.
                categoriesLayout.AnimationCompleted += CategorySelectTapGestureRecognizer_Tapped;


                // Row 0 holds the 20-high caption in the star column. Row 1 puts the selection
                // text in the star column and the arrow in the auto-width column.
                var categoriesGrid = new Grid
                {
                    Padding = new Thickness(16, 12, 16, 8),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 20 },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                };



                var categoriesLabel = new Label { Text = AppResources.Categories };
                // The caption shows only while something is selected; the message handlers below
                // set IsVisibleCategoryLabel to true or false.
                categoriesLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleCategoryLabel");
                categoriesGrid.Children.Add(categoriesLabel, 0, 0);

                var categoriesPickerIcon = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                // Text and colour come from SelectedCategoriesString, which the handlers fill with
                // comma-joined names in black, or with the Categories text in grey when nothing is
                // selected.
                categoriesPickerIcon.SetBinding(Label.TextProperty, "SelectedCategoriesString.Name");
                categoriesPickerIcon.SetBinding(Label.TextColorProperty, "SelectedCategoriesString.TextColor");
                categoriesGrid.Children.Add(categoriesPickerIcon, 0, 1);

                // The arrow glyph is drawn with the FontAwesomeLight font from application
                // resources, and the right padding of 16 keeps it clear of the edge.
                var arrowLabel = new Label { Text = "\uf054", FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], Padding = new Thickness(0, 0, 16, 0), VerticalOptions = LayoutOptions.Center };
                categoriesGrid.Children.Add(arrowLabel, 1, 1);

                categoriesLayout.Content = categoriesGrid;

                // mainStackLayout comes from the XAML. Rows are appended after its existing
                // children, category row before tag row.
                mainStackLayout.Children.Add(categoriesLayout);


                // A styled separator follows the row, and it is added only when the row itself is.
                var separatorBoxView1 = new BoxView { Style = (Style)Application.Current.Resources["OptionSeparatorBoxView"] };
                mainStackLayout.Children.Add(separatorBoxView1);
            }

            // Mirrors the category row for tags, with the same layout, bindings on the tag
            // properties, and TagSelectPage opened on AnimationCompleted.
            if (viewModel.Tags.Count > 0)
            {
                var tagsLayout = new SfEffectsView
                {
                    Padding = new Thickness(8, 0, 8, 8)
                };



                tagsLayout.AnimationCompleted += TagsSelectTapGestureRecognizer_Tapped;


                var tagsGrid = new Grid
                {
                    Padding = new Thickness(16, 12, 16, 8),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 20 },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                };



                var tagsLabel = new Label { Text = AppResources.Tags };
                tagsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTagsLabel");
                tagsGrid.Children.Add(tagsLabel, 0, 0);

                var tagsPickerIcon = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                tagsPickerIcon.SetBinding(Label.TextProperty, "SelectedTagsString.Name");
                tagsPickerIcon.SetBinding(Label.TextColorProperty, "SelectedTagsString.TextColor");
                tagsGrid.Children.Add(tagsPickerIcon, 0, 1);

                var arrowLabel = new Label { Text = "\uf054", FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], Padding = new Thickness(0, 0, 16, 0), VerticalOptions = LayoutOptions.Center };
                tagsGrid.Children.Add(arrowLabel, 1, 1);

                tagsLayout.Content = tagsGrid;

                mainStackLayout.Children.Add(tagsLayout);


                var separatorBoxView1 = new BoxView { Style = (Style)Application.Current.Resources["OptionSeparatorBoxView"] };
                mainStackLayout.Children.Add(separatorBoxView1);
            }

           
            // Errors raised by the view model through the DisplayError message are shown as an
            // alert with a single OK button.
            MessagingCenter.Subscribe<ListDetailFiltersViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            // Multi-select result from TagSelectPage. Every outcome, including an empty list,
            // marks the filter as changed and pops the selection page.
            MessagingCenter.Subscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected", async (obj, selectedTags) =>
            {
                (BindingContext as ListDetailFiltersViewModel).HasChangesFilter = true;

                // A non-empty list replaces both the display text and the selected list. An empty
                // list resets them to the grey placeholder and hides the caption.
                if (selectedTags.Count > 0)
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                    (BindingContext as ListDetailFiltersViewModel).SelectedTags = new List<TagDisplay>();
                    // Name starts unset, so IsNullOrWhiteSpace is true for the first item and no
                    // comma is added. For tags A and B, Name becomes "A" and then "A,B". Only
                    // TagId and Name are copied into new objects.
                    foreach (var item in selectedTags)
                    {
                        if (!string.IsNullOrWhiteSpace((BindingContext as ListDetailFiltersViewModel).SelectedTagsString.Name))
                            (BindingContext as ListDetailFiltersViewModel).SelectedTagsString.Name += ",";

                        (BindingContext as ListDetailFiltersViewModel).SelectedTagsString.Name += item.Name;

                        (BindingContext as ListDetailFiltersViewModel).SelectedTags.Add(new TagDisplay { TagId = item.TagId, Name = item.Name });
                    }
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedTagsString = new TagDisplay { Name = AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListDetailFiltersViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleTagsLabel = false;
                }

                // Pops the modal TagSelectPage pushed by TagsSelectTapGestureRecognizer_Tapped.
                await Navigation.PopModalAsync();
            });

            // Single-select result from TagSelectViewModel, carrying one tag.
            MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected", async (obj, selectedTag) =>
            {
                (BindingContext as ListDetailFiltersViewModel).HasChangesFilter = true;
                // A tag whose Name equals the Tags resource text counts as no selection and clears
                // the filter, the same way an empty list does above.
                if (selectedTag.Name != AppResources.Tags)
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                    (BindingContext as ListDetailFiltersViewModel).SelectedTags = new List<TagDisplay>();

                    (BindingContext as ListDetailFiltersViewModel).SelectedTagsString.Name += selectedTag.Name;


                    (BindingContext as ListDetailFiltersViewModel).SelectedTags.Add(new TagDisplay { TagId = selectedTag.TagId, Name = selectedTag.Name });


                    (BindingContext as ListDetailFiltersViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedTagsString = new TagDisplay { Name = AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListDetailFiltersViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleTagsLabel = false;
                }

                // Pops the selection page here as well, whichever branch ran.
                await Navigation.PopModalAsync();
            });

            // Multi-select result from CategorySelectPage, handled like TagsSelected: comma-joined
            // names, copied CategoryId and Name, and the placeholder with a hidden caption when
            // the list is empty.
            MessagingCenter.Subscribe<CategorySelectPage, List<CategoryDisplay>>(this, "CategoriesSelected", async (obj, selectedCategories) =>
            {
                (BindingContext as ListDetailFiltersViewModel).HasChangesFilter = true;

                if (selectedCategories.Count > 0)
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString = new CategoryDisplay { TextColor = Color.Black };
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();
                    foreach (var item in selectedCategories)
                    {
                        if (!string.IsNullOrWhiteSpace((BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString.Name))
                            (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString.Name += ",";

                        (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString.Name += item.Name;

                        (BindingContext as ListDetailFiltersViewModel).SelectedCategories.Add(new CategoryDisplay { CategoryId = item.CategoryId, Name = item.Name });
                    }
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleCategoryLabel = true;
                }
                else
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString = new CategoryDisplay { Name = AppResources.Categories, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleCategoryLabel = false;
                }

                await Navigation.PopModalAsync();
            });

            // Single-select result from CategorySelectViewModel. A category named like the
            // Categories resource text clears the selection.
            MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected", async (obj, selectedCategory) =>
            {
                (BindingContext as ListDetailFiltersViewModel).HasChangesFilter = true;

                if (selectedCategory.Name != AppResources.Categories)
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString = new CategoryDisplay { TextColor = Color.Black };
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();

                    (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString.Name += selectedCategory.Name;


                    (BindingContext as ListDetailFiltersViewModel).SelectedCategories.Add(new CategoryDisplay { CategoryId = selectedCategory.CategoryId, Name = selectedCategory.Name });


                    (BindingContext as ListDetailFiltersViewModel).IsVisibleCategoryLabel = true;
                }
                else
                {
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategoriesString = new CategoryDisplay { Name = AppResources.Categories, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListDetailFiltersViewModel).SelectedCategories = new List<CategoryDisplay>();
                    (BindingContext as ListDetailFiltersViewModel).IsVisibleCategoryLabel = false;
                }

                // Pops the modal CategorySelectPage.
                await Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Removes all five subscriptions made in the constructor, so messages sent after this page
        /// closes no longer run its handlers or pop another modal. Every exit path calls it before
        /// leaving.
        /// </summary>
        void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListDetailFiltersViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected");
            MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected");
            MessagingCenter.Unsubscribe<CategorySelectPage, List<CategoryDisplay>>(this, "CategoriesSelected");
            MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected");
        }

        /// <summary>
        /// The hardware back button also unsubscribes before the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// With unsaved changes the user must confirm the discard. Answering No leaves the page
        /// open with its subscriptions intact. Without changes the page closes at once.
        /// </summary>
        async void CloseFiltersButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ListDetailFiltersViewModel).HasChangesFilter)
            {
                bool result = await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No);
                if (result)
                {
                    // On confirmation the page unsubscribes and clears HasChangesFilter before
                    // popping.
                    CleanUp();
                    (BindingContext as ListDetailFiltersViewModel).HasChangesFilter = false;
                    await Navigation.PopModalAsync();
                    // The message is sent only after the pop has completed, so listeners react
                    // once this page is gone.
                    MessagingCenter.Send(this, "ListDetailFiltersClosedWithoutApply");
                }
            }
            else
            {
                CleanUp();
                await Navigation.PopModalAsync();
                MessagingCenter.Send(this, "ListDetailFiltersClosedWithoutApply");
            }
        }

        /// <summary>
        /// isNavigation is cleared when PushModalAsync returns, which is once CategorySelectPage is
        /// shown rather than when it closes. The current selection and the full category list are
        /// passed in.
        /// </summary>
        async void CategorySelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;
                await Navigation.PushModalAsync(new CategorySelectPage((BindingContext as ListDetailFiltersViewModel).SelectedCategories, (BindingContext as ListDetailFiltersViewModel).Categories));
                isNavigation = false;
            }
        }

        /// <summary>
        /// Same guarded push for TagSelectPage, with the current tag selection and all tags.
        /// </summary>
        async void TagsSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;
                await Navigation.PushModalAsync(new TagSelectPage((BindingContext as ListDetailFiltersViewModel).SelectedTags, (BindingContext as ListDetailFiltersViewModel).Tags));
                isNavigation = false;
            }
        }

        /// <summary>
        /// Applying unsubscribes first and then awaits the view model's Loading task, so
        /// ApplyFilter runs only after that task has finished. This handler does not pop the page
        /// itself.
        /// </summary>
        async void ApplyFiltersButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            await (this.BindingContext as ListDetailFiltersViewModel).Loading;
            (this.BindingContext as ListDetailFiltersViewModel).ApplyFilter();
            MessagingCenter.Send(this, "ApplyFiltersListDetail");
        }

        /// <summary>
        /// Resetting follows the same steps, but calls ResetFilter before ApplyFilter and then
        /// announces the same ApplyFiltersListDetail message as apply.
        /// </summary>
        async void ResetFiltersButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            await (this.BindingContext as ListDetailFiltersViewModel).Loading;
            (this.BindingContext as ListDetailFiltersViewModel).ResetFilter();
            (this.BindingContext as ListDetailFiltersViewModel).ApplyFilter();
            MessagingCenter.Send(this, "ApplyFiltersListDetail");
        }

        /// <summary>
        /// The method is async void, so the page's appearing continues while the iOS branch waits.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only on iOS: after a 100 ms delay, the status bar is set to the PrimaryColor
            // resource through the ISystemColorChanger dependency service.
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }


    }
}
