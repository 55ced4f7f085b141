/*
 * Serves the public site entry point. It first refuses to run while the installer folder still
 * exists or while the static home page is missing. It then dispatches on the Action query value to
 * search, notice and list renderers, or to two small script endpoints that record or report a
 * comic's visit count. Each renderer returns a string that is written here; the script endpoints
 * write their own short JavaScript.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Velvara.Common;
using Velvara.Data;
using Velvara.WebService.Default;

namespace Velvara.WebService
{
    public class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.End stops the request, so the checks after it and the Action switch never
            // run while this folder exists.
            if (System.IO.Directory.Exists(Factory.MapPath("~/Installer")))
            {
                Response.Clear();
                Response.Write("安装文件夹依然存在,若您还没有进行安装,请点击<a href=\"Installer/Index.htm\">这里</a>进行安装,否则请将其删除!");
                Response.End();
            }
            // The static home page's extension comes from the site scheme; for example, with Ext
            // "html" the file checked is ~/Index.html.
            if (!Fso.Exists(Factory.MapPath("~/Index." + Common.SiteLoad.Scheme.Ext)))
            {
                Response.Clear();
                Response.Write("首页静态文件并不存在, 请登录后台\"系统设置\"中\"清理服务器缓存\"生成首页静态文件!");
                Response.End();
            }
            // An Action value matching no case writes nothing from this method.
            string action = Factory.Request("Action");
            switch (action)
            {
                case "Search":
                    Response.Write(new Velvara.WebService.Default.DefaultSearch().OutWrite());
                    break;
                case "Notice":
                    Response.Write(new Velvara.WebService.Default.DefaultNotice().OutWrite());
                    break;
                case "List":
                    Response.Write(new Velvara.WebService.Default.DefaultList().OutWrite());
                    break;
                case "Click":
                    // Click records a visit and replies with a harmless script line, so it can be
                    // loaded as a script tag; an empty ID skips the recording.
                    string ID = Factory.Request("ID");
                    if (!string.IsNullOrEmpty(ID))
                    {
                        new Data.Comic().Visit(Fetch.ToLong(ID));
                    }
                    Response.Clear();
                    Response.Write("var click=0;");
                    Response.End();
                    break;
                case "Visit":
                    string id = Factory.Request("ID");
                    // Defaults to "0" so a missing ID still yields valid script, namely
                    // document.write('0');.
                    string hit = "0";
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Looks up the comic and prints its stored Visit count into a
                        // document.write call.
                        hit = new Data.Comic().GetModel(Fetch.ToLong(id)).Visit.ToString();
                    }
                    Response.Clear();
                    Response.Write("document.write('" + hit + "');");
                    Response.End();
                    break;
            }
        }
    }
}
