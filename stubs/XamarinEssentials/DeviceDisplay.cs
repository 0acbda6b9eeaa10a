// Stand-in for Xamarin.Essentials (served, but every call throws on net10.0 and its Contact, Map
// and PermissionStatus clash with the app's types): only the APIs the app calls.
namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The phone's screen in pixels; the phone host may change it (e.g. to landscape).</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 2.75, DisplayOrientation.Portrait);

        public static bool KeepScreenOn { get; set; }
    }
}
