/*
 * Central static access to site state: cached settings, language strings, URL rewrite rules, and
 * the protected admin and verification-code cookies. The language and rewrite tables are loaded
 * lazily from XML files under Factory.RootPath into static dictionaries the first time they are
 * found empty, and are then kept for the life of the process. Settings come through the shared
 * Caches wrapper, and the cookie name and domain come from appSettings. Cookie values are sealed
 * with MachineKey.Protect under a purpose string and opened with the same purpose.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic; 
using System.Text;
using System.Text.RegularExpressions; 
using System.Web;
using System.Web.Security;
using Velvara.Data;
using Velvara.Common.Model;
using Velvara.Model;
namespace Velvara.Common
{
    public sealed class SiteLoad
    {
        #region "私有变量"
        private SiteLoad() { }
        private static readonly Caches _Cache = new Caches();
        private static readonly Dictionary<string, string> _LanCache = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _UrlCache = new Dictionary<string, string>();
        #endregion 

        #region "析构方法"  

        #region "语言读取"
        /// <summary>
        /// key转换Value
        /// </summary>
        /// <param name="sVal"></param>
        /// <returns></returns>
        public static string GetLan(string sVal )
        {
            // The lock covers only the emptiness check and the load, so two first calls cannot
            // load at the same time; if the file yields no entries, the dictionary stays empty and
            // the file is read again on every call.
            lock (_LanCache)
            if (_LanCache.Count  <= 0)
            { 
               MntLan(); 
            }
      
            string sValue = string.Empty;
            if(!string.IsNullOrEmpty(sVal ))
            sValue = _LanCache.TryGetValue(sVal, out sValue) ? sValue : sVal;
          
            return sValue; 
        }
        #endregion


        #region "URL转换"
        public static string GetUrl(string sVal)
        { 
            lock (_UrlCache)
            if (_UrlCache.Count  <= 0)
            {
                MntUrl();
            } 
            // Rules are tried in the dictionary's enumeration order and the first pattern that
            // matches wins; Regex.Replace then substitutes every match of that pattern in the
            // path, and the value can use $1-style groups.
            foreach( KeyValuePair<string, string> kvp in _UrlCache )
            {
                if (Regex.IsMatch(sVal, kvp.Key, RegexOptions.IgnoreCase))
                {
                   return  Regex.Replace(sVal, kvp.Key, kvp.Value ,  RegexOptions.IgnoreCase); 
                }
            }
            // Empty means no rule matched, and UrlRewrite then leaves the request untouched.
            return string.Empty;
        }
       
        #endregion


        /// <summary>
        /// 装载语言包
        /// </summary> 
        private static void MntLan()
        {
            string LanP = Path.Combine(Factory.RootPath, "Locale");
            // The file is named after the configured locale, with ZH-CN.xml as the fallback when
            // it is absent; reading Scheme here also loads the settings if they are not cached
            // yet.
            string LanF = Path.Combine(LanP, Scheme.Locale + ".xml");

            if (!File.Exists(LanF))
            {
                LanF = Path.Combine(LanP, "ZH-CN.xml");
            }
                XmlTextReader objReader = new XmlTextReader(LanF);
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                objReader.XmlResolver = null;
                string NewKey = string.Empty;
                string newValue = string.Empty;
                while (objReader.Read())
                {
                    // The end tag of an Add element has the same name but no attributes, so the
                    // empty check below skips it.
                    if (objReader.Name == "Add")
                    {
                        NewKey = objReader.GetAttribute("Key");
                        newValue = objReader.GetAttribute("Value");
                        if (!string.IsNullOrEmpty(NewKey) && !string.IsNullOrEmpty(newValue))
                        {
                            // This is an indexer assignment, so a repeated Key keeps the last
                            // Value in the file.
                            _LanCache[NewKey] = newValue;
                        }
                    }
                    NewKey = string.Empty;
                    newValue = string.Empty;
                }
                objReader.Close();
 
        }
        private static void MntUrl()
        {
            // Uses the same format as the language files: Add elements whose Key is a regular
            // expression and whose Value is its replacement.
            XmlTextReader objReader = new XmlTextReader (Path.Combine(Factory.RootPath, "Rewrite.xml"));
            objReader.XmlResolver = null;
            string NewKey = string.Empty;
            string newValue = string.Empty;
            while (objReader.Read())
            {
                if (objReader.Name == "Add")
                {
                    NewKey = objReader.GetAttribute("Key");
                    newValue = objReader.GetAttribute("Value");
                    if (!string.IsNullOrEmpty(NewKey) && !string.IsNullOrEmpty(newValue))
                    {
                        _UrlCache[NewKey] = newValue;
                    }
                }
                NewKey = string.Empty;
                newValue = string.Empty;
            }
            objReader.Close();
        }
  
        #endregion


        #region "系统设置"
        /// <summary>
        /// 系统设置项
        /// </summary>
        public static SiteSet Scheme
        {
            get
            {
                // Settings stay cached with no expiry until they are evicted or cleared; two
                // requests that miss at the same time may each query the database, and the last
                // write wins.
                object obj = _Cache["SiteSet"];
                if (obj == null)
                {
                    obj = SiteSet.GetSet();
                    _Cache["SiteSet"] = obj;
                }
                return obj as SiteSet;
            }
        }
        #endregion

  
        #region "管理员cookies"
        /// <summary>
        /// 管理员Cookie获取
        /// </summary>
        /// <returns></returns>
        private static Velvara.Model.Admin AdminCookieGet()
        {
            Velvara.Model.Admin model = new Velvara.Model.Admin ();
            model.AdminID = 0 ;
            // No cookie, an empty or altered value, or an ID of 0 all yield a new Admin whose
            // AdminID is 0.
            HttpCookie objCookie = HttpContext.Current .Request.Cookies[Cookie + "_Admin"];
            if (objCookie != null)
            {
                string adminID = UnprotectCookie(objCookie.Values.Get("aID"), "AdminCookie");
                int id = !string.IsNullOrEmpty(adminID) ? Fetch.ToInt (adminID) : 0;
                if (id > 0)
                {
                    // With a valid cookie, each read of Admin reaches the database; nothing is
                    // cached per request.
                    model = new Velvara.Data.Admin().GetModel(id);
                }
            }
            return model;
        }
        /// <summary>
        /// 管理员Cookies设置
        /// </summary>
        /// <param name="model"></param>
        private static void AdminCookieSet(Velvara.Model.Admin  model)
        {
            HttpCookie objCookie = new HttpCookie(Cookie + "_Admin");
            // No Expires is set, so this is a session cookie that the browser drops when it
            // closes.
            objCookie.Domain = CookieDomain;
            objCookie.Values.Add("aID", ProtectCookie(model.AdminID.ToString(), "AdminCookie"));
            HttpContext.Current.Response.Cookies.Set(objCookie);
        }
        private static string ProtectCookie(string value, string purpose)
        {
            byte[] data = MachineKey.Protect(Encoding.UTF8.GetBytes(value), purpose);
            return HttpServerUtility.UrlTokenEncode(data);
        }
        private static string UnprotectCookie(string value, string purpose)
        {
            // Every failure path returns an empty string: an absent value, a malformed token, or
            // data that cannot be unprotected because it was altered or sealed under another
            // purpose.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            try
            {
                byte[] raw = HttpServerUtility.UrlTokenDecode(value);
                if (raw == null) return string.Empty;
                byte[] data = MachineKey.Unprotect(raw, purpose);
                return data == null ? string.Empty : Encoding.UTF8.GetString(data);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return string.Empty;
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 删除Cookie
        /// </summary>
        private static void AdminCookieDel()
        {
            HttpCookie objCookie = HttpContext.Current .Request.Cookies[Cookie + "_Admin"];
            if (objCookie != null)
            {
                objCookie.Domain = CookieDomain;
                // A past expiry makes the browser delete the cookie; the domain must match the one
                // AdminCookieSet used, or a different cookie is addressed.
                objCookie.Expires = DateTime.Now.AddMinutes(-2);
                objCookie.Values.Clear();  
                HttpContext.Current.Response.Cookies.Set(objCookie);
            } 
        }

        #endregion


        #region "其他Cookie的操作"
        public static Velvara.Model.Admin Admin
        {
            set
            {
                if (value == null)
                {
                    AdminCookieDel();
                }
                else
                {
                    AdminCookieSet(value); 
                }
            }
            get
            { 
                return AdminCookieGet();
               
            }
        }
        /// <summary>
        /// 写图形验证码
        /// </summary>
        public static string Code
        {
            set
            {

                HttpCookie objCookie = HttpContext.Current.Request.Cookies[Cookie + "_Code"];
                if (objCookie == null)
                {
                    objCookie = new HttpCookie(Cookie + "_Code");
                }
                objCookie.Domain = CookieDomain;
                // The code stays valid for 10 minutes after it is written, and the old values are
                // cleared so that only the new code is stored.
                objCookie.Expires = DateTime.Now.AddMinutes(10);
                if (objCookie.Values.Count > 0)
                {
                    objCookie.Values.Clear();
                }
                objCookie.Values.Add("Code", ProtectCookie(value, "CodeCookie"));
                HttpContext.Current.Response.Cookies.Set(objCookie);
            }
            get
            {
                HttpCookie objCookie = HttpContext.Current.Request.Cookies[Cookie + "_Code"];
                string result = string.Empty;
                if (objCookie != null)
                {
                    result = UnprotectCookie(objCookie.Values.Get("Code"), "CodeCookie");
                }
                return result;
            }
        }



        public static string Cookie
        {
            get
            {
                 // If the appSettings key is absent, ToString throws NullReferenceException.
                 return System.Configuration.ConfigurationManager.AppSettings["Cookie"].ToString();
            }
        }
        public static string CookieDomain
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings["CookieDomain"].ToString();
            }
        }

        #endregion


    }
}
