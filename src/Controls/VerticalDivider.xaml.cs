/*
 * Code-behind for a vertical divider view that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace MelleNix.Controls
{
    public partial class VerticalDivider : ContentView
    {
        public VerticalDivider()
        {
            InitializeComponent();
        }
    }
}
