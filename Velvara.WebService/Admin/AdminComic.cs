/*
 * Serves the admin screens for comics from a single OutWrite call, which reads every posted field
 * and then switches on the Action parameter. Add and Edit work in two steps: a request without
 * ComicName gets an HTML form fragment, and a request with it saves the record and writes "1" or
 * "0". Accept, Canel, Top, Down, Del and Make each act on the comic named by ID and write a short
 * result. Any other Action renders the paged list. A cover file is moved into SaveFace under a
 * folder numbered ceiling(ComicID/1000), and only after IsFace confirms that the supplied path
 * lies directly in that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvara.Data;
using Velvara.Common;
using Velvara.Template;

namespace Velvara.WebService.Admin
{
    /// <summary>
    /// 漫画管理
    /// </summary>
    public class AdminComic:AdminBase
    {
        /// <summary>
        /// All request fields are read up front, even when the chosen Action uses none of them; an
        /// empty or unknown Action falls through to the default list.
        /// </summary>
        public void OutWrite()
        {
            string strID = Factory.Request("ID");
            string strCategoryID = Factory.Request("CategoryID");
            string strAuthor = Factory.Request("Author");
            string strFace = Factory.Request("Face");
            string strComicName = Factory.Request("ComicName");
            string strOtherName = Factory.Request("OtherName");
            string strState = Factory.Request("State");
            string strTag = Factory.Request("Tag");
            string strIntro = Factory.Request("Intro");
            string strLanguage = Factory.Request("Language");
            string strColor = Factory.Request("Color");
            string strIsTop = Factory.Request("IsTop");
            string strIsCheck = Factory.Request("IsCheck");
            switch (Factory.Request("Action"))
            {
                case "Add":
                    // An empty ComicName marks a request for the blank form. A later post that
                    // fills ComicName takes the else branch and creates the record.
                    if (string.IsNullOrEmpty(strComicName))
                    {
                        StringBuilder sb = new StringBuilder();
                        // The fragment carries its own upload script, and the face file input has
                        // a progress span beside it.
                        sb.Append("<script type=\"text/javascript\" src=\"Images/Js/jquery.uploadify.js\"></script>");
                        sb.Append("<fieldset class=\"note\"><dl><dd>漫画标题</dd>");
                        sb.Append("<dt><input id=\"comicname\" type=\"text\" class=\"txt\" /></dt></dl>");
                        sb.Append("<dl><dd>所属分类</dd><dt><select id=\"categoryid\">");
                        // Each category in the database becomes one option whose value is
                        // CategoryID; the visible name is HTML-encoded.
                        List<Model.Category> listCategory = new Data.Category().GetList();
                        foreach (var item in listCategory)
                        {
                            sb.Append("<option value=\"" + item.CategoryID + "\">" + Fetch.HtmlEncode(item.CategoryName) + "</option>");
                        }
                        sb.Append("</select></dt></dl>");
                        sb.Append("<dl><dd>漫画作者</dd><dt><input type=\"text\" class=\"txt\" id=\"author\" /></dt></dl>");
                        sb.Append("<dl><dd>其他名称</dd><dt><input type=\"text\" class=\"txt\" id=\"othername\" /></dt></dl>");
                        sb.Append("<dl><dd>漫画封面</dd><dt><input name=\"face\" id=\"face\" type=\"file\" /><span id=\"progress\"></span></dt></dl>");
                        // These codes are what gets stored and what Edit preselects: State 0
                        // serializing, 1 paused, 2 finished; Language 0 to 4 are Simplified,
                        // Traditional, Japanese, English, Other; Color 0 black-and-white, 1
                        // colour, 2 unknown.
                        sb.Append("<dl><dd>漫画状态</dd><dt><select id=\"state\"><option value=\"0\">连载</option><option value=\"1\">暂停</option><option value=\"2\">完结</option></select></dt></dl>");
                        sb.Append("<dl><dd>漫画标签</dd><dt><input type=\"text\" class=\"txt\" id=\"tag\" /></dt></dl>");
                        sb.Append("<dl><dd>漫画语言</dd><dt><select id=\"language\"><option value=\"0\">简体</option><option value=\"1\">繁体</option><option value=\"2\">日语</option><option value=\"3\">英语</option><option value=\"4\">其他</option></select></dt></dl>");
                        sb.Append("<dl><dd>漫画颜色</dd><dt><select id=\"color\"><option value=\"0\">黑白</option><option value=\"1\">彩色</option><option value=\"2\">未知</option></select></dt></dl>");
                        sb.Append("<dl><dd>漫画简介</dd><dt><textarea cols=\"50\" rows=\"5\" id=\"intro\"></textarea></dt></dl>");
                        sb.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"添加漫画\" class=\"button\" /></div>");
                        Response.Write(sb.ToString());
                    }
                    else
                    {
                        Model.Comic model = new Model.Comic();
                        // Numeric fields are posted as strings and converted with Fetch.ToInt
                        // before they are stored.
                        model.CategoryID = Fetch.ToInt(strCategoryID);
                        model.Author = strAuthor;
                        model.Color = Fetch.ToInt(strColor);
                        model.ComicName = strComicName;
                        // Initial holds the first-letter code of the name. DefaultList filters on
                        // this column for its 0-9 and A-Z listings.
                        model.Initial = Convert.ToChar(Factory.GetCharSpellCode(strComicName));
                        // FaceExt is stored without its dot, so "x.jpg" gives ".jpg" and then
                        // "jpg". A name with no extension gives an empty FaceExt.
                        string strExt = System.IO.Path.GetExtension(strFace);
                        model.FaceExt = strExt.TrimStart('.');
                        model.Intro = strIntro;
                        // New comics start unreviewed and only Accept sets IsCheck. The BasePage
                        // front-end lists select only rows where IsCheck is true.
                        model.IsCheck = false;
                        model.JoinTime = DateTime.Now;
                        model.Language = Fetch.ToInt(strLanguage);
                        model.LastTime = DateTime.Now;
                        model.OtherName = strOtherName;
                        model.State = Fetch.ToInt(strState);
                        model.Tag = strTag;
                        // Add returns the new ComicID, and any value above zero counts as success.
                        long Result = new Comic().Add(model);
                        // The cover is moved only after the insert because its target path needs
                        // the new ID. ComicID 1500 gives ceiling(1.5) = 2, so the file goes to
                        // SaveFace/2/1500.jpg, while ID 1000 goes to folder 1. If IsFace fails,
                        // the row is still saved with FaceExt but no file is moved.
                        if (Result > 0 && IsFace(strFace)) Fso.MoveFile(strFace, SiteLoad.Scheme.SaveFace + "/" + Math.Ceiling(Convert.ToDouble(Result) / 1000) + "/" + Result + "." + model.FaceExt);
                        if (Result > 0)
                        {
                            Response.Write("1");
                        }
                        else
                        {
                            Response.Write("0");
                        }
                    }
                    break;
                case "Edit":
                    // Edit without an ID writes nothing at all.
                    if (!string.IsNullOrEmpty(strID))
                    {
                        if (string.IsNullOrEmpty(strComicName))
                        {
                            // The stored record is loaded so that every input can be prefilled
                            // with its current value.
                            Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                            StringBuilder sb = new StringBuilder();
                            sb.Append("<script type=\"text/javascript\" src=\"Images/Js/jquery.uploadify.js\"></script>");
                            sb.Append("<fieldset class=\"note\"><dl><dd>漫画标题</dd>");
                            sb.Append("<dt><input id=\"comicname\" type=\"text\" class=\"txt\" value=\"" + model.ComicName + "\" /></dt></dl>");
                            sb.Append("<dl><dd>所属分类</dd><dt><select id=\"categoryid\">");
                            List<Model.Category> listCategory = new Data.Category().GetList();
                            foreach (var item in listCategory)
                            {
                                // The option matching the comic's stored category is marked
                                // selected.
                                if (item.CategoryID == model.CategoryID)
                                {
                                    sb.Append("<option value=\"" + item.CategoryID + "\" selected=\"selected\">" + Fetch.HtmlEncode(item.CategoryName) + "</option>");
                                }
                                else
                                {
                                    sb.Append("<option value=\"" + item.CategoryID + "\">" + Fetch.HtmlEncode(item.CategoryName) + "</option>");
                                }
                            }
                            sb.Append("</select></dt></dl>");
                            sb.Append("<dl><dd>漫画作者</dd><dt><input type=\"text\" class=\"txt\" id=\"author\" value=\""+model.Author+"\" /></dt></dl>");
                            sb.Append("<dl><dd>其他名称</dd><dt><input type=\"text\" class=\"txt\" id=\"othername\" value=\"" + model.OtherName + "\" /></dt></dl>");
                            sb.Append("<dl><dd>漫画封面</dd><dt><input name=\"face\" id=\"face\" type=\"file\" /><span id=\"progress\"></span></dt></dl>");
                            // Each ternary adds selected only to the option whose code equals the
                            // stored value. A value outside 0 to 2 leaves none selected, so the
                            // browser shows the first option.
                            sb.Append("<dl><dd>漫画状态</dd><dt><select id=\"state\"><option value=\"0\""+(model.State==0 ? " selected=\"selected\"" : "")+">连载</option><option value=\"1\""+(model.State==1 ? " selected=\"selected\"" : "")+">暂停</option><option value=\"2\""+(model.State==2 ? " selected=\"selected\"" : "")+">完结</option></select></dt></dl>");
                            sb.Append("<dl><dd>漫画标签</dd><dt><input type=\"text\" class=\"txt\" id=\"tag\" value=\"" + model.Tag + "\" /></dt></dl>");
                            sb.Append("<dl><dd>漫画语言</dd><dt><select id=\"language\"><option value=\"0\""+(model.Language==0 ? " selected=\"selected\"" : "")+">简体</option><option value=\"1\""+(model.Language==1 ? " selected=\"selected\"" : "")+">繁体</option><option value=\"2\""+(model.Language==2 ? " selected=\"selected\"" : "")+">日语</option><option value=\"3\""+(model.Language==3 ? " selected=\"selected\"" : "")+">英语</option><option value=\"4\""+(model.Language==4 ? " selected=\"selected\"" : "")+">其他</option></select></dt></dl>");
                            sb.Append("<dl><dd>漫画颜色</dd><dt><select id=\"color\"><option value=\"0\""+(model.Color==0 ? " selected=\"selected\"" : "")+">黑白</option><option value=\"1\""+(model.Color==1 ? " selected=\"selected\"" : "")+">彩色</option><option value=\"2\""+(model.Color==2 ? " selected=\"selected\"" : "")+">未知</option></select></dt></dl>");
                            sb.Append("<dl><dd>漫画简介</dd><dt><textarea cols=\"50\" rows=\"5\" id=\"intro\">"+model.Intro+"</textarea></dt></dl>");
                            sb.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改漫画\" class=\"button\" /></div>");
                            Response.Write(sb.ToString());
                        }
                        else
                        {
                            // The existing record is loaded and only the posted fields are
                            // overwritten. IsCheck, IsTop, JoinTime and LastTime therefore keep
                            // their stored values.
                            Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                            model.Author = strAuthor;
                            model.CategoryID = Fetch.ToInt(strCategoryID);
                            model.Color = Fetch.ToInt(strColor);
                            model.ComicName = strComicName;
                            // The cover is replaced only when Face is non-empty, is not the
                            // literal text "undefined", and passes IsFace.
                            if (!string.IsNullOrEmpty(strFace) && strFace!="undefined" && IsFace(strFace))
                            {
                                // The old file is deleted using the old FaceExt. This must happen
                                // before FaceExt is reassigned, or the path would name the new
                                // extension instead of the existing file.
                                Fso.DeleteFile(SiteLoad.Scheme.SaveFace + "/" + Math.Ceiling(Convert.ToDouble(model.ComicID) / 1000) + "/" + model.ComicID + "." + model.FaceExt);
                                string strExt = System.IO.Path.GetExtension(strFace);
                                // The leading dot is dropped, as TrimStart does in Add.
                                model.FaceExt = strExt.Substring(1, strExt.Length - 1);
                                Fso.MoveFile(strFace, SiteLoad.Scheme.SaveFace + "/" + Math.Ceiling(Convert.ToDouble(model.ComicID) / 1000) + "/" + model.ComicID + "." + model.FaceExt);
                            }
                            // Initial is recomputed because the name may have changed.
                            model.Initial = Convert.ToChar(Factory.GetCharSpellCode(strComicName));
                            model.Intro = strIntro;
                            model.Language = Fetch.ToInt(strLanguage);
                            model.OtherName = strOtherName;
                            model.State = Fetch.ToInt(strState);
                            model.Tag = strTag;
                            if (new Comic().Update(model) == true)
                            {
                                Response.Write("1");
                            }
                            else
                            {
                                Response.Write("0");
                            }
                        }
                    }
                    break;
                // Accept, Canel, Top and Down each load the comic, change one flag, save the whole
                // record and write "1" or "0". The Action names are matched exactly, including
                // "Canel".
                case "Accept":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                        model.IsCheck = true;
                        Response.Write(new Comic().Update(model) == true ? "1" : "0");
                    }
                    break;
                case "Canel":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                        model.IsCheck = false;
                        Response.Write(new Comic().Update(model) == true ? "1" : "0");
                    }
                    break;
                case "Top":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                        model.IsTop = true;
                        Response.Write(new Comic().Update(model) == true ? "1" : "0");
                    }
                    break;
                case "Down":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        Model.Comic model = new Comic().GetModel(Fetch.ToLong(strID));
                        model.IsTop = false;
                        Response.Write(new Comic().Update(model) == true ? "1" : "0");
                    }
                    break;
                // Deletion works from the bottom up. For each volume, every chapter's image file
                // is deleted and then the chapter row, then the volume row. After that the comic's
                // folder is removed, and last the comic row.
                case "Del":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        List<Model.Volume> listVolume = new Volume().GetList(Fetch.ToLong(strID));
                        foreach (var item in listVolume)
                        {
                            List<Model.Chapter> listChapter = new Chapter().GetList(item.VolumeID);
                            foreach (var chapter in listChapter)
                            {
                                // A failure to delete an image file is ignored, so the chapter row
                                // is still removed.
                                try
                                {
                                    Fso.DeleteFile(chapter.ImgPath);
                                }
                                catch (Exception)
                                {
                                }
                                new Chapter().Delete(chapter.ChapterID);
                            }
                            new Volume().Delete(item.VolumeID);
                        }
                        try
                        {
                            // The folder is Files/Cartoon/ plus the ID exactly as it was posted,
                            // under Factory.RootPath; errors are ignored here as well.
                            string strPath = System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon/" + strID);         
                            Fso.DeleteDirectory(strPath);
                        }
                        catch (Exception)
                        {
                        }
                        // The "1" or "0" written reflects only the final delete of the comic row.
                        Response.Write(new Comic().Delete(Fetch.ToLong(strID)) == true ? "1" : "0");
                    }
                    break;
                case "Make":
                    if (!string.IsNullOrEmpty(strID))
                    {
                        try
                        {
                            // On success "1" is written. Any exception writes its message instead,
                            // so the reply is then neither "1" nor "0".
                            Template.MakeHtml.MakeCartoon(Fetch.ToLong(strID),true);
                            Response.Write("1");
                        }
                        catch (Exception ex)
                        {
                            Response.Write(ex.Message.ToString());
                        }
                    }
                    break;
                default:
                    StringBuilder str = new StringBuilder();
                    string strPage = Factory.Request("P");
                    // A missing page or "0" both mean page 1; any other value goes through
                    // Fetch.ToInt.
                    int P = string.IsNullOrEmpty(strPage) ? 1 : strPage == "0" ? 1 : Fetch.ToInt(strPage);
                    str.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(5)\">漫画管理</a> | <a href=\"javascript:$.Run(5,1)\">添加漫画</a></div>");
                    str.Append("<div align=\"left\" style=\"padding:5px;\">");
                    str.Append("<table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\">");
                    str.Append("<tr align=\"center\" class=\"TDHead\">");
                    str.Append("<td nowrap>漫画名称</td><td nowrap>所属分类</td><td nowrap>漫画作者</td><td nowrap>漫画状态</td><td nowrap>最后章节</td><td nowrap>更新时间</td><td nowrap>&nbsp;</td></tr>");
                    // The list shows 13 comics per page. The same 13 is passed to GetPager so the
                    // page links match the rows shown.
                    List<Model.Comic> listComic = new Comic().GetList(13, P, "", false);
                    int i = 1;
                    foreach (var item in listComic)
                    {
                        // The name links to $.Run(5,2,id,P), the code behind the edit view, and
                        // passes the current page along.
                        str.Append("<tr><td align=\"center\"><a href=\"javascript:$.Run(5,2," + item.ComicID + "," + P + ")\">" + item.ComicName + "</a></td>");
                        // Each row runs separate lookups for its category name, state text and
                        // latest volume name.
                        str.Append("<td align=\"center\">" + Fetch.HtmlEncode(new Data.Category().GetModel(item.CategoryID).CategoryName) + "</td>");
                        str.Append("<td align=\"center\">" + item.Author + "</td>");
                        str.Append("<td align=\"center\">" + new Data.Comic().GetState(item.State) + "</td>");
                        str.Append("<td align=\"center\">" + new Data.Volume().GetLastVolume(item.ComicID).VolumeName + "</td>");
                        str.Append("<td align=\"center\">" + item.LastTime.ToString() + "</td>");
                        // The format arguments choose the toggle icons. {1}, {3} and {7} show
                        // accept and code 4 for an unreviewed comic, or canel and code 5 for a
                        // reviewed one; {4}, {5} and {8} show top and 6, or down and 7. For
                        // example, reviewed, unpromoted comic 42 on page 3 gets $.Run(5,5,42,3)
                        // and $.Run(5,6,42,3).
                        str.AppendFormat("<td align=\"center\"><img border=\"0\" src=\"Images/Admin/{1}.png\" width=\"16\" height=\"16\" onclick=\"$.Run(5,{7},{2},{6})\" alt=\"{3}\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/{4}.png\" width=\"16\" height=\"16\" onclick=\"$.Run(5,{8},{2},{6})\" alt=\"{5}\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/make.png\" alt=\"生成漫画HTML\" width=\"16\" height=\"16\" onclick=\"$.Run(5,8,{2},{6})\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/folder.png\" width=\"16\" height=\"16\" onclick=\"$.Run(6,0,0,{2})\" alt=\"章节管理\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/del.gif\" width=\"16\" height=\"16\" alt=\"删除漫画\" onclick=\"$.Run(5,3,{2},{6})\" style=\"cursor:pointer\" /></td>", i, item.IsCheck == true ? "canel" : "accept", item.ComicID, item.IsCheck == true ? "取消审核" : "通过审核", item.IsTop == true ? "down" : "top", item.IsTop == true ? "取消推荐" : "推荐本漫画",P,item.IsCheck==false ? 4 : 5,item.IsTop==false ? 6 : 7);
                        str.Append("</tr>");
                    }
                    str.Append("</table><br /><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                    // GetPager puts each page number into the <{Page}> placeholder of the link
                    // template, and the total comes from GetCount.
                    str.Append("<div class=\"more\">" + Factory.GetPager(13, P, new Comic().GetCount(),"javascript:$.Run(5,0,<{Page}>)") + "</div>");
                    Response.Write(str.ToString());
                    break;
            }
        }

        /// <summary>
        /// 封面是否为上传到封面目录中的文件
        /// </summary>
        private static bool IsFace(string path)
        {
            // Both SaveFace and the given path are resolved to full physical paths. The comparison
            // is between the folder and the path's parent directory, ignoring case, so only a file
            // directly inside the folder passes and a file in a subfolder does not. TrimEnd
            // removes any trailing separator so the folder matches GetDirectoryName output. Any
            // exception while resolving the paths returns false.
            try
            {
                string folder = System.IO.Path.GetFullPath(Factory.MapPath(SiteLoad.Scheme.SaveFace)).TrimEnd('\\', '/');
                return string.Equals(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Factory.MapPath(path))), folder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
