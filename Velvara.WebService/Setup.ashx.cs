/*
 * Routes the installer's requests by Action to one writer per setup step: License, CheckRun,
 * Connect, SelectDB, Import, CreateUser and End. SetupIndex answers a missing or unknown action.
 * Each response is cleared first and sent with no-cache headers and a UTF-8 HTML content type, so
 * browsers and proxies are told not to cache any step.
 */
using System;
using System.Web;
using Velvara.Common;
using Velvara.WebService.Setup;

namespace Velvara.WebService
{
    public class _Setup : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Clear();
            context.Response.AppendHeader("Pragma", "no-cache");
            context.Response.AppendHeader("Cache-Control", "no-cache");
            context.Response.AppendHeader("Content-Type", "text/html; charset=utf-8");
            string Action = Factory.Request("Action");
            switch (Action)
            {
                case "License":
                    new SetupLicense().OutWrite();
                    break;
                case "CheckRun":
                    new SetupCheckRun().OutWrite();
                    break;
                case "Connect":
                    new SetupConnect().OutWrite();
                    break;
                case "SelectDB":
                    new SetupSelectDB().OutWrite();
                    break;
                case "Import":
                    new SetupImport().OutWrite();
                    break;
                case "CreateUser":
                    new SetupCreateUser().OutWrite();
                    break;
                case "End":
                    new SetupEnd().OutWrite();
                    break;
                default:
                    new SetupIndex().OutWrite();
                    break;
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET build a new handler instance for every request.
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
