/*
 * Serves the admin note screens through one entry point. The Action request value picks listing,
 * adding, editing or deleting. For Add and Edit, the presence of Title decides whether an HTML
 * form is returned or the posted values are saved. Saves and deletes answer "1" or "0" from the
 * Velvara.Data.Note call, while forms and the paged list are written as HTML fragments whose links
 * call the client-side $.Run with section 3. The editor form's upload settings point at
 * Service.ashx with Mod=Editor, which is the Editor branch of FileUpload.OutWrite.
 */
using System;
using System.Text;
using Velvara.Common;
using Velvara.Data;
using Velvara.Model;

namespace Velvara.WebService.Admin
{
    /// <summary>
    /// 后台公告管理
    /// </summary>
    public class AdminNote : AdminBase
    {
        /// <summary>
        /// Reads every request value up front, and each branch uses only the ones it needs; an
        /// Action other than Add, Edit or Del falls through to the paged list.
        /// </summary>
        public void OutWrite()
        {
            string action = Factory.Request("Action");
            string Id = Factory.Request("ID");
            string Title = Factory.Request("Title");
            string Content = Factory.Request("Content");
            string Url = Factory.Request("Url");
            string IsTop = Factory.Request("IsTop");

            StringBuilder strContent;
            // Model holds a record loaded only for display; PostModel is a fresh note for Add or
            // the stored note reloaded for an Edit save.
            Velvara.Model.Note Model, PostModel = new Velvara.Model.Note();
            switch (action)
            {
                case "Add":
                    // An Add request without a Title is treated as a request for the empty form,
                    // so a submission with a blank title gets the form HTML back rather than "0".
                    if (!string.IsNullOrEmpty(Title))
                    {
                        // The author comes from AdminBase's current administrator, and PostTime
                        // and PostIP come from the server rather than the request.
                        PostModel.AdminID = Administrator.AdminID;
                        PostModel.Content = Content;
                        PostModel.IsTop = Fetch.ToBool(IsTop);
                        PostModel.PostIP = Factory.UserIP;
                        PostModel.PostTime = DateTime.Now;
                        PostModel.Title = Title;
                        PostModel.Url = Url;

                        Response.Write(new Velvara.Data.Note().Add(PostModel) ? "1" : "0");
                    }
                    else
                    {
                        strContent = new StringBuilder();
                        strContent.Append("<fieldset class=\"note\"><dl><dd>公告标题</dd>");
                        strContent.Append("<dt><input id=\"title\" type=\"text\" class=\"txt\" /></dt></dl>");
                        strContent.Append("<dl><dd>公告属性</dd><dt><input type=\"checkbox\" id=\"istop\" />公告置顶&nbsp;<input type=\"checkbox\" id=\"isurl\" />外部链接<input type=\"text\" id=\"url\" class=\"txt\" style=\"display:none\" /></dt></dl>");
                        strContent.Append("<dl><dd>公告内容</dd><dt>");
                        strContent.Append("<input type=\"hidden\" id=\"Content\" name=\"Content\" value=\"\" />");
                        strContent.Append("<iframe id=\"Content___rame\" src=\"Editor/fckeditor.html?InstanceName=Content&Toolbar=Basic\" width=\"400px\" height=\"200px\" frameborder=\"no\" scrolling=\"no\"></iframe>");
                        // The upload URLs are percent-encoded (%3D for =, %26 for &) so they stay
                        // a single value inside this &-separated editor config. Their allowed
                        // extensions match the list that FileUpload's Editor branch checks, so the
                        // two must be changed together.
                        strContent.Append("<input type=\"hidden\" id=\"Content___Config\" value=\"LinkUploadURL=" + SiteLoad.Scheme.SiteUrl + "/Service.ashx?Action%3DFileUpload%26Mod%3DEditor&ImageUploadURL=" + SiteLoad.Scheme.SiteUrl + "/Service.ashx?Action%3DFileUpload%26Mod%3DEditor&ImageUploadAllowedExtensions=.(jpg|gif|jpeg|png|bmp)$&LinkUploadAllowedExtensions=.(rar|zip|tar|gz|txt)$\" />");
                        strContent.Append("</dt></dl>");
                        strContent.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"添加公告\" class=\"button\"/></div>");

                        Response.Write(strContent.ToString());
                    }
                    break;
                case "Edit":
                    // Edit and Del write nothing at all when ID is missing.
                    if (!string.IsNullOrEmpty(Id))
                    {
                        if (string.IsNullOrEmpty(Title))
                        {
                            Model = new Velvara.Data.Note().GetModel(Fetch.ToInt(Id));
                            strContent = new StringBuilder();
                            strContent.Append("<fieldset class=\"note\"><dl><dd>公告标题</dd>");
                            strContent.Append("<dt><input id=\"title\" type=\"text\" class=\"txt\" value=\"" + Model.Title + "\" /></dt></dl>");
                            // When the note has no Url, the link checkbox stays unchecked and the
                            // Url box is hidden; otherwise the box is shown holding the stored
                            // Url.
                            strContent.Append("<dl><dd>公告属性</dd><dt><input type=\"checkbox\" id=\"istop\"" + (Model.IsTop ? " checked=\"checked\"" : "") + " />公告置顶&nbsp;<input type=\"checkbox\" id=\"isurl\" " + (string.IsNullOrEmpty(Model.Url) ? "" : "checked=\"checked\"") + " />外部链接<input type=\"text\" id=\"url\" class=\"txt\" " + (string.IsNullOrEmpty(Model.Url) ? "style=\"display:none\"" : ("value=\"" + Model.Url + "\"")) + " /></dt></dl>");
                            strContent.Append("<dl><dd>公告内容</dd><dt>");
                            // Content is HTML-encoded so the editor's markup survives inside the
                            // hidden input's value attribute, from which the editor loads it.
                            strContent.Append("<input type=\"hidden\" id=\"Content\" name=\"Content\" value=\"" + Fetch.HtmlEncode(Model.Content) + "\" />");
                            strContent.Append("<iframe id=\"Content___Frame\" src=\"Editor/fckeditor.html?InstanceName=Content&Toolbar=Basic\" width=\"400px\" height=\"200px\" frameborder=\"no\" scrolling=\"no\"></iframe>");
                            strContent.Append("<input type=\"hidden\" id=\"Content___Config\" value=\"LinkUploadURL=" + SiteLoad.Scheme.SiteUrl + "/Service.ashx?Action%3DFileUpload%26Mod%3DEditor&ImageUploadURL=" + SiteLoad.Scheme.SiteUrl + "/Service.ashx?Action%3DFileUpload%26Mod%3DEditor&ImageUploadAllowedExtensions=.(jpg|gif|jpeg|png|bmp)$&LinkUploadAllowedExtensions=.(rar|zip|tar|gz|txt)$\" />");
                            strContent.Append("</dt></dl>");
                            strContent.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改公告\" class=\"button\"/></div>");

                            Response.Write(strContent.ToString());
                        }
                        else
                        {
                            // Reloads the stored note so fields that are not posted, such as
                            // AdminID and NoteID, keep their saved values; the edit time and
                            // editor IP then replace the original PostTime and PostIP.
                            PostModel = new Velvara.Data.Note().GetModel(Fetch.ToInt(Id));

                            PostModel.Content = Content;
                            PostModel.IsTop = Fetch.ToBool(IsTop);
                            PostModel.PostIP = Factory.UserIP;
                            PostModel.PostTime = DateTime.Now;
                            PostModel.Title = Title;
                            PostModel.Url = Url;

                            Response.Write(new Velvara.Data.Note().Update(PostModel) ? "1" : "0");
                        }
                    }
                    break;
                case "Del":
                    if (!string.IsNullOrEmpty(Id))
                    {
                        if (new Velvara.Data.Note().Delete(Fetch.ToInt(Id))) Response.Write("1"); else Response.Write("0");
                    }
                    break;
                default:
                    strContent = new StringBuilder();
                    string pageTemp = Factory.Request("P");
                    // A missing P or a P of "0" means page 1; otherwise Fetch.ToInt decides, so
                    // P=3 shows the third page.
                    int page = string.IsNullOrEmpty(pageTemp) ? 1 : (pageTemp == "0" ? 1 : Fetch.ToInt(pageTemp));
                    strContent.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(3,0)\">公告管理</a> | <a href=\"javascript:$.Run(3,1)\">添加公告</a></div>");
                    strContent.Append("<div align=\"left\" style=\"padding:5px;\">");
                    strContent.Append("<table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\"><tr align=\"center\" class=\"TDHead\">");
                    strContent.Append("<td nowrap>编号</td><td nowrap>标题</td><td nowrap>外部链接</td><td nowrap>内容</td><td nowrap>发布时间</td><td nowrap>发布IP</td><td nowrap>发布者</td><td nowrap>&nbsp;</td>");
                    strContent.Append("</tr>");

                    // The value 13 is passed both here and to GetPager below; keep the two equal
                    // so the pager's page count matches the rows shown.
                    System.Collections.Generic.List<Velvara.Model.Note> NoteList = new Velvara.Data.Note().GetList(13, page, "", "[NoteID]", false);
                    foreach (Velvara.Model.Note Item in NoteList)
                    {
                        // The title link and the delete icon both pass the NoteID and the current
                        // page to $.Run, as actions 2 and 3.
                        strContent.Append("<tr><td align=\"center\">" + Item.NoteID + "</td><td><a href=\"javascript:$.Run(3,2," + Item.NoteID + "," + page + ")\">" + Item.Title + "</a></td>");
                        strContent.AppendFormat("<td align=\"left\">{0}</td>", string.IsNullOrEmpty(Item.Url) ? "&nbsp;" : Item.Url);
                        // Content is HTML-encoded before Fetch.SubStr shortens it with a limit of
                        // 100 and a "..." suffix, so stored markup shows as plain text in the
                        // table.
                        strContent.Append("<td align=\"left\">" + Fetch.SubStr(Fetch.HtmlEncode(Item.Content), 100, "...") + "</td>");
                        strContent.Append("<td align=\"left\">" + Item.PostTime.ToString("yyyy-MM-dd") + "</td>");
                        strContent.Append("<td align=\"left\">" + Item.PostIP + "</td>");
                        // Makes one Admin lookup per listed note to show the author's UserName.
                        strContent.Append("<td align=\"center\">" + new Velvara.Data.Admin().GetModel(Item.AdminID).UserName + "</td>");
                        strContent.Append("<td align=\"center\"><img border=\"0\" src=\"Images/Admin/del.gif\" alt=\"删除公告\" width=\"16\" height=\"16\" onclick=\"$.Run(3,3," + Item.NoteID.ToString() + "," + page.ToString() + ")\" style=\"cursor:pointer\" /></td></tr>");
                    }

                    strContent.Append("</table><br /><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                    // GetCount supplies the total number of notes, and the link template carries
                    // <{Page}> for GetPager to fill in for each page link.
                    strContent.Append("<div class=\"more\">" + Factory.GetPager(13, page, new Velvara.Data.Note().GetCount(), "javascript:$.Run(3,0,<{Page}>)") + "</div>");
                    Response.Write(strContent.ToString());
                    break;
            }
        }
    }
}
