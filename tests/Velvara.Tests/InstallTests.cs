namespace Velvara.Tests
{
    /// <summary>The install wizard, on a site of its own.</summary>
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh, uninstalled site, and
        /// Dispose removes it.
        /// </summary>
        private readonly Site site = new Site();

        [Fact]
        public void WizardStepsInstallTheSiteAndItsAdmin()
        {
            Assert.Contains("安装文件夹依然存在", site.Get("Default.aspx"));
            Assert.Contains("Installer/Index.htm", site.Get("/"));
            var license = Site.Json(site.Get("Installer/Script/Setup.ashx?Action=License"));
            Assert.Contains("chkAgree", license.GetProperty("Info").GetString());
            Assert.Equal(0, Site.Json(site.Get("Installer/Script/Setup.ashx?Action=CheckRun")).GetProperty("State").GetInt32());

            // The database password holds a semicolon. The later sign-in shows that the connection
            // written to Web.Config still works.
            var end = site.Install("WizardDb", dbpass: "p;w");
            Assert.Equal("安装成功完成!", end.GetProperty("Title").GetString());
            Assert.Contains("WizardDb", File.ReadAllText(Path.Combine(site.RunDir, "web", "Web.Config")));
            // The wizard removes its own folder once it ends.
            Assert.False(Directory.Exists(Path.Combine(site.RunDir, "web", "Installer")));
            Assert.Contains("首页静态文件并不存在", site.Get("Default.aspx"));
            Assert.Equal("0", site.SignIn(site.Http));
            Assert.Equal("1", site.Admin(new { Module = "IsLogin" }));
        }

        [Fact]
        public void ImportClearsAnExistingDatabase()
        {
            var db = new { dbhost = "127.0.0.1," + site.SqlPort, dbuser = "sa", dbpass = "", dbname = "Existing" };
            var first = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=Import", new { db.dbhost, db.dbuser, db.dbpass, db.dbname, NewDB = "Yes" }));
            Assert.Equal(0, first.GetProperty("State").GetInt32());
            var listed = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=SelectDB", new { db.dbhost, db.dbuser, db.dbpass }));
            Assert.Contains("<option value=\"Existing\">", listed.GetProperty("DBList").GetString());
            // SelectDB lists the databases the user can install into, and master is not among
            // them.
            Assert.DoesNotContain("master", listed.GetProperty("DBList").GetString());

            // This installs over the database made above without creating it anew.
            var end = site.Install("Existing", newDb: false);
            Assert.Equal("安装成功完成!", end.GetProperty("Title").GetString());
            Assert.Equal("0", site.SignIn(site.Http));
        }

        [Fact]
        public void WizardShowsItsErrors()
        {
            // An empty database name stops Install at Import, which returns that step's answer.
            var empty = site.Install("");
            Assert.Equal(1, empty.GetProperty("State").GetInt32());
            Assert.Equal("数据库连接信息不完整, 请填写完整!", empty.GetProperty("Msg").GetString());

            var db = new { dbhost = "127.0.0.1," + site.SqlPort, dbuser = "sa", dbpass = "", dbname = "Twice", NewDB = "Yes" };
            Assert.Equal(0, Site.Json(site.Post("Installer/Script/Setup.ashx?Action=Import", db)).GetProperty("State").GetInt32());
            // The database made just before already exists, so creating it a second time fails.
            var again = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=Import", db));
            Assert.Equal(1, again.GetProperty("State").GetInt32());
            Assert.StartsWith("创建数据库出错: ", again.GetProperty("Msg").GetString());

            var missing = new { db.dbhost, db.dbuser, db.dbpass, dbname = "Missing", NewDB = "No" };
            var clear = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=Import", missing));
            Assert.Equal(1, clear.GetProperty("State").GetInt32());
            Assert.StartsWith("清空数据库出错: ", clear.GetProperty("Msg").GetString());
            var end = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=End", new { missing.dbhost, missing.dbuser, missing.dbpass, missing.dbname, loginname = "admin", username = "站长", userpass = "secret", email = "" }));
            Assert.Equal(1, end.GetProperty("State").GetInt32());
            // A failed End leaves the installer folder in place.
            Assert.True(File.Exists(Path.Combine(site.RunDir, "web", "Installer", "Index.htm")));
        }

        [Fact]
        public void SelectDBReportsAnUnreachableServer()
        {
            // The test expects no database server on loopback port 1.
            var closed = Site.Json(site.Post("Installer/Script/Setup.ashx?Action=SelectDB", new { dbhost = "127.0.0.1,1", dbuser = "sa", dbpass = "" }));
            Assert.Equal(1, closed.GetProperty("State").GetInt32());
            Assert.StartsWith("数据库连接错误: ", closed.GetProperty("Msg").GetString());
        }

        public void Dispose()
        {
            site.Dispose();
        }
    }
}
