/*
 * Fetches the current club's product list and caches it in application properties as one
 * comma-separated string. The club number it came from is stored next to it. ClubProductsData is
 * the shape of each element in the JSON array, and SetCachedProductList deserializes the list,
 * corrects each product name, and joins the names.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace MelleNix
{
    public class RenovationProducts
    {


        public  RenovationProducts()
        {

        }


         
        /// <summary>
        /// Each JSON object's "product" value fills product, which defaults to an empty string when
        /// the value is absent.
        /// </summary>
        public class ClubProductsData
        {
            public String product{ get; set; }
             
                public ClubProductsData()
            {
                 
                product = "";
                
             
            }
        }


        /// <summary>
        /// Is async void, so callers can't await it. The cache updates only after the server
        /// response arrives.
        /// </summary>
        public async void SetCachedProductList(object sender, EventArgs args)
        {
            var xmlForms = new XMLForms();
            String clubNumber = Application.Current.Properties["clubnumber"].ToString();
            // A missing "clubnumber" property throws on the line above, before this request is
            // made.
            String response = await xmlForms.GetClubProductsResponse(sender, args, clubNumber);
            Console.WriteLine("(From RenovationProducts) " + response);
            // An empty response skips caching entirely, so any earlier cached list stays in place.
            if (response != "")
            {
                string[] productList = null;
                string stringForProperties = "";
                var AllClubProducts = JsonConvert.DeserializeObject<List<ClubProductsData>>(response);
                 
                    productList = new string[AllClubProducts.Count];
                    for (int j = 0; j < AllClubProducts.Count; j++)
                    {
                        productList[j] = ProductDefinitions.GetCorrectedProductString(AllClubProducts[j].product);
                        // Each name passes through GetCorrectedProductString before joining. For
                        // example, ["a","b"] becomes "a,b", with the comma added only between
                        // items and never after the last.
                        stringForProperties += ProductDefinitions.GetCorrectedProductString(AllClubProducts[j].product);
                        if (j != AllClubProducts.Count - 1)
                        {
                            stringForProperties += ",";
                        }
                    }
                    // The club number is stored with the string, so the cached list can be matched
                    // to the club it came from.
                    Application.Current.Properties["productDataStringForClub"] = clubNumber;
                    Application.Current.Properties["productDataString"] = stringForProperties;
                    // The save isn't awaited, so the method finishes before the properties are
                    // written.
                    Application.Current.SavePropertiesAsync();
             
            }
        }

    }

}
