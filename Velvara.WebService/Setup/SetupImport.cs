using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

using Velvara.Common;

namespace Velvara.WebService.Setup
{
    public class SetupImport
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            JsonModel model = new JsonModel();
            int state = 0;
            string title_1 = string.Empty;
            string dbhost = Factory.Request("dbhost");
            string dbuser = Factory.Request("dbuser");
            string dbpass = Factory.Request("dbpass");
            string dbname = Factory.Request("dbname");
            string newdb = Factory.Request("NewDB");
            if (string.IsNullOrEmpty(dbhost) || string.IsNullOrEmpty(dbuser) || string.IsNullOrEmpty(dbname))
            {
                title_1 = "数据库连接信息不完整, 请填写完整!";
                state = 1;
            }
            else
            {
                SqlConnection conn;
                SqlCommand cmd = new SqlCommand();
                //建立新数据库
                if (newdb == "Yes")
                {
                    conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass }.ConnectionString);
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "CREATE DATABASE [" + dbname.Replace("]", "]]") + "]";
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception Ex)
                    {
                        conn.Dispose();
                        title_1 = "创建数据库出错: " + Ex.Message.ToString();
                        state = 1;
                        model.Add("Msg", title_1);
                        model.Add("State", state);
                        Response.Write(new Json(model));
                        return;
                    }
                }
                else
                {
                    conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass, InitialCatalog = dbname }.ConnectionString);
                    StreamReader Clear = null;
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        Clear = new StreamReader(HttpContext.Current.Server.MapPath("~/Installer/Script/Clear.sql"), System.Text.Encoding.UTF8);
                        string sql_Clear = string.Empty;
                        string sqlStr_Clear = string.Empty;
                        while (!Clear.EndOfStream)
                        {
                            sqlStr_Clear = Clear.ReadLine();
                            if (sqlStr_Clear != "GO")
                            {
                                sql_Clear = sql_Clear + sqlStr_Clear + "\n";
                            }
                            else
                            {
                                cmd.CommandText = sql_Clear;
                                cmd.ExecuteNonQuery();
                                sql_Clear = string.Empty;
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        title_1 = "清空数据库出错: " + Ex.Message.ToString();
                        state = 1;
                        model.Add("Msg", title_1);
                        model.Add("State", state);
                        Response.Write(new Json(model));
                        return;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                        if (Clear != null)
                        {
                            Clear.Close();
                            Clear.Dispose();
                        }
                    }
                }

                //导入数据库脚本
                conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass, InitialCatalog = dbname }.ConnectionString);
                StreamReader sql = null;
                try
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    sql = new StreamReader(HttpContext.Current.Server.MapPath("~/Installer/Script/Setup.sql"), System.Text.Encoding.UTF8);
                    string sqlStr = string.Empty;
                    string sqlStr_1 = string.Empty;
                    while (!sql.EndOfStream)
                    {
                        sqlStr_1 = sql.ReadLine();
                        if (sqlStr_1 != "GO")
                        {
                            sqlStr = sqlStr + sqlStr_1 + "\n";
                        }
                        else
                        {
                            cmd.CommandText = sqlStr;
                            cmd.ExecuteNonQuery();
                            sqlStr = string.Empty;
                        }
                    }
                    sql.Close();
                    sql.Dispose();
                }
                catch (Exception Ex)
                {
                    title_1 = "导入数据库错误: " + Ex.Message.ToString();
                    state = 1;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                    if (sql != null)
                    {
                        sql.Close();
                    }
                }
            }
            model.Add("Msg", title_1);
            model.Add("State", state);
            Response.Write(new Json(model));
        }
    }
}
