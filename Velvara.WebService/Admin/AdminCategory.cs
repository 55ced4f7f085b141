/*
 * Serves the admin category screens from one method that switches on the Action request value. Add
 * and Edit each answer in two ways: without a posted Name they return an HTML form, and with one
 * they save the record and reply 1 or 0. Del removes the category row, then each comic in it along
 * with that comic's files folder, then the category's own folder if it resolves under the site
 * root. Make passes the ID to MakeHtml.MakeCategory, and any other Action, including none, renders
 * the table of all categories.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using Velvara.Common;
using Velvara.Data;
using Velvara.Model;
using Velvara.Template;

namespace Velvara.WebService.Admin
{
    public class AdminCategory : AdminBase
    {
        public void OutWrite()
        {
            // Fields are read once before the switch, and each branch tests only the ones it needs
            // with string.IsNullOrEmpty, so an absent value and an empty one are treated the same.
            string ID = Factory.Request("ID");
            string Name = Factory.Request("Name");
            string SaveName = Factory.Request("Save");
            string SeoKey = Factory.Request("Key");
            string SeoDes = Factory.Request("Des");
            string Action = Factory.Request("Action");

            switch (Action)
            {
                #region 添加操作
                case "Add":
                    // An empty Name means the blank form is wanted rather than a submission, so a
                    // posted form with no name is never saved and simply gets the form again.
                    if (string.IsNullOrEmpty(Name))
                    {
                        StringBuilder Str = new StringBuilder();
                        Str.Append("<fieldset class=\"note\"><dl><dd>分类名称</dd>");
                        Str.Append("<dt><input id=\"name\" type=\"text\" class=\"txt\" /></dt></dl>");
                        Str.Append("<dl><dd>保存目录</dd><dt><input type=\"text\" id=\"save\" class=\"txt\" /></dt></dl>");
                        Str.Append("<dl><dd>Meta 关键字</dd><dt><textarea id=\"key\" cols=\"50\" rows=\"5\"></textarea></dt></dl>");
                        Str.Append("<dl><dd>Meta 描述</dd><dt><textarea id=\"des\" cols=\"50\" rows=\"5\"></textarea></dt></dl>");
                        Str.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"添加分类\" class=\"button\"/></div>");
                        Response.Write(Str.ToString());
                    }
                    else
                    {
                        Velvara.Model.Category Model = new Velvara.Model.Category();
                        Model.CategoryName = Name;
                        Model.SaveName = SaveName;
                        Model.SeoDes = SeoDes;
                        Model.SeoKey = SeoKey;
                        // Replies 1 when Add reports success and 0 otherwise, and the body carries
                        // nothing else.
                        if (new Velvara.Data.Category().Add(Model))
                            Response.Write("1");
                        else
                            Response.Write("0");
                    }
                    break;
                #endregion

                #region 编辑操作
                case "Edit":
                    // Without an ID the Edit case writes nothing, so the caller receives an empty
                    // response.
                    if (!string.IsNullOrEmpty(ID))
                    {
                        if (string.IsNullOrEmpty(Name))
                        {
                            // Stored values are HTML-encoded before they go into value attributes
                            // and textarea bodies, so quotes or angle brackets in a stored name
                            // cannot break the form markup.
                            Velvara.Model.Category Model = new Data.Category().GetModel(Fetch.ToInt(ID));
                            StringBuilder Str = new StringBuilder();
                            Str.Append("<fieldset class=\"note\"><dl><dd>分类名称</dd>");
                            Str.Append("<dt><input id=\"name\" type=\"text\" class=\"txt\" value=\"" + Fetch.HtmlEncode(Model.CategoryName) + "\" /></dt></dl>");
                            Str.Append("<dl><dd>保存目录</dd><dt><input type=\"text\" id=\"save\" class=\"txt\" value=\"" + Fetch.HtmlEncode(Model.SaveName) + "\" /></dt></dl>");
                            Str.Append("<dl><dd>Meta 关键字</dd><dt><textarea id=\"key\" cols=\"50\" rows=\"5\">" + Fetch.HtmlEncode(Model.SeoKey) + "</textarea></dt></dl>");
                            Str.Append("<dl><dd>Meta 描述</dd><dt><textarea id=\"des\" cols=\"50\" rows=\"5\">" + Fetch.HtmlEncode(Model.SeoDes) + "</textarea></dt></dl>");
                            Str.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改分类\" class=\"button\"/></div>");
                            Response.Write(Str.ToString());
                        }
                        else
                        {
                            // The stored record is loaded first and only the four form fields are
                            // overwritten, so every other property of the model reaches Update
                            // with its loaded value.
                            Velvara.Model.Category Model = new Data.Category().GetModel(Fetch.ToInt(ID));
                            Model.CategoryName = Name;
                            Model.SaveName = SaveName;
                            Model.SeoKey = SeoKey;
                            Model.SeoDes = SeoDes;
                            if (new Velvara.Data.Category().Update(Model))
                                Response.Write("1");
                            else
                                Response.Write("0");
                        }
                    }
                    break;
                #endregion

                #region 删除分类
                // Without an ID nothing is deleted and the response stays empty, as in Edit.
                case "Del":
                    if (!string.IsNullOrEmpty(ID))
                    {
                        // The model is fetched before Delete because its SaveName is needed
                        // afterwards to build the category folder path, by which time the row is
                        // gone.
                        Velvara.Model.Category categoryModel = new Data.Category().GetModel(Fetch.ToInt(ID));
                        // Comics and folders are removed only after the category row is deleted;
                        // if Delete reports failure nothing else is touched and the reply is 0.
                        if (new Velvara.Data.Category().Delete(Fetch.ToInt(ID)))
                        {
                            // The ID passes through Fetch.ToInt before it is joined into the
                            // query, so only its integer form reaches the SQL text.
                            List<Velvara.Model.Comic> comicData = new Velvara.Data.Comic().GetList("SELECT * FROM [Velvara_Comic] WHERE [CategoryID]=" + Fetch.ToInt(ID));
                            foreach (Velvara.Model.Comic d in comicData)
                            {
                                // Each comic's folder is Files/Cartoon/<ComicID> under the root. A
                                // failure while removing it is swallowed, so the comic record
                                // below is still deleted and the loop moves on to the next comic.
                                try
                                {
                                    string delPath = Path.Combine(Factory.RootPath, "Files/Cartoon/" + d.ComicID.ToString());
                                    Fso.DeleteDirectory(delPath);
                                }
                                catch (Exception)
                                {
                                }
                                new Velvara.Data.Comic().Delete(d.ComicID);
                            }
                            try
                            {
                                // The category folder is Cartoon\<SaveName> under the root, and it
                                // is deleted only when IsInsideRoot confirms that the resolved
                                // path sits below the root. A SaveName of ..\.. resolves above the
                                // root and is skipped.
                                string categoryPath = Factory.RootPath + "\\Cartoon\\" + categoryModel.SaveName;
                                if (IsInsideRoot(Factory.RootPath, categoryPath))
                                {
                                    Fso.DeleteDirectory(categoryPath);
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // The reply is 1 once the category row is gone, whatever happened with
                            // the folders, because their errors are caught and dropped.
                            Response.Write("1");
                        }
                        else
                        {
                            Response.Write("0");
                        }
                    }
                    break;
                #endregion

                #region 生成HTML
                case "Make":
                    if (!string.IsNullOrEmpty(ID))
                    {
                        // Both flags come from the request and go unchanged to
                        // MakeHtml.MakeCategory, which decides what they control.
                        bool makeC = Fetch.ToBool(Factory.Request("makeC"));
                        bool makeV = Fetch.ToBool(Factory.Request("makeV"));
                        // Any exception during page generation becomes a 0 reply instead of an
                        // error page.
                        try
                        {
                            MakeHtml.MakeCategory(Fetch.ToInt(ID),makeC,makeV);
                            Response.Write("1");
                        }
                        catch
                        {
                            Response.Write("0");
                        }

                    }
                    break;
                #endregion

                #region 分类列表
                // The default view writes a submenu, a header row and then one row per category
                // from GetList, with every text cell HTML-encoded.
                default:
                    StringBuilder ClassList = new StringBuilder();
                    ClassList.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(4)\">分类管理</a> | <a href=\"javascript:$.Run(4,1)\">添加分类</a></div>");
                    ClassList.Append("<div align=\"left\" style=\"padding:5px;\">");
                    ClassList.Append("<table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\">");
                    ClassList.Append("<tr align=\"center\" class=\"TDHead\">");
                    ClassList.Append("<td width=\"20%\">分类名称</td><td width=\"20%\">保存目录</td><td width=\"25%\">Meta 关键字</td><td width=\"25%\">Meta 描述</td><td width=\"10%\">&nbsp;</td></tr>");
                    List<Velvara.Model.Category> recordData = new Data.Category().GetList();
                    foreach (Velvara.Model.Category d in recordData)
                    {
                        // The numeric CategoryID is written unencoded into the $.Run arguments,
                        // and the second argument differs by link: 2 on the name, 4 on the make
                        // icon and 3 on the delete icon.
                        ClassList.Append("<tr><td align=\"center\"><a href=\"javascript:$.Run(4,2,"+d.CategoryID+")\">" + Fetch.HtmlEncode(d.CategoryName) + "</a></td>");
                        ClassList.Append("<td align=\"center\">" + Fetch.HtmlEncode(d.SaveName) + "</td>");
                        ClassList.Append("<td align=\"left\">" + Fetch.HtmlEncode(d.SeoKey) + "</td>");
                        ClassList.Append("<td align=\"left\">" + Fetch.HtmlEncode(d.SeoDes) + "</td>");
                        ClassList.Append("<td align=\"center\"><img border=\"0\" src=\"Images/Admin/make.png\" alt=\"生成分类HTML\" width=\"16\" height=\"16\" onclick=\"$.Run(4,4,"+d.CategoryID.ToString()+")\" style=\"cursor:pointer\" />&nbsp;<img border=\"0\" src=\"Images/Admin/del.gif\" alt=\"删除分类\" width=\"16\" height=\"16\" onclick=\"$.Run(4,3,"+d.CategoryID.ToString()+")\" style=\"cursor:pointer\" /></td></tr>");
                    }
                    ClassList.Append("</table><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                    Response.Write(ClassList.ToString());
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Reports whether path lies strictly below root after both are resolved with
        /// Path.GetFullPath, comparing ordinally and ignoring case. An empty or null root stands
        /// for the current directory.
        /// </summary>
        private static bool IsInsideRoot(string root, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // The root keeps exactly one trailing separator, so a root of C:\site becomes the
            // prefix C:\site\ and a sibling folder C:\site2 does not match it.
            string rootFull = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd(separators) + Path.DirectorySeparatorChar;
            // Trailing separators are trimmed from the target, so the root itself (C:\site\
            // trimmed to C:\site) fails the prefix test and cannot pass this check.
            string targetFull = Path.GetFullPath(path).TrimEnd(separators);
            return targetFull.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
