// Xamarin.Forms with no renderer: the platform services, device info and system resources
// that Android's Forms.Init would give, on this machine's main loop.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Device
{
    public static class Platform
    {
        public static MainLoop Loop { get; private set; }

        /// <summary>Makes the calling thread the phone's main thread and sets Xamarin.Forms up on it.</summary>
        public static MainLoop Init()
        {
            Loop = new MainLoop();
            Loop.Attach();
            Xamarin.Forms.Device.PlatformServices = new PlatformServices(Loop);
            Xamarin.Forms.Device.Info = new ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            return Loop;
        }

        private sealed class PlatformServices : IPlatformServices
        {
            private readonly MainLoop loop;

            public PlatformServices(MainLoop loop) => this.loop = loop;

            public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
            /// <summary>
            /// The theme is fixed at Light here, whereas Forms on Android reports the phone's
            /// current light or dark setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Xamarin.Forms.Device.Android;

            public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
            public Ticker CreateTicker() => new InstantTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Isolated storage is not available in this stub and throws, where Forms on Android
            /// gives the app its own store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
            public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
            public void QuitApplication() => loop.QuitRequested = true;
            /// <summary>
            /// Every view measures 100 by 40 here whatever its constraints, while Forms on Android
            /// measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small or NamedSize.Caption => 12,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Header => 19,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14
            };
        }

        /// <summary>Animations end at once: there is no screen to draw them on.</summary>
        private sealed class InstantTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        private sealed class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2160);
            public override Size ScaledScreenSize => new Size(432, 864);
            public override double ScalingFactor => 2.5;
        }

        private sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
