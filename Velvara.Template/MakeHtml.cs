/*
 * Renders the site's static pages: it fills SkinTheme labels, blocks and elect flags from the data
 * layer, runs a named template through SkinTheme.RunParse, and writes the result as UTF-8 under
 * Factory.RootPath with the configured extension. MakeIndex, MakeCategory, MakeCartoon and
 * MakeVolume each produce one kind of page, and the category and comic generators can go on to
 * render the levels below them when their flags are set. Every method works on SkinTheme's shared
 * static label state. So a page's labels must all be set before its RunParse call, and the page
 * must be written before the next generator starts refilling that state. Comic pages live under
 * Cartoon/{category SaveName}/{TID}/{ComicID}, where TID groups comic IDs in buckets of a
 * thousand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velvara.Common;
using Velvara.Model;
using Velvara.Data;
namespace Velvara.Template
{
    /// <summary>
    /// 重构模块
    /// </summary>
    public static class MakeHtml
    {
        /// <summary>
        /// 系统标签
        /// </summary>
        private static void SetCommon()
        {
            // SkinTheme's cache is cleared before any label is set, which is why the generators
            // that use SetCommon call it ahead of their own labels rather than after them.
            SkinTheme.ClearCache();
            SkinTheme.SetLabel("Common.SiteUrl", SiteLoad.Scheme.SiteUrl);
            SkinTheme.SetLabel("Common.Theme", SiteLoad.Scheme.Theme);
            SkinTheme.SetLabel("Common.SiteTitle", SiteLoad.Scheme.SiteTitle);
            // The row count of the block comes from GetCount, while the rows themselves come from
            // a separate GetList call; the labels below are numbered from 0 upward in list order,
            // one pair per row.
            SkinTheme.SetBlock("CategoryList", new Velvara.Data.Category().GetCount());
            List<Velvara.Model.Category> categoryList = new Velvara.Data.Category().GetList();
            int i = 0;
            foreach (Velvara.Model.Category category in categoryList)
            {
                SkinTheme.SetLabel(string.Format("CategoryList.SaveName_{0}", i), category.SaveName);
                SkinTheme.SetLabel(string.Format("CategoryList.Name_{0}", i), Fetch.HtmlEncode(category.CategoryName));
                i++;
            }
            SkinTheme.SetLabel("Common.Ext", SiteLoad.Scheme.Ext);
            SkinTheme.SetLabel("Common.SaveFace", SiteLoad.Scheme.SaveFace);
            SkinTheme.SetLabel("Common.CopyRight", Fetch.HtmlDeCode(SiteLoad.Scheme.CopyRight));
            SkinTheme.SetLabel("Common.BottomDesc", Fetch.HtmlDeCode(SiteLoad.Scheme.BottomDesc));
        }
        /// <summary>
        /// 动态标签
        /// </summary>
        private static void SetTopList()
        {
            // Takes up to 15 checked comics, most visited first; fewer rows give a smaller block,
            // and an empty result gives a block of zero rows.
            List<Velvara.Model.Comic> comicList = new Velvara.Data.Comic().GetList("SELECT TOP 15 * FROM [Velvara_Comic] WHERE [IsCheck]='True' ORDER BY [Visit] DESC");
            SkinTheme.SetBlock("TopList", comicList.Count);
            int i = 0;
            foreach (Velvara.Model.Comic comic in comicList)
            {
                // Labels are indexed from 0, but Top and ID both carry the 1-based rank j, so the
                // first row shows 1.
                int j = i + 1;
                SkinTheme.SetLabel(string.Format("TopList.Top_{0}", i), j.ToString());
                SkinTheme.SetLabel(string.Format("TopList.ID_{0}", i), j.ToString());
                // Each row loads its category separately to get the SaveName folder used in the
                // comic's URL.
                SkinTheme.SetLabel(string.Format("TopList.SaveName_{0}", i), new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
                // TID buckets comic IDs by thousands and rounds up: IDs 1 and 1000 give 1, and
                // 1001 gives 2. It must match the folder level that MakeCartoon and MakeVolume
                // write to.
                SkinTheme.SetLabel(string.Format("TopList.TID_{0}", i), Math.Ceiling(Convert.ToDouble(comic.ComicID)/1000).ToString());
                SkinTheme.SetLabel(string.Format("TopList.CID_{0}", i), comic.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("TopList.Name_{0}", i), comic.ComicName);
                SkinTheme.SetLabel(string.Format("TopList.Visit_{0}", i), comic.Visit.ToString());
                i++;
            }
        }

        private static void SetRecommList()
        {
            // Same shape as the top list, but limited to checked comics flagged IsTop: up to 15 of
            // them, most visited first.
            List<Velvara.Model.Comic> comicList = new Velvara.Data.Comic().GetList("SELECT TOP 15 * FROM [Velvara_Comic] WHERE [IsTop]='True' AND [IsCheck]='True' ORDER BY [Visit] DESC");
            SkinTheme.SetBlock("RecommList", comicList.Count);
            int i = 0;
            foreach (Velvara.Model.Comic comic in comicList)
            {
                SkinTheme.SetLabel(string.Format("RecommList.SaveName_{0}", i), new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
                SkinTheme.SetLabel(string.Format("RecommList.CID_{0}", i), comic.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("RecommList.TID_{0}", i), Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("RecommList.FaceExt_{0}", i), comic.FaceExt);
                SkinTheme.SetLabel(string.Format("RecommList.Name_{0}", i), comic.ComicName);
                // LastName and State each cost an extra data-layer call per row, on top of the
                // category lookup.
                SkinTheme.SetLabel(string.Format("RecommList.LastName_{0}", i), new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName);
                SkinTheme.SetLabel(string.Format("RecommList.State_{0}", i), new Velvara.Data.Comic().GetState(comic.State));
                i++;
            }
        }



        /// <summary>
        /// 检测是否为今天
        /// </summary>
        private static bool CheckDate(DateTime date)
        {
            DateTime dt = DateTime.Now;
            TimeSpan ts1 = dt - date;
            TimeSpan ts2 = date - dt;
            // TimeSpan.Days truncates toward zero, so both values are 0 only when date lies less
            // than a full 24 hours from now, before or after. For example, 23 hours ago gives
            // true, while 25 hours ago gives Days 1 and false. It is a rolling window, not a
            // calendar-day comparison.
            if (ts1.Days == 0 && ts2.Days == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the decimal code of each character, joined by '%', then Base64-encodes that text
        /// as UTF-8; for "ab" the intermediate text is "97%98". Characters are UTF-16 code units,
        /// so one outside the Basic Multilingual Plane yields two numbers. An empty path yields an
        /// empty string, and a null path throws on Length.
        /// </summary>
        private static string GetImgEnCode(string ImgPath)
        {
            string urlTo = "";
            for (int i = 0; i < ImgPath.Length; i++)
            {
                char c = ImgPath[i];
                if (i != 0) urlTo += "%";
                urlTo = urlTo + (int)c;
            }
            byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(urlTo);
            return Convert.ToBase64String(encbuff) ;
        }

        /// <summary>
        /// 生成首页
        /// </summary>
        public static void MakeIndex()
        {
            // SetCommon runs first because it clears SkinTheme's cache; the two list helpers then
            // add the TopList and RecommList blocks shared with other pages.
            SetCommon();
            SetTopList();
            SetRecommList();
            SkinTheme.SetLabel("Common.Keywords", SiteLoad.Scheme.KeyWords);
            SkinTheme.SetLabel("Common.Description", SiteLoad.Scheme.Description);
            SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle);
            List<Velvara.Model.Note> noticeList = new Velvara.Data.Note().GetList(15, 1, "", "[IsTop]", false);
            SkinTheme.SetBlock("NoticeList", noticeList.Count);
            int i = 0;
            foreach (Velvara.Model.Note notice in noticeList)
            {
                // HasUrl is an elect flag the template can branch on; the Url label is set either
                // way, even when it is empty.
                SkinTheme.SetElect(string.Format("NoticeList.HasUrl_{0}", i), !string.IsNullOrEmpty(notice.Url));
                SkinTheme.SetLabel(string.Format("NoticeList.Url_{0}", i), notice.Url);
                SkinTheme.SetLabel(string.Format("NoticeList.NoticeTitle_{0}", i), notice.Title);
                SkinTheme.SetLabel(string.Format("NoticeList.PostTime_{0}", i), notice.PostTime.ToString());
                SkinTheme.SetLabel(string.Format("NoticeList.ID_{0}", i), notice.NoteID.ToString());
                i++;
            }
            // Up to 20 of the most-visited checked comics, with FaceExt included for each row.
            List<Velvara.Model.Comic> faceRecomm = new Velvara.Data.Comic().GetList("SELECT TOP 20 * FROM [Velvara_Comic] WHERE [IsCheck]='True' ORDER BY [Visit] DESC");
            SkinTheme.SetBlock("FaceRecomm", faceRecomm.Count);
            i = 0;
            foreach (Velvara.Model.Comic comic in faceRecomm)
            {
                SkinTheme.SetLabel(string.Format("FaceRecomm.SaveName_{0}", i), new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
                SkinTheme.SetLabel(string.Format("FaceRecomm.TID_{0}", i), Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("FaceRecomm.CID_{0}", i), comic.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("FaceRecomm.FaceExt_{0}", i), comic.FaceExt);
                SkinTheme.SetLabel(string.Format("FaceRecomm.Name_{0}", i), comic.ComicName);
                SkinTheme.SetLabel(string.Format("FaceRecomm.LastName_{0}", i), new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName);
                SkinTheme.SetLabel(string.Format("FaceRecomm.State_{0}", i), new Velvara.Data.Comic().GetState(comic.State));
                i++;
            }
            // Up to 20 checked comics, most recently updated first. Today uses CheckDate's 24-hour
            // window, and LastTime is printed as yyyy-MM-dd.
            List<Velvara.Model.Comic> lastUpdateList = new Velvara.Data.Comic().GetList("SELECT TOP 20 * FROM [Velvara_Comic] WHERE [IsCheck]='True' ORDER BY [LastTime] DESC");
            SkinTheme.SetBlock("LastUpdateList", lastUpdateList.Count);
            i = 0;
            foreach (Velvara.Model.Comic comic in lastUpdateList)
            {
                SkinTheme.SetLabel(string.Format("LastUpdateList.SaveName_{0}", i), new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
                SkinTheme.SetLabel(string.Format("LastUpdateList.TID_{0}", i), Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("LastUpdateList.CID_{0}", i), comic.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("LastUpdateList.Name_{0}", i), comic.ComicName);
                SkinTheme.SetLabel(string.Format("LastUpdateList.LastName_{0}", i), new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName);
                SkinTheme.SetElect(string.Format("LastUpdateList.Today_{0}", i), CheckDate(comic.LastTime));
                SkinTheme.SetLabel(string.Format("LastUpdateList.LastTime_{0}", i), comic.LastTime.ToString("yyyy-MM-dd"));
                i++;
            }
            List<Velvara.Model.Link> friendList = new Velvara.Data.Link().GetList();
            // The block and label names use the spelling FirendList, which the Index template must
            // match.
            SkinTheme.SetBlock("FirendList", friendList.Count);
            i = 0;
            foreach (Velvara.Model.Link friend in friendList)
            {
                SkinTheme.SetLabel(string.Format("FirendList.URL_{0}", i),Fetch.HtmlEncode(friend.LinkUrl));
                SkinTheme.SetLabel(string.Format("FirendList.Name_{0}", i), Fetch.HtmlEncode(friend.LinkName));
                i++;
            }
            // Rendering happens only after every label and block has been set; the output goes to
            // Index plus the configured extension at the site root.
            string content = SkinTheme.RunParse("Index.html");
            string path = Path.Combine(Factory.RootPath, "Index." + SiteLoad.Scheme.Ext);
            Velvara.Common.Fso.WriteFile(path, content, false, Encoding.UTF8);
        }
        /// <summary>
        /// 生成分类
        /// </summary>
        public static void MakeCategory(int CategoryID)
        {
            // Renders only the category's list pages, with no comic or volume pages.
            MakeCategory(CategoryID, false,false);
        }

        public static void MakeCategory(int CategoryID, bool MakeC)
        {
            // Can also render each listed comic's page, but never its volume pages.
            MakeCategory(CategoryID, MakeC, false);
        }

        public static void MakeCategory(int CategoryID, bool MakeC, bool MakeV)
        {
            Velvara.Model.Category category = new Velvara.Data.Category().GetModel(CategoryID);
            // Loads every checked comic in the category only to count them; that count drives both
            // the page total and the pager. Pages hold 20 comics each.
            List<Velvara.Model.Comic> comicList = new Velvara.Data.Comic().GetList("SELECT * FROM [Velvara_Comic] WHERE [IsCheck]='True' AND [CategoryID]=" + CategoryID);
            // Count divided by 20, rounded up: 41 comics give 3 pages and 40 give 2. With 0 comics
            // there are no pages, so an empty category writes nothing, not even Index.
            int pageCount = Fetch.ToInt(Math.Ceiling(Convert.ToDouble(comicList.Count) / 20));
            for (int p = 1; p <= pageCount; ++p)
            {
                // List label indexes start at 0 on every page, matching the rows of its List block.
                int i = 0;
                // All shared labels are rebuilt on every page, because SetCommon clears the cache
                // and the previous iteration may have run MakeCartoon, which refills that state
                // for comic pages.
                SetCommon();
                SetRecommList();
                SetTopList();
                SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- " + Fetch.HtmlEncode(category.CategoryName));
                SkinTheme.SetLabel("ListName", Fetch.HtmlEncode(category.CategoryName));
                SkinTheme.SetLabel("Common.Keywords", Fetch.HtmlEncode(category.SeoKey));
                SkinTheme.SetLabel("Common.Description", Fetch.HtmlEncode(category.SeoDes));
                SkinTheme.SetLabel("List.SaveName", category.SaveName);
                // Fetches only page p's rows, 20 at most, so the last page may hold fewer.
                List<Velvara.Model.Comic> comicInfoList = new Velvara.Data.Comic().GetList(20, p, "[IsCheck]='True' AND [CategoryID]=" + CategoryID, false);
                SkinTheme.SetBlock("List", comicInfoList.Count);
                foreach (Velvara.Model.Comic comic in comicInfoList)
                {
                    SkinTheme.SetLabel(string.Format("List.CID_{0}", i), comic.ComicID.ToString());
                    SkinTheme.SetLabel(string.Format("List.SaveName_{0}", i), category.SaveName);
                    SkinTheme.SetLabel(string.Format("List.TID_{0}", i), Math.Ceiling(Convert.ToDouble(comic.ComicID)/1000).ToString());
                    SkinTheme.SetLabel(string.Format("List.FaceExt_{0}", i), comic.FaceExt);
                    SkinTheme.SetLabel(string.Format("List.Name_{0}", i), comic.ComicName);
                    SkinTheme.SetLabel(string.Format("List.Visit_{0}", i), comic.Visit.ToString());
                    // An empty last-volume name is replaced by a fixed placeholder text;
                    // GetLastVolume is called twice per row.
                    SkinTheme.SetLabel(string.Format("List.LastName_{0}", i), string.IsNullOrEmpty(new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName) ? "暂无更新" :  new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName);
                    SkinTheme.SetLabel(string.Format("List.State_{0}", i), new Velvara.Data.Comic().GetState(comic.State));
                    SkinTheme.SetLabel(string.Format("List.LastTime_{0}", i), comic.LastTime.ToString("yyyy-MM-dd"));
                    ++i;
                }
                // Pager links use List_{n} names. The Replace points page 1's link at Index, since
                // page 1 is written as Index below. Links such as List_10. are untouched, because
                // the dot must follow the 1 directly.
                string pager = Factory.GetPager(20, p, comicList.Count, "List_<{Page}>." + SiteLoad.Scheme.Ext);
                SkinTheme.SetLabel("MultiPage", pager.Replace("List_1.", "Index."));
                string content = SkinTheme.RunParse("List.html");
                // Category pages go to Cartoon/{SaveName} under the root, and the folder is
                // created on demand.
                string categoryPath = Path.Combine(Factory.RootPath, "Cartoon/" + category.SaveName);
                if (!Directory.Exists(categoryPath))
                {
                    Directory.CreateDirectory(categoryPath);
                }
                // Page 1 becomes Index.{Ext}; later pages become List_{p}.{Ext}, for example
                // List_2.
                if (p == 1)
                {
                    Velvara.Common.Fso.WriteFile(Path.Combine(categoryPath, "Index." + SiteLoad.Scheme.Ext), content, false, Encoding.UTF8);
                }
                else
                {
                    Velvara.Common.Fso.WriteFile(Path.Combine(categoryPath, "List_" + p.ToString() + "." + SiteLoad.Scheme.Ext), content, false, Encoding.UTF8);
                }

                // Comic pages for this page's rows are rendered only after the list page is
                // written, since MakeCartoon overwrites the shared labels; the next iteration then
                // rebuilds them from scratch.
                if (MakeC)
                {
                    foreach (Velvara.Model.Comic comic in comicInfoList)
                    {
                        MakeCartoon(comic.ComicID, MakeV);
                    }
                }
                
            }
        }

        public static void MakeCartoon(long ComicID)
        {
            // Renders the comic page without its volume pages.
            MakeCartoon(ComicID, false);
        }

        public static void MakeCartoon(long ComicID, bool MakeV)
        {
            // The comic is loaded before SetCommon, and every one of its labels is then set on the
            // cleared cache.
            Velvara.Model.Comic comic = new Velvara.Data.Comic().GetModel(ComicID);
            SetCommon();
            SetRecommList();
            SetTopList();
            SkinTheme.SetLabel("Common.Keywords", SiteLoad.Scheme.KeyWords);
            SkinTheme.SetLabel("Common.Description", SiteLoad.Scheme.Description);
            SkinTheme.SetLabel("Comic.Name", comic.ComicName);
            SkinTheme.SetLabel("Comic.LastName", new Velvara.Data.Volume().GetLastVolume(comic.ComicID).VolumeName);
            SkinTheme.SetLabel("Comic.State", new Velvara.Data.Comic().GetState(comic.State));
            SkinTheme.SetLabel("Comic.LastTime", comic.LastTime.ToString());
            // The category is reloaded for each label that needs it. Only the category name is
            // HTML-encoded in the title; the comic name goes in as it is.
            SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- " + Fetch.HtmlEncode(new Velvara.Data.Category().GetModel(comic.CategoryID).CategoryName) + " -- " + comic.ComicName);
            SkinTheme.SetLabel("Comic.SaveName", new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
            SkinTheme.SetLabel("Comic.TID", Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString());
            SkinTheme.SetLabel("Comic.CID", comic.ComicID.ToString());
            SkinTheme.SetLabel("Comic.FaceExt", comic.FaceExt);
            SkinTheme.SetLabel("Comic.CategoryUrl", "Cartoon/" + new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
            SkinTheme.SetLabel("Comic.CategoryName", Fetch.HtmlEncode(new Velvara.Data.Category().GetModel(comic.CategoryID).CategoryName));
            // The elect flag and the label share the name Comic.OtherName, so the template can
            // hide the field when it is empty.
            SkinTheme.SetElect("Comic.OtherName", !string.IsNullOrEmpty(comic.OtherName));
            SkinTheme.SetLabel("Comic.OtherName", comic.OtherName);
            SkinTheme.SetLabel("Comic.Author", comic.Author);
            SkinTheme.SetLabel("Comic.Language", new Velvara.Data.Comic().GetLanguage(comic.Language));
            SkinTheme.SetLabel("Comic.Color", new Velvara.Data.Comic().GetColor(comic.Color));
            SkinTheme.SetLabel("Comic.Tag", comic.Tag);
            SkinTheme.SetLabel("Comic.Intro", comic.Intro);
            // VolumeList rows are indexed from 0 upward, in the order Volume.GetList returns them.
            List<Velvara.Model.Volume> volumeList = new Velvara.Data.Volume().GetList(comic.ComicID);
            SkinTheme.SetBlock("VolumeList", volumeList.Count);
            int i = 0;
            foreach (Velvara.Model.Volume volume in volumeList)
            {
                SkinTheme.SetLabel(string.Format("VolumeList.ID_{0}", i), volume.VolumeID.ToString());
                SkinTheme.SetLabel(string.Format("VolumeList.Name_{0}", i), volume.VolumeName);
                i++;
            }
            string content = SkinTheme.RunParse("ComicInfo.html");
            // The folder is Cartoon/{SaveName}/{TID}/{ComicID}; for example, comic 1234 in a
            // category saved as x goes to Cartoon/x/2/1234, with Index.{Ext} written inside it.
            string path = Path.Combine(Factory.RootPath, "Cartoon/" + new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName) + "/" + Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString() + "/" + comic.ComicID.ToString();
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            Velvara.Common.Fso.WriteFile(Path.Combine(path, "Index." + SiteLoad.Scheme.Ext), content, false, Encoding.UTF8);
            // Volume pages are rendered only after this page is written, because MakeVolume
            // replaces the shared labels; they are written into the same folder.
            if (MakeV)
            {
                foreach (Velvara.Model.Volume volume in volumeList)
                {
                    MakeVolume(volume.VolumeID);
                }
            }
        }

        /// <summary>
        /// Does not call SetCommon, so it leaves the cache uncleared and sets by itself only the
        /// common labels the reader page uses.
        /// </summary>
        public static void MakeVolume(long VolumeID)
        {
            Velvara.Model.Volume volume = new Velvara.Data.Volume().GetModel(VolumeID);
            Velvara.Model.Comic comic = new Velvara.Data.Comic().GetModel(volume.ComicID);
            List<Velvara.Model.Chapter> chapterList = new Velvara.Data.Chapter().GetList(VolumeID);
            int i = 0;
            SkinTheme.SetLabel("Common.Keywords", SiteLoad.Scheme.KeyWords);
            SkinTheme.SetLabel("Common.Description", SiteLoad.Scheme.Description);
            SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- " + comic.ComicName + " -- " + volume.VolumeName);
            SkinTheme.SetLabel("Common.SiteUrl", SiteLoad.Scheme.SiteUrl);
            SkinTheme.SetLabel("Common.Theme", SiteLoad.Scheme.Theme);
            SkinTheme.SetLabel("Common.SiteTitle", SiteLoad.Scheme.SiteTitle);
            SkinTheme.SetLabel("Comic.SaveName", new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName);
            SkinTheme.SetLabel("Comic.TID", Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString());
            SkinTheme.SetLabel("Comic.CID", comic.ComicID.ToString());
            SkinTheme.SetLabel("Common.Ext", SiteLoad.Scheme.Ext);
            SkinTheme.SetLabel("Comic.Name", comic.ComicName);
            SkinTheme.SetLabel("Volume.Name", volume.VolumeName);
            // AllPage and the PageList block both use the chapter count, one entry per chapter
            // image.
            SkinTheme.SetLabel("AllPage", chapterList.Count.ToString());
            SkinTheme.SetBlock("PageList", chapterList.Count);
            string chapterScript = string.Empty;
            // Builds script text of the form chls[1] = '...';chls[2] = '...'; with 1-based
            // indexes, each value being that chapter's encoded ImgPath in list order.
            for (int j = 1; j <= chapterList.Count; j++)
            {
               chapterScript = chapterScript + "chls[" + j + "] = '" + GetImgEnCode(chapterList[j - 1].ImgPath) + "';";
            }
            SkinTheme.SetLabel("Chapters.List", chapterScript);
            // PageList labels are indexed from 0 but hold 1-based numbers that match the chls
            // indexes above.
            for (int j = 1; j <= chapterList.Count; j++)
            {
                SkinTheme.SetLabel(string.Format("PageList.ID_{0}", i), j.ToString());
                i++;
            }
            // A VolumeID above 0 marks an existing neighbour; each neighbour lookup runs twice,
            // once for the flag and once for the ID label.
            SkinTheme.SetElect("Volume.PreVolume", new Velvara.Data.Volume().GetPreVolume(volume.VolumeID).VolumeID > 0);
            SkinTheme.SetLabel("Volume.PreID", new Velvara.Data.Volume().GetPreVolume(volume.VolumeID).VolumeID.ToString());
            SkinTheme.SetElect("Volume.NextVolume", new Velvara.Data.Volume().GetNextVolume(volume.VolumeID).VolumeID > 0);
            SkinTheme.SetLabel("Volume.NextID", new Velvara.Data.Volume().GetNextVolume(volume.VolumeID).VolumeID.ToString());
            string content = SkinTheme.RunParse("Chapter.html");
            // The same comic folder as MakeCartoon, ending in a slash; the page is named by
            // VolumeID, so volume 57 is written as 57.{Ext}.
            string path = Path.Combine(Factory.RootPath, "Cartoon/" + new Velvara.Data.Category().GetModel(comic.CategoryID).SaveName) + "/" + Math.Ceiling(Convert.ToDouble(comic.ComicID) / 1000).ToString() + "/" + comic.ComicID.ToString() + "/";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            Velvara.Common.Fso.WriteFile(Path.Combine(path, volume.VolumeID.ToString() + "." + SiteLoad.Scheme.Ext), content, false, Encoding.UTF8);
        }
    }
}
