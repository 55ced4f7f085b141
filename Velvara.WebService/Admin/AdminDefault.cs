/*
 * Writes the admin console's outer HTML document: head, stylesheet, jQuery and the admin script,
 * followed by an empty body. It runs without a login check and returns no data of its own.
 */
using System;
using System.Text;
using System.Web;
using Velvara.Common;

namespace Velvara.WebService.Admin
{
    /// <summary>
    /// Inherits AdminBase only to reach its Response member.
    /// </summary>
    public class AdminDefault : AdminBase
    {
        public void OutWrite()
        {
            // The markup is built in one StringBuilder and written with a single Response.Write at
            // the end.
            StringBuilder content = new StringBuilder();
            content.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            content.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>");
            content.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            content.Append("<link rel=\"stylesheet\" type=\"text/css\" media=\"all\" id=\"Css\" href=\"Images/Css/_Adm.css\" />");
            content.Append("<title>VelvaraComic 控制面板</title>");
            content.Append("<script type=\"text/javascript\" src=\"Images/Js/jquery.js\"></script>");
            content.Append("<script type=\"text/javascript\" src=\"Images/Js/_Adm.js\"></script>");
            // The body is closed right after it opens.
            content.Append("</head><body>");
            content.Append("</body></html>");
            Response.Write(content.ToString());
        }
    }
}
