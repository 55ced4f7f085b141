/*
 * Builds the fixed markup for the admin header bar and writes it straight to the response. The bar
 * holds a menu-close image that calls $.CloseMenu(), a logout image that swaps to a hover picture
 * and calls $.Logout(), and a banner line. It reads no request data and has no branches.
 */
using System.Linq;
using System.Text;

namespace Velvara.WebService.Admin
{
    public class AdminHead:AdminBase
    {
        public void OutWrite()
        {
            StringBuilder HeadString = new StringBuilder();
            HeadString.Append("<div id=\"headbody\" class=\"headbody\"><div class=\"headmain\">");
            HeadString.Append("<div style=\"float:right;margin:4px;\">");
            HeadString.Append("<img id=\"closeMenu\" src=\"Images/Admin/closeMenu.png\" style=\"cursor:pointer\" alt=\"\" onclick=\"$.CloseMenu()\" />");
            HeadString.Append("<img src=\"Images/Admin/logout.png\" style=\"cursor:pointer\" alt=\"\" onmouseover=\"this.src='Images/Admin/logoutIn.png'\" onmouseout=\"this.src='Images/Admin/logout.png'\" onclick=\"$.Logout()\" /></div>");
            HeadString.Append("<div style=\"height:70px;background:url('Images/Admin/Pic2.jpg') no-repeat;\">");
            HeadString.Append("<div style=\"position: absolute; font-family: verdana; top: 10px; font-size: 10px; color: rgb(158, 169, 197); left: 143px;\">VelvaraComic V1.0 Beta 2009-03</div></div></div></div>");
            Response.Write(HeadString.ToString());
        }
    }
}
