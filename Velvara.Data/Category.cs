/*
 * Maps rows of Velvara_Category to Model.Category objects and runs insert, update, delete, lookup
 * and count statements through its own DBHelper. Inserts leave CategoryID to the database, while
 * updates and deletes select the row by it. The lookups read rows through the private GetModel
 * inside using blocks, and the single-row lookup returns an empty model rather than null when the
 * id is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    //Category data service class
    public class Category
    {
        private readonly DBHelper db = new DBHelper();

        public Category() { }

        #region base method

        //GetModel
        private Model.Category GetModel(SqlDataReader dr)
        {
            // Reads by column name from the row the reader is currently positioned on.
            Model.Category model = new Model.Category();
            model.CategoryID = db.GetInt(dr["CategoryID"]);
            model.CategoryName = db.GetString(dr["CategoryName"]);
            model.SaveName = db.GetString(dr["SaveName"]);
            model.SeoDes = db.GetString(dr["SeoDes"]);
            model.SeoKey = db.GetString(dr["SeoKey"]);
            return model;
        }
        //GetList
        private List<Model.Category> GetList(SqlDataReader dr)
        {
            List<Model.Category> comList = new List<Model.Category>();
            while (dr.Read())
            {
                comList.Add(GetModel(dr));
            }
            return comList;
        }

        #endregion

        #region methods

        //Add
        public bool Add(Model.Category model)
        {
            StringBuilder sb = new StringBuilder();
            // CategoryID is not listed, so the database supplies it; the new id is not read back
            // into the model.
            sb.Append("INSERT INTO [Velvara_Category] (");
            sb.Append("[CategoryName], [SaveName], [SeoKey], [SeoDes]");
            sb.Append(") VALUES (");
            sb.Append("@CategoryName, @SaveName, @SeoKey, @SeoDes)");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@CategoryName",DbType.String,model.CategoryName),
                db.CreateInSqlParameter("@SaveName",DbType.String,model.SaveName),
                db.CreateInSqlParameter("@SeoKey",DbType.String,model.SeoKey),
                db.CreateInSqlParameter("@SeoDes",DbType.String,model.SeoDes)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Update
        public bool Update(Model.Category model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE [Velvara_Category] SET");
            sb.Append("[Categoryname]=@Categoryname, [SaveName]=@SaveName, [SeoKey]=@SeoKey, [SeoDes]=@SeoDes");
            sb.Append(" WHERE [CategoryID]=@CategoryID");
            // Parameters bind by name, so @CategoryID listed last still feeds the WHERE clause.
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@CategoryName",DbType.String,model.CategoryName),
                db.CreateInSqlParameter("@SaveName",DbType.String,model.SaveName),
                db.CreateInSqlParameter("@SeoKey",DbType.String,model.SeoKey),
                db.CreateInSqlParameter("@SeoDes",DbType.String,model.SeoDes),
                db.CreateInSqlParameter("@CategoryID",DbType.Int32,model.CategoryID)
            };
            // False when no row carries model.CategoryID.
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Delete
        public bool Delete(int CategoryID)
        {
            string sql = "DELETE FROM [Velvara_Category] WHERE [CategoryID]=@CategoryID";
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@CategoryID",DbType.Int32,CategoryID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sql, para) > 0;
        }

        //GetModel
        public Model.Category GetModel(int CategoryID)
        {
            // The integer id is formatted into the SQL text instead of being passed as a
            // parameter; for example, 7 becomes WHERE [CategoryID]=7.
            string sql = "SELECT * FROM [Velvara_Category] WHERE [CategoryID]=" + CategoryID.ToString();
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Category model = new Model.Category();
                // The last matching row wins; with no rows the empty model created above is
                // returned.
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        //GetList
        public List<Model.Category> GetList()
        {
            string sql = "SELECT * FROM [Velvara_Category]";
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                // The private GetList materializes all rows before the reader is disposed.
                return GetList(dr);
            } 
        }

        //GetCount
        public int GetCount()
        {
            string sql = "SELECT COUNT(*) FROM [Velvara_Category]";
            // COUNT(*) comes back as a single scalar that db.GetInt converts to int; an empty
            // table gives 0.
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }

        #endregion
    }
}
