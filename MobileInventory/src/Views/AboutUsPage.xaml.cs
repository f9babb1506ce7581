/*
 * Shows the support e-mail and website from Constants and opens the app-store listing, the mail
 * composer, the website or its privacy-policy page when the matching effects view finishes its
 * animation. Each handler reports FeatureNotSupportedException and any other exception through the
 * same localized Error/OK alert.
 */
using MobileInventory.Resources;
using Syncfusion.XForms.EffectsView;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
	{				
		public AboutUsPage()
		{
			InitializeComponent();
            supportEmailLabel.Text = Constants.SupportEmail;
            webSiteUrlLabel.Text = Constants.WebSiteUrl;
        }

		private async void ReviewOnStoreSfEffectsView_AnimationCompleted(object sender, EventArgs e)
		{
			try
			{
				var userCulture = RegionInfo.CurrentRegion.Name;
				userCulture = userCulture.ToLower();

				// Android opens the Play Store through the market: scheme with this app's package
				// name, and iOS opens a fixed App Store address; any other platform gets an empty
				// string.
				var url = Device.RuntimePlatform == Device.Android ? "market://details?id=" + AppInfo.PackageName : Device.RuntimePlatform == Device.iOS ? "https://itunes.apple.com/us/app/mobile-inventory-pro/idAPP_STORE_APP_ID?mt=8" : "";

				await Launcher.OpenAsync(url);
			}
			catch (FeatureNotSupportedException fnsEx)
			{
				await DisplayAlert(AppResources.Error, fnsEx.Message, AppResources.OK);
			}
			catch (Exception ex)
			{
				await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
			}
		}

		private async void SendEmailSfEffectsView_AnimationCompleted(object sender, EventArgs e)
		{
			try
			{
				List<string> recipients = new List<string>()
				{
					Constants.SupportEmail
				};

				EmailMessage message = new EmailMessage()
				{
					To = recipients
				};

				// Only the recipient is set, so the composer opens with an empty subject and body.
				await Email.ComposeAsync(message);
			}
			catch (FeatureNotSupportedException fnsEx)
			{
				// The platform's message comes first, and the localized EmailNotSupported text
				// follows on a new line.
				await DisplayAlert(AppResources.Error, fnsEx.Message + Environment.NewLine + AppResources.EmailNotSupported, AppResources.OK);
			}
			catch (Exception ex)
			{
				await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
			}
		}

		private async void VisitWebsiteSfEffectsView_AnimationCompleted(object sender, EventArgs e)
		{
			try
			{
				await Launcher.OpenAsync("https://" + Constants.WebSiteUrl);
			}
			catch (FeatureNotSupportedException fnsEx)
			{
				await DisplayAlert(AppResources.Error, fnsEx.Message, AppResources.OK);
			}
			catch (Exception ex)
			{
				await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
			}
		}

		private async void PrivacyPolicySfEffectsView_AnimationCompleted(object sender, EventArgs e)
		{
			try
			{
				await Launcher.OpenAsync("https://" + Constants.WebSiteUrl + "/privacy-policy/");
			}
			catch (FeatureNotSupportedException fnsEx)
			{
				await DisplayAlert(AppResources.Error, fnsEx.Message, AppResources.OK);
			}
			catch (Exception ex)
			{
				await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
			}
		}
	}
}
