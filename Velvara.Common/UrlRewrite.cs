/*
 * HTTP module that, at the start of each request, looks up the request path in SiteLoad's rewrite
 * rules; when a rule matches, it rewrites the request internally to the resulting path while the
 * browser's URL stays the same.
 */
using System;
using System.Web;
using System.IO;

namespace Velvara.Common
{
    public class UrlRewrite : IHttpModule
    {

        public void Init(HttpApplication objApp)
        { 
            objApp.BeginRequest += new EventHandler(Rewrite_BeginRequest);
        }

         void Rewrite_BeginRequest(object sender, EventArgs e)
        {
            HttpApplication objApp = sender as HttpApplication;
            string uri = SiteLoad.GetUrl(objApp.Request.Path);
            if (!string.IsNullOrEmpty(uri ))
            { 
                objApp.Context.RewritePath(uri);
            }

           
        }




        void IHttpModule.Dispose()
        {
        }
    }
}
