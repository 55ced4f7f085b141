/*
 * Builds the comic listing page. It first fills the shared labels, then chooses which comics to
 * list from Type: "Top50", "0" for names whose initial is a digit, one uppercase letter, or
 * otherwise every comic. The chosen rows fill the List block, a pager is added except for Top50,
 * and List.html is parsed into the returned HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Velvara.Data;
using Velvara.Template;
using Velvara.Common;

namespace Velvara.WebService.Default
{
    /// <summary>
    /// 漫画列表页
    /// </summary>
    public class DefaultList:BasePage
    {
        /// <summary>
        /// 输出方法
        /// </summary>
        /// <returns></returns>
        public string OutWrite()
        {
            string strType = Factory.Request("Type");
            string strPage = Factory.Request("P");
            // An absent page number means page 1.
            int intPage = string.IsNullOrEmpty(strPage) ? 1 : Fetch.ToInt(strPage);
            int intCount = 0;
            string strPath = string.Empty;
            List<Model.Comic> listComic = new List<Model.Comic>();
            int i = 0;
            SetCommon();
            SetRecommList();
            SetTopList();
            // The patterns are anchored, so only the exact text "Top50" selects this branch.
            if (Regex.IsMatch(strType, @"^Top50$"))
            {
                SkinTheme.SetLabel("PageTitle",SiteLoad.Scheme.SiteTitle + " -- 最新更新50本");
                // Top50 is not paged. intCount and strPath stay at their defaults and the pager is
                // skipped below.
                listComic = new Comic().GetList("SELECT TOP 50 * FROM [Velvara_Comic] ORDER BY [LastTime] DESC");
            }
            else if (Regex.IsMatch(strType,@"^0$"))
            {
                SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- 0-9");
                // The list and the count use the same Initial filter, 20 per page, so the pager
                // matches the rows.
                listComic = new Comic().GetList(20, intPage, "[Initial] BETWEEN '0' AND '9'", false);
                intCount = new Comic().GetCount("[Initial] BETWEEN '0' AND '9'");
                strPath = "List/0/<{Page}>.ashx";
            }
            else if (Regex.IsMatch(strType,@"^[A-Z]$"))
            {
                SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- " + strType);
                listComic = new Comic().GetList(20, intPage, "[Initial]='" + strType + "'", false);
                intCount = new Comic().GetCount("[Initial]='" + strType + "'");
                strPath = "List/" + strType + "/<{Page}>.ashx";
            }
            else
            {
                // Any other Type, including lowercase letters or an empty value, lists every
                // comic.
                SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- 所有漫画");
                listComic = new Comic().GetList(20, intPage, "", false);
                intCount = new Comic().GetCount();
                strPath = "List/<{Page}>.ashx";
            }
            // With no rows, neither the List block nor the MultiPage label is set.
            if (listComic.Count > 0)
            {
                SkinTheme.SetBlock("List",listComic.Count);
                i = 0;
                foreach (var item in listComic)
                {
                    SkinTheme.SetLabel(string.Format("List.SaveName_{0}",i),new Data.Category().GetModel(item.CategoryID).SaveName);
                    SkinTheme.SetLabel(string.Format("List.TID_{0}", i), Math.Ceiling(Convert.ToDouble(item.ComicID) / 1000).ToString());
                    SkinTheme.SetLabel(string.Format("List.CID_{0}", i), item.ComicID.ToString());
                    SkinTheme.SetLabel(string.Format("List.FaceExt_{0}", i), item.FaceExt);
                    SkinTheme.SetLabel(string.Format("List.Name_{0}", i), item.ComicName);
                    SkinTheme.SetLabel(string.Format("List.Visit_{0}", i), item.Visit.ToString());
                    SkinTheme.SetLabel(string.Format("List.LastName_{0}", i), new Data.Volume().GetLastVolume(item.ComicID).VolumeName);
                    SkinTheme.SetLabel(string.Format("List.State_{0}", i), new Data.Comic().GetState(item.State));
                    SkinTheme.SetLabel(string.Format("List.LastTime_{0}", i), item.LastTime.ToString("yyyy-MM-dd"));
                    i++;
                }
                if (strType != "Top50")
                {
                    string strPager = Factory.GetPager(20, intPage, intCount,strPath);
                    // The link to page 1 points to the index page instead, so "List/A/1.ashx"
                    // becomes "List/A/Index.ashx".
                    SkinTheme.SetLabel("MultiPage",strPager.Replace("/1.ashx","/Index.ashx"));
                }
            }
            return SkinTheme.RunParse("List.html");
        }
    }
}
