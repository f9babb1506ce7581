/*
 * Applies the saved theme choice, loads the app's XAML, registers the component license and
 * reports construction and each lifecycle transition as a named analytics event.
 */
using CommonModels;
using Microsoft.AppCenter.Analytics;
using MobileInventory.Views;
using SharedModels;
using Xamarin.Forms;

namespace MobileInventory {
	public partial class App : Xamarin.Forms.Application {
		public App() {
			SettingsService settingsService = new SettingsService();
			// An appStyle of 0 follows the system theme and 1 forces light; any other value, such
			// as 2 or -1, falls through to dark.
			if ( settingsService.appStyle == 0 ) {
				Current.UserAppTheme = OSAppTheme.Unspecified;
			}
			else if ( settingsService.appStyle == 1 ) {
				Current.UserAppTheme = OSAppTheme.Light;
			}
			else {
				Current.UserAppTheme = OSAppTheme.Dark;
			}

			InitializeComponent();

			Analytics.TrackEvent( "Intent!" );

			_ = new Syncfusion.Licensing.SyncfusionLicenseProvider();
			Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense( syncfusionKey );
		}

		protected override void OnStart() {
			Analytics.TrackEvent( "App Start!" );
		}
		protected override void OnSleep() {
			Analytics.TrackEvent( "App Sleep!" );
		}
		protected override void OnResume() {
			Analytics.TrackEvent( "App Resume!" );
		}
	}
}
