/*
 * Serves the admin screens for the volumes of one comic, and writes nothing at all unless a CID is
 * given. Add and Edit render a name-and-order form until VolumeName is supplied, then save.
 * UploadFile renders the bulk image uploader. Del removes each chapter's file and row, the
 * volume's folder Files/Cartoon/{comic}/{volume}, and then the volume row. The default branch
 * lists volumes 13 per page, with each row's comic name, chapter count, and links to add images or
 * delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using Velvara.Common;
using Velvara.Model;

namespace Velvara.WebService.Admin
{
    public class AdminVolume : AdminBase
    {
        public void OutWrite()
        {
            String Action = Factory.Request("Action");
            String CID = Factory.Request("CID");
            String ID = Factory.Request("ID");
            String VolumeName = Factory.Request("VolumeName");
            String OrderID = Factory.Request("OrderID");
            // Every action, including the listing, depends on CID; without it the request gets an
            // empty response.
            if (!String.IsNullOrEmpty(CID))
            {
                switch (Action)
                {
                    case "Add":
                        if (String.IsNullOrEmpty(VolumeName))
                        {
                            StringBuilder html = new StringBuilder();
                            html.Append("<fieldset class=\"note\"><dl><dd>分卷标题</dd>");
                            html.Append("<dt><input id=\"volumename\" type=\"text\" class=\"txt\" /></dt></dl>");
                            // The order field is pre-filled with 0 for new volumes.
                            html.Append("<dl><dd>分卷排序</dd><dt><input type=\"text\" class=\"txt\" id=\"orderid\" value=\"0\" /></dt></dl>");
                            html.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"添加分卷\" class=\"button\" /></div>");
                            Response.Write(html.ToString());
                        }
                        else
                        {
                            Volume volume = new Volume();
                            volume.ComicID = Fetch.ToLong(CID);
                            // OrderID goes through Fetch.ToInt as submitted, with no empty check
                            // as in the chapter editor.
                            volume.OrderID = Fetch.ToInt(OrderID);
                            volume.VolumeName = VolumeName;
                            Response.Write(new Data.Volume().Add(volume) ? "1" : "0");
                        }
                        break;
                    case "Edit":
                        if (!String.IsNullOrEmpty(ID))
                        {
                            if (String.IsNullOrEmpty(VolumeName))
                            {
                                Volume volume = new Data.Volume().GetModel(Fetch.ToLong(ID));
                                StringBuilder html = new StringBuilder();
                                html.Append("<fieldset class=\"note\"><dl><dd>分卷标题</dd>");
                                html.Append("<dt><input id=\"volumename\" type=\"text\" class=\"txt\" value=\"" + volume.VolumeName + "\" /></dt></dl>");
                                html.Append("<dl><dd>分卷排序</dd><dt><input type=\"text\" class=\"txt\" id=\"orderid\" value=\"" + volume.OrderID.ToString() +"\" /></dt></dl>");
                                html.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改分卷\" class=\"button\" /></div>");
                                Response.Write(html.ToString());
                            }
                            else
                            {
                                // The volume is reloaded from storage, so only OrderID and
                                // VolumeName change and ComicID stays as stored.
                                Volume vol = new Velvara.Data.Volume().GetModel(Fetch.ToLong(ID));
                                vol.OrderID = Fetch.ToInt(OrderID);
                                vol.VolumeName = VolumeName;
                                Response.Write(new Data.Volume().Update(vol) ? "1" : "0");
                            }
                        }
                        break;
                    case "Del":
                        if (!String.IsNullOrEmpty(ID))
                        {
                            // Chapters are removed one by one: the image file first, if it lies
                            // under the upload folder, then the row.
                            List<Chapter> chapter = new Velvara.Data.Chapter().GetList(Fetch.ToLong(ID));
                            foreach (Chapter cha in chapter)
                            {
                                try
                                {
                                    if (IsUploadPath(cha.ImgPath))
                                    {
                                        Fso.DeleteFile(cha.ImgPath);
                                    }
                                }
                                catch (Exception e)
                                { }
                                // The chapter row is deleted even if deleting its file failed,
                                // since that exception is swallowed above.
                                new Velvara.Data.Chapter().Delete(cha.ChapterID);
                            }

                            try
                            {
                                String DirectoryPath = Factory.RootPath;
                                String CartoonPath = "Files/Cartoon/";
                                // This must run before the volume row is deleted, because the
                                // folder path needs the volume's ComicID. For comic 12 and volume
                                // ID 34, the folder is RootPath combined with
                                // "Files/Cartoon/12/34".
                                long comicid = new Data.Volume().GetModel(Fetch.ToLong(ID)).ComicID;
                                String folder = System.IO.Path.Combine(DirectoryPath, CartoonPath + comicid.ToString() + "/" + ID);
                                Fso.DeleteDirectory(folder);
                            }
                            catch (Exception e) 
                            { }

                            // The volume row is deleted last, and its result alone decides the "1"
                            // or "0"; earlier file or folder failures do not change it.
                            Response.Write(new Data.Volume().Delete(Fetch.ToLong(ID)) ? "1" : "0");
                        }
                        break;
                    case "UploadFile":
                        StringBuilder htm = new StringBuilder();
                        htm.Append("<script type=\"text/javascript\" src=\"Images/Js/jquery.uploadify.js\"></script>");
                        // The on-page text tells users to name files 01, 02, 03 and so on, because
                        // chapters are added in upload order.
                        htm.Append("<div id=\"progress\" style=\"color:red\"></div><br /><p>点击Browser选择文件, 点击Start开始上传, 提示: 请将要上传的文件按照01,02,03这样的顺序进行命名,将会按照图片上传顺序进行章节添加</p><input type=\"button\" id=\"Start\" value=\"开始上传\" class=\"button\" />&nbsp;&nbsp;<input type=\"file\" id=\"chapter\" name=\"chapter\" />");
                        Response.Write(htm.ToString());
                        break;
                    default:
                        StringBuilder html1 = new StringBuilder();
                        String p = Factory.Request("P");
                        // An empty P or "0" yields page 1, and any other value is parsed, so P="2"
                        // shows the second page.
                        int PageIndex = String.IsNullOrEmpty(p) ? 1 : p == "0" ? 1 : Fetch.ToInt(p);
                        html1.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(6,0,0," + CID + ")\">分卷管理</a> | <a href=\"javascript:$.Run(6,1," + PageIndex.ToString() + "," + CID + ")\">添加分卷</a></div>");
                        html1.Append("<div align=\"left\" style=\"padding:5px;\">");
                        html1.Append("<table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\">");
                        html1.Append("<tr align=\"center\" class=\"TDHead\"><td nowrap>分卷名称</td><td nowrap>所属漫画</td><td nowrap>图片数量</td><td nowrap>分卷排序</td><td nowrap>&nbsp;</td></tr>");
                        // The page size 13 must equal the 13 given to GetPager below, so the
                        // pager's page count matches the rows shown.
                        List<Volume> volumes = new Data.Volume().GetList(13, PageIndex, Fetch.ToLong(CID), "", true);
                        foreach (Volume volume in volumes)
                        {
                            html1.Append("<tr>");
                            html1.AppendFormat("<td align=\"center\"><a href=\"javascript:$.Run(6,2,{0},{3},{1})\">{2}</a></td>", PageIndex, volume.VolumeID, volume.VolumeName,CID);
                            // Each row triggers two more queries, one for the comic name and one
                            // for the chapter count.
                            html1.Append("<td align=\"center\">" + new Data.Comic().GetModel(volume.ComicID).ComicName + "</td>");
                            html1.AppendFormat("<td align=\"center\"><a href=\"javascript:$.Run(7,0,0,{0})\">{1}</a></td>", volume.VolumeID, new Data.Chapter().GetCount(volume.VolumeID));
                            html1.Append("<td align=\"center\">" + volume.OrderID.ToString() + "</td>");
                            html1.AppendFormat("<td align=\"center\"><img border=\"0\" src=\"Images/Admin/top.png\" width=\"16\" height=\"16\" alt=\"增加图片\" onclick=\"$.Run(6,4,{0},{2},{1})\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/del.gif\" width=\"16\" height=\"16\" onclick=\"$.Run(6,3,{0},{2},{1})\" alt=\"删除分卷\" style=\"cursor:pointer\" /></td>", PageIndex, volume.VolumeID,CID);
                            html1.Append("</tr>");
                        }
                        html1.Append("</table><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                        html1.Append("<div class=\"more\">" + Factory.GetPager(13, PageIndex, new Data.Volume().GetCount(Fetch.ToLong(CID)), "javascript:$.Run(6,0,<{Page}>," + CID + ")") + "</div>");
                        Response.Write(html1.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Same containment test as in the chapter admin. It returns true only when the path, with
        /// leading ~, / and \ trimmed and resolved under the site root, lies inside Files/Cartoon/,
        /// and returns false for null, empty or unresolvable input.
        /// </summary>
        private static bool IsUploadPath(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                String baseDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon/"));
                String full = System.IO.Path.GetFullPath(System.IO.Path.Combine(Factory.RootPath, path.TrimStart('~', '/', '\\')));
                return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
