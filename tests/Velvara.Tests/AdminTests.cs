using System.Text.RegularExpressions;

namespace Velvara.Tests
{
    /// <summary>The admin console, with the requests that Images/Js/_Adm.js sends.</summary>
    [Collection("site")]
    public class AdminTests
    {
        private readonly InstalledSite site;

        public AdminTests(InstalledSite site)
        {
            this.site = site;
        }

        private string Web(string path)
        {
            return Path.Combine(site.RunDir, "web", path);
        }

        [Fact]
        public void SignInChecksCodeThenPasswordAndSignOutLocksEveryModule()
        {
            var jar = new CookieJar();
            var client = site.Client(jar);
            var image = client.GetAsync("Service.ashx?Action=ValiCode").Result;
            Assert.Equal("image/gif", image.Content.Headers.ContentType.MediaType);
            // The answers are "1" for a bad code, "2" for a bad password and "0" for success. A
            // wrong code fails even with the right password, so the code is checked first.
            Assert.Equal("1", site.SignIn(client, code: "WRONG"));
            // Sending the code cookie's own value back as the code is refused like any wrong code.
            Assert.Equal("1", site.Admin(new { Module = "Login", Action = "Check", username = "admin", password = "secret", code = jar["VelvaraComic_Code"] }, client));
            // A fresh client that never fetched the image has no code cookie, and an empty code is
            // refused.
            Assert.Equal("1", site.Admin(new { Module = "Login", Action = "Check", username = "admin", password = "secret", code = "" }, site.Client(new CookieJar())));
            Assert.Equal("2", site.SignIn(client, pass: "wrong"));
            // Every module answers "0" until sign-in succeeds, even with IDs that exist.
            foreach (var module in new[] { "IsLogin", "Head", "Menu", "Main", "Index", "Config", "Note", "Category", "Comic", "Volume", "Chapter", "Link" })
                Assert.Equal("0", site.Admin(new { Module = module, CID = 1, VID = 1 }, client));

            Assert.Equal("0", site.SignIn(client));
            Assert.Equal("1", site.Admin(new { Module = "IsLogin" }, client));
            // After Logout, IsLogin and the modules fall back to "0", the same as before sign-in.
            site.Admin(new { Module = "Login", Action = "Logout" }, client);
            Assert.Equal("0", site.Admin(new { Module = "IsLogin" }, client));
            Assert.Equal("0", site.Admin(new { Module = "Category" }, client));
        }

        [Fact]
        public void ShellAndDashboardCounts()
        {
            Assert.Contains("$.Logout()", site.Admin(new { Module = "Head" }));
            Assert.Contains("$.Run(10)", site.Admin(new { Module = "Menu" }));
            Assert.Contains("id=\"CPanel\"", site.Admin(new { Module = "Main" }));
            // Reads the number that follows "label:</b>" in the dashboard panel. The tests share
            // one site, so the checks below compare against counts taken before the additions.
            Func<string, int> count = label => int.Parse(Regex.Match(Site.Json(site.Admin(new { Module = "Index" })).GetProperty("Panel").GetString(), label + @":</b> (\d+)").Groups[1].Value);
            int categories = count("分类数量"), comics = count("漫画数量");
            int category = site.AddCategory("计数", "Count");
            site.AddComic("计数漫画", category, accept: false);
            Assert.Equal(categories + 1, count("分类数量"));
            // The comic is added unaccepted, so the dashboard count includes comics that have not
            // passed review.
            Assert.Equal(comics + 1, count("漫画数量"));
        }

        [Fact]
        public void SettingsEditClearAndAdminPassword()
        {
            var shown = Site.Json(site.Admin(new { Module = "Config" })).GetProperty("Panel").GetString();
            Assert.Contains("<option value=\"Default\">", shown);
            Assert.Contains("<option value=\"ZH-CN\">", shown);
            var settings = new { Module = "Config", Action = "Edit", SiteTitle = "新站名", SiteUrl = site.Url, KeyWords = "关键字", Description = "描述", BottomDesc = "底部", CopyRight = "版权", Theme = "Default", Locale = "ZH-CN", Ext = "html", SaveFace = "Files/Face", LoginName = "", UserName = "", Email = "", LoginPass = "" };
            // An incomplete form gets an empty answer instead of "1", and nothing is saved.
            Assert.Equal("", site.Admin(new { Module = "Config", Action = "Edit", SiteTitle = "" }));
            Assert.Equal("1", site.Admin(settings));
            Assert.Equal("1", site.Admin(new { Module = "Config", Action = "Clear" }));
            Assert.Contains("value=\"新站名\"", Site.Json(site.Admin(new { Module = "Config" })).GetProperty("Panel").GetString());
            // A second Clear still succeeds, and the regenerated home page holds exactly one
            // document, not a copy appended to the old one.
            Assert.Equal("1", site.Admin(new { Module = "Config", Action = "Clear" }));
            var home = File.ReadAllText(Web("Index.html"));
            Assert.Equal(1, Site.Count(home, "<html"));
            Assert.Contains("<title>新站名</title>", home);

            Assert.Equal("1", site.Admin(settings with { LoginName = "admin", UserName = "站长", Email = "a@example.com", LoginPass = "newpass" }));
            // Changing the admin login signs out the current session.
            Assert.Equal("0", site.Admin(new { Module = "IsLogin" }));
            Assert.Equal("2", site.SignIn(site.Http));
            Assert.Equal("0", site.SignIn(site.Http, pass: "newpass"));
            // Puts back the password "secret", because the other tests in the shared site sign in
            // with it.
            Assert.Equal("1", site.Admin(settings with { LoginName = "admin", UserName = "站长", Email = "a@example.com", LoginPass = "secret" }));
            Assert.Equal("0", site.SignIn(site.Http));
        }

        [Fact]
        public void NoticesWithEditorImageAddEditDeleteAndPages()
        {
            var upload = site.Upload("Mod=Editor", ("pic.png", Requests.Png));
            var url = Regex.Match(upload, @"OnUploadCompleted\(0,'([^']+)'\)").Groups[1].Value;
            Assert.StartsWith(site.Url + "/Files/Attach/Month_", url);
            Assert.True(File.Exists(Web(url.Substring(site.Url.Length + 1))));
            // An executable name is refused with 202 even though the bytes are a PNG, so the check
            // goes by the file extension.
            Assert.Contains("OnUploadCompleted(202,''", site.Upload("Mod=Editor", ("run.exe", Requests.Png)));

            string content = "<p>图文公告</p><img src=\"" + url + "\" />";
            Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Add", Title = "图文公告", Content = content, Url = "", IsTop = "0" }));
            Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Add", Title = "置顶公告", Content = "置顶", Url = "", IsTop = "1" }));
            for (int i = 0; i < 12; i++)
                Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Add", Title = "填充公告" + i, Content = "x", Url = "", IsTop = "0" }));
            var list = site.Admin(new { Module = "Note" });
            // Fourteen added notices spread over two pages.
            Assert.Contains("$.Run(3,0,2)", list);
            // Both pages are searched because the pinned notice and the ordering decide which page
            // the edited notice lands on.
            int id = int.Parse(Regex.Match(list + site.Admin(new { Module = "Note", P = 2 }), @"\$\.Run\(3,2,(\d+),\d\)"">图文公告<").Groups[1].Value);

            var form = site.Admin(new { Module = "Note", Action = "Edit", ID = id });
            // The stored HTML comes back HTML-encoded inside the value attribute.
            Assert.Contains("value=\"" + System.Net.WebUtility.HtmlEncode(content) + "\"", form);
            Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Edit", ID = id, Title = "图文公告(改)", Content = content, Url = "", IsTop = "0" }));
            Assert.Contains("图文公告(改)", site.Admin(new { Module = "Note", Action = "Edit", ID = id }));
            Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Del", ID = id }));
            // Deleting an ID that is already gone answers "0".
            Assert.Equal("0", site.Admin(new { Module = "Note", Action = "Del", ID = id }));
        }

        [Fact]
        public void CategoriesAddEditDeleteAndMake()
        {
            int keep = site.AddCategory("热血", "RX");
            int gone = site.AddCategory("临时", "LS");
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Edit", ID = keep, Name = "热血漫画", Save = "RX", Key = "热血", Des = "热血描述" }));
            Assert.Contains("value=\"热血漫画\"", site.Admin(new { Module = "Category", Action = "Edit", ID = keep }));

            long comic = site.AddComic("临时漫画", gone);
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Make", ID = gone, makeC = "1", makeV = "1" }));
            Assert.True(File.Exists(Web("Cartoon/LS/Index.html")));
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Del", ID = gone }));
            // Deleting a category removes its generated Cartoon folder and its comics as well.
            Assert.False(Directory.Exists(Web("Cartoon/LS")));
            Assert.DoesNotContain(">临时<", site.Admin(new { Module = "Category" }));
            Assert.DoesNotContain(">临时漫画<", site.Admin(new { Module = "Comic" }));

            // Markup characters are stored as given and encoded on every page that shows them.
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Add", Name = "<漫画>", Save = "Mark", Key = "a&b", Des = "\"引号\"" }));
            var list = site.Admin(new { Module = "Category" });
            Assert.Contains("<td align=\"left\">a&amp;b</td>", list);
            int marked = (int)Requests.Id(list, "4", "&lt;漫画&gt;");
            var form = site.Admin(new { Module = "Category", Action = "Edit", ID = marked });
            Assert.Contains("value=\"&lt;漫画&gt;\"", form);
            Assert.Contains(">&quot;引号&quot;</textarea>", form);
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Del", ID = marked }));
        }

        [Fact]
        public void ComicsWithCoversStatesAndDelete()
        {
            int category = site.AddCategory("封面", "Face");
            // A .txt name is refused with 202 even when the bytes are a PNG.
            Assert.Equal("202", site.Upload("Mod=Face", ("face.txt", Requests.Png)));
            long id = site.AddComic("封面漫画", category, accept: false);
            // Covers are stored in groups of a thousand ids: id 1234 goes to folder 2, and id 1000
            // goes to folder 1.
            string tid = Math.Ceiling(id / 1000.0).ToString();
            Assert.True(File.Exists(Web($"Files/Face/{tid}/{id}.png")));
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Add", ComicName = "无封面漫画", CategoryID = category, Author = "", OtherName = "", State = 0, Tag = "", Intro = "", Language = 0, Color = 0, Face = "" }));
            Assert.Contains(">无封面漫画<", site.Admin(new { Module = "Comic" }));

            string jpeg = site.Upload("Mod=Face", ("new.jpg", Requests.Jpeg));
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Edit", ID = id, ComicName = "封面漫画", CategoryID = category, Author = "新作者", OtherName = "别名", State = 2, Tag = "", Intro = "", Language = 1, Color = 1, Face = jpeg }));
            // A new cover in another format replaces the old file, so the .png is gone and a .jpg
            // is written.
            Assert.False(File.Exists(Web($"Files/Face/{tid}/{id}.png")));
            Assert.True(File.Exists(Web($"Files/Face/{tid}/{id}.jpg")));
            var form = site.Admin(new { Module = "Comic", Action = "Edit", ID = id });
            Assert.Contains("value=\"别名\"", form);
            Assert.Contains("<option value=\"2\" selected=\"selected\">完结", form);

            Func<string> row = () => site.Admin(new { Module = "Comic" }).Split("<tr").First(r => r.Contains(">封面漫画<"));
            Assert.Contains("alt=\"通过审核\"", row());
            Assert.Contains($"$.Run(5,8,{id},1)", row());
            // Each action flips the row's icon, and the alt text names the action that is offered
            // next. "Canel" is the action name the site uses.
            foreach (var (action, alt) in new[] { ("Accept", "取消审核"), ("Canel", "通过审核"), ("Top", "取消推荐"), ("Down", "推荐本漫画") })
            {
                Assert.Equal("1", site.Admin(new { Module = "Comic", Action = action, ID = id }));
                Assert.Contains("alt=\"" + alt + "\"", row());
            }

            long volume = site.AddVolume(id, "第1卷", 1);
            Assert.Contains("上传成功", site.Upload($"Mod=Chapter&CID={id}&VID={volume}", ("01.png", Requests.Png)));
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Make", ID = id }));
            // The pages are generated under the category's save name, "Face", and the same
            // thousand-id group.
            Assert.True(File.Exists(Web($"Cartoon/Face/{tid}/{id}/Index.html")));
            Assert.True(File.Exists(Web($"Cartoon/Face/{tid}/{id}/{volume}.html")));
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Del", ID = id }));
            Assert.False(Directory.Exists(Web($"Files/Cartoon/{id}")));
            Assert.DoesNotContain(">封面漫画<", site.Admin(new { Module = "Comic" }));
        }

        [Fact]
        public void VolumesAddEditDeleteUploadPageAndPages()
        {
            long comic = site.AddComic("分卷漫画", site.AddCategory("分卷", "Vol"));
            long first = site.AddVolume(comic, "第一卷", 1);
            long second = site.AddVolume(comic, "第二卷", 2);
            Assert.Equal("1", site.Admin(new { Module = "Volume", Action = "Edit", CID = comic, ID = second, VolumeName = "第二卷(改)", OrderID = 0 }));
            var list = site.Admin(new { Module = "Volume", CID = comic });
            // Volumes are listed by ascending OrderID, so OrderID 0 comes before 1.
            Assert.True(list.IndexOf(">第二卷(改)<") < list.IndexOf(">第一卷<"));
            Assert.Contains("id=\"Start\"", site.Admin(new { Module = "Volume", Action = "UploadFile", CID = comic, ID = first }));
            Assert.Contains("上传成功", site.Upload($"Mod=Chapter&CID={comic}&VID={first}", ("01.png", Requests.Png)));
            Assert.Equal("1", site.Admin(new { Module = "Volume", Action = "Del", CID = comic, ID = first }));
            Assert.False(Directory.Exists(Web($"Files/Cartoon/{comic}/{first}")));
            Assert.DoesNotContain(">第一卷<", site.Admin(new { Module = "Volume", CID = comic }));

            for (int i = 0; i < 13; i++)
                Assert.Equal("1", site.Admin(new { Module = "Volume", Action = "Add", CID = comic, VolumeName = "卷" + i, OrderID = 10 + i }));
            // Thirteen added volumes plus the kept one give two pages. 卷12 has the highest
            // OrderID, 22, so it lands on page 2.
            Assert.Contains($"$.Run(6,0,2,{comic})", site.Admin(new { Module = "Volume", CID = comic }));
            Assert.Contains(">卷12<", site.Admin(new { Module = "Volume", CID = comic, P = 2 }));
        }

        [Fact]
        public void ChapterImagesUploadReplaceDeleteAndPages()
        {
            long comic = site.AddComic("章节漫画", site.AddCategory("章节", "Chap"));
            long volume = site.AddVolume(comic, "第一卷", 1);
            var refused = site.Upload($"Mod=Chapter&CID={comic}&VID={volume}", ("a.txt", Requests.Png));
            Assert.Contains("a.txt为不允许文件类型", refused);
            // The three uploads share one request, so this checks that the saved names stay
            // distinct.
            site.Upload($"Mod=Chapter&CID={comic}&VID={volume}", ("01.png", Requests.Png), ("02.jpg", Requests.Jpeg), ("03.gif", Requests.Png)); // names differ even within one millisecond
            var images = site.Chapters(volume);
            Assert.Equal(3, images.Distinct().Count());
            Assert.Equal(new[] { ".png", ".jpg", ".gif" }, images.Select(Path.GetExtension));
            Assert.All(images, i => Assert.True(File.Exists(Web(i))));

            long first = long.Parse(Regex.Match(site.Admin(new { Module = "Chapter", VID = volume }), @"\$\.Run\(7,1,1," + volume + @",(\d+)\)").Groups[1].Value);
            Assert.Contains("id=\"photo\"", site.Admin(new { Module = "Chapter", Action = "Edit", ID = first, VID = volume }));
            string photo = site.Upload($"Mod=ChapterEdit&VID={volume}", ("new.jpg", Requests.Jpeg));
            Assert.StartsWith($"Files/Cartoon/{comic}/{volume}/", photo);
            // Mod=1 replaces the image and deletes the old file, and OrderID 9 moves it after the
            // other two.
            Assert.Equal("1", site.Admin(new { Module = "Chapter", Action = "Edit", Mod = "1", ID = first, VID = volume, ImgPath = photo, OrderID = 9 }));
            Assert.False(File.Exists(Web(images[0])));
            Assert.Equal(new[] { images[1], images[2], photo }, site.Chapters(volume));

            Assert.Equal("1", site.Admin(new { Module = "Chapter", Action = "Del", ID = first }));
            Assert.False(File.Exists(Web(photo)));
            Assert.Equal(new[] { images[1], images[2] }, site.Chapters(volume));

            site.Upload($"Mod=Chapter&CID={comic}&VID={volume}", ("04.png", Requests.Png), ("05.png", Requests.Png), ("06.png", Requests.Png), ("07.png", Requests.Png));
            // Six images split as five on page 1 and one on page 2, so a chapter page holds five.
            Assert.Equal(5, site.Chapters(volume).Length);
            Assert.Single(site.Chapters(volume, 2));
            Assert.Equal(6, site.Chapters(volume).Concat(site.Chapters(volume, 2)).Distinct().Count());

            var anonymous = site.Client(new CookieJar());
            // Unsigned uploads of every kind answer "101" and add nothing, which the count below
            // confirms.
            Assert.Equal("101", site.Upload(anonymous, "Mod=Face", ("face.png", Requests.Png)));
            Assert.Equal("101", site.Upload(anonymous, $"Mod=Chapter&CID={comic}&VID={volume}", ("08.png", Requests.Png)));
            Assert.Equal("101", site.Upload(anonymous, $"Mod=ChapterEdit&VID={volume}", ("09.png", Requests.Png)));
            Assert.Single(site.Chapters(volume, 2));
        }

        [Fact]
        public void LinksAddEditHideShowDelete()
        {
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Add", LinkName = "友站一", LinkUrl = "http://one.example" }));
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Add", LinkName = "友站二", LinkUrl = "http://two.example" }));
            int id = (int)Requests.Id(site.Admin(new { Module = "Link" }), "9", "友站一");
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Edit", ID = id, LinkName = "友站一号", LinkUrl = "http://one.example/" }));
            Func<string> row = () => site.Admin(new { Module = "Link" }).Split("<tr").First(r => r.Contains(">友站一号<"));
            Assert.Contains($"$.Run(9,5,{id})", row());
            // Hide and show answer "True" rather than "1". The row's action switches from 5 to 4
            // and back.
            Assert.Equal("True", site.Admin(new { Module = "Link", Action = "Canel", ID = id }));
            Assert.Contains($"$.Run(9,4,{id})", row());
            Assert.Equal("True", site.Admin(new { Module = "Link", Action = "Accept", ID = id }));
            Assert.Contains($"$.Run(9,5,{id})", row());
            int other = (int)Requests.Id(site.Admin(new { Module = "Link" }), "9", "友站二");
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Del", ID = other }));
            Assert.DoesNotContain(">友站二<", site.Admin(new { Module = "Link" }));

            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Add", LinkName = "<友站三>", LinkUrl = "http://three.example/?a=1&b=\"2\"" }));
            var list = site.Admin(new { Module = "Link" });
            // The URL is attribute-encoded in the link list and in the edit form.
            Assert.Contains("<a href=\"http://three.example/?a=1&amp;b=&quot;2&quot;\" target=\"_blank\">", list);
            long third = Requests.Id(list, "9", "&lt;友站三&gt;");
            var form = site.Admin(new { Module = "Link", Action = "Edit", ID = third });
            Assert.Contains("value=\"&lt;友站三&gt;\"", form);
            Assert.Contains("value=\"http://three.example/?a=1&amp;b=&quot;2&quot;\"", form);
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Del", ID = third }));
        }
    }
}
