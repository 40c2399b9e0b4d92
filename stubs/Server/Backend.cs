// Stand-in for every server the app calls: the program's REST API (token, check-in and out,
// products, pictures) and the PHP endpoints (login, store list, store products, documents, logs,
// photo notices, time corrections, remote settings, geofences). It listens on 127.0.0.1 as an HTTP
// proxy: a CONNECT is answered and served over TLS with one self-signed certificate naming every
// host the app uses (made once, kept in the data folder, trusted through CurrentUser\Root), then
// the decrypted stream goes to the routes below, which work from data.json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleNix.Server
{
    public class Visit
    {
        public string Login, Store, Type;
        public DateTime Time;
    }

    public class Backend
    {
        static readonly string[] Hosts =
        {
            "api.program-one.example", "api.program-two.example", "api.partner-service.example", "checkin-server.example",
            "shop.example", "shop.leadsservice.example", "shop.storefinder.example", "files.homeportal.example",
            "app.example", "www.reports-portal.example", "localhost"
        };

        public JObject Data { get; }
        public JObject RemoteSettings => (JObject)Data["remoteSettings"];
        public string DataFolder { get; }
        public int Port { get; private set; }
        /// <summary>While set, every request is answered 503 with no body, as by a server that is down.</summary>
        public bool Down { get; set; }
        /// <summary>While set, every request is dropped unanswered, as when the server cannot be reached.</summary>
        public bool Unreachable { get; set; }
        /// <summary>While set, every request is answered 200 with this text, as by a server that answers out of turn.</summary>
        public string Reply { get; set; }
        public int TokenRequests;
        public List<Visit> Visits { get; } = new List<Visit>();
        /// <summary>Each request to a recording route: its path and form fields.</summary>
        public List<(string Path, IFormCollection Form)> Records { get; } = new List<(string, IFormCollection)>();
        readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        X509Certificate2 certificate;
        int routesPort;
        TcpListener listener;
        WebApplication web;

        public Backend(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Environment.GetEnvironmentVariable("MELLENIX_SERVER_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelleNix.Server");
            Directory.CreateDirectory(DataFolder);
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        }

        IEnumerable<JToken> Stores => Data["stores"];
        JToken Store(string number) => Stores.FirstOrDefault(s => (string)s["number"] == number);
        JToken Account(string login, string password) => Data["accounts"].FirstOrDefault(a => (string)a["login"] == login && (string)a["password"] == password);

        public async Task StartAsync(int port)
        {
            certificate = Certificate();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            web = builder.Build();
            MapRoutes(web);
            await web.StartAsync();
            routesPort = new Uri(web.Urls.First()).Port;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Ends when the web host shuts down (Ctrl+C or SIGTERM).
        /// </summary>
        public Task WaitForShutdownAsync() => web.WaitForShutdownAsync();

        public async Task StopAsync()
        {
            listener.Stop();
            await web.StopAsync();
        }

        // ---- the proxy ----

        X509Certificate2 Certificate()
        {
            string file = Path.Combine(DataFolder, "proxy-certificate.pfx");
            if (!File.Exists(file))
            {
                using RSA key = RSA.Create(2048);
                var request = new CertificateRequest("CN=MelleNix backend stand-in " + Guid.NewGuid().ToString("N"), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                foreach (string host in Hosts) names.AddDnsName(host);
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
                File.WriteAllBytes(file, made.Export(X509ContentType.Pkcs12));
            }
            X509Certificate2 cert = X509CertificateLoader.LoadPkcs12FromFile(file, null);
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            if (root.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                root.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
            return cert;
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] head = await ReadHead(stream);
                    string firstLine = Encoding.ASCII.GetString(head).Split("\r\n")[0];
                    Stream inner = stream;
                    // Unlike an HTTP proxy, a CONNECT is never tunnelled to the host it names. TLS
                    // ends here with the one local certificate, and the decrypted requests go to
                    // the local routes, whatever their host.
                    if (firstLine.StartsWith("CONNECT "))
                    {
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(certificate);
                        inner = tls;
                        head = Array.Empty<byte>();
                    }
                    using var routes = new TcpClient();
                    await routes.ConnectAsync(IPAddress.Loopback, routesPort);
                    NetworkStream routesStream = routes.GetStream();
                    // A plain-HTTP request's head, its request line and headers as read, is
                    // replayed to the local routes too, so it is answered here rather than
                    // forwarded to its host. After a CONNECT the head was the CONNECT itself and
                    // is dropped.
                    await routesStream.WriteAsync(head);
                    await Task.WhenAny(inner.CopyToAsync(routesStream), routesStream.CopyToAsync(inner));
                }
                catch (Exception) { }
            }
        }

        static async Task<byte[]> ReadHead(Stream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                if (await stream.ReadAsync(one) == 0) throw new IOException("closed");
                head.Add(one[0]);
            }
            return head.ToArray();
        }

        // ---- the routes ----

        string LoginOf(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out string login) ? login : null;
        }

        void Record(string path, IFormCollection form)
        {
            lock (Records) Records.Add((path, form));
            File.AppendAllText(Path.Combine(DataFolder, "records.log"), DateTime.Now.ToString("s") + " " + path + " " + string.Join("&", form.Select(f => f.Key + "=" + f.Value)) + "\n");
        }

        void MapRoutes(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                if (Unreachable) context.Abort();
                else if (Down) context.Response.StatusCode = 503;
                else if (Reply != null) await context.Response.WriteAsync(Reply);
                else await next();
            });

            app.MapPost("/geoapplogin.php", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                JToken account = Account(form["loginusername"], form["loginpassword"]);
                return account == null ? "notfound" : "complete/x/" + account["name"] + "/x/" + account["company"];
            });

            app.MapPost("/api/Authenticate", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                System.Threading.Interlocked.Increment(ref TokenRequests);
                JToken account = Account(form["username"], form["password"]);
                if (account == null) return Results.Unauthorized();
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                tokens[token] = (string)account["login"];
                return Results.Text(JsonConvert.SerializeObject(token), "application/json");
            });

            app.MapGet("/api/CheckConnection", () => Results.Text("true", "application/json"));

            foreach (string type in new[] { "CheckIn", "CheckOut" })
            {
                app.MapPost("/Geo/" + type, async (HttpRequest request) =>
                {
                    string login = LoginOf(request);
                    if (login == null) return Results.Text("Authorization has been denied for this request.", statusCode: 401);
                    JObject body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                    string store = (string)(body["StoreNumber"] ?? body["ClubNumber"]);
                    if (store == null || Store(store) == null) return Results.Text("Unknown store " + store, statusCode: 400);
                    DateTime time = DateTime.ParseExact((string)body[type + "DateTime"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    lock (Visits) Visits.Add(new Visit { Login = login, Store = store, Type = type, Time = time });
                    return Results.Ok();
                });
            }

            foreach (string prefix in new[] { "Store", "Club" })
            {
                app.MapPost("/" + prefix + "/{number}/Product", (HttpRequest request, string number) =>
                {
                    if (LoginOf(request) == null) return Results.Unauthorized();
                    JToken store = Store(number);
                    if (store == null) return Results.NotFound();
                    var products = store["renovators"].SelectMany(r => r["products"]).Select(p => new { product = (string)p["name"] });
                    return Results.Text(JsonConvert.SerializeObject(products), "application/json");
                });
            }

            foreach (string route in new[] { "/Store/{number}/LeaseSchedule/Picture", "/Club/{number}/ServiceSchedule/Picture" })
            {
                app.MapPost(route, async (HttpRequest request, string number) =>
                {
                    if (LoginOf(request) == null) return Results.Unauthorized();
                    if (Store(number) == null) return Results.NotFound();
                    IFormCollection form = await request.ReadFormAsync();
                    IFormFile image = form.Files["ImageFile"];
                    if (image == null) return Results.BadRequest("No ImageFile");
                    string folder = Path.Combine(DataFolder, "pictures", number);
                    Directory.CreateDirectory(folder);
                    using (FileStream file = File.Create(Path.Combine(folder, form["Name"] + " " + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".jpg")))
                        await image.CopyToAsync(file);
                    return Results.Ok();
                });
            }

            foreach (string route in new[] { "/geoappphotosubmitted.php", "/geonew/geoappsubmitlog.php" })
            {
                app.MapPost(route, async (HttpRequest request) =>
                {
                    Record(route, await request.ReadFormAsync());
                    return "complete";
                });
            }

            app.MapPost("/reports/geoappcorrectionsubmit.php", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                string login = tokens.TryGetValue(((string)form["token"] ?? "").Replace("\"", ""), out string l) ? l : form["loginusername"];
                DateTime corrected = DateTime.Today.AddHours(int.Parse(form["timehour"])).AddMinutes(int.Parse(form["timeminute"]));
                bool checkedIn;
                lock (Visits) checkedIn = Visits.Any(v => v.Type == "CheckIn" && v.Login == login && v.Store == form["clubnumber"] && v.Time.Date == DateTime.Today);
                if (!checkedIn) return Results.Text("No check-in today at store " + form["clubnumber"] + " for " + login, statusCode: 400);
                if (corrected > DateTime.Now) return Results.Text("The corrected time is later than now", statusCode: 400);
                Record("/reports/geoappcorrectionsubmit.php", form);
                return Results.Ok();
            });

            app.MapPost("/geonew/generatestorelist.php", () =>
            {
                var states = Stores.GroupBy(s => (string)s["state"]).OrderBy(g => g.Key).Select(state =>
                    new XElement("StoreLocationState", new XElement("Name", state.Key),
                        new XElement("ArrayOfStoreLocationCity", state.Select(store =>
                            new XElement("StoreLocationCity", new XElement("Name", store["city"] + " #" + store["number"]), new XElement("StoreNumber", (string)store["number"]))))));
                return Results.Text(new XElement("ArrayOfStoreLocationState", states).ToString(), "text/xml");
            });

            app.MapPost("/clubxml/getxml.php", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                JToken store = Store(form.ContainsKey("store") ? form["store"] : form["club"]);
                if (store == null || !store["renovators"].Any()) return "";
                return new XElement("store", store["renovators"].Select(r => new XElement("renovator",
                    new XAttribute("name", (string)r["name"]), new XAttribute("type", (string)r["type"]),
                    r["products"].Select(p => new XElement("product", new XAttribute("name", (string)p["name"]), new XAttribute("link", (string)p["link"]), (string)p["details"]))))).ToString();
            });

            app.MapPost("/geonew/documents/{program}/documents.php", () => Results.Text(Data["documents"].ToString(), "application/json"));

            app.MapGet("/geonew/documents/{program}/{file}", (string file) =>
            {
                JToken document = Data["documents"].FirstOrDefault(d => (string)d["filename"] == file);
                return document == null ? Results.NotFound() : Results.File(Pdf((string)document["title"]), "application/pdf");
            });

            app.MapPost("/geonew/remotesettings.php", () => Results.Text(RemoteSettings.ToString(), "application/json"));

            app.MapPost("/geonew/geofences.php", () => Results.Text(JsonConvert.SerializeObject(new
            {
                clubStringArray = Stores.Select(s => (string)s["number"]),
                clubLatitudeArray = Stores.Select(s => (double)s["latitude"]),
                clubLongitudeArray = Stores.Select(s => (double)s["longitude"])
            }), "application/json"));
        }

        /// <summary>
        /// A one-page PDF showing the title.
        /// </summary>
        static byte[] Pdf(string title)
        {
            string text = "BT /F1 24 Tf 72 720 Td (" + title.Replace("(", "").Replace(")", "") + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
