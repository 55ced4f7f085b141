using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Velvara.Tests
{
    /// <summary>
    /// One site started as start.sh starts it, on free loopback ports in a fresh run folder, driven over HTTP.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// The test output folder (bin, configuration, framework) sits five levels below the
        /// repository root, which holds start.sh and tests.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        private readonly Process process;
        public readonly string RunDir = Directory.CreateTempSubdirectory("velvara").FullName;
        public readonly int WebPort = FreePort(), SqlPort = FreePort();
        public readonly string Url;
        public readonly CookieJar Cookies = new CookieJar();
        public readonly HttpClient Http;

        public Site()
        {
            var start = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { RedirectStandardOutput = true, UseShellExecute = false };
            start.Environment["RUN_DIR"] = RunDir;
            start.Environment["WEB_PORT"] = WebPort.ToString();
            start.Environment["SQL_PORT"] = SqlPort.ToString();
            start.Environment["SKIP_BUILD"] = "1";
            process = Process.Start(start);
            string line;
            // This blocks until start.sh prints its ready line. If the script exits first,
            // ReadLine returns null and the loop ends without that line.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Velvara Comic:")) { }
            Url = "http://127.0.0.1:" + WebPort;
            Http = Client(Cookies);
        }

        public HttpClient Client(CookieJar cookies)
        {
            // With UseCookies off, the jar alone writes the Cookie header, and redirects come back
            // as they are. A DelegatingHandler's inner handler cannot change after its first
            // request, so each jar serves one client only.
            cookies.InnerHandler = new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false };
            return new HttpClient(cookies) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so that start.sh
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Get(string path, HttpClient client = null)
        {
            // GetStringAsync throws on a non-success status, while Post below returns the body
            // whatever the status.
            return (client ?? Http).GetStringAsync(path).Result;
        }

        public string Post(string path, object form, HttpClient client = null)
        {
            // Each public property of the form object becomes a field, and Convert.ToString turns
            // null into an empty string.
            var fields = form.GetType().GetProperties().Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(form))));
            return (client ?? Http).PostAsync(path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public string Admin(object form, HttpClient client = null)
        {
            return Post("Admin.ashx", form, client);
        }

        public string Upload(string query, params (string Name, byte[] Data)[] files)
        {
            return Upload(Http, query, files);
        }

        public string Upload(HttpClient client, string query, params (string Name, byte[] Data)[] files)
        {
            var content = new MultipartFormDataContent();
            int i = 0;
            // Files go as file0, file1 and so on, in the order given.
            foreach (var file in files) content.Add(new ByteArrayContent(file.Data), "file" + i++, file.Name);
            return client.PostAsync("Service.ashx?Action=FileUpload&" + query, content).Result.Content.ReadAsStringAsync().Result;
        }

        public static JsonElement Json(string text)
        {
            return JsonDocument.Parse(text).RootElement;
        }

        /// <summary>The wizard's requests in order, as Installer/Script/Setup.js sends them.</summary>
        public JsonElement Install(string dbname, bool newDb = true, string pass = "secret", string dbpass = "x")
        {
            var db = new { dbhost = "127.0.0.1," + SqlPort, dbuser = "sa", dbpass };
            // These steps take no fields, and Json throws if any answer is not JSON.
            foreach (var step in new[] { "Index", "License", "CheckRun", "Connect" })
                Json(Post("Installer/Script/Setup.ashx?Action=" + step, new { }));
            Json(Post("Installer/Script/Setup.ashx?Action=SelectDB", db));
            var import = Json(Post("Installer/Script/Setup.ashx?Action=Import", new { db.dbhost, db.dbuser, db.dbpass, dbname, NewDB = newDb ? "Yes" : "No" }));
            // A failed import ends the wizard here, and that step's answer is returned to the
            // caller.
            if (import.GetProperty("State").GetInt32() != 0) return import;
            Json(Post("Installer/Script/Setup.ashx?Action=CreateUser", new { }));
            var end = Json(Post("Installer/Script/Setup.ashx?Action=End", new { db.dbhost, db.dbuser, db.dbpass, dbname, loginname = "admin", username = "站长", userpass = pass, email = "admin@example.com" }));
            Thread.Sleep(2000); // Mono restarts the site once it sees the new Web.Config
            return end;
        }

        /// <summary>Signs in as the console's user does: reads the captcha image, then Login Check with its code.</summary>
        public string SignIn(HttpClient client, string user = "admin", string pass = "secret", string code = null)
        {
            // This tries at most ten images, and only one when a code is given.
            for (int i = 0; ; i++)
            {
                byte[] image = client.GetByteArrayAsync("Service.ashx?Action=ValiCode").Result;
                string answer = Admin(new { Module = "Login", Action = "Check", username = user, password = pass, code = code ?? Captcha.Read(image) }, client);
                // a last character cut off at the image's edge can be misread: the user asks for another image
                if (answer != "1" || code != null || i == 9) return answer;
            }
        }

        public static int Count(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Count;
        }

        public void Dispose()
        {
            // This kills the whole process tree that start.sh began, then removes the run folder.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(RunDir, true);
        }
    }

    /// <summary>The captcha image's code, read by Captcha/Reader.cs under Mono (built once per test run).</summary>
    public static class Captcha
    {
        /// <summary>
        /// Reader.cs is compiled on first use only and reused for every read in this test process.
        /// </summary>
        private static readonly Lazy<string> Reader = new Lazy<string>(() =>
        {
            string exe = Path.Combine(Directory.CreateTempSubdirectory("velvara-captcha").FullName, "Reader.exe");
            Run("mcs", "-r:System.Drawing", "-out:" + exe, Path.Combine(Site.Root, "tests", "Velvara.Tests", "Captcha", "Reader.cs"));
            return exe;
        });

        public static string Read(byte[] gif)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, gif);
            try
            {
                // The temp file is deleted even when mono fails.
                return Run("mono", Reader.Value, file).Trim();
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string Run(string program, params string[] arguments)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var argument in arguments) start.ArgumentList.Add(argument);
            using var process = Process.Start(start);
            // Output is read to the end before waiting, so a full pipe cannot stall the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// The browser's cookie handling for one site: the site sets its cookies with an empty domain attribute,
    /// which browsers take as the host and HttpClient's CookieContainer refuses.
    /// </summary>
    public class CookieJar : DelegatingHandler
    {
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        public string this[string name] => cookies[name];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // All stored cookies go in one header.
            if (cookies.Count > 0) request.Headers.Add("Cookie", string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)));
            var response = await base.SendAsync(request, token);
            foreach (var header in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : Array.Empty<string>())
            {
                // Only name=value is kept, and domain, path and expiry are ignored. A later cookie
                // with the same name replaces the earlier one, and a Set-Cookie without '=' makes
                // Substring throw.
                string pair = header.Split(';')[0];
                int eq = pair.IndexOf('=');
                cookies[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            return response;
        }
    }

    /// <summary>An installed site with the admin signed in, shared by the console and front-site tests.</summary>
    public class InstalledSite : Site
    {
        public InstalledSite()
        {
            // Its Cookies then carry the admin session that every test in the collection uses
            // through Http.
            Install("VelvaraComic");
            SignIn(Http);
        }
    }

    /// <summary>Console requests that several tests need, sent as Images/Js/_Adm.js sends them.</summary>
    public static class Requests
    {
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP4z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==");
        public static readonly byte[] Jpeg = Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");

        /// <summary>The id in the first $.Run(module,2,ID...) link of a list row holding the text.</summary>
        public static long Id(string list, string module, string text)
        {
            // Rows are cut at "<tr", and the first row with a cell exactly equal to text wins.
            // First throws when no row has it.
            var row = list.Split("<tr").First(r => r.Contains(">" + text + "<"));
            return long.Parse(Regex.Match(row, @"\$\.Run\(" + module + @",2,(\d+)").Groups[1].Value);
        }

        public static int AddCategory(this Site site, string name, string save)
        {
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Add", Name = name, Save = save, Key = name, Des = name }));
            return (int)Id(site.Admin(new { Module = "Category" }), "4", name);
        }

        public static long AddComic(this Site site, string name, int category, bool accept = true)
        {
            // The upload's answer is sent on as the comic's Face.
            string face = site.Upload("Mod=Face", ("face.png", Png));
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Add", ComicName = name, CategoryID = category, Author = "作者", OtherName = "", State = 0, Tag = "标签", Intro = name + "简介", Language = 0, Color = 0, Face = face }));
            // The new comic's id is read from the console's comic list by its exact name.
            long id = long.Parse(Regex.Match(site.Admin(new { Module = "Comic" }), @"\$\.Run\(5,2,(\d+),1\)"">" + Regex.Escape(name) + "<").Groups[1].Value);
            if (accept) Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Accept", ID = id }));
            return id;
        }

        public static long AddVolume(this Site site, long comic, string name, int order)
        {
            Assert.Equal("1", site.Admin(new { Module = "Volume", Action = "Add", CID = comic, VolumeName = name, OrderID = order }));
            var list = site.Admin(new { Module = "Volume", CID = comic });
            // The volume id is the last number in the row's $.Run(6,2,…,comic,id) link.
            return long.Parse(Regex.Match(list, @"\$\.Run\(6,2,\d+," + comic + @",(\d+)\)"">" + Regex.Escape(name) + "<").Groups[1].Value);
        }

        public static string[] Chapters(this Site site, long volume, int page = 1)
        {
            return Regex.Matches(site.Admin(new { Module = "Chapter", VID = volume, P = page }), @"<img id=""img\d+""[^>]*src=""([^""]+)""").Select(m => m.Groups[1].Value).ToArray();
        }
    }

    /// <summary>
    /// One InstalledSite serves all classes in the "site" collection. It is made before the first
    /// of them and disposed after the last.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<InstalledSite> { }
}
