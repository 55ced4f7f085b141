/*
 * Renders the installer's add-administrator step as a JSON object whose Title, Desc, Info, Height
 * and Button entries each hold HTML or CSS text. Info holds a form with the login name and
 * nickname prefilled, two password boxes and an email box, and Desc holds an empty ErrShow
 * container. Nothing is validated or saved here; the method only writes the form.
 */
using System.Web;

namespace Velvara.WebService.Setup
{
    public class SetupCreateUser
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            Velvara.Common.JsonModel Model = new Velvara.Common.JsonModel();
            Model.Add("Title", "<p>添加管理员</p>");
            Model.Add("Desc", "<div id=\"ErrShow\" style=\"color:red;\"></div>");
            Model.Add("Info", "<div style=\"padding-left: 20px; padding-top: 20px;\"><div style=\"text-align: left\">登录帐号:&nbsp;<input type=\"text\" id=\"loginname\" value=\"admin\" class=\"txt\" /></div><div style=\"text-align:left\">用户昵称:&nbsp;<input type=\"text\" id=\"username\" value=\"漫画站长\" class=\"txt\" /></div><div style=\"text-align: left\">登录密码:&nbsp;<input type=\"password\" id=\"userpass\" class=\"txt\" /></div><div style=\"text-align: left\">重复密码:&nbsp;<input type=\"password\" id=\"userpass2\" class=\"txt\" /></div><div style=\"text-align:left\">管理邮箱:&nbsp;<input type=\"text\" id=\"email\" value=\"service@comicsite.example\" class=\"txt\" /></div></div>");
            Model.Add("Height", "30px");
            Model.Add("Button", "<input type=\"button\" id=\"Previous\" value=\"&lt; 上一步\" />&nbsp;<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" />");
            Response.Write(new Velvara.Common.Json(Model));
        }
    }
}
