/*
 * Builds and runs a filter screen for lists. The constructor creates the view model from the lists
 * it is given and loads the XAML. It then appends up to three groups of chip buttons (stock
 * change, user, type) to mainStackLayout, one group for each non-empty view-model collection. The
 * close button and the hardware back button both send "ListsFiltersClosedWithoutApply" through
 * MessagingCenter, but the close button first asks for confirmation when HasChangesFilter is set.
 * The two date-picker handlers share per-picker flags so that only date selections after the first
 * one mark the filter as changed.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;
using MobileInventory.Helpers;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListsFiltersPage : ContentPage
    {
        public ListsFiltersPage(List<Helpers.SortField> sortFields, List<Helpers.SortField> sortOrders, List<Helpers.SortField> showDeleted,
            List<Helpers.FilterField> filterFields, List<String> stockChanges, List<String> users, List<String> types)
        {
            // The view model is assigned before InitializeComponent, so the XAML elements inherit
            // it as their BindingContext as soon as they are created.
            BindingContext = new ListsFiltersViewModel(sortFields, sortOrders, showDeleted, filterFields, stockChanges, users, types);
            // Both flags must be true before the XAML loads, so that a DateSelected raised while
            // the pickers take their first date counts as the initial set and does not mark a
            // change.
            isInitialSetOfStartDate = true;
            isInitialSetOfEndDate = true;
            InitializeComponent();
            // This cast cannot yield null here, because the constructor assigned a
            // ListsFiltersViewModel to BindingContext a few lines above.
            ListsFiltersViewModel listsFiltersModel = this.BindingContext as ListsFiltersViewModel;

            // A group is added only when its collection has items. The three blocks run in a fixed
            // order, so the groups appear below the XAML content as stock change, then user, then
            // type.
            if (listsFiltersModel.FilterItemsStockChange.Count > 0)
            {
                var stockLabel = new Label()
                {
                    Text = AppResources.Type.ToUpper(),
                    Padding = new Thickness(0, 20, 0, 0)
                };

                mainStackLayout.Children.Add(stockLabel);

                var resultsStockChange = new FlexLayout()
                {
                    Wrap = Xamarin.Forms.FlexWrap.Wrap
                };

                // BindableLayout creates one child per item in FilterItemsStockChange, using the
                // template set below, and places it in the wrapping FlexLayout so the chips flow
                // onto new rows.
                BindableLayout.SetItemsSource(resultsStockChange, listsFiltersModel.FilterItemsStockChange);

                // The template runs once for each item. The bindings inside it resolve against
                // that item, which must expose Name, BackgroundColor and TextColor.
                DataTemplate dataTemplateStock = new DataTemplate(() =>
                {
                    var containerStock = new StackLayout();

                    var itemStockChange = new Button
                    {
                        CornerRadius = (int)(OnPlatform<int>)Application.Current.Resources["ChipButtonCornerRadius"],
                        Padding = new Thickness(12, 0, 24, 0),
                        Margin = 4,
                        HeightRequest = 32,
                        FontSize = 14,
                        ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 16)
                    };

                    itemStockChange.SetBinding(Button.TextProperty, "Name");
                    itemStockChange.SetBinding(Button.BackgroundColorProperty, "BackgroundColor");
                    itemStockChange.SetBinding(Button.TextColorProperty, "TextColor");
                    // The button's own BindingContext is the item, so the command is reached
                    // through the BindingContext of the XAML element ListsFilters, which is the
                    // view model.
                    itemStockChange.SetBinding(Button.CommandProperty, new Binding { Source = ListsFilters, Path = "BindingContext.FilterItemStockChangeSelectedCommand" });
                    // The path "." passes the whole bound item as the command parameter, which is
                    // how the view model learns which chip was tapped.
                    itemStockChange.SetBinding(Button.CommandParameterProperty, ".");
                    var imageSourceStock = new FontImageSource
                    {
                        FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                        Glyph = Char.ConvertFromUtf32(0xf00c),
                        Size = 16,
                        Color = Color.FromHex("#EEEEEE")
                    };

                    itemStockChange.ImageSource = imageSourceStock;

                    containerStock.Children.Add(itemStockChange);
                    return containerStock;
                });

                BindableLayout.SetItemTemplate(resultsStockChange, dataTemplateStock);

                mainStackLayout.Children.Add(resultsStockChange);
            }

            // Same construction as the stock-change group, bound to FilterItemsUser and
            // FilterItemUserSelectedCommand.
            if (listsFiltersModel.FilterItemsUser.Count > 0)
            {
                var userLabel = new Label()
                {
                    Text = AppResources.User.ToUpper(),
                    Padding = new Thickness(0, 20, 0, 0)
                };

                mainStackLayout.Children.Add(userLabel);

                var resultsUser = new FlexLayout()
                {
                    Wrap = Xamarin.Forms.FlexWrap.Wrap
                };

                BindableLayout.SetItemsSource(resultsUser, listsFiltersModel.FilterItemsUser);

                DataTemplate dataTemplateUser = new DataTemplate(() =>
                {
                    var containerUser = new StackLayout();

                    var itemUser = new Button
                    {
                        CornerRadius = (int)(OnPlatform<int>)Application.Current.Resources["ChipButtonCornerRadius"],
                        Padding = new Thickness(12, 0, 24, 0),
                        Margin = 4,
                        HeightRequest = 32,
                        FontSize = 14,
                        ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 16)
                    };

                    itemUser.SetBinding(Button.TextProperty, "Name");
                    itemUser.SetBinding(Button.BackgroundColorProperty, "BackgroundColor");
                    itemUser.SetBinding(Button.TextColorProperty, "TextColor");
                    // The source element is the same as for the stock-change chips, but this path
                    // reaches the user-selection command.
                    itemUser.SetBinding(Button.CommandProperty, new Binding { Source = ListsFilters, Path = "BindingContext.FilterItemUserSelectedCommand" });
                    itemUser.SetBinding(Button.CommandParameterProperty, ".");
                    var imageSourceUser = new FontImageSource
                    {
                        FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                        Glyph = Char.ConvertFromUtf32(0xf00c),
                        Size = 16,
                        Color = Color.FromHex("#EEEEEE")
                    };

                    itemUser.ImageSource = imageSourceUser;

                    containerUser.Children.Add(itemUser);
                    return containerUser;
                });


                BindableLayout.SetItemTemplate(resultsUser, dataTemplateUser);

                mainStackLayout.Children.Add(resultsUser);
            }

            // Same construction again, bound to FilterItemsType under the Document heading.
            if (listsFiltersModel.FilterItemsType.Count > 0)
            {
                var typeLabel = new Label()
                {
                    Text = AppResources.Document.ToUpper(),
                    Padding = new Thickness(0, 20, 0, 0)
                };

                mainStackLayout.Children.Add(typeLabel);

                var resultsType = new FlexLayout()
                {
                    Wrap = Xamarin.Forms.FlexWrap.Wrap
                };

                BindableLayout.SetItemsSource(resultsType, listsFiltersModel.FilterItemsType);

                DataTemplate dataTemplateType = new DataTemplate(() =>
                {
                    var containerType = new StackLayout();

                    var itemType = new Button
                    {
                        CornerRadius = (int)(OnPlatform<int>)Application.Current.Resources["ChipButtonCornerRadius"],
                        Padding = new Thickness(12, 0, 24, 0),
                        Margin = 4,
                        HeightRequest = 32,
                        FontSize = 14,
                        ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 16)
                    };

                    itemType.SetBinding(Button.TextProperty, "Name");
                    itemType.SetBinding(Button.BackgroundColorProperty, "BackgroundColor");
                    itemType.SetBinding(Button.TextColorProperty, "TextColor");
                    // The path reaches the type-selection command on the view model.
                    itemType.SetBinding(Button.CommandProperty, new Binding { Source = ListsFilters, Path = "BindingContext.FilterItemTypeSelectedCommand" });
                    itemType.SetBinding(Button.CommandParameterProperty, ".");
                    var imageSourceType = new FontImageSource
                    {
                        FontFamily = (string)Application.Current.Resources["FontAwesomeLight"],
                        Glyph = Char.ConvertFromUtf32(0xf00c),
                        Size = 16,
                        Color = Color.FromHex("#EEEEEE")
                    };

                    itemType.ImageSource = imageSourceType;

                    containerType.Children.Add(itemType);
                    return containerType;
                });


                BindableLayout.SetItemTemplate(resultsType, dataTemplateType);

                mainStackLayout.Children.Add(resultsType);
            }

        }


        /// <summary>
        /// With unsaved changes the page stays open unless the user confirms, and choosing No does
        /// nothing. Without changes it sends the close message straight away.
        /// </summary>
        private async void CloseFiltersButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ListsFiltersViewModel).HasChangesFilter)
            {
                // DisplayAlert returns true when the accept button (Yes) is chosen.
                if (await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No))
                {
                    (BindingContext as ListsFiltersViewModel).HasChangesFilter = false;
                    // HasChangesFilter is cleared before the message is sent, so any listener that
                    // reads the view model sees no pending changes.
                    MessagingCenter.Send<ListsFiltersPage>(this, "ListsFiltersClosedWithoutApply");
                }
            }
            else
            { MessagingCenter.Send<ListsFiltersPage>(this, "ListsFiltersClosedWithoutApply"); }
        }

        /// <summary>
        /// Unlike the close button, this path sends the close message without checking
        /// HasChangesFilter or asking for confirmation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Simply pass the event along to close the page			

            MessagingCenter.Send<ListsFiltersPage>(this, "ListsFiltersClosedWithoutApply");

            // The base result is returned, so the platform's normal back handling still decides
            // whether the page closes.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Each flag is true until its picker's first DateSelected, which consumes it. The two
        /// flags are independent, so each picker gets one free initial event.
        /// </summary>
        private bool isInitialSetOfStartDate;
        private bool isInitialSetOfEndDate;

        void StartCustomDatePicker_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            ListsFiltersViewModel listsFiltersModel = this.BindingContext as ListsFiltersViewModel;

            // For example, the first DateSelected, raised while the picker loads, finds the flag
            // true and only clears it. A later date chosen by the user finds the flag false and
            // sets HasChangesFilter to true.
            if (!isInitialSetOfStartDate)
            {
                if (!listsFiltersModel.HasChangesFilter)
                    listsFiltersModel.HasChangesFilter = true;
            }
            else
            {
                isInitialSetOfStartDate = false;
            }
        }

        /// <summary>
        /// Mirrors the start-date handler, but uses its own flag.
        /// </summary>
        void EndCustomDatePicker_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            ListsFiltersViewModel listsFiltersModel = this.BindingContext as ListsFiltersViewModel;

            if (!isInitialSetOfEndDate)
            {
                if (!listsFiltersModel.HasChangesFilter)
                    listsFiltersModel.HasChangesFilter = true;
            }
            else
            {
                isInitialSetOfEndDate = false;
            }
        }

        /// <summary>
        /// This method is async void, so the override returns to its caller at the await and the
        /// iOS status-bar color is applied about 100 ms later. Other platforms do nothing beyond
        /// the base call.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(100);

                // The color is read from the application resource PrimaryColor and must be stored
                // as a Color, or the cast throws. The status-bar change is delegated to the
                // platform implementation of ISystemColorChanger.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }

    }
}
