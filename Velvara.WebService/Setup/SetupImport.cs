/*
 * Prepares the database for installation and reports the outcome as JSON with Msg and State. State
 * 0 means success, 1 means failure. With NewDB=Yes it creates the database; otherwise it connects
 * to the named database and runs Clear.sql. In both cases it then runs Setup.sql against that
 * database. Both scripts run batch by batch, each batch ending at a line that is exactly "GO". One
 * SqlCommand is reused across the connections.
 */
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
            string msg = string.Empty;
            string dbhost = Factory.Request("dbhost");
            string dbuser = Factory.Request("dbuser");
            string dbpass = Factory.Request("dbpass");
            string dbname = Factory.Request("dbname");
            string newdb = Factory.Request("NewDB");
            // The password may be empty; host, user and database name may not.
            if (string.IsNullOrEmpty(dbhost) || string.IsNullOrEmpty(dbuser) || string.IsNullOrEmpty(dbname))
            {
                msg = "数据库连接信息不完整, 请填写完整!";
                state = 1;
            }
            else
            {
                SqlConnection conn;
                SqlCommand cmd = new SqlCommand();
                //建立新数据库
                if (newdb == "Yes")
                {
                    // No InitialCatalog is given here, because the database does not exist yet.
                    conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass }.ConnectionString);
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        // A ']' in the name is doubled so the bracketed identifier stays whole:
                        // a]b becomes [a]]b].
                        cmd.CommandText = "CREATE DATABASE [" + dbname.Replace("]", "]]") + "]";
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception Ex)
                    {
                        conn.Dispose();
                        msg = "创建数据库出错: " + Ex.Message.ToString();
                        state = 1;
                        model.Add("Msg", msg);
                        model.Add("State", state);
                        Response.Write(new Json(model));
                        // Creation failure writes its own JSON and returns, so no script runs.
                        return;
                    }
                }
                else
                {
                    conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass, InitialCatalog = dbname }.ConnectionString);
                    StreamReader clearReader = null;
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        clearReader = new StreamReader(HttpContext.Current.Server.MapPath("~/Installer/Script/Clear.sql"), System.Text.Encoding.UTF8);
                        string clearSql = string.Empty;
                        string clearLine = string.Empty;
                        while (!clearReader.EndOfStream)
                        {
                            clearLine = clearReader.ReadLine();
                            // Lines are collected until a line equal to "GO", then sent as one
                            // batch. A batch runs only when a GO line follows it, so text after
                            // the last GO is not run, and a GO written in any other case or with
                            // spaces is sent as SQL.
                            if (clearLine != "GO")
                            {
                                clearSql = clearSql + clearLine + "\n";
                            }
                            else
                            {
                                cmd.CommandText = clearSql;
                                cmd.ExecuteNonQuery();
                                clearSql = string.Empty;
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        msg = "清空数据库出错: " + Ex.Message.ToString();
                        state = 1;
                        model.Add("Msg", msg);
                        model.Add("State", state);
                        Response.Write(new Json(model));
                        // The early return still passes through finally, which closes the
                        // connection and the reader.
                        return;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                        if (clearReader != null)
                        {
                            clearReader.Close();
                            clearReader.Dispose();
                        }
                    }
                }

                //导入数据库脚本
                conn = new SqlConnection(new SqlConnectionStringBuilder { DataSource = dbhost, UserID = dbuser, Password = dbpass, InitialCatalog = dbname }.ConnectionString);
                StreamReader setupReader = null;
                try
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    setupReader = new StreamReader(HttpContext.Current.Server.MapPath("~/Installer/Script/Setup.sql"), System.Text.Encoding.UTF8);
                    string sqlStr = string.Empty;
                    string sqlLine = string.Empty;
                    while (!setupReader.EndOfStream)
                    {
                        sqlLine = setupReader.ReadLine();
                        if (sqlLine != "GO")
                        {
                            sqlStr = sqlStr + sqlLine + "\n";
                        }
                        else
                        {
                            cmd.CommandText = sqlStr;
                            cmd.ExecuteNonQuery();
                            sqlStr = string.Empty;
                        }
                    }
                    setupReader.Close();
                    setupReader.Dispose();
                }
                catch (Exception Ex)
                {
                    // An import error only sets msg and state; the shared JSON write below reports
                    // it, and batches already run stay applied.
                    msg = "导入数据库错误: " + Ex.Message.ToString();
                    state = 1;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                    if (setupReader != null)
                    {
                        setupReader.Close();
                    }
                }
            }
            // Reached on success, on missing fields and on import failure, so each of these cases
            // writes exactly one JSON reply.
            model.Add("Msg", msg);
            model.Add("State", state);
            Response.Write(new Json(model));
        }
    }
}
