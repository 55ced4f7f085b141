/*
 * Wraps SQL Server access around the connection string stored under the "connectionString" entry
 * of the application configuration, read once per instance. Every execute method builds a
 * SqlCommand and passes it to PrepareCommand, which opens the connection and attaches the text,
 * type, optional transaction and parameters. Each execute method then runs the command and clears
 * its parameter collection before returning. Overloads without a transaction create their own
 * connection per call, while overloads taking a SqlTransaction run on trans.Connection and leave
 * it open for the caller. GetCount and GetPager compose SQL text and run it through ExecuteScalar
 * and ExecuteReader, the Get* converters interpret raw column values through ToString, and the
 * parameter factories all go through CreateSqlParameter with a fixed direction.
 */
using System;
using System.Configuration;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    /// <summary>
    /// Microsoft SQL Server的数据库访问封装类
    /// </summary>
    public class DBHelper
    {
        // 当前实例某一数据库的连接字符串
        private readonly string ConnectionString = ConfigurationManager.ConnectionStrings["connectionString"].ConnectionString;

        /// <summary>
        /// 分页模式
        /// </summary>
        /// <param name="pageSize">每页个数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="tblName">表格名</param>
        /// <param name="fldName">待排名的字段</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">True为升序排序，False为降序排序</param>
        /// <returns>SQL分页语句</returns>
        private string GetPagerSQL(int pageSize, int pageIndex, string tblName, string fldName, string condition, bool sort)
        {
            // The mode already carries a leading space and another space is added before it, so
            // sort = true produces "ORDER BY fld  ASC"; the doubled space is harmless to SQL
            // Server.
            string sortMode = sort ? " ASC" : " DESC";
            // A page index of 0 or below is treated as the first page. For later pages the bounds
            // are (pageIndex - 1) * pageSize + 1 and pageSize * pageIndex, so pageSize 10 and
            // pageIndex 3 select rows 21 to 30. For pageIndex 1 that formula gives 1 to pageSize
            // as well. Each returned row also carries the extra rowNum column.
            if (pageIndex <= 1)
                return "SELECT * FROM (SELECT *,ROW_NUMBER() OVER(ORDER BY "
                    + fldName
                    + " " + sortMode + ") AS rowNum FROM "
                    + tblName
                    + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition)
                    + ") AS myTable WHERE rowNum BETWEEN 1" + " AND " + pageSize.ToString();
            else
                return "SELECT * FROM (SELECT *,ROW_NUMBER() OVER(ORDER BY "
                    + fldName
                    + " " + sortMode + ") AS rowNum FROM "
                    + tblName
                    + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition)
                    + ") AS myTable WHERE rowNum BETWEEN " + ((pageIndex - 1) * pageSize + 1).ToString()
                    + " AND " + (pageSize * pageIndex).ToString();
        }

        // 准备执行一个命令
        private void PrepareCommand(SqlConnection conn, SqlCommand cmd,
            CommandType cmdType, string cmdText, SqlTransaction trans,
            params SqlParameter[] cmdparms)
        {
            // 打开数据连接
            if (conn.State != ConnectionState.Open)
                conn.Open();
            // 指定一个连接
            cmd.Connection = conn;
            // 设置SQL语句
            cmd.CommandText = cmdText;
            // 设置SQL语句的类型
            cmd.CommandType = cmdType;
            // 判断事务
            if (trans != null)
                cmd.Transaction = trans;
            // 判断参数集
            if (cmdparms != null)
            {
                // A null array, as GetCount and GetPager pass, skips this loop, so the command
                // runs without parameters.
                foreach (SqlParameter parm in cmdparms)
                {
                    // A SqlParameter can belong to only one parameter collection at a time, which
                    // is why every execute method clears the collection after running. Without
                    // that, the caller could not add the same parameter objects to another
                    // command.
                    cmd.Parameters.Add(parm);
                }
            }
        }

        // 创建一个SqlParameter
        private SqlParameter CreateSqlParameter(string paraName, DbType dbType, int size, object value, ParameterDirection direction)
        {
            // 创建一个SqlParameter
            SqlParameter parm = new SqlParameter();

            // 判断SqlParameter名称
            parm.ParameterName = paraName;

            // 判断SqlParameter大小
            if (size != 0)
                parm.Size = size;

            // 判断SqlParameter类型
            parm.DbType = dbType;

            // 判断是否有数值
            if (value != null)
                parm.Value = value;

            // 判断类型（输入 输出 返回）
            parm.Direction = direction;

            // The parameter is returned unattached. A size of 0 leaves Size at its default, and a
            // null value leaves Value unset; it joins a command only when PrepareCommand adds it.
            return parm;
        }

        #region 通用数据操作
        /// <summary>
        /// 执行一个SQL语句并返回查询结果集的副本
        /// </summary>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL语句执行后查询到的结果集的副本</returns>
        public DataSet ExecuteQuery(CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            // 创建一个数据库链接
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // 创建一个Command对象
                using (SqlCommand cmd = new SqlCommand())
                {
                    // 准备执行这个命令
                    this.PrepareCommand(conn, cmd, cmdType, cmdText, null, cmdParms);
                    // 创建一个数据适配器
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Results land under the table name "Table", so callers read
                        // ds.Tables["Table"] or Tables[0]; any further result sets are named
                        // Table1, Table2 and so on.
                        DataSet ds = new DataSet();
                        // 执行
                        da.Fill(ds, "Table");
                        // The caller's parameter objects are detached here. Values written to
                        // output parameters stay readable on those same objects.
                        cmd.Parameters.Clear();
                        // Leaving the using blocks disposes the adapter, command and connection,
                        // but the filled DataSet is disconnected and stays usable.
                        return ds;
                    }
                }
            }
        }

        /// <summary>
        /// 执行一个SQL语句并返回一个查询结果集的副本
        /// </summary>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="trans">一个事务</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL语句执行后查询到的结果集的副本</returns>
        public DataSet ExecuteQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            // 创建一个Command对象
            SqlCommand cmd = new SqlCommand();
            // 准备执行这个命令
            this.PrepareCommand(trans.Connection, cmd, cmdType, cmdText, trans, cmdParms);
            // 创建一个数据适配器
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            // The connection belongs to the transaction and is already open, so Fill leaves it
            // open afterwards.
            DataSet ds = new DataSet();
            // 执行
            da.Fill(ds, "Table");
            cmd.Parameters.Clear();
            // Only the adapter is disposed here; the transaction's connection stays open for later
            // steps, and commit, rollback and closing are up to the caller.
            da.Dispose();
            return ds;
        }

        /// <summary>
        /// 执行一个SQL语句并返回受影响的行数
        /// </summary>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL语句执行后受影响的行数</returns>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            // 创建一个Command对象
            SqlCommand cmd = new SqlCommand();
            // The connection is disposed when this block ends, and also when ExecuteNonQuery
            // throws.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // 准备执行这个命令
                this.PrepareCommand(conn, cmd, cmdType, cmdText, null, cmdParms);
                // 执行
                int temp = cmd.ExecuteNonQuery();
                // The count comes from ExecuteNonQuery, which reports -1 for statements that
                // change no rows, such as a plain SELECT.
                cmd.Parameters.Clear();
                return temp;
            }
        }

        /// <summary>
        /// 执行一个SQL语句并返回受影响的行数
        /// </summary>
        /// <param name="trans">一个事务</param>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL语句执行后受影响的行数</returns>
        public int ExecuteNonQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            // 创建一个Command对象
            SqlCommand cmd = new SqlCommand();
            // 准备执行这个命令
            this.PrepareCommand(trans.Connection, cmd, cmdType, cmdText, trans, cmdParms);
            // 执行
            int temp = cmd.ExecuteNonQuery();
            // As in the other overloads, clearing lets the caller reuse these parameters within
            // the same transaction.
            cmd.Parameters.Clear();
            return temp;
        }

        /// <summary>
        /// 执行一个SQL语句并返回一个SqlDataReader数据流
        /// </summary>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL执行后的结果流</returns>
        public SqlDataReader ExecuteReader(CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            SqlCommand cmd = new SqlCommand();
            // The connection is not in a using block because the returned reader must keep it open
            // after this method returns.
            SqlConnection conn = new SqlConnection(ConnectionString);

            try
            {
                PrepareCommand(conn, cmd, cmdType, cmdText, null, cmdParms);
                // With CloseConnection, closing or disposing the reader also closes the
                // connection, so the caller owns the reader and must close it.
                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch (Exception ex)
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is closed here before the exception is raised again.
                conn.Close();// 准备出错时关闭当前数据库链接
                throw ex;
            }
        }

        /// <summary>
        /// 执行一个SQL语句并返回一个SqlDataReader数据流
        /// </summary>
        /// <param name="trans">一个事务</param>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL执行后的结果流</returns>
        public SqlDataReader ExecuteReader(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            SqlCommand cmd = new SqlCommand();
            this.PrepareCommand(trans.Connection, cmd, cmdType, cmdText, trans, cmdParms);
            // Without CloseConnection, closing this reader leaves the transaction's connection
            // open. The reader must be closed before that connection runs another command, unless
            // its connection string enables multiple active result sets.
            SqlDataReader rdr = cmd.ExecuteReader();
            cmd.Parameters.Clear();
            return rdr;
        }

        /// <summary>
        /// 执行一个SQL语句并返回首行首列的数值
        /// </summary>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL执行后的首行首列的数值</returns>
        public object ExecuteScalar(CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            SqlCommand cmd = new SqlCommand();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                PrepareCommand(conn, cmd, cmdType, cmdText, null, cmdParms);
                // ExecuteScalar yields the first column of the first row, null when there are no
                // rows, and DBNull.Value when that cell is NULL.
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行一个SQL语句并返回首行首列的数值
        /// </summary>
        /// <param name="trans">一个事务</param>
        /// <param name="cmdType">SQL语句的类型</param>
        /// <param name="cmdText">待执行的SQL语句</param>
        /// <param name="cmdParms">SQL参数</param>
        /// <returns>SQL执行后的首行首列的数值</returns>
        public object ExecuteScalar(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            SqlCommand cmd = new SqlCommand();
            this.PrepareCommand(trans.Connection, cmd, cmdType, cmdText, trans, cmdParms);
            // The scalar is read within the caller's transaction, so it sees that transaction's
            // uncommitted changes.
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
        #endregion
        #region 帮助函数
        /// <summary>
        /// 获得当前表格的记录数
        /// </summary>
        /// <param name="tblName">表格名称</param>
        /// <param name="condition">指定的条件</param>
        /// <returns>当前表格的记录数</returns>
        public int GetCount(string tblName, string condition)
        {
            // Doubling each closing bracket keeps the name inside the [ ] delimiters, so "a]b"
            // becomes "[a]]b]". A dotted name such as "dbo.Orders" is taken as a single
            // identifier.
            if (tblName != null)
                tblName = tblName.Replace("]", "]]");
            StringBuilder sql = new StringBuilder("SELECT COUNT(*) FROM [" + tblName + "]");
            // The condition is inserted verbatim after WHERE, so it must be a complete T-SQL
            // predicate such as "Status = 1".
            if (!string.IsNullOrEmpty(condition))
                sql.Append(" WHERE " + condition);
            // Null is passed as the whole parameter array, which PrepareCommand skips.
            object obj = this.ExecuteScalar(CommandType.Text, sql.ToString(), null);
            // COUNT(*) without GROUP BY always returns exactly one row, so obj is never null here;
            // its text is parsed back to an int.
            return int.Parse(obj.ToString());
        }

        /// <summary>
        /// 获得指定页面的查询结果集（分页）
        /// </summary>
        /// <param name="pageSize">每页个数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="tblName">表格名</param>
        /// <param name="fldName">待排名的字段</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">True为升序排序，False为降序排序</param>
        /// <returns>结果集的只读数据流</returns>
        public SqlDataReader GetPager(int pageSize, int pageIndex, string tblName, string fldName, string condition, bool sort)
        {
            // Unlike GetCount, the table and field names go into the SQL unbracketed, and the
            // condition is used verbatim.
            string sql = this.GetPagerSQL(pageSize, pageIndex, tblName, fldName, condition, sort);
            // The reader comes from the non-transaction ExecuteReader, so closing it also closes
            // its connection.
            return this.ExecuteReader(CommandType.Text, sql, null);
        }
        #endregion
        #region 转换函数

        /// <summary>
        /// 转换成int型
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>int</returns>
        public int GetInt(object obj)
        {
            // DBNull.Value converts to an empty string, so a NULL column yields 0. Text like "12"
            // gives 12, while "12.5" makes Convert throw a FormatException.
            return string.IsNullOrEmpty(obj.ToString()) ? 0 : Convert.ToInt32(obj.ToString());
        }

        /// <summary>
        /// 转换成long型
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>long</returns>
        public long GetLong(object obj)
        {
            // Works the same way as GetInt with a 64-bit range, so a NULL column gives 0.
            return string.IsNullOrEmpty(obj.ToString()) ? 0 : Convert.ToInt64(obj.ToString());
        }

        /// <summary>
        /// 转换成string型
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>string</returns>
        public string GetString(object obj)
        {
            // A NULL column read as DBNull.Value comes back as an empty string.
            return obj.ToString();
        }

        /// <summary>
        /// 转换成char型
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>char</returns>
        public char GetChar(object obj)
        {
            // Convert.ToChar accepts a string of exactly one character, so "ab" throws, while an
            // empty value gives '\0'.
            return string.IsNullOrEmpty(obj.ToString()) ? '\0' : Convert.ToChar(obj.ToString());
        }

        /// <summary>
        /// 转换成DateTime型
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>DateTime</returns>
        public DateTime GetDateTime(object obj)
        {
            try
            {
                // Parsing follows the current culture's date formats, so the same text can parse
                // differently on another culture.
                return Convert.ToDateTime(obj.ToString());
            }
            catch
            {
                // Every failure lands here, including DBNull's empty string and a null obj,
                // because ToString is called inside the try.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 转换成bool
        /// </summary>
        /// <param name="obj">原数据</param>
        /// <returns>bool</returns>
        public bool GetBool(object obj)
        {
            // True.ToString() is "True", which lowers to "true", and a bit column of 1 prints as
            // "1". Anything else, including "0", "", "yes" and DBNull, gives false.
            return obj.ToString() == "1" || obj.ToString().ToLower() == "true";
        }
        #endregion
        #region SQL参数生成区域
        /// <summary>
        /// 创建一个输入SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <param name="size">SqlParameter大小</param>
        /// <param name="value">SqlParameter数值</param>
        /// <returns>返回一个输入SqlParameter</returns>
        public SqlParameter CreateInSqlParameter(string paraName, DbType dbType, int size, object value)
        {
            // The size is passed through unchanged, so a size of 0 here behaves like the overload
            // without a size.
            return this.CreateSqlParameter(paraName, dbType, size, value, ParameterDirection.Input);
        }

        /// <summary>
        /// 创建一个输入SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <param name="value">SqlParameter数值</param>
        /// <returns>返回一个输入SqlParameter</returns>
        public SqlParameter CreateInSqlParameter(string paraName, DbType dbType, object value)
        {
            // Size is passed as 0, so CreateSqlParameter leaves it unset.
            return this.CreateSqlParameter(paraName, dbType, 0, value, ParameterDirection.Input);
        }

        /// <summary>
        /// 创建一个输出SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <param name="size">SqlParameter大小</param>
        /// <returns>返回一个输出SqlParameter</returns>
        public SqlParameter CreateOutSqlParameter(string paraName, DbType dbType, int size)
        {
            // The value is null, so Value stays unset until the command fills it in. Give
            // variable-length types a size so the returned text fits.
            return this.CreateSqlParameter(paraName, dbType, size, null, ParameterDirection.Output);
        }

        /// <summary>
        /// 创建一个输出SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <returns>返回一个输出SqlParameter</returns>
        public SqlParameter CreateOutSqlParameter(string paraName, DbType dbType)
        {
            // Without a size, Size stays at its default, which suits fixed-length types such as
            // Int32.
            return this.CreateSqlParameter(paraName, dbType, 0, null, ParameterDirection.Output);
        }

        /// <summary>
        /// 创建一个返回SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <param name="size">SqlParameter大小</param>
        /// <returns>返回一个返回SqlParameter</returns>
        public SqlParameter CreateReturnSqlParameter(string paraName, DbType dbType, int size)
        {
            // The return parameter receives a stored procedure's RETURN value after execution,
            // which needs CommandType.StoredProcedure.
            return this.CreateSqlParameter(paraName, dbType, size, null, ParameterDirection.ReturnValue);
        }

        /// <summary>
        /// 创建一个返回SqlParameter
        /// </summary>
        /// <param name="paraName">SqlParameter名称</param>
        /// <param name="dbType">SqlParameter类型</param>
        /// <returns>返回一个返回SqlParameter</returns>
        public SqlParameter CreateReturnSqlParameter(string paraName, DbType dbType)
        {
            // Same as the sized overload, with Size left unset, which is enough because a RETURN
            // value is an integer.
            return this.CreateSqlParameter(paraName, dbType, 0, null, ParameterDirection.ReturnValue);
        }
        #endregion
    }
}
