using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MobileInventory.Services
{
    /// <summary>
    /// Reads the current time from the Date header of a web server's answer, so the licence check
    /// does not trust the phone's clock. The server is the "InternetTimeUrl" setting (the product
    /// website by default). DateTime.MinValue means there was no answer, i.e. no internet.
    /// </summary>
    public class InternetTimeService : IInternetTimeService
    {
        public async Task<DateTime> GetCurrentDateTime()
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, Preferences.Get("InternetTimeUrl", "https://" + Constants.WebSiteUrl))).ConfigureAwait(false))
                {
                    return response.Headers.Date?.UtcDateTime ?? DateTime.MinValue;
                }
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
