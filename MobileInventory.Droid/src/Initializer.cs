/*
 * Creates a Keychain instance during Android startup and discards it; Init does nothing else, and
 * the Keychain constructor is empty.
 */
using Android.Content;
using FFImageLoading.Transformations;
using MobileInventory.Classes;
using MobileInventory.Services;
using Plugin.Media;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MobileInventory.Droid
{
    public static class Initializer
    {
        public static void Init()
        {
            var ignored = new Classes.Keychain();
        }

    }
}
