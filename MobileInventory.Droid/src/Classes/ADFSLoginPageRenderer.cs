/*
 * Starts an OAuth2 sign-in against the ADFS authorization server at App.VNEXTAUTHSERVERPATH as
 * soon as the renderer is constructed. The authenticator is built, published through
 * AuthenticationState.Authenticator, and given handlers for Completed, Error and
 * BrowsingCompleted. It is then handed to an OAuthLoginPresenter, which shows the login UI.
 */
using Android.App;
using FFImageLoading.Forms.Platform;
using MobileInventory.Classes;
using System;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MobileInventory.Droid.Classes
{
    public partial class ADFSLoginPageRenderer : PageRenderer
    {
        private OAuth2AuthenticatorADFS auth;
        bool IsShown;

        [Obsolete]
        public ADFSLoginPageRenderer()
        {
            if (!IsShown)
            {
                IsShown = true;
                // With isUsingNativeUI set to false, Xamarin.Auth uses its embedded web view
                // instead of a system browser tab.
                auth = new OAuth2AuthenticatorADFS(
                     clientId: "ID", // your OAuth2 client id
                     scope: "wsignin1.0", // the scopes for the particular API you're accessing
                     resource: "profile",
                     authorizeUrl: new Uri(App.VNEXTAUTHSERVERPATH), // the auth URL for the service
                     redirectUrl: new Uri("com.davcomobileinventory://localhost"), // the redirect URL for the service
                     getUsernameAsync: null,
                     isUsingNativeUI: false);

                AuthenticationState.Authenticator = auth;

                // Handlers are attached before Login is called, so events raised during the flow
                // reach them.
                auth.Completed += OnAuthCompleted;
                auth.Error += Auth_Error;
                auth.BrowsingCompleted += Auth_BrowsingCompleted;

                var presenter = new OAuthLoginPresenter();
                presenter.Login(auth);

            }
        }

        private void Auth_BrowsingCompleted(object sender, EventArgs e)
        {

        }

        private void Auth_Error(object sender, AuthenticatorErrorEventArgs e)
        {

        }
    }
}
