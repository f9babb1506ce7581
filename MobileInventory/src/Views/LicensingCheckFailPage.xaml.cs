/*
 * Page shown when licensing fails: it lets the user re-run the platform purchase check and routes
 * by the result, or close the app through a platform service.
 */
#pragma warning disable CS0169, CS0649, CS8019, CS1591

namespace MobileInventory.Views
{
/// <summary>
///     <para>
///         Represents a ContentPage.
///     </para>
/// </summary>
[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public partial class LicensingCheckFailPage : global::Xamarin.Forms.ContentPage {
    public LicensingCheckFailPage() { InitializeComponent(); }

    async void tryAgainSfButton_Clicked(object sender, System.EventArgs e)
    {
        // Only Android and iOS re-check purchases; other platforms decide on the current
        // App.HasAccess and App.HasInternet values.
        if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            await App.CheckPurchasesAndroid();
        else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            await App.CheckPurchasesIos();

        // Access opens the lists route; otherwise internet decides between purchase options with
        // the flyout disabled and a warning that keeps the user here.
        if(App.HasAccess) 
            await Xamarin.Forms.Shell.Current.GoToAsync("//lists");
        else if(!App.HasAccess && App.HasInternet)
            await Xamarin.Forms.Shell.Current.GoToAsync("//puchaseOptions?flyoutDisabled=true");
        else
            await this.DisplayAlert(MobileInventory.Resources.AppResources.Warning, MobileInventory.Resources.AppResources.InternetConnectionStillUnavailable, MobileInventory.Resources.AppResources.OK);
    }

    void exitAppSfButton_Clicked(object sender, System.EventArgs e)
    {
        // Closing is delegated to the ICloseApp implementation registered with DependencyService.
        Xamarin.Forms.DependencyService.Get<Services.ICloseApp>().CloseApp();
    }
}
}
