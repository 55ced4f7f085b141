/*
 * Writes the static admin side menu as a list of links, each calling $.Run with a section number.
 * Section 2 matches the settings panel's own submenu in AdminConfig, and section 4 matches the
 * category panel's submenu in AdminCategory. The other links use 1, 3, 5 and 10, and the last link
 * logs out through $.Logout(). Every icon is the same b.gif, told apart only by its CSS class.
 */
using System.Linq;
using System.Text;

namespace Velvara.WebService.Admin
{
    public class AdminMenu:AdminBase
    {
        public void OutWrite()
        {
            StringBuilder MenuString = new StringBuilder();
            MenuString.Append("<div id=\"Menu\" style=\"disply:block\" class=\"menuBody\"><ul class=\"menuUL\">");
            MenuString.Append("<li><a href=\"javascript:$.Run(1)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon1\" />后台首页</a></li>");
            MenuString.Append("<li><a href=\"javascript:$.Run(2)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon2\"/>系统设置</a></li>");
            MenuString.Append("<li><a href=\"javascript:$.Run(3)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon3\"/>公告管理</a></li>");
            MenuString.Append("<li><a href=\"javascript:$.Run(4)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon4\"/>分类管理</a></li>");
            MenuString.Append("<li><a href=\"javascript:$.Run(5)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon5\"/>漫画管理</a></li>");
            // Section 10 uses the icon9 class, so icon class numbers do not follow section
            // numbers.
            MenuString.Append("<li><a href=\"javascript:$.Run(10)\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon9\"/>友情链接</a></li>");
            MenuString.Append("<li><a href=\"javascript:$.Logout()\" class=\"menuA\"><img src=\"Images/Admin/Icon/b.gif\" alt=\"\" border=\"0\" class=\"MenuIcon icon10\"/>退出系统</a></li>");
            MenuString.Append("</ul></div>");
            Response.Write(MenuString.ToString());
        }
    }
}
