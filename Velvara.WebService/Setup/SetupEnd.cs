/*
 * Completes installation in a fixed order. It inserts the administrator row and the default
 * settings row, closes the connection, then rewrites Web.Config from the installer's backup with
 * the new connection string. Only then does it report success as JSON and delete the installer
 * files. Any exception before the JSON is written reports State 1 with the message. Rows inserted
 * before that exception remain.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.Hosting;

using Velvara.Common;

namespace Velvara.WebService.Setup
{
    public class SetupEnd
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            JsonModel model = new JsonModel();
            string dbhost = Factory.Request("dbhost");
            string dbuser = Factory.Request("dbuser");
            string dbpass = Factory.Request("dbpass");
            string dbname = Factory.Request("dbname");
            string loginname = Factory.Request("loginname");
            string username = Factory.Request("username");
            string userpass = Factory.Request("userpass");
            string email = Factory.Request("email");

            // Only the MD5 form of the password is stored; the plain value is used again only in
            // the success message.
            string loginpass = Fetch.ToMd5(userpass);
            // The admin row is inserted with parameters.
            string adminSQL = "INSERT INTO [Velvara_Admin] ([LoginName], [LoginPass], [UserName], [Email]) VALUES (@LoginName, @LoginPass, @UserName, @Email)";
            // The settings row is built as literal SQL; only the site URL is dynamic. It is the
            // current URL with the installer script path removed and any single quote doubled, so
            // a request to <site>/Installer/Script/Setup.ashx?Action=End stores <site>.
            string settingSQL = string.Format("INSERT INTO [Velvara_Setting] VALUES " + 
                "(1, '申明:本站所有漫画均来源于网络，仅提供漫画在线试看，不提供任何下载！广告联系邮箱: contact#comicsite.example (请将#更换为@)<br />" +
                "关于漫画的版权归原漫画作者及发行商所有。如有侵犯到您的版权，请联系我们，确认之后立即删除', " +
                "'CopyRight (c)2009 <a href=\"http://www.comicsite.example\" target=\"_blank\">SampleStudio</a>. All Rights. Reserved.', " +
                "'VelvaraComic, 示例作者, 示例用户, 漫画连载', " +
                "'html', " +
                "'VelvaraComic, 示例作者, 示例用户, 漫画连载', " +
                "'ZH-CN', " +
                "'Files/Face', " +
                "'VelvaraComic', " +
                "'" + Factory.CurrentUrl.Replace("/Installer/Script/Setup.ashx?Action=End", "").Replace("'", "''") + "', " +
                "'Default')");
            // The builder quotes host, user, password and database name, so characters such as ';'
            // in them do not split the connection string.
            string strConn = new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass, InitialCatalog = dbname }.ConnectionString;
            SqlConnection conn = new SqlConnection(strConn);
            SqlCommand cmd = new SqlCommand();
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = adminSQL;
                // Null form values are stored as empty strings, because AddWithValue would
                // otherwise carry a null value.
                cmd.Parameters.AddWithValue("@LoginName", loginname ?? string.Empty);
                cmd.Parameters.AddWithValue("@LoginPass", loginpass ?? string.Empty);
                cmd.Parameters.AddWithValue("@UserName", username ?? string.Empty);
                cmd.Parameters.AddWithValue("@Email", email ?? string.Empty);
                cmd.ExecuteNonQuery();
                // Parameters are cleared before the same command runs the literal settings SQL.
                cmd.Parameters.Clear();
                cmd.CommandText = settingSQL;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // The connection is closed before EditConfig replaces Web.Config.
                conn.Close();
                conn.Dispose();
                // Web.Config is rewritten only after both inserts succeed, so a failed insert
                // leaves the existing configuration untouched.
                EditConfig(strConn);
                model.Add("State", 0);
                model.Add("Title", "安装成功完成!");
                model.Add("Info", "<p>恭喜您! Yom网络漫画管理系统已经安装完成。</p>" +
                    "<p>请记住您的管理员登录帐号为: <span style=\"color:blue\">" + loginname + "</span>, " + 
                    "登录密码为: <span style=\"color:blue\">" + userpass + "</span></p>" +
                    "<p>请进入网站FTP查看Installer文件夹是否已被删除, 若为删除则手动删除, 以防止被人恶意重装</p>" +
                    "<p style=\"text-align:right\">现在您可以: <a href=\"../Admin.ashx\">登录后台</a> 对网站进行系统详细设置</p>");
                model.Add("Height", "30px");
                model.Add("Button", "<input type=\"button\" id=\"close\" value=\"完成\" />");
                Response.Write(new Json(model));
                // Installer files are removed after the response is written; DelFile swallows its
                // own errors, so this step cannot turn success into failure.
                DelFile();
            }
            catch (Exception Ex)
            {
                model.Add("State", 1);
                model.Add("Msg", "创建管理员帐号, 设置系统配置失败: " + Ex.Message.ToString());
                Response.Write(new Json(model));
            }
            finally
            {
                // Dispose runs again here even after the explicit disposal in the try block.
                cmd.Dispose();
                conn.Dispose();
            }
        }
        /// <summary>
        /// Rebuilds Web.Config from Installer/Web.Config.bak. The existing Web.Config is deleted
        /// first. In configuration/connectionStrings, the connectionString attribute of the add
        /// element named "connectionString" is set to strConn. The document is saved as indented
        /// UTF-8.
        /// </summary>
        private void EditConfig(string strConn)
        {
            XmlDocument xd = new XmlDocument();
            // With a null resolver, the load does not resolve external DTDs or entities.
            xd.XmlResolver = null;
            xd.PreserveWhitespace = true;
            xd.Load(HttpContext.Current.Server.MapPath("~/Installer/Web.Config.bak"));
            XmlNode xNode = xd.SelectSingleNode("configuration/connectionStrings");
            // The old file is deleted only after the backup has loaded, so a bad backup throws
            // before Web.Config is touched.
            if (File.Exists(HttpContext.Current.Server.MapPath("~/Web.Config")))
            {
                File.Delete(HttpContext.Current.Server.MapPath("~/Web.Config"));
            }
            foreach (XmlNode xChild in xNode)
            {
                if (xChild.Name == "add")
                {
                    XmlAttribute xaName, xaConn;
                    xaName = xChild.Attributes["name"];
                    xaConn = xChild.Attributes["connectionString"];
                    if (xaName.Value == "connectionString")
                    {
                        xaConn.Value = strConn;
                    }
                }
            }
            XmlTextWriter xw = new XmlTextWriter(HttpContext.Current.Server.MapPath("~/Web.Config"), System.Text.Encoding.UTF8);
            xw.Formatting = System.Xml.Formatting.Indented;
            xd.Save(xw);
            xw.Close();
        }

        /// <summary>
        /// Deletes each installer file before its folder, innermost folder first. The first
        /// exception skips every remaining delete and is ignored.
        /// </summary>
        private void DelFile()
        {
            try
            {
                Fso.DeleteFile("~/Installer/images/headerbg.gif");
                Fso.DeleteFile("~/Installer/images/printerIcon.gif");
                Fso.DeleteDirectory("~/Installer/images/");
                Fso.DeleteFile("~/Installer/Script/Clear.sql");
                Fso.DeleteFile("~/Installer/Script/Setup.ashx");
                Fso.DeleteFile("~/Installer/Script/Setup.js");
                Fso.DeleteFile("~/Installer/Script/Setup.sql");
                Fso.DeleteDirectory("~/Installer/Script/");
                Fso.DeleteFile("~/Installer/Index.htm");
                Fso.DeleteFile("~/Installer/License.htm");
                Fso.DeleteFile("~/Installer/License.txt");
                Fso.DeleteDirectory("~/Installer/");
            }
            catch
            {
            }
        }
    }
}
