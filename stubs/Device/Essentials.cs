// Stand-in for Xamarin.Essentials' DeviceDisplay (the served package throws for it off-device):
// the stand-in phone's display, 1080 x 2160 pixels at density 2.7 (400 x 800 units).
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2160, 2.7);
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
