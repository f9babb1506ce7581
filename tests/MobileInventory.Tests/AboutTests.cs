/*
 * Each test sets the UI culture, starts the phone past the tips with the flyout open, taps an
 * entry and checks the screen text the phone returns. The links test captures what the Email and
 * Launcher stubs print to the console and compares it line by line with the support mail, the web
 * site, its privacy page and the store page of the app's package.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using MobileInventory.Device;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>About us and the release notes, reached from the flyout.</summary>
    public class AboutTests : IsolatedTest
    {
        private static Phone StartIn(string language)
        {
            // Set before Phone.Start, so the app starts in this language.
            CultureInfo.CurrentUICulture = new CultureInfo(language);
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            return phone;
        }

        [Fact]
        public void About_us_hands_the_store_mail_site_and_policy_links_to_the_phone() => Run(() =>
        {
            var phone = StartIn("en-US");
            Assert.Contains("supportEmailLabel: " + Constants.SupportEmail, phone.Execute("tap About us"));

            var printed = new StringWriter();
            Console.SetOut(printed);
            foreach (var link in new[] { "Send email", "Visit our web site", "Privacy policy", "Review on google play" })
                phone.Execute("tap " + link);
            // TrimEntries drops the \r of Windows line ends and RemoveEmptyEntries drops the empty
            // piece after the last newline, leaving one entry per printed line.
            Assert.Equal(new[] { "[email] to " + Constants.SupportEmail, "[open] https://" + Constants.WebSiteUrl, "[open] https://" + Constants.WebSiteUrl + "/privacy-policy/", "[open] market://details?id=" + Xamarin.Essentials.AppInfo.PackageName },
                printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            return Task.CompletedTask;
        });

        [Fact]
        public void Release_notes_follow_the_phones_language() => Run(() =>
        {
            var phone = StartIn("hr-HR");
            Assert.Contains("Bilješke o izdanju aplikacije MobileInventory za Android.", phone.Execute("tap Release notes"));
            // Changed while the app runs; reopening the page must then give the English text, not
            // the Croatian one shown before.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            phone.Execute("back");
            phone.Execute("flyout");
            Assert.Contains("Release notes of MobileInventory for Android.", phone.Execute("tap Release notes"));
            return Task.CompletedTask;
        });
    }
}
