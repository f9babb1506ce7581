/*
 * Exposes the app's website address and support email as read-only static properties, each
 * returning a private constant, so callers cannot change either value.
 */
namespace MobileInventory
{
    public static class Constants
    {
        private const string webSiteUrl = "stockapp.example";

        private const string supportEmail = "support@stockapp.example"; 
        
        
        public static string WebSiteUrl 
        { 
            get
            {
                return webSiteUrl;
            }                           
        }

        public static string SupportEmail
        {
            get
            {
                return supportEmail;
            }
        }
    }
}
