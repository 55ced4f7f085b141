/*
 * Installer step that returns the database connection form as JSON. The reply has Title, Desc with
 * an error area, Info with host, user and password inputs prefilled as "(local)" and "sa", a
 * Height, and Previous and Next buttons.
 */
using System.Web;
using Velvara.Model;
using Velvara.Data;
using Velvara.Common;

/****************************************
 * 类名：SetupConnect
 * 说明：安装程序设置平台类
 * *************************************/
namespace Velvara.WebService.Setup
{
    /// <summary>
    /// 输出数据库配置
    /// </summary>
    public class SetupConnect
    {
        /// <summary>
        /// 输出页面内容
        /// </summary>
        public void OutWrite()
        {
            // The response is taken from the current HttpContext because this class has no page
            // base to supply one.
            HttpResponse Response =HttpContext.Current.Response;
            JsonModel model = new JsonModel();
            model.Add("Title", "<p>填写数据库连接信息</p>");
            model.Add("Desc", "<div id=\"ErrShow\" style=\"color:red;\"></div>");
            model.Add("Info", "<div style=\"padding-left: 20px; padding-top: 20px;\"><div style=\"text-align: left\">连接地址:&nbsp;<input type=\"text\" id=\"dbhost\" value=\"(local)\" class=\"txt\" /></div><div style=\"text-align: left\">连接用户:&nbsp;<input type=\"text\" id=\"dbuser\" value=\"sa\" class=\"txt\" /></div><div style=\"text-align: left\">登录密码:&nbsp;<input type=\"password\" id=\"dbpass\" value=\"\" class=\"txt\" /></div></div>");
            model.Add("Height","30px");
            model.Add("Button","<input type=\"button\" id=\"Previous\" value=\"&lt; 上一步\" />&nbsp;<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" />");
            // Response.Write(object) writes the ToString() text of the Json wrapper built from the
            // model.
            Response.Write(new Json(model));
        }
    }
}
