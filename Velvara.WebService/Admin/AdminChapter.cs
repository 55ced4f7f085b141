/*
 * Serves the admin screens for the chapter images of one volume, picking a branch by the Action
 * request value. With no recognised Action and a VID given, it writes a paged table of that
 * volume's chapters. Edit either renders an image-and-order form or, with Mod=1, saves the new
 * path and order. Del removes a chapter row, and DelImg removes a file. File deletions first pass
 * IsUploadPath, so only paths that resolve under Files/Cartoon/ are removed. Their exceptions are
 * swallowed, so the 1/0 result reflects only the database call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
using Velvara.Common;
using Velvara.Model;

namespace Velvara.WebService.Admin
{
    public class AdminChapter : AdminBase
    {
        public void OutWrite()
        {
            String Action = Factory.Request("Action");
            String VID = Factory.Request("VID");
            String ID = Factory.Request("ID");
            String ImgPath = Factory.Request("ImgPath");
            String OrderID = Factory.Request("OrderID");
            String Mod = Factory.Request("Mod");
            // Any Action other than Edit, DelImg or Del, including a missing one, falls through to
            // the listing branch.
            switch (Action)
            {
                case "Edit":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        Chapter chapter = new Data.Chapter().GetModel(Fetch.ToLong(ID));
                        // Mod decides between showing and saving: any value other than "1" renders
                        // the form filled from the stored chapter, and "1" applies the submitted
                        // ImgPath and OrderID.
                        if (Mod != "1")
                        {
                            StringBuilder html = new StringBuilder();
                            html.Append("<script type=\"text/javascript\" src=\"Images/Js/jquery.uploadify.js\"></script>");
                            html.Append("<div style=\"text-align:center\"><img id=\"imgShow\" src=\"" + chapter.ImgPath + "\" border=\"0\" class=\"imgShow\" alt=\"\" /></div><br />");
                            html.Append("<input type=\"file\" id=\"photo\" name=\"photo\" /><br />");
                            html.Append("排序编号: <input type=\"text\" class=\"txt\" id=\"orderid\" value=\"" + chapter.OrderID.ToString() + "\" /><br />");
                            html.Append("<div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改图片\" class=\"button\" /></div>");
                            Response.Write(html.ToString());
                        }
                        else
                        {
                            String OldPath = chapter.ImgPath;
                            // The literal "undefined" is treated like an empty value, so a request
                            // that sends that string keeps the stored image path.
                            if (!String.IsNullOrEmpty(ImgPath) && ImgPath != "undefined")
                            {
                                chapter.ImgPath = ImgPath;
                            }
                            // A missing OrderID resets the order to 0 rather than keeping the
                            // stored value.
                            chapter.OrderID = !String.IsNullOrEmpty(OrderID) ? Fetch.ToInt(OrderID) : 0;
                            // The update runs only for a loaded chapter with a positive ChapterID;
                            // otherwise "0" is written and no file is touched.
                            if (chapter.ChapterID > 0 && new Data.Chapter().Update(chapter))
                            {
                                // The old image is removed only after the update succeeded and
                                // only when a new path replaced it, so a failed save never loses
                                // the file the row still points to.
                                if (!String.IsNullOrEmpty(ImgPath) && ImgPath != "undefined")
                                {
                                    // Deletion errors are ignored so the client still receives "1"
                                    // for a save that already reached the database.
                                    try
                                    {
                                        if (IsUploadPath(OldPath))
                                        {
                                            Fso.DeleteFile(OldPath);
                                        }
                                    }
                                    catch (Exception e)
                                    { }
                                }
                                Response.Write("1");
                            }
                            else
                            {
                                Response.Write("0");
                            }
                        }
                    }
                    break;
                case "DelImg":
                    // DelImg deletes the given file when it lies under the upload folder and
                    // writes no response body.
                    try
                    {
                        if (IsUploadPath(ImgPath))
                        {
                            Fso.DeleteFile(ImgPath);
                        }
                    }
                    catch (Exception e)
                    { }
                    break;
                case "Del":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        // The chapter is read before deletion because its image path is no longer
                        // available once the row is gone; a null model gives a null path, which
                        // IsUploadPath rejects.
                        Chapter deleted = new Data.Chapter().GetModel(Fetch.ToLong(ID));
                        String DeletedPath = deleted != null ? deleted.ImgPath : null;
                        if (new Data.Chapter().Delete(Fetch.ToLong(ID)))
                        {
                            try
                            {
                                if (IsUploadPath(DeletedPath))
                                {
                                    Fso.DeleteFile(DeletedPath);
                                }
                            }
                            catch (Exception e)
                            { 
                            
                            }
                            Response.Write("1");
                        }
                        else
                        {
                            Response.Write("0");
                        }
                    }
                    break;
                default:
                    if (!String.IsNullOrEmpty(VID))
                    {
                        StringBuilder html = new StringBuilder();
                        String p = Factory.Request("P");
                        // An empty P or "0" means page 1; otherwise the number is parsed, so P="3"
                        // gives page 3.
                        int PageIndex = String.IsNullOrEmpty(p) ? 1 : p == "0" ? 1 : Fetch.ToInt(p);
                        html.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(7,0,0,"+ VID +")\">章节管理</a> | <a href=\"javascript:$.Run(6,4,0,"+new Data.Volume().GetModel(Fetch.ToLong(VID)).ComicID.ToString() +"," + VID + ")\">添加章节</a></div>");
                        html.Append("<div align=\"left\" style=\"padding:5px;\">");
                        html.Append("<table border=\"0\">");
                        html.Append("<tr><td width=\"300\" valign=\"top\"><table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\">");
                        html.Append("<tr align=\"center\" class=\"TDHead\"><td nowrap>章节图片</td><td nowrap>章节序号</td><td nowrap>&nbsp;</td></tr>");
                        // The page size of 5 here must match the 5 passed to GetPager below, or
                        // the pager links would not line up with the rows shown.
                        List<Chapter> chapters = new Data.Chapter().GetList(5, PageIndex, Fetch.ToLong(VID), true);
                        foreach (Chapter item in chapters)
                        {
                            html.Append("<tr><td align=\"center\" valign=\"middle\">");
                            html.AppendFormat("<a href=\"javascript:$.Run(7,1,{0},{1},{2})\"><img id=\"img{2}\" border=\"0\" width=\"100\" height=\"100\" onmousemove=\"$.Run(7,3,{2})\" src=\"{3}\" alt=\"\" /></a></td>", PageIndex, VID, item.ChapterID, item.ImgPath);
                            html.AppendFormat("<td align=\"center\" valign=\"middle\">{0}</td><td align=\"center\" valign=\"middle\"><img src=\"Images/Admin/del.gif\" style=\"cursor:pointer\" onclick=\"$.Run(7,2,{1},{2},{3})\" border=\"0\" width=\"16\" height=\"16\" alt=\"\" /></td>", item.OrderID, PageIndex, VID, item.ChapterID);
                            html.Append("</tr>");
                        }
                        html.Append("</table></td><td align=\"center\" valign=\"middle\"><img id=\"photoShow\" class=\"photoShow\" src=\"Images/Common/Wait.gif\" border=\"0\" alt=\"图片预览\" /></td></tr>");
                        html.Append("</table><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                        // The link template carries a <{Page}> token and the VID, and GetPager
                        // receives the chapter count of this volume to size its links.
                        html.Append("<div class=\"more\">" + Factory.GetPager(5, PageIndex, new Data.Chapter().GetCount(Fetch.ToLong(VID)), "javascript:$.Run(7,0,<{Page}>,"+VID+")") + "</div>");
                        Response.Write(html.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides whether a stored path may be deleted. It resolves the path against the site root
        /// and requires the result to lie under Files/Cartoon/. Null, empty or unparsable paths
        /// return false.
        /// </summary>
        private static bool IsUploadPath(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                String baseDir = Path.GetFullPath(Path.Combine(Factory.RootPath, "Files/Cartoon/"));
                // Leading ~, / and \ are stripped because Path.Combine returns a rooted second
                // argument unchanged. For example, "~/Files/Cartoon/12/3/01.jpg" becomes
                // "Files/Cartoon/12/3/01.jpg" under the root.
                String full = Path.GetFullPath(Path.Combine(Factory.RootPath, path.TrimStart('~', '/', '\\')));
                // GetFullPath resolves ".." segments before this prefix test, and the base keeps
                // its trailing separator, so neither "Files/Cartoon/../x" nor a sibling folder
                // such as "Files/CartoonOld" matches.
                return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
