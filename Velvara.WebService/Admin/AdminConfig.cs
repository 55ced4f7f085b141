/*
 * Handles the admin settings panel by Action. Edit writes the posted site settings into the
 * Velvara_Setting row with SetID 1 and can also update the admin account; Clear empties the cache
 * and rebuilds the index page. Any other value returns the settings form as JSON with Title and
 * Panel entries. The form is filled from SiteLoad.Scheme and SiteLoad.Admin, and a successful
 * account change resets SiteLoad.Admin and the admin cookie.
 */
using System;
using System.Web;
using System.Text;
using Velvara.Data;
using Velvara.Model;
using Velvara.Common;
using Velvara.Template;

namespace Velvara.WebService.Admin
{
    public class AdminConfig : AdminBase
    {
        public void OutWrite()
        {
            string Action = Factory.Request("Action");
            switch (Action)
            {
                #region 编辑设置
                case "Edit":
                    string sTitle = Factory.Request("SiteTitle");
                    string sUrl = Factory.Request("SiteUrl");
                    string keyWords = Factory.Request("KeyWords");
                    string desc = Factory.Request("Description");
                    string bottomDesc = Factory.Request("BottomDesc");
                    string copyright = Factory.Request("CopyRight");
                    string theme = Factory.Request("Theme");
                    string locale = Factory.Request("Locale");
                    string ext = Factory.Request("Ext");
                    string saveface = Factory.Request("SaveFace");
                    string loginName = Factory.Request("LoginName");
                    string userName = Factory.Request("UserName");
                    string email = Factory.Request("Email");
                    string loginPass = Factory.Request("LoginPass");
                    if (!string.IsNullOrEmpty(sTitle) && !string.IsNullOrEmpty(sUrl) && !string.IsNullOrEmpty(theme) && !string.IsNullOrEmpty(ext) && !string.IsNullOrEmpty(saveface) && !string.IsNullOrEmpty(locale))
                    {
                        // The statement is assembled as text with each value's single quotes
                        // doubled, which is how a quote is written inside a SQL string literal:
                        // O'Neil becomes 'O''Neil'.
                        StringBuilder SQL = new StringBuilder();
                        SQL.Append("UPDATE [Velvara_Setting] SET");
                        SQL.Append("[BottomDesc]='" + bottomDesc.Replace("'", "''") + "',");
                        SQL.Append("[CopyRight]='" + copyright.Replace("'", "''") + "',");
                        SQL.Append("[Description]='" + desc.Replace("'", "''") + "',");
                        SQL.Append("[Ext]='" + ext.Replace("'", "''") + "',");
                        SQL.Append("[KeyWords]='" + keyWords.Replace("'", "''") + "',");
                        SQL.Append("[Locale]='" + locale.Replace("'", "''") + "',");
                        SQL.Append("[SaveFace]='" + saveface.Replace("'", "''") + "',");
                        SQL.Append("[SiteTitle]='" + sTitle.Replace("'", "''") + "',");
                        SQL.Append("[SiteUrl]='" + sUrl.Replace("'", "''") + "',");
                        SQL.Append("[Theme]='" + theme.Replace("'", "''") + "' WHERE [SetID]=1");
                        // The 1 or 0 written here reflects only the settings update; the admin
                        // update below runs afterwards and adds nothing to the reply.
                        if (!new Velvara.Data.Setting().Query(SQL.ToString()))
                        {
                            Response.Write("0");
                        }
                        else
                        {
                            Response.Write("1");
                        }
                        // The account is touched only when a new password is typed, so changes to
                        // login name, nickname or email are ignored while the password field is
                        // empty.
                        if (!string.IsNullOrEmpty(loginPass))
                        {
                            // The new model carries only these values and the AdminID taken from
                            // SiteLoad.Admin.
                            Velvara.Model.Admin adminModel = new Velvara.Model.Admin();
                            adminModel.AdminID = SiteLoad.Admin.AdminID;
                            adminModel.Email = email;
                            adminModel.LoginName = loginName;
                            // The model receives the output of Fetch.ToMd5 for the typed password,
                            // not the text itself.
                            adminModel.LoginPass = Fetch.ToMd5(loginPass);
                            adminModel.UserName = userName;
                            if (new Velvara.Data.Admin().Update(adminModel))
                            {
                                // After a successful update, the cached admin is replaced with an
                                // empty model and the admin cookie is overwritten with an empty
                                // value.
                                SiteLoad.Admin = new Velvara.Model.Admin();
                                HttpContext.Current.Response.Cookies.Add(new HttpCookie(SiteLoad.Cookie + "_Admin", ""));
                            }
                        }
                    }
                    break;
                #endregion
                #region 清理缓存
                // The cache is emptied first and the index page is regenerated afterwards. The
                // reply is 1 once both calls return, and this case has no 0 path.
                case "Clear":
                    Caches cacheFile = new Caches();
                    cacheFile.ClearCache();
                    MakeHtml.MakeIndex();
                    Response.Write("1");
                    break;
                #endregion
                #region 设置输出
                // The panel HTML is wrapped in a JsonModel and serialized with Json, whereas the
                // category panel writes raw HTML.
                default:
                    JsonModel Model = new JsonModel();
                    StringBuilder Str = new StringBuilder();
                    Model.Add("Title", "站点基本设置 - 设置基本信息");
                    Str.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(2)\">设置基本信息</a> | <a href=\"javascript:$.Run(2,1,0)\">清理服务器缓存</a></div><div id=\"ErrShow\" style=\"text-align:center;color:red\"></div>");
                    Str.Append("<fieldset class=\"config\"><legend> 站点基本信息 </legend>");
                    Str.Append("<dl><dd>站点名称</dd><dt><input id=\"title\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Scheme.SiteTitle + "\"/></dt></dl>");
                    // The hint asks for no trailing slash because other code appends paths
                    // beginning with / to SiteUrl, as GetRss does, so a stored trailing slash
                    // would double it.
                    Str.Append("<dl><dd>站点地址<div class=\"shuom\">最后不要加 /</div></dd><dt><input id=\"url\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Scheme.SiteUrl + "\"/></dt></dl>");
                    Str.Append("<dl><dd>Meta 关键字</dd><dt><textarea id=\"keywords\" cols=\"50\" rows=\"5\">" + SiteLoad.Scheme.KeyWords + "</textarea></dt></dl>");
                    Str.Append("<dl><dd>Meta 描述</dd><dt><textarea id=\"description\" cols=\"50\" rows=\"5\">" + SiteLoad.Scheme.Description + "</textarea></dt></dl>");
                    Str.Append("<dl><dd>底部描述<div class=\"shuom\">在底部对站点漫画进行说明</div></dd><dt><textarea id=\"bottomdesc\" cols=\"50\" rows=\"5\">" + SiteLoad.Scheme.BottomDesc + "</textarea></dt></dl>");
                    Str.Append("<dl><dd>版权说明</dd><dt><textarea id=\"copyright\" cols=\"50\" rows=\"5\">" + SiteLoad.Scheme.CopyRight + "</textarea></dt></dl></fieldset>");
                    Str.Append("<fieldset class=\"config\"><legend> 站点基本配置 </legend>");
                    Str.Append("<dl><dd>模板选择</dd><dt>&nbsp;&nbsp;<select id=\"theme\">");
                    // Theme and locale options come from Factory.ThemeList and Factory.LocaleList,
                    // and entries named .svn are left out of the theme list only.
                    string[] Themes = Factory.ThemeList();
                    foreach (string s in Themes)
                    {
                        if (s != ".svn")
                        {
                            Str.Append("<option value=\"" + s + "\">" + s + "</option>");
                        }
                    }
                    Str.Append("</select></dt></dl>");
                    Str.Append("<dl><dd>语言选择</dd><dt>&nbsp;&nbsp;<select id=\"locale\">");
                    string[] Locales = Factory.LocaleList();
                    foreach (string s in Locales)
                    {
                        Str.Append("<option value=\"" + s + "\">" + s + "</option>");
                    }
                    Str.Append("</select></dt></dl>");
                    Str.Append("<dl><dd>静态后缀</dd><dt><input id=\"ext\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Scheme.Ext + "\"/></dt></dl>");
                    Str.Append("<dl><dd>封面保存目录<div class=\"shuom\">使用相对路径</div></dd><dt><input id=\"saveface\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Scheme.SaveFace + "\"/></dt></dl></fieldset>");
                    Str.Append("<fieldset class=\"config\"><legend> 管理员信息 </legend>");
                    Str.Append("<dl><dd>登录名称</dd><dt><input id=\"loginname\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Admin.LoginName + "\" /></dt></dl>");
                    Str.Append("<dl><dd>管理员昵称</dd><dt><input id=\"username\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Admin.UserName + "\" /></dt></dl>");
                    Str.Append("<dl><dd>管理员邮件</dd><dt><input id=\"email\" type=\"text\" class=\"text\" value=\"" + SiteLoad.Admin.Email + "\" /></dt></dl>");
                    // The password box is always sent empty, so saving without typing a password
                    // leaves the account unchanged under the Edit rule.
                    Str.Append("<dl><dd>登录密码</dd><dt><input id=\"loginpass\" type=\"password\" class=\"text\" /></dt></dl>");
                    Str.Append("<div class=\"SubButton\"><input type=\"button\" id=\"subConfig\" value=\"保存配置\" class=\"button\"/></div>");
                    Model.Add("Panel", Str.ToString());
                    Response.Write(new Json(Model));
                    break;
                    #endregion
            }
        }
    }
}
