/*
 * Wraps one shared HttpClient that every request in the class goes through, created on first use
 * with a localhost:8080 base address and no-cache set. Each call runs InitializeClient first,
 * which resets the Clientid header to CoreAppData.currentClientId and clears Authorization. The
 * authenticated methods set their bearer token only after that reset, so this order must be kept.
 * The four POST methods differ only in content type and whether a token is added, and they return
 * null on any exception. CheckLANRINIAServer fetches a connection-check endpoint and returns its
 * body, or "false" on failure.
 */
#pragma warning disable 1591

using System;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MelleNix
{
    public static class ConnectionHandler
    {

        /// <summary>
        /// Created once and reused by every method here. Its default headers are rewritten on each
        /// call, so they hold whatever the latest call set.
        /// </summary>
        static HttpClient sharedClient;

        public static void InitializeClient()
        {

            if (sharedClient == null)
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://localhost:8080");
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true
                };

                // When the remote flag is set, cached DNS entries are refreshed after one minute
                // (60000 ms). This is a static ServicePointManager setting, not one on this
                // client.
                if (MainPage.main.remoteData.dnsTimeoutFix == true)
                {
                    ServicePointManager.DnsRefreshTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                }

                sharedClient = client;
            }

            // Removing before adding keeps a single Clientid value, since Add appends rather than
            // replaces. Authorization is cleared so a token from an earlier authenticated call is
            // not sent on plain ones.
            sharedClient.DefaultRequestHeaders.Remove("Clientid");
            sharedClient.DefaultRequestHeaders.Remove("ClientSecret");
            sharedClient.DefaultRequestHeaders.Remove("ClientId");
            sharedClient.DefaultRequestHeaders.Add("Clientid", CoreAppData.currentClientId);
            sharedClient.DefaultRequestHeaders.Authorization = null;

        }


        public static async Task<HttpResponseMessage> PostAsync (object sender, EventArgs e, string location, string requestContent)
        {

            Console.WriteLine("PostAsync");

            InitializeClient();

            try
        {
            string contentType = "application/x-www-form-urlencoded";
            // A relative location resolves against BaseAddress, and an absolute one is used as is.
            // A non-success status still comes back as a response; only an exception becomes null,
            // so callers must check for both.
            return await sharedClient.PostAsync(location, new StringContent(requestContent, Encoding.UTF8, contentType));

        }
            catch (Exception)
            {

                return null;

            }

}

public static async Task<HttpResponseMessage> PostAsyncWithAuthentication (object sender, EventArgs e, string location, string requestContent, string token)
        {

            Console.WriteLine("PostAsync");

            InitializeClient();

            // Set after InitializeClient, which would otherwise clear it.
            sharedClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                string contentType = "application/x-www-form-urlencoded";
                return await sharedClient.PostAsync(location, new StringContent(requestContent, Encoding.UTF8, contentType));

            }
            catch (Exception)
            {

                return null;

            }

        }

        public static async Task<HttpResponseMessage> PostAsyncJSONWithAuthentication(object sender, EventArgs e, string location, string requestContent, string token)
        {

            Console.WriteLine("PostAsync");

            InitializeClient();

            sharedClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                string contentType = "application/json";
                return await sharedClient.PostAsync(location, new StringContent(requestContent, Encoding.UTF8, contentType));

            }
            catch (Exception)
            {

                return null;

            }

        }

        public static async Task<HttpResponseMessage> PostAsyncJSON(object sender, EventArgs e, string location, string requestContent)
        {

            Console.WriteLine("PostAsyncJSON");

            InitializeClient();

  

            try
            {
                string contentType = "application/json";
                return await sharedClient.PostAsync(location, new StringContent(requestContent, Encoding.UTF8, contentType));

            }
            catch (Exception)
            {

                return null;

            }

        }

        public static async Task<string> CheckLANRINIAServer()
        {

            Console.WriteLine("CheckLANRINIAServer");


            InitializeClient();

            try
            {
                string requestaddress = CoreAppData.LANRINIABaseURL + "api/CheckConnection";
                // Clearing first keeps JSON as the only Accept value, and it stays on the shared
                // client for later requests.
                sharedClient.DefaultRequestHeaders.Accept.Clear();
                sharedClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await sharedClient.GetAsync(requestaddress);
                string data = await response.Content.ReadAsStringAsync();

                return data;
 
            }
            catch (Exception)
            {

                // The caller gets the literal string "false" on any failure, and the server's body
                // unchanged on success.
                return "false";
            }
        }

    }
}
