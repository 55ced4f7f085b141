/*
 * Writes the installer's opening step as JSON: a welcome title, the runtime requirements, the
 * panel height and a "Next" button that the client page displays.
 */
using System.Web;

using Velvara.Common;

namespace Velvara.WebService.Setup
{
    public class SetupIndex
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            JsonModel model = new JsonModel();
            model.Add("Title", "<p>非常感谢您使用 Velvara 系列产品！！</p>" +
                "<p>请点下一步，开 VelvaraComic 在线漫画连载系统 安装向导，帮助您完成软件安装！</p>");
            model.Add("Desc", "<b>运行环境要求:</b>");
            model.Add("Info", "<ul><li>Microsoft .NET Framework 3.5 " + 
                "<a href=\"http://download.microsoft.com/download/0/6/1/061F001C-8752-4600-A198-53214C69B51F/dotnetfx35setup.exe\" target=\"_blank\">(Download ASP.NET 3.5)</a></li>" + 
                "<li>SQL Server 2005</li></ul>");
            model.Add("Height", "80px");
            model.Add("Button", "<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" />");
            Response.Write(new Json(model));
        }
    }
}
