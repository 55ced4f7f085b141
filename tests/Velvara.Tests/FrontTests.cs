using System.Text;
using System.Text.RegularExpressions;

namespace Velvara.Tests
{
    /// <summary>The front site, on data entered through the console's requests.</summary>
    [Collection("site")]
    public class FrontTests
    {
        private static Data data;
        private readonly InstalledSite site;

        private class Data
        {
            public int Category;
            public long OnePiece, Naruto, Digits;
            public long FirstVolume, SecondVolume;
            public string[] FirstImages;
        }

        public FrontTests(InstalledSite site)
        {
            this.site = site;
            // xUnit builds a new instance for each test, so the static field makes Seed run once
            // for the class. The "site" collection runs its tests one at a time.
            data ??= Seed();
        }

        private Data Seed()
        {
            var d = new Data { Category = site.AddCategory("前台", "Front") };
            for (int i = 0; i < 21; i++) site.AddComic("前台漫画" + i.ToString("00"), d.Category);
            Thread.Sleep(1100); // accepting a comic writes back its LastTime as DBHelper.GetDateTime read it, to the second: the comics below are the latest updates, whatever the speed
            d.OnePiece = site.AddComic("海贼王", d.Category);
            d.Naruto = site.AddComic("Naruto", d.Category);
            d.Digits = site.AddComic("100分", d.Category);
            Assert.Equal("1", site.Admin(new { Module = "Comic", Action = "Top", ID = d.OnePiece }));
            d.FirstVolume = site.AddVolume(d.OnePiece, "第一卷", 1);
            d.SecondVolume = site.AddVolume(d.OnePiece, "第二卷", 2);
            site.AddVolume(d.Naruto, "第一卷", 1);
            site.Upload($"Mod=Chapter&CID={d.OnePiece}&VID={d.FirstVolume}", ("01.png", Requests.Png), ("02.jpg", Requests.Jpeg));
            site.Upload($"Mod=Chapter&CID={d.OnePiece}&VID={d.SecondVolume}", ("01.png", Requests.Png));
            d.FirstImages = site.Chapters(d.FirstVolume);
            // Sixteen notices fill more than one page of the notice list. Only the last has a Url
            // and IsTop set.
            for (int i = 0; i < 16; i++)
                Assert.Equal("1", site.Admin(new { Module = "Note", Action = "Add", Title = "前台公告" + i.ToString("00"), Content = "<p>公告正文" + i + "</p>", Url = i == 15 ? "http://news.example/" : "", IsTop = i == 15 ? "1" : "0" }));
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Add", LinkName = "前台友站", LinkUrl = "http://friend.example/" }));
            // The quotes in this URL must come out as &quot; in the home page's link.
            Assert.Equal("1", site.Admin(new { Module = "Link", Action = "Add", LinkName = "搜索友站", LinkUrl = "http://search.example/?q=\"漫画\"" }));
            Assert.Equal("1", site.Admin(new { Module = "Config", Action = "Clear" }));
            for (int i = 0; i < 3; i++) site.Get("Default.aspx?Action=Click&ID=" + d.OnePiece);
            // This writes the static category, comic and volume pages that Page reads from the web
            // folder.
            Assert.Equal("1", site.Admin(new { Module = "Category", Action = "Make", ID = d.Category, makeC = "1", makeV = "1" }));
            Assert.Equal("1", site.Admin(new { Module = "Config", Action = "Clear" }));
            return d;
        }

        private static string Tid(long id)
        {
            // Comic pages and faces sit in folders of a thousand ids: ids 1 to 1000 give "1", and
            // 1001 gives "2".
            return Math.Ceiling(id / 1000.0).ToString();
        }

        private string Page(string path)
        {
            return File.ReadAllText(Path.Combine(site.RunDir, "web", path));
        }

        /// <summary>The names in a page's List block.</summary>
        private static string[] Names(string page)
        {
            // The page must hold a List block: IndexOf gives -1 without one, and Substring throws.
            var block = page.Substring(page.IndexOf("id=\"List\""));
            return Regex.Matches(block, @"alt=""([^""]+)"" /><br />").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void HomePageShowsNoticesListsAndLinks()
        {
            var home = site.Get("/");
            Assert.Equal(1, Site.Count(home, "<html"));
            Assert.Contains("<li><a href=\"http://news.example/\">前台公告15</a>", home);
            Assert.Matches(@"<li><a href=""[^""]+/Notice_\d+\.ashx"">", home);
            Assert.Contains($"/Cartoon/Front/{Tid(data.OnePiece)}/{data.OnePiece}/Index.html\">海贼王</a> 第二卷 [连载]", home);
            // 100分 was added last, after the pause, so it shows in the latest updates.
            Assert.Matches($"id=\"LastUpdateList\"[\\s\\S]*>100分</a>", home);
            Assert.Contains($"/Files/Face/{Tid(data.OnePiece)}/{data.OnePiece}.png\" alt=\"海贼王\"", home);
            Assert.Contains("<a href=\"http://friend.example/\" target=\"_blank\">前台友站</a>", home);
            Assert.Contains("<a href=\"http://search.example/?q=&quot;漫画&quot;\" target=\"_blank\">搜索友站</a>", home);
        }

        [Fact]
        public void StaticCategoryComicAndVolumePages()
        {
            var first = Page("Cartoon/Front/Index.html");
            var second = Page("Cartoon/Front/List_2.html");
            Assert.Equal(20, Names(first).Length);
            // The category holds 24 comics at 20 a page. Page one has the three named comics and
            // 前台漫画20 down to 04, so page two holds 03 to 00, newest first.
            Assert.Equal(new[] { "前台漫画03", "前台漫画02", "前台漫画01", "前台漫画00" }, Names(second));
            Assert.Contains("<a href=\"List_2.html\">2</a>", first);
            Assert.Contains("<a href=\"Index.html\">1</a>", second);

            var comic = Page($"Cartoon/Front/{Tid(data.OnePiece)}/{data.OnePiece}/Index.html");
            Assert.Contains($"<a href=\"{data.FirstVolume}.html\">第一卷</a>", comic);
            Assert.Contains($"<a href=\"{data.SecondVolume}.html\">第二卷</a>", comic);
            Assert.Contains($"Default.aspx?Action=Click&amp;ID={data.OnePiece}", comic);

            var reader = site.Get($"Cartoon/Front/{Tid(data.OnePiece)}/{data.OnePiece}/{data.FirstVolume}.html");
            // Each chls entry is Base64 of UTF-8 text holding character codes split by '%'. The
            // decoded paths must equal the volume's images in the console's order.
            var paths = Regex.Matches(reader, @"chls\[\d+\] = '([^']+)'").Select(m =>
                string.Concat(Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)).Split('%').Select(c => (char)int.Parse(c))));
            Assert.Equal(data.FirstImages, paths);
            Assert.Contains($"id=\"NextVolume\" href=\"{data.SecondVolume}.html\"", reader);
            // The first volume has no previous volume, and the second one below has no next
            // volume.
            Assert.DoesNotContain("id=\"PreVolume\"", reader);
            var next = site.Get($"Cartoon/Front/{Tid(data.OnePiece)}/{data.OnePiece}/{data.SecondVolume}.html");
            Assert.Contains($"id=\"PreVolume\" href=\"{data.FirstVolume}.html\"", next);
            Assert.DoesNotContain("id=\"NextVolume\"", next);
        }

        [Fact]
        public void ListsAllLettersDigitsAndTop50WithPages()
        {
            var all = site.Get("List/Index.ashx");
            Assert.Equal(20, Names(all).Length);
            Assert.Contains("<a href=\"List/2.ashx\">2</a>", all);
            // The pager href is relative to the List folder, so page 2 of List/Index.ashx resolves
            // to List/List/2.ashx.
            var second = site.Get("List/List/2.ashx");
            Assert.Contains("<a href=\"List/Index.ashx\">1</a>", second);
            Assert.DoesNotContain(Names(all)[0], Names(second));

            Assert.Contains("海贼王", Names(site.Get("List/H/Index.ashx")));
            Assert.Contains("Naruto", Names(site.Get("List/N/Index.ashx")));
            Assert.DoesNotContain("Naruto", Names(site.Get("List/H/Index.ashx")));
            Assert.Contains("100分", Names(site.Get("List/0/Index.ashx")));
            Assert.Equal(20, Names(site.Get("List/Q/Index.ashx")).Length);
            // Twenty-one names begin with 前台漫画, so Q lists 20 and then one on page two. That path
            // is again relative to List/Q.
            Assert.Single(Names(site.Get("List/Q/List/Q/2.ashx")));

            var top = Names(site.Get("List/Top50.ashx"));
            // The list holds at least the 24 comics seeded here, plus any that other tests on the
            // shared site added. It stops at 50 and has no pager links.
            Assert.InRange(top.Length, 24, 50);
            Assert.DoesNotContain("class=\"pager\"><a", site.Get("List/Top50.ashx"));
        }

        [Fact]
        public void SearchFindsByNameWithPages()
        {
            Assert.Equal(new[] { "海贼王" }, Names(site.Get("Default.aspx?Action=Search&Key=" + Uri.EscapeDataString("海贼"))));
            Assert.Empty(Names(site.Get("Search_" + Uri.EscapeDataString("没有这部") + ".ashx")));
            var first = site.Get("Search_" + Uri.EscapeDataString("前台漫画") + ".ashx");
            Assert.Equal(20, Names(first).Length);
            // The page-two link carries the escaped key, so it is taken from the page rather than
            // built.
            var link = Regex.Match(first, @"<a href=""(Search_[^""]+_2\.ashx)"">2</a>").Groups[1].Value;
            Assert.Equal(new[] { "前台漫画20" }, Names(site.Get(link)));
        }

        [Fact]
        public void NoticesListWithPagesAndOneNotice()
        {
            var first = site.Get("Index.ashx");
            Assert.Contains("<a href=\"Index_2.ashx\">2</a>", first);
            var second = site.Get("Index_2.ashx");
            Assert.Contains("<a href=\"Index.ashx\">1</a>", second);
            // This counts at least the sixteen notices seeded here, since the shared site may hold
            // more.
            Assert.True(Site.Count(first, "<li>") + Site.Count(second, "<li>") >= 16);
            // Both pages are searched, since which page holds 前台公告03 depends on the page size.
            var id = Regex.Match(first + second, @"Notice_(\d+)\.ashx"">前台公告03<").Groups[1].Value;
            var notice = site.Get("Notice_" + id + ".ashx");
            Assert.Contains("<h2>前台公告03</h2>", notice);
            Assert.Contains("<p>公告正文3</p>", notice);
        }

        [Fact]
        public void ClickRaisesTheVisitCount()
        {
            Func<int> visits = () => int.Parse(Regex.Match(site.Get("Default.aspx?Action=Visit&ID=" + data.Naruto), @"document\.write\('(\d+)'\)").Groups[1].Value);
            int before = visits();
            Assert.Equal("var click=0;", site.Get("Default.aspx?Action=Click&ID=" + data.Naruto));
            Assert.Equal(before + 1, visits());
            // Each client has its own jar, so no cookie is shared, and all twenty clicks must
            // count.
            Task.WaitAll(Enumerable.Range(0, 20).Select(i => site.Client(new CookieJar()).GetStringAsync("Default.aspx?Action=Click&ID=" + data.Naruto)).ToArray()); // twenty visitors at once
            Assert.Equal(before + 21, visits());
        }

        [Fact]
        public void RssListsNewestComicsAllOrOneCategory()
        {
            var other = site.AddCategory("订阅", "Rss");
            site.AddComic("订阅漫画", other);
            var all = site.Get("Service.ashx?Action=Rss");
            // Both feeds stop at 15 items, though the category alone holds 24 comics.
            Assert.Equal(15, Site.Count(all, "<item>"));
            Assert.Contains("<title>订阅漫画</title>", all);
            var one = site.Get("Service.ashx?Action=Rss&CID=" + data.Category);
            Assert.Equal(15, Site.Count(one, "<item>"));
            Assert.DoesNotContain("订阅漫画", one);
            Assert.Contains($"<link>{site.Url}/Cartoon/Front/{Tid(data.Digits)}/{data.Digits}/Index.html</link>", one);
        }
    }
}
