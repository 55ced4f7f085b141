/*
 * Gives admin handlers the current administrator and response, both captured when the instance is
 * constructed, plus two guards that write "0" and end the request when no administrator with a
 * positive AdminID is loaded.
 */
using System.Web;
using Velvara.Model;

namespace Velvara.WebService.Admin
{
    /// <summary>
    /// 后台基类
    /// </summary>
    public class AdminBase
    {
        protected Velvara.Model.Admin Administrator = Velvara.Common.SiteLoad.Admin;

        protected HttpResponse Response = HttpContext.Current.Response;

        /// <summary>
        /// 判断是否登录
        /// </summary>
        public void IsLogin()
        {
            if (Administrator == null || Administrator.AdminID <= 0)
            {
                Response.Write("0");
                Response.End();
            }
        }

        /// <summary>
        /// 检查是否登录
        /// </summary>
        public void CheckAdmin()
        {
            // Unlike IsLogin, a signed-in caller also gets "1" written ahead of any later output.
            if (Administrator != null && Administrator.AdminID > 0)
            {
                Response.Write("1");
            }
            else
            {
                Response.Write("0");
                Response.End();
            }            
        }
    }
}
