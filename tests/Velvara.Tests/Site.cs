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
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        private readonly Process process;
        public readonly string RunDir = Directory.CreateTempSubdirectory("velvara").FullName;
        public readonly int WebPort = FreePort(), SqlPort = FreePort();
        public readonly string Url;
        public readonly CookieContainer Cookies = new CookieContainer();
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
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Velvara Comic:")) { }
            Url = "http://127.0.0.1:" + WebPort;
            Http = Client(Cookies);
        }

        public HttpClient Client(CookieContainer cookies)
        {
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Get(string path, HttpClient client = null)
        {
            return (client ?? Http).GetStringAsync(path).Result;
        }

        public string Post(string path, object form, HttpClient client = null)
        {
            var fields = form.GetType().GetProperties().Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(form))));
            return (client ?? Http).PostAsync(path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public string Admin(object form, HttpClient client = null)
        {
            return Post("Admin.ashx", form, client);
        }

        public string Upload(string query, params (string Name, byte[] Data)[] files)
        {
            var content = new MultipartFormDataContent();
            int i = 0;
            foreach (var file in files) content.Add(new ByteArrayContent(file.Data), "file" + i++, file.Name);
            return Http.PostAsync("Service.ashx?Action=FileUpload&" + query, content).Result.Content.ReadAsStringAsync().Result;
        }

        public static JsonElement Json(string text)
        {
            return JsonDocument.Parse(text).RootElement;
        }

        /// <summary>The wizard's requests in order, as Installer/Script/Setup.js sends them.</summary>
        public JsonElement Install(string dbname, bool newDb = true, string pass = "secret")
        {
            var db = new { dbhost = "127.0.0.1," + SqlPort, dbuser = "sa", dbpass = "x" };
            foreach (var step in new[] { "Index", "License", "CheckRun", "Connect" })
                Json(Post("Installer/Script/Setup.ashx?Action=" + step, new { }));
            Json(Post("Installer/Script/Setup.ashx?Action=SelectDB", db));
            var import = Json(Post("Installer/Script/Setup.ashx?Action=Import", new { db.dbhost, db.dbuser, db.dbpass, dbname, NewDB = newDb ? "Yes" : "No" }));
            if (import.GetProperty("State").GetInt32() != 0) return import;
            Json(Post("Installer/Script/Setup.ashx?Action=CreateUser", new { }));
            return Json(Post("Installer/Script/Setup.ashx?Action=End", new { db.dbhost, db.dbuser, db.dbpass, dbname, loginname = "admin", username = "站长", userpass = pass, email = "admin@example.com" }));
        }

        /// <summary>Signs in as the console does: captcha image, then Login Check with the code it set.</summary>
        public string SignIn(HttpClient client, CookieContainer cookies, string user = "admin", string pass = "secret", string code = null)
        {
            client.GetByteArrayAsync("Service.ashx?Action=ValiCode").Wait();
            code ??= cookies.GetCookies(new Uri(Url))["VelvaraComic_Code"].Value;
            return Admin(new { Module = "Login", Action = "Check", username = user, password = pass, code }, client);
        }

        public static int Count(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Count;
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(RunDir, true);
        }
    }

    /// <summary>An installed site with the admin signed in, shared by the console and front-site tests.</summary>
    public class InstalledSite : Site
    {
        public InstalledSite()
        {
            Install("VelvaraComic");
            SignIn(Http, Cookies);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<InstalledSite> { }
}
