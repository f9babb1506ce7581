// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay: the phone that stubs/Device plays (DEVICE_MANUFACTURER names its maker).
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => Environment.GetEnvironmentVariable("DEVICE_MANUFACTURER") ?? "Generic";

        /// <summary>
        /// Fixed here; Xamarin.Essentials reports the device's real model and OS version.
        /// </summary>
        public static string Model => "Phone";

        public static Version Version => new Version(13, 0);
    }

    public static class DeviceDisplay
    {
        private static bool keepScreenOn;

        /// <summary>
        /// A fixed display here, not the device's measured screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2160, 2.5);

        /// <summary>Held for the app; the phone prints each change.</summary>
        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                if (keepScreenOn != value)
                    Console.WriteLine(value ? "[screen] kept on" : "[screen] may turn off");
                keepScreenOn = value;
            }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }
}
