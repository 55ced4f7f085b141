/*
 * Probes the setup's file-system rights in four steps under ~/Velvara: create the directory, write
 * a test file, delete the file, and delete the directory. The steps run in that order, each in its
 * own try, so a failure is reported and the next step still runs. The HTML log and a State flag
 * are returned as JSON for the setup page. State 0 means all four steps succeeded.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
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
    public class SetupCheckRun
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            HttpServerUtility Server = HttpContext.Current.Server;
            StringBuilder writer = new StringBuilder("开始检测创建目录权限.....");
            // State starts at 0, and any failing step sets it to 1; it is never reset.
            int State = 0;
            try
            {
                Directory.CreateDirectory(Server.MapPath("~/Velvara"));
                writer.Append("<font color=blue>创建目录Yom成功！</font>");
            }
            catch (Exception e)
            {
                writer.Append("<font color=red>创建目录失败！</font>,错误信息：" + e.Message.ToString() + ", 请检查网站权限是否设置正确!");
                State = 1;
            }

            writer.Append("<br />开始检测创建文件权限.....");
            try
            {
                // Passing false makes the StreamWriter overwrite any existing test file rather
                // than append, and the text is written as UTF-8.
                StreamWriter fileWriter = new StreamWriter(Server.MapPath("~/Velvara/Velvara.txt"), false, Encoding.UTF8);
                fileWriter.Write("VelvaraComic 创建测试文件");
                fileWriter.Close();
                writer.Append("<font color=blue>创建文件Yom/Velvara.txt成功！</font>");
            }
            catch (Exception e)
            {
                writer.Append("<font color=red>创建文件失败！</font>,错误信息：" + e.Message.ToString() + ", 请检查网站权限是否设置正确!");
                State = 1;
            }

            writer.Append("<br />开始检测删除文件权限.....");
            try
            {
                FileInfo file = new FileInfo(Server.MapPath("~/Velvara/Velvara.txt"));
                file.Delete();
                writer.Append("<font color=blue>删除文件Yom/Velvara.txt成功！</font>");
            }
            catch (Exception e)
            {
                writer.Append("<font color=red>删除文件失败！</font>,错误信息：" + e.Message.ToString() + ", 请检查网站权限是否设置正确!");
                State = 1;
            }

            writer.Append("<br />开始检测删除目录权限.....");
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Server.MapPath("~/Velvara"));
                // Recursive delete removes the directory even if the file-delete step left the
                // test file behind.
                dir.Delete(true);
                writer.Append("<font color=blue>删除目录Yom成功！</font>");
            }
            catch (Exception e)
            {
                writer.Append("<font color=red>删除目录失败！</font>,错误信息：" + e.Message.ToString() + ", 请检查网站权限是否设置正确!");
                State = 1;
            }
            writer.Append("<br /><br />测试完毕！");

            JsonModel json = new JsonModel();
            json.Add("Title", "<p>检查运行环境</p>");
            json.Add("Desc", "");
            json.Add("Info", writer.ToString());
            json.Add("Height", "30px");
            // The Next button is sent disabled whatever the outcome, and the State value is
            // returned alongside it.
            json.Add("Button", "<input type=\"button\" id=\"Previous\" value=\"&lt; 上一步\" />&nbsp;<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" disabled=\"disabled\" />");
            // State is added as a number, unlike the other values, which are HTML strings.
            json.Add("State", State);
            Response.Write(new Json(json));
        }
    }
}
