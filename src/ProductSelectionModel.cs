/*
 * Data for one product entry: display name, ids, icon file name and color; SetProducts fills
 * ProductId but never Id.
 */
using Xamarin.Forms;

namespace MelleNix
{
    public class ProductSelectionModel
    {
        public string ProductString { get; set; }
        public int ProductId { get; set; }
        public int Id { get; set; }

        public string ProductIcon { get; set; }

        public Color BackgroundColor { get; set; }
    }
}
