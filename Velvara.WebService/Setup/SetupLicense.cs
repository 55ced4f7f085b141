/*
 * Returns the setup wizard's license step as JSON. It includes a title, a link to a printable text
 * version, the license page in an iframe, an agreement checkbox, and Previous/Next buttons. Next
 * starts disabled, and unlike the environment check, no State value is sent.
 */
using System.Web;
using System.Drawing.Imaging;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.SessionState;

using Velvara.Template;
using Velvara.Common;
using Velvara.Model;
using Velvara.Data;

namespace Velvara.WebService.Setup
{
    public class SetupLicense
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            JsonModel json = new JsonModel();
            json.Add("Title", "<p>Yom网络漫画管理系统 V1.0 Beta 授权说明</p>");
            json.Add("Desc", "<img src=\"images/printerIcon.gif\" alt=\"打印版本\" /><a href=\"License.txt\" target=\"_blank\">打印版本</a>");
            // The checkbox has the id chkAgree, and nothing on the server reads it.
            json.Add("Info", "<iframe frameborder=\"1\" scrolling=\"yes\" src=\"License.htm\" height=\"164\" width=\"560\"></iframe><div style=\"text-align: right;padding-right: 20px;\">我同意&nbsp;<input type=\"checkbox\" id=\"chkAgree\" />");
            json.Add("Height", "30px");
            json.Add("Button", "<input type=\"button\" id=\"Previous\" value=\"&lt; 上一步\" />&nbsp;<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" disabled=\"disabled\" />");
            Response.Write(new Json(json));
        }
    }
}
