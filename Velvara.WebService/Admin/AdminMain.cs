/*
 * Writes the empty admin page shell, with a content wrapper holding the CTitle and CPanel divs;
 * nothing here fills them.
 */
using System.Linq;
using System.Web;
using System.Text;
using Velvara.Common;
using Velvara.Model;
using Velvara.Data;

namespace Velvara.WebService.Admin
{
    public class AdminMain : AdminBase
    {
        public void OutWrite()
        {
            StringBuilder html = new StringBuilder();
            html.Append("<div id=\"ContentBody\" class=\"ContentBody\"><div class=\"MainDiv\"><div class=\"CContent\">");
            html.Append("<div class=\"CTitle\" id=\"CTitle\"></div>");
            html.Append("<div class=\"CPanel\" id=\"CPanel\"></div></div></div></div>");
            Response.Write(html.ToString());
        }
    }
}
