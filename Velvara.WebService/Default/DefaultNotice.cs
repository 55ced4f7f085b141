/*
 * Renders the public notice pages through the skin template engine. Without an ID it fills a paged
 * list of 15 notes per page into NoticeList.html; with an ID it fills one note into
 * NoticeInfo.html. SetCommon runs first so the shared labels are set before the page-specific
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Velvara.Common;
using Velvara.Model;
using Velvara.Template;

namespace Velvara.WebService.Default
{
    public class DefaultNotice : BasePage
    {
        public string OutWrite()
        {
            SetCommon();
            string ID = Factory.Request("ID");
            string p = Factory.Request("P");
            // A missing P means page 1; any other value is converted with Fetch.ToInt.
            int page = string.IsNullOrEmpty(p) ? 1 : Fetch.ToInt(p);
            if (string.IsNullOrEmpty(ID))
            {
                SkinTheme.SetLabel("PageTitle", SiteLoad.Scheme.SiteTitle + " -- 网站公告");
                List<Note> list = new Data.Note().GetList(15, page, "", "[IsTop]", false);
                // The block is sized to the row count first, then each row's labels are filled
                // with a _i suffix, where i runs from 0 to Count-1.
                SkinTheme.SetBlock("NoticeList", list.Count);
                int i = 0;
                foreach (Note model in list)
                {
                    // HasUrl lets the template choose between linking to the note's own Url and to
                    // its detail page.
                    SkinTheme.SetElect(string.Format("NoticeList.HasUrl_{0}", i), !string.IsNullOrEmpty(model.Url));
                    SkinTheme.SetLabel(string.Format("NoticeList.Url_{0}", i), model.Url);
                    SkinTheme.SetLabel(string.Format("NoticeList.NoticeTitle_{0}", i), model.Title);
                    SkinTheme.SetLabel(string.Format("NoticeList.PostTime_{0}", i), model.PostTime.ToString());
                    SkinTheme.SetLabel(string.Format("NoticeList.ID_{0}", i), model.NoteID.ToString());
                    i++;
                }
                // Page links follow the Index_<{Page}>.ashx pattern, and page 1 is rewritten to
                // plain Index.ashx; page 3, for example, links to Index_3.ashx.
                string paging = Factory.GetPager(15, page, new Data.Note().GetCount(), "Index_<{Page}>.ashx");
                SkinTheme.SetLabel("MultiPage", paging.Replace("Index_1.ashx", "Index.ashx"));
                return SkinTheme.RunParse("NoticeList.html");
            }
            else
            {
                Note model = new Data.Note().GetModel(Fetch.ToInt(ID));
                SkinTheme.SetLabel("PageTitle", model.Title);
                SkinTheme.SetLabel("NoticeName", model.Title);
                // The stored content is decoded back into HTML before display.
                SkinTheme.SetLabel("NoticeContent", Fetch.HtmlDeCode(model.Content));
                return SkinTheme.RunParse("NoticeInfo.html");
            }
        }
    }
}
