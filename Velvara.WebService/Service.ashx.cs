/*
 * Routes public service requests by the Action value to the verification code, file upload and RSS
 * writers. The response is cleared first so each writer starts from an empty buffer. Unknown or
 * missing actions get status 403 with no body.
 */
using System;
using System.Web;
using Velvara.Common;
using Velvara.Data;
using Velvara.Model;
using Velvara.Template;

namespace Velvara.WebService
{
    public class _Service : IHttpHandler
    {
        
        public void ProcessRequest (HttpContext context) {
            string Action = Factory.Request("Action");
            HttpResponse Response = HttpContext.Current.Response;
            Response.Clear();
            switch (Action)
            {
                case "ValiCode":
                    new Service.ValiCode().OutWrite();
                    break;
                case "FileUpload":
                    new Service.FileUpload().OutWrite();
                    break;
                case "Rss":
                    new Service.GetRss().OutWrite();
                    break;
                default:
                    Response.StatusCode = 403;
                    break;
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler for each request.
        /// </summary>
        public bool IsReusable {
            get {
                return false;
            }
        }

    }
}
