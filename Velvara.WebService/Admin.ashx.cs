/*
 * Routes every admin request by its Module query value to the matching Admin page class, which
 * writes its own output into the shared response. Before the switch, the response is cleared and
 * marked as UTF-8 HTML that must not be cached. Every case except Login, IsLogin and the default
 * first calls AdminBase.IsLogin and only then builds the page. A missing or unknown Module falls
 * to AdminDefault.
 */
using System;
using System.Web;
using System.Web.SessionState;

using Velvara.Common;

namespace Velvara.WebService
{
    /// <summary>
    /// HTTP handler bound to Admin.ashx that only dispatches and holds no state of its own.
    /// </summary>
    public class _Admin : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // Clearing first drops anything buffered earlier in the pipeline, so only the chosen
            // page's output is sent.
            context.Response.Clear();
            context.Response.AppendHeader("Pragma", "no-cache");
            context.Response.AppendHeader("Cache-Control", "no-cache");
            context.Response.AppendHeader("Content-Type", "text/html; charset=utf-8");
            // Module is matched case-sensitively by the switch, so "login" does not reach the
            // Login case and falls to the default shell.
            string module = Factory.Request("Module");
            switch (module)
            {
                case "Login":
                    new Admin.AdminLogin().OutWrite();
                    break;
                case "IsLogin":
                    // Here the check itself is the whole response; no page object is rendered.
                    new Admin.AdminBase().CheckAdmin();
                    break;
                case "Head":
                    // For each protected module the login check runs before the page object is
                    // created, so its OutWrite only runs after that call returns.
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminHead().OutWrite();
                    break;
                case "Menu":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminMenu().OutWrite();
                    break;
                case "Main":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminMain().OutWrite();
                    break;
                case "Index":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminIndex().OutWrite();
                    break;
                case "Config":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminConfig().OutWrite();
                    break;
                case "Note":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminNote().OutWrite();
                    break;
                case "Category":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminCategory().OutWrite();
                    break;
                case "Comic":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminComic().OutWrite();
                    break;
                case "Volume":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminVolume().OutWrite();
                    break;
                case "Chapter":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminChapter().OutWrite();
                    break;
                case "Link":
                    new Admin.AdminBase().IsLogin();
                    new Admin.AdminLink().OutWrite();
                    break;
                default:
                    // Any other value, null included, gets the bare HTML shell.
                    new Admin.AdminDefault().OutWrite();
                    break;
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
