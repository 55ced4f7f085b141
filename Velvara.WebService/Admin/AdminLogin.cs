/*
 * Handles admin login and logout. The default branch renders the login form with username,
 * password and a verification-code image from Service.ashx?Action=ValiCode. Check compares the
 * submitted code with SiteLoad.Code and then looks up the admin by username and MD5 of the
 * password. It stores a match in SiteLoad.Admin and answers "0" for success, "1" for a wrong code
 * and "2" for bad credentials. Logout clears the session admin and the admin cookie.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using Velvara.Common;

namespace Velvara.WebService.Admin
{
    public class AdminLogin : AdminBase
    {
        public void OutWrite()
        {
            String Action = Factory.Request("Action");
            switch (Action)
            {
                case "Logout":
                    // Logout replaces the stored admin with an empty model rather than null, and
                    // writes no response body.
                    SiteLoad.Admin = new Model.Admin();
                    // A cookie with the same name and an empty value is added so the client's
                    // existing admin cookie is overwritten.
                    HttpContext.Current.Response.Cookies.Add(new HttpCookie(SiteLoad.Cookie + "_Admin", ""));
                    break;
                case "Check": 
                    String Username = Factory.Request("username");
                    String Password = Factory.Request("password");
                    String Code = Factory.Request("code");
                    String Vcode = SiteLoad.Code;
                    // An empty stored code is rejected too, so an unset or cleared code cannot be
                    // matched by an empty submission; the code is checked before any database
                    // lookup.
                    if (string.IsNullOrEmpty(Vcode) || Vcode != Code)
                    {
                        Response.Write("1");
                        Response.End();
                    }
                    // The password is hashed with Fetch.ToMd5 before being passed with the
                    // username, so the plain password never reaches the lookup.
                    Model.Admin model = new Velvara.Data.Admin().GetModel(Username, Fetch.ToMd5(Password));
                    // A match needs both a non-null model and a positive AdminID.
                    if (model != null && model.AdminID > 0)
                    {
                        SiteLoad.Admin = model;
                        Response.Write("0");
                        Response.End();
                    }
                    else
                    {
                        Response.Write("2");
                        Response.End();
                    }
                    break;
                default:
                    StringBuilder html = new StringBuilder();
                    html.Append("<center><div id=\"nifty\">");
                    html.Append("<b class=\"rtop\"><b class=\"r1\"></b><b class=\"r2\"></b><b class=\"r3\"></b><b class=\"r4\"></b></b>");
                    html.Append("<div class=\"CTitle\">VelvaraComic 控制面板 -- 管理登录</div>");
                    html.Append("<div class=\"CLogo\"><img src=\"Images/Admin/login.gif\" alt=\"\" /></div>");
                    html.Append("<div class=\"CContent\">");
                    html.Append("<table width=\"100%\" border=\"0\" cellspacing=\"3\" cellpadding=\"0\">");
                    html.Append("<tr><td align=\"right\" style=\"width:120px;\"><b>用户名：</b></td>");
                    html.Append("<td align=\"left\"><input type=\"text\" id=\"username\" size=\"15\" /></td></tr>");
                    html.Append("<tr><td align=\"right\"><b>密　码：</b></td>");
                    html.Append("<td align=\"left\"><input type=\"password\" id=\"password\" size=\"17\" /></td></tr>");
                    html.Append("<tr><td align=\"right\"><b>附加码：</b></td>");
                    html.Append("<td align=\"left\"><input type=\"text\" id=\"code\" size=\"5\" maxlength=\"5\" />&nbsp;");
                    html.Append("<img id=\"ValiCode\" src=\"Service.ashx?Action=ValiCode\" alt=\"验证码,看不清楚?请点击刷新验证码\" style=\"margin-right:17px;cursor:pointer;width:60px;height:20px;margin-bottom:-4px;margin-top:2px;\" /></td></tr>");
                    html.Append("<tr><td align=\"right\"></td>");
                    html.Append("<td align=\"left\"><input type=\"button\" id=\"btnLogin\" class=\"AdminSub\" style=\"padding-top:2px;\" value=\" 登陆 \" /></td></tr></table>");
                    html.Append("<span id=\"ErrShow\" style=\"color:red\"></span></div>");
                    html.Append("<div class=\"CopyRight\">CopyRight (c)2009 <a href=\"http://www.daldedex.example\" target=\"_blank\">DaldeDex</a>. All Rights. Reserved.</div>");
                    html.Append("<b class=\"rbottom\"><b class=\"r4\"></b><b class=\"r3\"></b><b class=\"r2\"></b><b class=\"r1\"></b></b></div></center>");
                    Response.Write(html.ToString());
                    break;
            }
        }
    }
}
