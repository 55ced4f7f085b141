/*
 * Maps rows of the Velvara_Admin table to Model.Admin objects and writes them back with
 * parameterized insert, update and delete statements. Each query goes through the instance's own
 * DBHelper. The public readers wrap the SqlDataReader in a using block and hand it to the private
 * GetList or GetModel, which read the rows before the reader is disposed. Single-row lookups
 * return a freshly constructed model rather than null when nothing matches, and the three write
 * methods report success as one or more affected rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    //Admin data service class
    public class Admin
    {
        /// <summary>
        /// Builds parameters, runs statements and converts column values; each data class here
        /// holds a separate instance.
        /// </summary>
        private readonly DBHelper db = new DBHelper();

        public Admin() { }

        #region base method

        //GetModel
        private Model.Admin GetModel(SqlDataReader dr)
        {
            // Reads the reader's current row by column name, so the column order returned by
            // SELECT * does not matter; the caller must already have advanced the reader with
            // Read.
            Model.Admin model = new Model.Admin();
            model.AdminID = db.GetInt(dr["AdminID"]);
            model.Email = db.GetString(dr["Email"]);
            model.LoginName = db.GetString(dr["LoginName"]);
            model.LoginPass = db.GetString(dr["LoginPass"]);
            model.UserName = db.GetString(dr["UserName"]);
            return model;
        }
        //GetList
        private List<Model.Admin> GetList(SqlDataReader dr)
        {
            List<Model.Admin> comList = new List<Model.Admin>();
            // Read advances before each row is mapped; an empty result yields an empty list, not
            // null.
            while (dr.Read())
            {
                comList.Add(GetModel(dr));
            }
            return comList;
        }

        #endregion

        #region methods

        //Add
        public bool Add(Model.Admin model)
        {
            StringBuilder sb = new StringBuilder();
            // AdminID comes from the caller and is inserted explicitly instead of being left for
            // the database to assign.
            sb.Append("INSERT INTO [Velvara_Admin]([AdminID], [LoginName], [LoginPass], [UserName], [Email])");
            sb.Append(" VALUES (@AdminID, @LoginName, @LoginPass, @UserName, @Email)");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@AdminID",DbType.Int32,model.AdminID),
                db.CreateInSqlParameter("@LoginName",DbType.String,model.LoginName),
                db.CreateInSqlParameter("@LoginPass",DbType.String,model.LoginPass),
                db.CreateInSqlParameter("@UserName",DbType.String,model.UserName),
                db.CreateInSqlParameter("@Email",DbType.String,model.Email)
			};
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Update
        public bool Update(Model.Admin model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE [Velvara_Admin] SET [LoginName]=@LoginName, [LoginPass]=@LoginPass, ");
            sb.Append("[UserName]=@UserName, [Email]=@Email WHERE [AdminID]=@AdminID");
            // SqlClient binds parameters by name, so @AdminID coming last in the array still fills
            // the WHERE clause.
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@LoginName",DbType.String,model.LoginName),
                db.CreateInSqlParameter("@LoginPass",DbType.String,model.LoginPass),
                db.CreateInSqlParameter("@UserName",DbType.String,model.UserName),
                db.CreateInSqlParameter("@Email",DbType.String,model.Email),
                db.CreateInSqlParameter("@AdminID",DbType.Int32,model.AdminID)
            };
            // Returns false when no row has the given AdminID, since nothing is updated.
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Delete
        public bool Delete(int AdminID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DELETE FROM [Velvara_Admin] WHERE [AdminID]=@AdminID");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@AdminID",DbType.Int32,AdminID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //GetModel
        public Model.Admin GetModel(int AdminID)
        {
            StringBuilder sb = new StringBuilder();
            Model.Admin model = new Model.Admin();
            sb.Append("SELECT * FROM [Velvara_Admin] WHERE [AdminID]=@AdminID");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@AdminID",DbType.Int32,AdminID)
            };
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sb.ToString(), para))
            {
                // Every returned row overwrites model, so the last row wins; with no rows the
                // empty model built above is returned, and the caller must tell it apart from a
                // real record by its fields.
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        //GetModel
        public Model.Admin GetModel(string LoginName, string LoginPass)
        {
            StringBuilder sb = new StringBuilder();
            Model.Admin model = new Model.Admin();
            sb.Append("SELECT * FROM [Velvara_Admin] WHERE [LoginName]=@LoginName AND [LoginPass]=@LoginPass");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@LoginName",DbType.String,LoginName),
                db.CreateInSqlParameter("@LoginPass",DbType.String,LoginPass)
            };
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sb.ToString(), para))
            {
                // Both values must equal the stored columns as passed; when no row matches, the
                // freshly constructed model comes back instead of null.
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        //GetList
        public List<Model.Admin> GetList()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * FROM [Velvara_Admin]");
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sb.ToString(), null))
            {
                return GetList(dr);
            }
        }

        //GetList（frmPager）
        public List<Model.Admin> GetList(int pageSize, int pageIndex, string fldSort, string condition, bool sort)
        {
            // Paging, ordering and filtering are left to DBHelper.GetPager on this table; the list
            // is fully built before the reader is disposed.
            using (SqlDataReader dr = db.GetPager(pageSize, pageIndex, "[Velvara_Admin]", fldSort, condition, sort))
            {
                return GetList(dr);
            }            
        }

        #endregion
    }
}
