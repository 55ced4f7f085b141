/*
 * Renders the comic search page. The URL-decoded Key becomes a LIKE filter on the comic name, and
 * up to 20 matches for the requested page are listed. Each row's labels are filled in template
 * order, then the pager is built from the total match count using the same filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Velvara.Common;
using Velvara.Data;
using Velvara.Template;

namespace Velvara.WebService.Default
{
    public class DefaultSearch : BasePage
    {
        public string OutWrite()
        {
            string key = Fetch.UrlDeCode(Factory.Request("Key"));
            string p = Factory.Request("P");
            int page = string.IsNullOrEmpty(p) ? 1 : Fetch.ToInt(p);
            // The shared labels, top list and recommended list are filled before the
            // search-specific labels.
            SetCommon();
            SetTopList();
            SetRecommList();
            // The key is HTML-encoded here because it is echoed into the page title.
            SkinTheme.SetLabel("PageTitle", "漫画搜索 -- " + HttpUtility.HtmlEncode(key));
            SkinTheme.SetLabel("ListName", "搜索结果");
            // Single quotes are doubled so the key stays inside the SQL string literal; O'Neil
            // becomes '%O''Neil%'. A null key matches every name.
            string where = "[ComicName] like '%" + (key ?? string.Empty).Replace("'", "''") + "%'";
            List<Model.Comic> list = new Comic().GetList(20, page, where, true);
            SkinTheme.SetBlock("List", list.Count);
            int i = 0;
            foreach (Model.Comic model in list)
            {
                SkinTheme.SetLabel(string.Format("List.CID_{0}", i), model.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("List.SaveName_{0}", i), new Category().GetModel(model.CategoryID).SaveName);
                // TID groups comic IDs in blocks of 1000: ID 1500 gives ceil(1.5) = 2, ID 1000
                // gives 1, ID 1 gives 1.
                SkinTheme.SetLabel(string.Format("List.TID_{0}", i), Math.Ceiling(Convert.ToDouble(model.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("List.FaceExt_{0}", i), model.FaceExt);
                SkinTheme.SetLabel(string.Format("List.Name_{0}", i), model.ComicName);
                SkinTheme.SetLabel(string.Format("List.Visit_{0}", i), model.Visit.ToString());
                // Shows a placeholder text when the comic's latest volume has no name.
                SkinTheme.SetLabel(string.Format("List.LastName_{0}", i), (string.IsNullOrEmpty(new Volume().GetLastVolume(model.ComicID).VolumeName)) ? "暂无更新" : new Volume().GetLastVolume(model.ComicID).VolumeName);
                SkinTheme.SetLabel(string.Format("List.State_{0}", i), new Comic().GetState(model.State));
                SkinTheme.SetLabel(string.Format("List.LastTime_{0}", i), model.LastTime.ToString("yyyy-MM-dd"));
                i++;
            }

            // UrlEncode leaves the apostrophe as it is, so it is replaced with %27 and the page
            // link carries no raw quote.
            string pagerKey = (HttpUtility.UrlEncode(key ?? string.Empty) ?? string.Empty).Replace("'", "%27");
            string paging = Factory.GetPager(20, page, new Comic().GetCount(where), "Search_" + pagerKey + "_<{Page}>.ashx");
            // Page 1 drops its number: Search_abc_1.ashx becomes Search_abc.ashx.
            SkinTheme.SetLabel("MultiPage", paging.Replace("_1.ashx", ".ashx"));
            return SkinTheme.RunParse("List.html");
        }
    }
}
