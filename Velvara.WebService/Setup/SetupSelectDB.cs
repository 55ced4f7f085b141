/*
 * Builds the installer step that lets the user pick a SQL Server database. It connects with the
 * posted host, user and password, lists the user databases, and returns everything as one JSON
 * object through the Json class. A failed connection is caught rather than thrown: it sets State
 * to 1 and puts the error text in Msg, while the form HTML and button markup are still sent.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using Velvara.Common;

namespace Velvara.WebService.Setup
{
    /// <summary>
    /// 数据库选择
    /// </summary>
    public class SetupSelectDB
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            JsonModel DicModel = new JsonModel();
            StringBuilder strContent=new StringBuilder();
            string msg = string.Empty;
            int state = 0;
            string strHost = Factory.Request("dbhost");
            string strUser = Factory.Request("dbuser");
            string strPass = Factory.Request("dbpass");

            // A blank host falls back to "(local)" and a blank user to sa, while a blank password
            // is passed through as empty.
            if (string.IsNullOrEmpty(strHost)) strHost = "(local)";
            if (string.IsNullOrEmpty(strUser)) strUser = "sa";

            // SqlConnectionStringBuilder quotes each value, so a password that contains ; or =
            // cannot add other connection-string keywords.
            string strConn = new SqlConnectionStringBuilder { DataSource = strHost, UserID = strUser, Password = strPass }.ConnectionString;

            DicModel["Title"] = "<p>选择数据库</p>";
            DicModel["Desc"] = "<p>选择您要将 Yom网络漫画管理系统 V1.0 Beta 安装到的数据库.</p>";
            strContent.Append("<div style=\"padding-left: 20px; padding-top: 20px;\">");
            strContent.Append("<div style=\"padding-left: 20px; padding-top: 10px;\">");
            strContent.Append("数据库使用选择:<br />");
            strContent.Append("使用现有数据库: <input type=\"radio\" id=\"selDB\" name=\"selDB\" checked=\"true\" value=\"0\" /><br />");
            strContent.Append("使用新建数据库: <input type=\"radio\" id=\"selDB\" name=\"selDB\" value=\"1\" /></div>");
            strContent.Append("<div id=\"nlist\" style=\"padding-left: 20px; padding-top: 10px;\">");
            string dbList = "可用的数据库: ";
            try
            {
                SqlConnection sqlCon = new SqlConnection(strConn);
                // The three-part name master..sysdatabases reads the server's database list
                // whatever the login's default database is.
                SqlCommand cmd = new SqlCommand("select name from master..sysdatabases order by name asc", sqlCon);
                sqlCon.Open();
                sqlCon.ChangeDatabase("master");
                SqlDataReader dr = cmd.ExecuteReader();
                dbList = dbList + "<select id=\"dblist\">";
                while (dr.Read())
                {
                    string strDBName = dr["name"].ToString();
                    if (!string.IsNullOrEmpty(strDBName))
                    {
                        // System databases and the two sample databases named in this list are
                        // left out of the choices.
                        if (strDBName != "master" && strDBName != "msdb" && strDBName != "tempdb" && strDBName != "model" && strDBName != "Northwind" && strDBName != "pubs")
                        {
                            dbList = dbList + "<option value=\"" + strDBName + "\">" + strDBName + "</option>";
                        }
                    }
                }
                dbList = dbList + "</select>";
                sqlCon.Close();
                cmd.Dispose();
                dr.Close();
            }
            catch (Exception ex)
            {
                // On failure, dbList keeps only its label with no select element, and the error
                // travels back in Msg with State set to 1.
                msg = "数据库连接错误: " + ex.Message.ToString();
                state = 1;
            }
            strContent.Append("</div>");
            strContent.Append("<br /><div id=\"clearDB\" style=\"color:red;padding-left: 20px; padding-top: 10px;\">若选择现有数据库安装, 请先对数据库进行备份, 程序在安装时将会删除所有已存在的漫画表!</div></div>");

            DicModel["Info"] = strContent.ToString();
            DicModel["Height"] = "30px";
            DicModel["State"] = state;
            DicModel["Msg"] = msg;
            DicModel["DBList"] = dbList;
            // The new-database box is prefilled with a default name that the user can change.
            DicModel["DBNew"] = "新数据库名称: <input type=\"text\" id=\"dbnew\" value=\"VelvaraComic\" />";
            DicModel["Button"] = "<input type=\"button\" id=\"Previous\" value=\"&lt; 上一步\" />&nbsp;<input type=\"button\" id=\"Next\" value=\"下一步 &gt;\" />";

            Response.Write(new Json(DicModel));
        }
    }
}
