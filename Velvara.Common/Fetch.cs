/*
 * String and object extension helpers: hashing, truncation, HTML and URL encoding, quote doubling,
 * tag stripping, format checks, and lenient conversions to int, long, DateTime and bool. Each
 * method is stateless and independent of the others. HtmlDeCode, UrlEncode and UrlDeCode go
 * through HttpContext.Current, so they need a current HTTP request.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;


namespace Velvara.Common
{
  public static  class Fetch
    {
        /// <summary>
        /// MD5加密   32
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToMd5(this string str)
        {
            // Returns the 32-character hexadecimal MD5 digest in lower case.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
        }

        /// <summary>
        /// 截取字符
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <param name="more"></param>
        /// <returns></returns>
        public static string SubStr(this string str, int length, string more)
        {
            // A string no longer than length comes back unchanged and without the suffix; for
            // example, "abcdef" with length 3 and more "..." gives "abc...".
            if (str.Length <= length) return str;
            return str.Substring(0, length) + more;
        }
        /// <summary>
        /// 截取字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SubStr(this string str, int length)
        { 
            if (str.Length <= length) return str;
            return str.Substring(0, length);  
           
        }
        /// <summary> 
        /// Html Encode String 
        /// </summary> 
        /// <param name="str">要过滤的字符串</param> 
        public static string HtmlEncode(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            { 
                str = HttpUtility.HtmlEncode(str);
            }
            return str;
        }
        /// <summary>
        /// HTML编码解码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string HtmlDeCode(this string str)
        {
            return HttpContext.Current.Server.HtmlDecode(str); 
        }
        /// <summary>
        /// SQL过滤
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SQLFilter(this string str)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal; for
            // example, it's becomes it''s.
            return str.Replace("'", "''");
        }

        /// <summary>
        /// 过滤html
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string HtmlFilter(this string str)
        {
            // Removes the opening and closing tags of the listed elements, and tags that start
            // with <? or <%, but leaves the text between them; for example, <script>x</script>
            // becomes x.
            str = Regex.Replace(str, @"<\s*(\/?)\s*(script|i?frame|style|html|body|title|link|meta|object|\?|\%)([^>]*?)>", string.Empty, RegexOptions.IgnoreCase);
            // In each tag, drops the last on-prefixed attribute and everything after it up to the
            // closing bracket, because the greedy first group stops at the last match; for
            // example, <img src=a onerror=b alt=c> becomes <img src=a >.
            str = Regex.Replace(str, @"(<[^>]*)on[a-zA-Z]+\s*=([^>]*>)", "$1>", RegexOptions.IgnoreCase);
            return str;
        }
        /// <summary>
        /// UrlEncode  
        /// </summary> 
        /// <param name="str">要过滤的字符串</param> 
        public static string UrlEncode(this string str)
        {
            return HttpContext.Current.Server.UrlEncode(str);
        }
        /// <summary>
        /// UrlDecode  
        /// </summary> 
        /// <param name="str">要过滤的字符串</param> 
        public static string UrlDeCode(this string str)
        {
            return HttpContext.Current.Server.UrlDecode(str);
        }

        /// <summary> 
        /// 判断是否为数字类型 
        /// </summary> 
        /// <param name="str"></param> 
        public static bool IsNumber(this string str)
        {
            // Accepts one or more ASCII digits and nothing else, so "", "-1" and "1.5" all fail.
            Regex r = new Regex(@"^[0-9]+$");
            Match m = r.Match(str);
            return m.Success;
        }

        /// <summary> 
        /// 判断是否为邮箱地址 
        /// </summary> 
        /// <param name="str"></param> 
        public static bool IsEmail(this string str)
        {
            Regex r = new Regex(@"^[\w-]+@[\w-\.]+\.(com|net|org|gov|edu|cn|tw|hk|la|name|mil|tv|biz|info|asia)$");
            Match m = r.Match(str);
            return m.Success;
        }

        public static int ToInt(this object obj)
        {
            // Empty text, which is what DBNull gives, yields 0; otherwise Convert.ToInt32 works on
            // the original object, so a double 2.5 becomes 2 and a non-numeric string throws
            // FormatException.
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                return Convert.ToInt32(obj );
            }
            return 0;
        }
        ///<summary>
        ///转换为64位整数
        ///</summary>
        ///<param name="obj"></param>
        ///<returns></returns>
        public static long ToLong(this object obj)
        {
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                // Unlike ToInt, this converts from the string form, so the object must print as a
                // plain integer.
                return Convert.ToInt64(obj .ToString ());
            }
            return 0;
        }
        ///<summary>
        /// 转换为日期型，转换失败则返回DateTime.MinValue
        ///</summary>
        ///<param name="obj"></param>
        ///<returns></returns>
        public static DateTime ToDateTime(this object obj)
        {
            try
            {
                return Convert.ToDateTime(obj .ToString ());
            }
            catch
            {
                // Any failure, including a null argument, yields DateTime.MinValue instead of an
                // exception.
                return DateTime.MinValue;
            }
        }

        ///<summary>
        ///转换为bool型(若为1或true，则返回true)
        ///</summary>
        ///<param name="obj"></param>
        ///<returns></returns> 
        public static bool ToBool(this object obj) 
        {
            // Only "1" or "true" in any letter case give true; "yes", "0" and "" all give false.
            if (obj.ToString() == "1" || obj.ToString().ToLower() == "true")
                return true;
        else
            return false;
        }
    }
}
