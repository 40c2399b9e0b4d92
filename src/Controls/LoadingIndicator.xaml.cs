using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleNix.Controls
{
    public partial class LoadingIndicator : ContentView
    {
        double loadingIconRotation = 0;

        public LoadingIndicator()
        {
            InitializeComponent();

            // Runs every 15 ms, 8 degrees a step, about one turn every 0.7 seconds, while the
            // control is on a page; once its view is taken off the page the timer stops.
            Device.StartTimer(TimeSpan.FromMilliseconds(15), () =>
            {
                RotatingIndicator.Rotation = loadingIconRotation;
                loadingIconRotation += 8;
                // Wrapping keeps the angle within 0 to 360 so it never grows without bound.
                if (loadingIconRotation > 360)
                {
                    loadingIconRotation -= 360;
                }
                Element root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root is Page;
			});
		}

        public void ShowCheckMark()
        {
            RotatingIndicator.IsVisible = false;
            Circle.Source = "checkinbuttoncheckeddark.png";
        }
    }
}
