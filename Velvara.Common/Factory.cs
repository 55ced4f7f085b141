using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Velvara.Common
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// 获取请求参数(QueryString 或 Form), 不存在时返回空字符串
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string Request(string name)
        {
            HttpRequest request = HttpContext.Current.Request;
            // QueryString wins when both sources carry the name.
            return request.QueryString[name] ?? request.Form[name] ?? string.Empty;
        }

        /// <summary>
        /// 网站根目录的物理路径
        /// </summary>
        public static string RootPath
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }

        /// <summary>
        /// 虚拟路径(~/ 或相对当前请求)转换为物理路径, 已是物理路径的原样返回
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string MapPath(string path)
        {
            // An argument already under the site root is returned unchanged. The trim lets a root
            // with a trailing separator still match. The comparison is case-sensitive.
            if (path.StartsWith(RootPath.TrimEnd('/', '\\'))) return path;
            return HttpContext.Current.Server.MapPath(path);
        }

        /// <summary>
        /// 当前请求的完整地址
        /// </summary>
        public static string CurrentUrl
        {
            get { return HttpContext.Current.Request.Url.AbsoluteUri; }
        }

        /// <summary>
        /// 访问者IP
        /// </summary>
        public static string UserIP
        {
            get { return HttpContext.Current.Request.UserHostAddress; }
        }

        /// <summary>
        /// GB2312 一级汉字按拼音排列, 各声母的起始区位码
        /// </summary>
        private static readonly int[] SpellArea = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        /// <summary>
        /// The letter at index i covers codes from SpellArea[i] up to, but not including,
        /// SpellArea[i + 1]. SpellArea has one more boundary than SpellLetter has letters, so i + 1
        /// stays in range.
        /// </summary>
        private const string SpellLetter = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 取首字的首字母(字母大写, 数字原样, 汉字取拼音首字母)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetCharSpellCode(string str)
        {
            // Throws on a null, empty or all-whitespace string, because Substring(0, 1) needs at
            // least one character.
            string first = str.Trim().Substring(0, 1).ToUpper();
            byte[] code = Encoding.GetEncoding("GB2312").GetBytes(first);
            if (code.Length == 2)
            {
                // Joins the two GB2312 bytes high byte first: bytes 0xB0 and 0xA1 give 0xB0A1.
                int area = code[0] * 256 + code[1];
                for (int i = 0; i < SpellLetter.Length; i++)
                {
                    if (area >= SpellArea[i] && area < SpellArea[i + 1]) return SpellLetter[i].ToString();
                }
            }
            // Single-byte characters such as letters and digits, and two-byte characters outside
            // every range, come back as the uppercased first character.
            return first;
        }

        /// <summary>
        /// 分页链接, pattern 中的 &lt;{Page}&gt; 替换为页码
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="total"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string GetPager(int pageSize, int pageIndex, int total, string pattern)
        {
            // Ceiling division: total 45 with pageSize 10 gives 5 pages. A total of 0 still yields
            // 1 page. pageSize must be positive.
            int pages = Math.Max(1, (total + pageSize - 1) / pageSize);
            StringBuilder pager = new StringBuilder();
            for (int p = 1; p <= pages; p++)
            {
                // The current page is bold with no link. A pageIndex outside 1..pages highlights
                // nothing.
                if (p == pageIndex)
                    pager.Append("<b>" + p + "</b> ");
                else
                    pager.Append("<a href=\"" + pattern.Replace("<{Page}>", p.ToString()) + "\">" + p + "</a> ");
            }
            return pager.ToString();
        }

        /// <summary>
        /// Themes 下的模板目录
        /// </summary>
        /// <returns></returns>
        public static string[] ThemeList()
        {
            return Array.ConvertAll(Directory.GetDirectories(Path.Combine(RootPath, "Themes")), d => Path.GetFileName(d));
        }

        /// <summary>
        /// Locale 下的语言包
        /// </summary>
        /// <returns></returns>
        public static string[] LocaleList()
        {
            return Array.ConvertAll(Directory.GetFiles(Path.Combine(RootPath, "Locale"), "*.xml"), f => Path.GetFileNameWithoutExtension(f));
        }

        /// <summary>
        /// 过滤扩展名, 只留字母和数字
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string FilterFile(string ext)
        {
            // For example ".jp g" becomes "jpg".
            return Regex.Replace(ext, "[^a-zA-Z0-9]", string.Empty);
        }

        /// <summary>
        /// 扩展名是否在允许的列表(逗号分隔)中
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="allow"></param>
        /// <returns></returns>
        public static bool CheckFile(string ext, string allow)
        {
            // Each comma-separated item must equal ext exactly, with case respected and no spaces
            // trimmed: "jpg, png" does not accept "png".
            return Array.IndexOf(allow.Split(','), ext) >= 0;
        }
    }
}
