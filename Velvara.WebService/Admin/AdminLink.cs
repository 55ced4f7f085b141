/*
 * Handles the admin screens for site links, choosing a branch from the Action value. Add and Edit
 * render a form while the name or URL is missing, and save once both are present. Accept and Canel
 * set the link's check flag to true or false, and Del removes the link. Without a recognised
 * Action, it lists every link with a toggle and a delete icon. Save and delete branches write "1"
 * or "0", and the flag branches write whatever SetCheck returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using Velvara.Common;
using Velvara.Model;

namespace Velvara.WebService.Admin
{
    public class AdminLink : AdminBase
    {
        public void OutWrite()
        {
            String Action = Factory.Request("Action");
            String ID = Factory.Request("ID");
            String LinkName = Factory.Request("LinkName");
            String LinkUrl = Factory.Request("LinkUrl");
            switch (Action)
            {
                case "Add":
                    // Both fields must be non-empty to save; if either is missing, the blank form
                    // is returned instead, which is how the first request gets the form.
                    if (String.IsNullOrEmpty(LinkName) || String.IsNullOrEmpty(LinkUrl))
                    {
                        StringBuilder html = new StringBuilder();
                        html.Append("<fieldset class=\"note\"><dl><dd>网站名称</dd>");
                        html.Append("<dt><input id=\"linkname\" type=\"text\" class=\"txt\" /></dt></dl>");
                        html.Append("<dl><dd>网站地址</dd>");
                        html.Append("<dt><input id=\"linkurl\" type=\"text\" class=\"txt\" /></dt></dl>");
                        html.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"添加链接\" class=\"button\"/></div>");
                        Response.Write(html.ToString());
                    }
                    else
                    {
                        Link link = new Link();
                        // Links added here start with IsCheck set to true.
                        link.IsCheck = true;
                        link.LinkName = LinkName;
                        link.LinkUrl = LinkUrl;
                        Response.Write(new Data.Link().Add(link) ? "1" : "0");
                    }
                    break;
                case "Edit":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        // The model is loaded before the branch, so the form and the update both
                        // work on the stored record.
                        Link link = new Data.Link().GetModel(Fetch.ToInt(ID));
                        if (String.IsNullOrEmpty(LinkName) || String.IsNullOrEmpty(LinkUrl))
                        {
                            StringBuilder html = new StringBuilder();
                            html.Append("<fieldset class=\"note\"><dl><dd>网站名称</dd>");
                            // Stored values are HTML-encoded so quotes or angle brackets in them
                            // cannot close the value attribute.
                            html.Append("<dt><input id=\"linkname\" type=\"text\" class=\"txt\" value=\"" + Fetch.HtmlEncode(link.LinkName) + "\" /></dt></dl>");
                            html.Append("<dl><dd>网站地址</dd>");
                            html.Append("<dt><input id=\"linkurl\" type=\"text\" class=\"txt\" value=\"" + Fetch.HtmlEncode(link.LinkUrl) + "\" /></dt></dl>");
                            html.Append("</fieldset><div id=\"ErrShow\" style=\"color:red\"></div><div class=\"SubButton\"><input type=\"button\" id=\"Submit\" value=\"修改链接\" class=\"button\"/></div>");
                            Response.Write(html.ToString());
                        }
                        else
                        {
                            link.LinkName = LinkName;
                            link.LinkUrl = LinkUrl;
                            // Only the name and URL are replaced; IsCheck and the other fields
                            // keep the values loaded above.
                            Response.Write(new Data.Link().Update(link) ? "1" : "0");
                        }
                    }
                    break;
                case "Accept":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        // The raw result of SetCheck is written rather than mapped to "1"/"0" as
                        // in the other branches.
                        Response.Write(new Data.Link().SetCheck(Fetch.ToInt(ID), true));
                    }
                    break;
                case "Canel":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        Response.Write(new Data.Link().SetCheck(Fetch.ToInt(ID), false));
                    }
                    break;
                case "Del":
                    if (!String.IsNullOrEmpty(ID))
                    {
                        Response.Write(new Velvara.Data.Link().Delete(Fetch.ToInt(ID)) ? "1" : "0");
                    }
                    break;
                default:
                    StringBuilder htm = new StringBuilder();
                    htm.Append("<div class=\"SubMenu\"><a href=\"javascript:$.Run(10)\">链接管理</a> | <a href=\"javascript:$.Run(10,1)\">添加链接<a/></div>");
                    htm.Append("<div align=\"left\" style=\"padding:5px;\">");
                    htm.Append("<table border=\"0\" cellpadding=\"2\" cellspacing=\"1\" class=\"TablePanel\">");
                    htm.Append("<tr align=\"center\" class=\"TDHead\">");
                    htm.Append("<td nowrap>网站名称</td><td nowrap>链接地址</td><td nowrap>&nbsp;</td></tr>");
                    // All links are fetched in one list with no paging.
                    List<Link> list = new Velvara.Data.Link().GetList();
                    foreach(Link link in list)
                    {
                        htm.Append("<tr>");
                        htm.AppendFormat("<td align=\"center\"><a href=\"javascript:$.Run(9,2,{0})\">{1}</a></td>", link.LinkID, Fetch.HtmlEncode(link.LinkName));
                        htm.AppendFormat("<td align=\"center\"><a href=\"{0}\" target=\"_blank\">{0}</a></td>", Fetch.HtmlEncode(link.LinkUrl));
                        // The toggle reflects the current flag: a checked link shows the canel
                        // icon and calls $.Run(9,5,id), and an unchecked one shows accept with
                        // $.Run(9,4,id).
                        htm.AppendFormat("<td align=\"center\"><img border=\"0\" height=\"16\" width=\"16\" src=\"Images/Admin/{0}.png\" alt=\"{1}\" style=\"cursor:pointer\" onclick=\"$.Run(9,{3},{2})\" />&nbsp;<img src=\"Images/Admin/del.gif\" border=\"0\" width=\"16\" height=\"16\" alt=\"删除链接\" onclick=\"$.Run(9,3,{2})\" style=\"cursor:pointer\" /></td>", (link.IsCheck == true) ? "canel" : "accept", (link.IsCheck == true) ? "隐藏" : "显示", link.LinkID,(link.IsCheck == true) ? 5 : 4);
                        htm.Append("</tr>");
                    }
                    htm.Append("</table><br /><div id=\"ShowMsg\" style=\"color:red\"></div>");
                    Response.Write(htm.ToString());
                    break;
            }
        }
    }
}
