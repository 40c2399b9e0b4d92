/*
 * Builds club or store product requests for the current program type and turns the XML reply into
 * flat strings. GetClubProductsResponse and GetServerResponse only pick a path or form-field name
 * from CoreAppData.appCurrentProgram and pass the request on to MainPage. GetClubDetails posts to
 * the same XML script and reads the reply with an XmlReader. It fills a ProductData whose label,
 * title and link lists are comma-terminated and whose details use "/x/" as separator, with one
 * slot per product.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Xml;




namespace MelleNix
{
    public class XMLForms
    {

        public async Task<string> GetClubProductsResponse(object sender, EventArgs e, string clubNumber)
        {

            // "Store/" is the default and the Jalvavia path. ElroTo uses "Club/". Example: store
            // 512 → LANRINIABaseURL + "Store/512/Product".
            string API_Url = CoreAppData.LANRINIABaseURL + "Store/";

            if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.Jalvavia)
            {
                API_Url = CoreAppData.LANRINIABaseURL + "Store/";
            }
            else if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.ElroTo)
            {
                API_Url = CoreAppData.LANRINIABaseURL + "Club/";
            }

            Console.WriteLine("GetClubProductsResponse " + API_Url + clubNumber + "/Product");
            // Only the built URL is passed to MainPage's authorised request helper.
            return await MainPage.main.GetServerResponseWithAuthorization(this, null, API_Url + clubNumber + "/Product");

        }

        public async Task<string> GetServerResponse(object sender, EventArgs e, string clubNumber)
        {

            // The ElroTo and default programs send "store=". Jalvavia sends "club=".
            var requestContent = "store=" + clubNumber + "&token=" + MainPage.main.apiToken + "&loginusername=" + Application.Current.Properties["loginusername"].ToString();

            // This branch builds the same body as the default, so only Jalvavia changes it. The
            // "loginusername" property must exist, or the indexer throws.
            if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.ElroTo)
            {
                requestContent = "store=" + clubNumber + "&token=" + MainPage.main.apiToken + "&loginusername=" + Application.Current.Properties["loginusername"].ToString();
            }
            else if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.Jalvavia)
            {
                requestContent = "club=" + clubNumber + "&token=" + MainPage.main.apiToken + "&loginusername=" + Application.Current.Properties["loginusername"].ToString();
            }

            Console.WriteLine("GetServerResponse " + clubNumber);

            return await MainPage.main.GetServerResponse(this, null, "https://shop.example/clubxml/getxml.php", requestContent);

        }


        public async Task<ProductData> GetClubDetails(string clubNumber)
        {

            // All four strings start empty, so a failed request or parse returns empty fields
            // rather than nulls.
            ProductData productData = new ProductData();

            productData.specialistLabels = "";
            productData.productTitles = "";
            productData.productLinks = "";
            productData.productDetails = "";

            // The default program sends "club=". Jalvavia sends "store=", which is the reverse of
            // GetServerResponse.
            var requestContent = "club=" + clubNumber + "&token=" + MainPage.main.apiToken + "&loginusername=" + Application.Current.Properties["loginusername"].ToString();

            if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.Jalvavia)
            {
                requestContent = "store=" + clubNumber + "&token=" + MainPage.main.apiToken + "&loginusername=" + Application.Current.Properties["loginusername"].ToString();
            }

            string data = await MainPage.main.GetServerResponse(this, null, "https://shop.example/clubxml/getxml.php", requestContent);


            // Only an empty reply skips parsing. A null reply reaches StringReader, throws, and is
            // caught below.
            if (data != "")
            {

                string renoType = "";

                // Records whether text followed the latest product. It starts true so the first
                // product adds no empty slot.
                bool lastWasText = true;

                try
                {

                    XmlReader reader = XmlReader.Create(new System.IO.StringReader(data));

                    while (reader.Read())
                    {

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (reader.Name == "renovator")
                                {
                                    // Each renovator sets the label for the products after it, as
                                    // "name (type)". A missing attribute adds nothing, since
                                    // concatenating null gives an empty string.
                                    renoType = reader.GetAttribute("name") + " (" + reader.GetAttribute("type") + ")";
                                }
                                else if (reader.Name == "product")
                                {

                                    // Two products in a row with no text between them get an empty
                                    // details slot here, which keeps details aligned with titles.
                                    // For example, P1 with text t1, P2 with none and P3 with t3
                                    // give titles "P1,P2,P3," and details "t1/x//x/t3/x/".
                                    if (!lastWasText)
                                    {
                                        productData.productDetails = productData.productDetails + "/x/";
                                    }
                                    lastWasText = false;

                                    productData.specialistLabels = productData.specialistLabels + renoType + ",";
                                    productData.productTitles = productData.productTitles + reader.GetAttribute("name") + ",";
                                    productData.productLinks = productData.productLinks + reader.GetAttribute("link") + ",";
                                }
                                break;
                            case XmlNodeType.Text:
                                // Any text node in the document is appended, not only one inside a
                                // product.
                                productData.productDetails = productData.productDetails + reader.Value + "/x/";
                                lastWasText = true;
                                break;
                            case XmlNodeType.XmlDeclaration:
                                break;
                        }
                    }

                    // A last product with no text still gets its empty "/x/" slot.
                    if (!lastWasText)
                    {
                        productData.productDetails = productData.productDetails + "/x/";
                    }

                    return productData;
                }
                catch (Exception)
                {
                }
            }

            // Reached on an empty reply or after a parse error. After an error, the fields hold
            // whatever was appended before the failure.
            return productData;
        }

    }
}
