/*
 * Calls lookup classes, a view model and controls directly, without moving through app pages. The
 * first test checks club location and concession lookups keyed by exact store-number strings,
 * product name correction and icon choice, and how ProductListViewModel numbers products across
 * SetProducts calls. The second checks that HybridWebView runs its registered action only between
 * registration and Cleanup, then starts the app so a ListIconButton can run its color animation
 * and tap command on Phone.Loop.
 */
using Xamarin.Forms;
using Xunit;

namespace MelleNix.Tests
{
    public class PlainCallTests : AppTest
    {
        [Fact]
        public void LookupTablesAndProductNames()
        {
            Assert.Equal("Wadsworth, OH", ClubData.GetLocationForClubNumber("2966"));
            // Lookups match the exact string, so a leading zero finds nothing and gives an empty
            // string.
            Assert.Equal("", ClubData.GetLocationForClubNumber("02966"));
            var concessions = new ClubConcessions();
            // A concession list is one comma-separated string with empty fields kept, so a company
            // can be read by position, as with index 27 for store 8241.
            Assert.StartsWith(",,,,Statewide Remodeling Inc,", concessions.GetConcessionListForClub("4720"));
            Assert.Equal("", concessions.GetConcessionListForClub("1"));
            Assert.Equal("Suntech Heat & Air", concessions.GetConcessionListForClub("8241").Split(',')[27]);
            Assert.False(concessions.IsProductServicedByCompany("4720", "Windows", "Power- Austin"));
            Assert.Equal("Walk-In Tubs", ProductDefinitions.GetCorrectedProductString("Walk-in Bath-S"));
            Assert.Equal("Unknown", ProductDefinitions.GetCorrectedProductString("Unknown"));
            Assert.Equal("producticonwalkintubs.png", ProductDefinitions.GetIconFromProductString("Walk-In Tubs"));
            // The uncorrected name gets the windows icon, not the tub icon, so icons depend on the
            // corrected names.
            Assert.Equal("producticonwindows.png", ProductDefinitions.GetIconFromProductString("Walk-in Bath"));

            var products = new ProductListViewModel();
            products.SetProducts(new[] { "Gutters", "Roofing" });
            products.SetProducts(new[] { "Siding" });
            // Products are appended across calls while ProductId restarts at 0 for each call: two
            // names, then one, give ids 0, 1, 0.
            Assert.Equal(new[] { 0, 1, 0 }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(products.Products, p => p.ProductId)));
            Assert.Equal("producticonroofing.png", products.Products[1].ProductIcon);
        }

        [Fact]
        public void WebViewActionsAndColorAnimation()
        {
            string received = null;
            var web = new HybridWebView();
            // Calls before registration, with null data, or after Cleanup reach no action; only
            // the call with data in between does.
            web.InvokeAction("ignored");
            web.RegisterAction(data => received = data);
            web.InvokeAction(null);
            Assert.Null(received);
            web.InvokeAction("hello");
            Assert.Equal("hello", received);
            web.Cleanup();
            web.InvokeAction("later");
            Assert.Equal("hello", received);

            Start();
            int runs = 0;
            var button = new Controls.ListIconButton { Text = "Row", OnClickCommand = new Command(() => runs++) };
            Color last = Color.Default;
            // Both the animation and the tap run on Phone.Loop, and Settle lets them finish,
            // leaving the last reported color on the target.
            Phone.Loop.Send(_ => button.ColorTo(Color.Black, Color.White, c => last = c, 10), null);
            Phone.Settle(0.1);
            Assert.Equal(Color.White, last);
            var background = button.FindByName<StackLayout>("ButtonBackground");
            Phone.Loop.Send(_ => ((TapGestureRecognizer)background.GestureRecognizers[0]).SendTapped(background), null);
            Phone.Settle(0.2);
            Assert.Equal(1, runs);
        }
    }
}
