/*
 * Builds the admin welcome panel and returns it as JSON, not HTML. It has two keys: Title, and
 * Panel, which holds an HTML fragment with version details and live category and comic counts read
 * from the data layer.
 */
using System.Text;
using System.Web;
using Velvara.Common;

using Velvara.Data;

namespace Velvara.WebService.Admin
{
    public class AdminIndex : AdminBase
    {
        public void OutWrite()
        {
            // JsonModel collects the keys and Json serialises them when it is written.
            JsonModel model = new JsonModel();
            StringBuilder content = new StringBuilder();
            model.Add("Title", "欢迎使用 VelvaraComic");

            // The image div is absolutely positioned, and the text div sits 150px to its right, so
            // the two columns do not overlap.
            content.Append("<div style=\"padding:5px;width:140px;margin-right:30px;position:absolute;\"><img alt=\"\" src=\"Images/Admin/ControlPanel.png\" /></div>");
            content.Append("<div style=\"padding:5px;line-height:170%;clear:both;font-size:12px;width:240px;position:relative;left: 150px;\">");
            content.Append("<b>当前软件版本:</b> VelvaraComic V1.0 Beta<br/><b>软件更新日期:</b> 2009-03-06<br/>");
            content.Append("<b>程序作者:</b> 示例作者<br /><b>作者主页:</b> <a href=\"http://www.comicsite.example\" target=\"_blank\">http://www.comicsite.example</a><br />");
            // The counts come from the data layer on every request and are not cached.
            content.Append("<b>分类数量:</b> " + new Category().GetCount().ToString() + " 个<br />");
            content.Append("<b>漫画数量:</b> " + new Comic().GetCount().ToString() + " 篇<br />");
            model.Add("Panel", content.ToString());

            // The Json object is passed to Response.Write directly, so its string form is what
            // reaches the client.
            Response.Write(new Json(model));
        }
    }
}
