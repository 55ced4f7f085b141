/*
 * Stores and loads rows of the Velvara_Note table as Model.Note objects through a per-instance
 * DBHelper. Every read path maps rows with the private GetModel(SqlDataReader), so each query must
 * return the eight columns it reads. Add, Update, Delete and the single-row lookup pass their
 * values as named parameters. The paged list delegates to DBHelper.GetPager with a key column
 * chosen by the caller. Unlike Comic.Add, Add reports only success, not the new NoteID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Velvara.Model;

namespace Velvara.Data
{
    /// <summary>
    /// 小编的话
    /// </summary>
    public class Note
    {
        /// <summary>
        /// Each Note instance has its own DBHelper.
        /// </summary>
        private readonly DBHelper db = new DBHelper();

        #region 构造函数
        public Note() { }
        #endregion

        #region 私有方法
        /// <summary>
        /// 从SqlDataReader中读取出模型
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private Model.Note GetModel(SqlDataReader dr)
        {
            // Maps the current row after a successful Read. NoteID is read as an int, matching the
            // Int32 parameters used for it below.
            Model.Note model = new Model.Note();
            model.AdminID = db.GetInt(dr["AdminID"]);
            model.Content = db.GetString(dr["Content"]);
            model.IsTop = db.GetBool(dr["IsTop"]);
            model.NoteID = db.GetInt(dr["NoteID"]);
            model.PostIP = db.GetString(dr["PostIP"]);
            model.PostTime = db.GetDateTime(dr["PostTime"]);
            model.Title = db.GetString(dr["Title"]);
            model.Url = db.GetString(dr["Url"]);
            return model;
        }
        /// <summary>
        /// 从SqlDataReader中读取出模型列表
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private List<Model.Note> GetList(SqlDataReader dr)
        {
            // Returns an empty list, never null, when the reader has no rows. Closing the reader
            // is left to the caller's using block.
            List<Model.Note> list = new List<Model.Note>();
            while (dr.Read())
            {
                list.Add(GetModel(dr));
            }
            return list;
        }

        #endregion

        #region 数据基础操作
        /// <summary>
        /// 添加小编的话
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Add(Model.Note model)
        {
            // NoteID is not inserted, so the database supplies it. The method returns true when
            // the insert affected a row and gives the caller no way to learn the new id.
            StringBuilder content = new StringBuilder();
            content.Append("INSERT INTO [Velvara_Note] (");
            content.Append("[AdminID], [Title], [Content], [Url], [IsTop], [PostTime], [PostIP]");
            content.Append(") VALUES (");
            content.Append("@AdminID, @Title, @Content, @Url, @IsTop, @PostTime, @PostIP)");
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@AdminID",DbType.Int32,model.AdminID),             
										      db.CreateInSqlParameter("@Title",DbType.String,model.Title),             
										      db.CreateInSqlParameter("@Content",DbType.String,model.Content),             
										      db.CreateInSqlParameter("@Url",DbType.String,model.Url),             
										      db.CreateInSqlParameter("@IsTop",DbType.Boolean,model.IsTop),             
										      db.CreateInSqlParameter("@PostTime",DbType.DateTime,model.PostTime),             
										      db.CreateInSqlParameter("@PostIP",DbType.String,model.PostIP)            
										  };
            return db.ExecuteNonQuery(CommandType.Text, content.ToString(), sqlParameter) > 0;
        }
        /// <summary>
        /// 更新小编的话
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(Model.Note model)
        {
            // Every column is overwritten from the model for the matching NoteID, including
            // PostTime and PostIP, so an edit must carry the original values over if they are to
            // be kept.
            StringBuilder content = new StringBuilder();
            content.Append("UPDATE [Velvara_Note] SET ");
            content.Append("[AdminID]=@AdminID, [Title]=@Title, [Content]=@Content, [Url]=@Url, ");
            content.Append("[IsTop]=@IsTop, [PostTime]=@PostTime, [PostIP]=@PostIP ");
            content.Append("WHERE [NoteID]=@NoteID");
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@AdminID",DbType.Int32,model.AdminID),             
										      db.CreateInSqlParameter("@Title",DbType.String,model.Title),             
										      db.CreateInSqlParameter("@Content",DbType.String,model.Content),             
										      db.CreateInSqlParameter("@Url",DbType.String,model.Url),             
										      db.CreateInSqlParameter("@IsTop",DbType.Boolean,model.IsTop),             
										      db.CreateInSqlParameter("@PostTime",DbType.DateTime,model.PostTime),             
										      db.CreateInSqlParameter("@PostIP",DbType.String,model.PostIP),            
										      db.CreateInSqlParameter("@NoteID",DbType.Int32,model.NoteID)
										  };
            // False when no row has the model's NoteID.
            return db.ExecuteNonQuery(CommandType.Text, content.ToString(), sqlParameter) > 0;
        }
        /// <summary>
        /// 删除小编的话
        /// </summary>
        /// <param name="NoteID"></param>
        /// <returns></returns>
        public bool Delete(int NoteID)
        {
            // Deletes by a parameterized NoteID and returns true only when a row was removed.
            string sql = "DELETE FROM [Velvara_Note] WHERE [NoteID]=@NoteID";
            SqlParameter[] sqlParameter = { db.CreateInSqlParameter("@NoteID", DbType.Int32, NoteID) };
            return db.ExecuteNonQuery(CommandType.Text, sql, sqlParameter) > 0;
        }
        /// <summary>
        /// 获取小编的话的模型
        /// </summary>
        /// <param name="NoteID"></param>
        /// <returns></returns>
        public Model.Note GetModel(int NoteID)
        {
            string sql = "SELECT * FROM [Velvara_Note] WHERE [NoteID]=@NoteID";
            SqlParameter[] sqlParameter = { db.CreateInSqlParameter("@NoteID", DbType.Int32, NoteID) };
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, sqlParameter))
            {
                // A missing NoteID returns a blank model rather than null. With more than one
                // match, the last row read would be kept.
                Model.Note model = new Model.Note();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }
        /// <summary>
        /// 获取小编的话分页数据集
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="condition"></param>
        /// <param name="fldName"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public List<Model.Note> GetList(int pageSize, int pageIndex, string condition, string fldName, bool sort)
        {
            // fldName goes straight to GetPager as its key column, so the caller chooses it, for
            // example [NoteID]. condition is passed unchanged.
            using (SqlDataReader dr = db.GetPager(pageSize, pageIndex, "[Velvara_Note]", fldName, condition, sort))
            {
                return GetList(dr);
            }
        }

        /// <summary>
        /// 获取总数
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            // Counts every note with no filter.
            string sql = "SELECT COUNT(*) FROM [Velvara_Note]";
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }
        #endregion

    }
}
