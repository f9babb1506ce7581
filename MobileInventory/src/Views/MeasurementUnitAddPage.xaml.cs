/*
 * Shows a page whose binding context is a view model built from an optional measurement-unit id.
 * While the page is open, it listens for the view model's messages to show error alerts and to
 * drop its own subscriptions. The back button and the close button also drop these subscriptions
 * before leaving. The close button pops the page modally or from the navigation stack, depending
 * on how the page was opened. Each time the page appears, it focuses the name entry after a short
 * delay.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementUnitAddPage : ContentPage
    {
        /// <summary>
        /// Must match how the page was shown: true pops a modal page, false pops from the
        /// navigation stack.
        /// </summary>
        bool _isSelect;
        /// <summary>
        /// Ignores repeated close taps while a pop is in progress; it is cleared only after the pop
        /// completes.
        /// </summary>
        bool _isBusy;

        public MeasurementUnitAddPage(int? measurementUnitId, bool isSelect)
        {
            _isSelect = isSelect;

            BindingContext = new MeasurementUnitAddViewModel(measurementUnitId);

            InitializeComponent();

            MessagingCenter.Subscribe<MeasurementUnitAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
                return;
            });

            MessagingCenter.Subscribe<MeasurementUnitAddViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
                return;
            });
        }

        void CleanUp()
        {
            // Removes both subscriptions so later messages from the view model stop reaching this
            // page.
            MessagingCenter.Unsubscribe<MeasurementUnitAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<MeasurementUnitAddViewModel>(this, "CleanUpOnClose");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }

        async void CloseAddMeasurementUnitButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (_isBusy) { return; }
            _isBusy = true;
            CleanUp();
            if (_isSelect)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
            _isBusy = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, the status bar is set to the app's PrimaryColor resource after a short
                // delay on every appearance.
                await Task.Delay(100);
                DependencyService.Get<MobileInventory.Services.ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
            // IOS Sometimes the Keyboard does not appear
            await Task.Run(async () =>
            {
                await Task.Delay(500);
                // The delayed work runs on a thread-pool thread, so the focus and cursor changes
                // are sent back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        nameEntry.Focus();
                        if (nameEntry.Text != null)
                        {
                            // Places the cursor after any existing text; for example, text "Kg"
                            // puts it at 2.
                            nameEntry.CursorPosition = nameEntry.Text.Length;
                        }
                    }
                );
            });
        }
    }
}
