/*
 * Stores chapter rows of Velvara_Chapter, each tied to a volume by VolumeID and placed within it
 * by OrderID, and maps them to Model.Chapter. The listing methods filter by volume and sort on
 * OrderID, either all at once or one page at a time through DBHelper.GetPager. Order builds on the
 * same pieces: it loads a chapter with GetModel and writes every column back through Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    //Chapter data service class
    public class Chapter
    {
        private readonly DBHelper db = new DBHelper();

        public Chapter() { }

        #region base method

        //GetModel
        private Model.Chapter GetModel(SqlDataReader dr)
        {
            Model.Chapter model = new Model.Chapter();
            // ChapterID and VolumeID are read as 64-bit values while OrderID stays 32-bit; the
            // parameters below use matching DbTypes.
            model.ChapterID = db.GetLong(dr["ChapterID"]);
            model.ImgPath = db.GetString(dr["ImgPath"]);
            model.OrderID = db.GetInt(dr["OrderID"]);
            model.VolumeID = db.GetLong(dr["VolumeID"]);
            return model;
        }
        //GetList
        private List<Model.Chapter> GetList(SqlDataReader dr)
        {
            List<Model.Chapter> comList = new List<Model.Chapter>();
            while (dr.Read())
            {
                comList.Add(GetModel(dr));
            }
            return comList;
        }

        #endregion

        #region methods

        //Add
        public bool Add(Model.Chapter model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO [Velvara_Chapter] (");
            sb.Append("[VolumeID], [ImgPath], [OrderID]");
            sb.Append(") VALUES (");
            sb.Append("@VolumeID, @ImgPath, @OrderID)");
            // ChapterID is omitted, so the database assigns it.
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@VolumeID",DbType.Int64,model.VolumeID),
                db.CreateInSqlParameter("@ImgPath",DbType.String,model.ImgPath),
                db.CreateInSqlParameter("@OrderID",DbType.Int32,model.OrderID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Update
        public bool Update(Model.Chapter model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE [Velvara_Chapter] SET");
            sb.Append("[VolumeID]=@VolumeID, [ImgPath]=@ImgPath, [OrderID]=@OrderID");
            sb.Append(" WHERE [ChapterID]=@ChapterID");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@VolumeID",DbType.Int64,model.VolumeID),
                db.CreateInSqlParameter("@ImgPath",DbType.String,model.ImgPath),
                db.CreateInSqlParameter("@OrderID",DbType.Int32,model.OrderID),
                db.CreateInSqlParameter("@ChapterID",DbType.Int64,model.ChapterID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Delete
        public bool Delete(long ChapterID)
        {
            string sql = "DELETE FROM [Velvara_Chapter] WHERE [ChapterID]=@ChapterID";
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@ChapterID",DbType.Int64,ChapterID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sql, para) > 0;
        }

        //GetModel
        public Model.Chapter GetModel(long ChapterID)
        {
            // The long id is formatted into the text, so 12 gives WHERE [ChapterID]=12; if no row
            // is found, the empty model below is returned.
            string sql = string.Format("SELECT * FROM [Velvara_Chapter] WHERE [ChapterID]={0}", ChapterID);
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Chapter model = new Model.Chapter();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        //GetList
        public List<Model.Chapter> GetList(long VolumeID)
        {
            // Ascending OrderID gives the order of chapters within one volume; for example,
            // VolumeID 3 gives WHERE [VolumeID]=3 ORDER BY [OrderID] ASC.
            string sql = string.Format("SELECT * FROM [Velvara_Chapter] WHERE [VolumeID]={0} ORDER BY [OrderID] ASC", VolumeID);
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                return GetList(dr);
            }
        }

        //GetList frmPager
        public List<Model.Chapter> GetList(int pageSize, int pageIndex, long volumeID, bool sort)
        {
            // The filter reaches GetPager as raw text: volumeID 42 becomes [VolumeID]=42, with
            // [OrderID] as the sort column and sort choosing the direction.
            string condition = "[VolumeID]=" + volumeID.ToString();
            using (SqlDataReader dr = db.GetPager(pageSize, pageIndex, "[Velvara_Chapter]", "[OrderID]", condition, sort))
            {
                return GetList(dr);
            }
        }

        //Order
        public bool Order(long ChapterID, int OrderID)
        {
            // Read-modify-write over two separate commands: every column of the loaded row is
            // written back, so a change another caller makes between them is overwritten. For a
            // missing chapter, Update runs with the empty model's ChapterID and normally affects
            // no row, returning false.
            Model.Chapter model = GetModel(ChapterID);
            model.OrderID = OrderID;
            return Update(model);
        }
 
        //GetCount
        public int GetCount(long VolumeID)
        {
            // The volume id is concatenated into the query; a volume with no chapters counts 0.
            string sql = "SELECT COUNT(*) FROM [Velvara_Chapter] WHERE [VolumeID]=" + VolumeID;
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }

        #endregion
    }
}
