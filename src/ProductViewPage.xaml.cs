/*
 * Builds a list of products fetched for the stored club number, grouped under specialist headings,
 * and slides to a detail panel when a product is tapped. The server reply comes as four delimited
 * strings that are split into parallel arrays, where the same index links a title, its specialist,
 * its detail text and its link. A timer adds list rows one product per tick, so the list fills in
 * gradually. currentPage records whether the detail panel is showing, and the back button uses it
 * to either slide back or close the page through MainPage.
 */
using System;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleNix
{
    /// <summary>
    /// Holds the raw server reply; each property is a delimited list whose entries line up by
    /// position.
    /// </summary>
    public class ProductData
    {
        public string specialistLabels { get; set; }
        public string productTitles { get; set; }
        public string productDetails { get; set; }
        public string productLinks { get; set; }
    }
    
    public partial class ProductViewPage : ContentView {

        /// <summary>
        /// 0 while the list shows, 1 after sliding to the detail panel.
        /// </summary>
        int currentPage = 0;
        /// <summary>
        /// Index of the next product the timer will add; it advances by one per tick.
        /// </summary>
        int initializeListCurrentIndex = 0;
        /// <summary>
        /// Specialist whose heading was added last, so a new heading appears only when the label
        /// changes between consecutive products.
        /// </summary>
        string initializeListCurrentRenovator;

        /// <summary>
        /// Parallel arrays: entry i in each refers to the same product.
        /// </summary>
        string[] SpecialistLabels;
        string[] ProductDetails;
        string[] ProductTitles;
        string[] ProductLinks;
        /// <summary>
        /// Link of the most recently selected product that had a non-empty link; LinkOutClicked
        /// opens it.
        /// </summary>
        string lastLink = "";

        /// <summary>
        /// Button of the last opened product, reset when going back.
        /// </summary>
        Controls.ListIconButton currentlyPressedButton;

        public ProductViewPage() {
            InitializeComponent();

            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // A home-menu message from MainPage closes this page.
            MessagingCenter.Subscribe<MainPage>(this, "HomeMenuButtonClickedProductView", (sender) => HomeMenuButtonClickedProductView(sender, null));

            CreateProductListFromServer();
        }

        async void CreateProductListFromServer() {

            var xmlForms = new XMLForms();
            // The "clubnumber" property must already be stored before this page is built.
            var clubNumber = Application.Current.Properties["clubnumber"].ToString();

            var productData = await xmlForms.GetClubDetails(clubNumber);

            // With an empty specialist string, the disabled overlay and placeholder products stay
            // visible and no list is built.
            if(productData.specialistLabels != "") {
                ProductListingDisabledOverlay.IsVisible = false;
                StandInProducts.IsVisible = false;
                TabsParent.IsVisible = true;

                var delims = new string[] {","};
                // Details use "/x/" as the separator, so commas inside detail text don't split an
                // entry.
                var delims2 = new string[] {"/x/"};

                SpecialistLabels = productData.specialistLabels.Split(delims, StringSplitOptions.None);
                ProductTitles = productData.productTitles.Split(delims, StringSplitOptions.None);
                ProductDetails = productData.productDetails.Split(delims2, StringSplitOptions.None);
                ProductLinks = productData.productLinks.Split(delims, StringSplitOptions.None);
            
                // Each 5 ms tick adds at most one heading and one row, and returning false stops
                // the timer. Example: labels "A,A,B" and titles "t1,t2,t3" give heading A with t1,
                // then t2, then heading B with t3, and a fourth tick stops.
                Device.StartTimer(TimeSpan.FromMilliseconds(5), () => {
                    if(initializeListCurrentIndex == 0 && SpecialistLabels.Length > 0 && SpecialistLabels[0] != "") {
                        AddRenovatorTitle(SpecialistLabels[0]);
                        initializeListCurrentRenovator = SpecialistLabels[0];
                    }

                    if(ProductTitles.Length > initializeListCurrentIndex) {
                        if(SpecialistLabels.Length > initializeListCurrentIndex && SpecialistLabels[initializeListCurrentIndex] != initializeListCurrentRenovator && SpecialistLabels[initializeListCurrentIndex] != "")
                        {
                            AddRenovatorTitle(SpecialistLabels[initializeListCurrentIndex]);
                            initializeListCurrentRenovator = SpecialistLabels[initializeListCurrentIndex];
                        }

                        var icon = ProductDefinitions.GetIconFromProductString(ProductTitles[initializeListCurrentIndex]);
                        // An empty title gets no button but still uses up its index, which keeps
                        // the indices aligned with the other arrays.
                        if(ProductTitles[initializeListCurrentIndex] != "") {
                            AddListButton(ProductTitles[initializeListCurrentIndex], icon, initializeListCurrentIndex);
                        }
                    }
                    else {
                        return false;
                    }
                    initializeListCurrentIndex += 1;
                    return true;
                });
            }



        }

        void LinkOutClicked(object sender, EventArgs args) {
            if(lastLink != null) {
                Device.OpenUri(new Uri(lastLink));
            }
        }

        void AddListButton(string title, string icon, int productID) {
            var button = new Controls.ListIconButton();

            button.Icon = icon;
            button.Text = title;
            // Captures productID so that selection reads the matching entries of the parallel
            // arrays.
            button.OnClickCommand = new Command(() => LeadProductSelected(title, icon, productID, button));

            LeadsProductListView.Children.Add(button);

            var divider = new Controls.HorizontalDivider();
            LeadsProductListView.Children.Add(divider);
        }

        void AddRenovatorTitle(string title) {

            var titleLayout = new StackLayout(){Orientation = StackOrientation.Horizontal};
            var titleLabel = new Label()
            {
                Text = title,
                Margin = new Thickness(10),
                FontFamily = "Avenir",
                FontSize = 22,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex(Application.Current.Resources["MainThemeBlueText"].ToString())
            };
            titleLayout.Children.Add(titleLabel);
            LeadsProductListView.Children.Add(titleLayout);

            var divider = new Controls.HorizontalDivider();
            LeadsProductListView.Children.Add(divider);
        }

        /// <summary>
        /// Fills the detail panel from the arrays at productID; bounds checks leave fields blank or
        /// unchanged when an array is shorter.
        /// </summary>
        void LeadProductSelected(string Text, string Icon, int productID, Controls.ListIconButton button)
        {
            currentlyPressedButton = button;

            ProductHeaderTitle.Text = Text;
            ProductHeaderIcon.Source = Icon;
            SpecialistLabel.Text = "Specialist: " + (SpecialistLabels.Length > productID ? SpecialistLabels[productID] : "");

            // Hidden first so a product without a link doesn't show the previous product's button.
            LinkOutButton.IsVisible = false;

            if(ProductLinks.Length > productID && ProductLinks[productID] != null && ProductLinks[productID] != "") {
                LinkOutButton.IsVisible = true;
                lastLink = ProductLinks[productID];
            }

            if(ProductDetails.Length > productID) {
                ProductDetailsLabel.Text = ProductDetails[productID];
            }

            TransitionPage();
        }

        void TransitionPage()
        {
            currentPage = 1;
            // Slides the tabs left by one screen width over 500 ms to reveal the detail panel.
            TabsParent.TranslateTo(-MainPage.screenWidth, 0, 500, Easing.SinInOut);
        }

        void TransitionToProductView()
        {
            currentPage = 1;
            ProductsParentView.TranslateTo(-380, 0, 500, Easing.SinInOut);
        }

        void HideAllProductViews() {
        }

        private async void BackButtonClicked(object sender, EventArgs args) {

            if(currentlyPressedButton != null) {
                currentlyPressedButton.Reset();
            }


            // On the detail panel, back slides the tabs into place; on the list, it closes the
            // page.
            if(currentPage == 1) {
                currentPage = 0;
                TabsParent.TranslateTo(0,  0, 500, Easing.SinInOut);
            }
            else {
                MainPage.main.CloseInnerPage(this, null);
            }
        }

        void HomeMenuButtonClickedProductView(object sender, EventArgs args)
        {
            // Resets the product view position before the page closes.
            ProductsParentView.TranslateTo(0, 0, 500, Easing.SinInOut);
            MainPage.main.CloseInnerPage(this, null);
        }
    }
}
