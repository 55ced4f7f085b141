/*
 * Manages the Velvara_Volume rows that belong to comics; each is linked by ComicID and carries an
 * OrderID for display order. Every read goes through the private GetModel(SqlDataReader), so any
 * query must return ComicID, OrderID, VolumeID and VolumeName. Listing a comic's volumes with
 * GetList(long) sorts on OrderID. The last, previous and next lookups compare VolumeID instead, so
 * they are unaffected by the OrderID set through SetOrder. Single-row lookups return a blank
 * model, never null, when nothing matches.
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
    /// 卷管理
    /// </summary>
    public class Volume
    {
        /// <summary>
        /// Each Volume instance has its own DBHelper.
        /// </summary>
        private readonly DBHelper db = new DBHelper();

        #region 构造函数
        public Volume() { }
        #endregion

        #region 私有方法
        /// <summary>
        /// 从SqlDataReader中读取出模型
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private Model.Volume GetModel(SqlDataReader dr)
        {
            // Maps the current row, so the caller must have advanced the reader with a successful
            // Read.
            Model.Volume model = new Model.Volume();
            model.ComicID = db.GetLong(dr["ComicID"]);
            model.OrderID = db.GetInt(dr["OrderID"]);
            model.VolumeID = db.GetLong(dr["VolumeID"]);
            model.VolumeName = db.GetString(dr["VolumeName"]);
            return model;
        }
        /// <summary>
        /// 从SqlDataReader中读取出模型列表
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private List<Model.Volume> GetList(SqlDataReader dr)
        {
            // Returns an empty list when there are no rows. The reader stays open until the
            // caller's using block disposes it.
            List<Model.Volume> list = new List<Model.Volume>();
            while (dr.Read())
            {
                list.Add(GetModel(dr));
            }
            return list;
        }

        #endregion

        #region 数据基础操作
        /// <summary>
        /// 添加卷管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Add(Model.Volume model)
        {
            // VolumeID is left to the database. The new id is not returned, only whether a row was
            // inserted.
            StringBuilder content = new StringBuilder();
            content.Append("INSERT INTO [Velvara_Volume] (");
            content.Append("[ComicID], [VolumeName], [OrderID]");
            content.Append(") VALUES (");
            content.Append("@ComicID, @VolumeName, @OrderID)");
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@ComicID",DbType.Int64,model.ComicID),             
										      db.CreateInSqlParameter("@VolumeName",DbType.String,model.VolumeName),             
										      db.CreateInSqlParameter("@OrderID",DbType.Int32,model.OrderID)
										  };
            return db.ExecuteNonQuery(CommandType.Text, content.ToString(), sqlParameter) > 0;
        }
        /// <summary>
        /// 更新卷管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(Model.Volume model)
        {
            // Update also rewrites ComicID, so passing a model with a different ComicID moves the
            // volume to that comic.
            StringBuilder content = new StringBuilder();
            content.Append("UPDATE [Velvara_Volume] SET ");
            content.Append("[ComicID]=@ComicID, [VolumeName]=@VolumeName, ");
            content.Append("[OrderID]=@OrderID ");
            content.Append("WHERE [VolumeID]=@VolumeID");
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@ComicID",DbType.Int64,model.ComicID),             
										      db.CreateInSqlParameter("@VolumeName",DbType.String,model.VolumeName),             
										      db.CreateInSqlParameter("@OrderID",DbType.Int32,model.OrderID),            
										      db.CreateInSqlParameter("@VolumeID",DbType.Int64,model.VolumeID)
										  };
            // False when no row has the model's VolumeID.
            return db.ExecuteNonQuery(CommandType.Text, content.ToString(), sqlParameter) > 0;
        }
        /// <summary>
        /// 删除卷管理
        /// </summary>
        /// <param name="VolumeID"></param>
        /// <returns></returns>
        public bool Delete(long VolumeID)
        {
            // Deletes one volume by its key and returns true only when a row was removed.
            string sql = "DELETE FROM [Velvara_Volume] WHERE [VolumeID]=@VolumeID";
            SqlParameter[] sqlParameter = { db.CreateInSqlParameter("@VolumeID", DbType.Int64, VolumeID) };
            return db.ExecuteNonQuery(CommandType.Text, sql, sqlParameter) > 0;
        }
        /// <summary>
        /// 获取卷管理的模型
        /// </summary>
        /// <param name="VolumeID"></param>
        /// <returns></returns>
        public Model.Volume GetModel(long VolumeID)
        {
            string sql = "SELECT * FROM [Velvara_Volume] WHERE [VolumeID]=@VolumeID";
            SqlParameter[] sqlParameter = { db.CreateInSqlParameter("@VolumeID", DbType.Int64, VolumeID) };
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, sqlParameter))
            {
                // No match returns a blank model instead of null, so callers such as SetOrder
                // still receive an object.
                Model.Volume model = new Model.Volume();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }
        /// <summary>
        /// 获取卷管理分页数据集
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="currPage"></param>
        /// <param name="condition"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public List<Model.Volume> GetList(int pageSize, int currPage, string condition, bool sort)
        {
            // Passing 0 as ComicID means no comic filter is added.
            return GetList(pageSize, currPage, 0, condition, sort);
        }

        public List<Model.Volume> GetList(int pageSize, int currPage, long ComicID, string condition, bool sort)
        {
            // Adds the comic filter to the caller's condition. For example, ComicID 7 with
            // condition "[OrderID]>2" gives "[OrderID]>2 AND [ComicID]=7", and ComicID 7 with an
            // empty condition gives "[ComicID]=7". ComicID 0 leaves condition untouched, even when
            // it is null.
            string _condition = condition;
            if (ComicID != 0 && !string.IsNullOrEmpty(condition))
            {
                _condition += " AND [ComicID]=" + ComicID.ToString();
            }
            else if (ComicID != 0 && string.IsNullOrEmpty(condition))
            {
                _condition = "[ComicID]=" + ComicID.ToString();
            }
            // [OrderID] is handed to GetPager as the key column for this table.
            using (SqlDataReader dr = db.GetPager(pageSize, currPage, "[Velvara_Volume]", "[OrderID]", _condition, sort))
            {
                return GetList(dr);
            }
        }
        /// <summary>
        /// 获取某部漫画下的卷列表
        /// </summary>
        /// <param name="ComicID"></param>
        /// <returns></returns>
        public List<Model.Volume> GetList(long ComicID)
        {
            // Returns every volume of one comic in ascending OrderID, without paging. An unknown
            // ComicID gives an empty list.
            string sql = "SELECT * FROM [Velvara_Volume] WHERE [ComicID]=@ComicID ORDER BY [OrderID] ASC";
            SqlParameter[] sqlParameter = { db.CreateInSqlParameter("@ComicID", DbType.Int64, ComicID) };
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, sqlParameter))
            {
                return GetList(dr);
            }
        }
        #endregion

        #region 扩展方法
        /// <summary>
        /// 设置排序
        /// </summary>
        /// <param name="VolumeID"></param>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public bool SetOrder(long VolumeID, int OrderID)
        {
            // Loads the whole row, changes OrderID and writes all columns back. For a missing
            // VolumeID, the blank model goes to Update, whose outcome depends on that blank
            // model's VolumeID.
            Velvara.Model.Volume model = GetModel(VolumeID);
            model.OrderID = OrderID;
            return Update(model);
        }

        /// <summary>
        /// 获取某漫画最后一卷
        /// </summary>
        /// <param name="ComicID"></param>
        /// <returns></returns>
        public Model.Volume GetLastVolume(long ComicID)
        {
            // "Last" here means the highest VolumeID for the comic, not the highest OrderID. A
            // comic with no volumes yields a blank model.
            string sql = "SELECT TOP 1 * FROM [Velvara_Volume] WHERE [ComicID]=" + ComicID.ToString() + " ORDER BY [VolumeID] DESC";
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Volume model = new Model.Volume();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }
        /// <summary>
        /// 获取同一漫画的前一卷
        /// </summary>
        /// <param name="VolumeID"></param>
        /// <returns></returns>
        public Model.Volume GetPreVolume(long VolumeID)
        {
            // The subquery finds the comic of the given volume, and the outer query takes the
            // nearest smaller VolumeID in that comic. For example, a comic holding volumes 10, 14
            // and 20 gives 10 for 14 and a blank model for 10. An unknown VolumeID makes the
            // subquery NULL, so no row matches.
            string sql = "SELECT TOP 1 * FROM [Velvara_Volume] WHERE [VolumeID]<" + VolumeID + " AND [ComicID]=(SELECT [ComicID] FROM [Velvara_Volume] WHERE [VolumeID]=" + VolumeID + ") ORDER BY [VolumeID] DESC";
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Volume model = new Model.Volume();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }
        /// <summary>
        /// 获取同一漫画的后一卷
        /// </summary>
        /// <param name="VolumeID"></param>
        /// <returns></returns>
        public Model.Volume GetNextVolume(long VolumeID)
        {
            // Mirrors GetPreVolume by taking the nearest larger VolumeID in the same comic.
            // Volumes 10, 14 and 20 give 20 for 14 and a blank model for 20.
            string sql = "SELECT TOP 1 * FROM [Velvara_Volume] WHERE [VolumeID]>" + VolumeID + " AND [ComicID]=(SELECT [ComicID] FROM [Velvara_Volume] WHERE [VolumeID]=" + VolumeID + ") ORDER BY [VolumeID] ASC";
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Volume model = new Model.Volume();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        /// <summary>
        /// 获取总数
        /// </summary>
        /// <returns></returns>
        public int GetCount(long ComicID)
        {
            // Counts only the given comic's volumes; the query counts 0 for an unknown ComicID.
            string sql = "SELECT COUNT(*) FROM [Velvara_Volume] WHERE [ComicID]=" + ComicID.ToString();
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }
        #endregion

    }
}
