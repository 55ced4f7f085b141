/*
 * Maps Velvara_Link rows to Model.Link objects and writes them back; the IsCheck flag travels as a
 * Boolean parameter and is read back through db.GetBool. SetCheck changes only that flag by
 * chaining GetModel and Update, so it depends on both handling the same column set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    //Link data service class
    public class Link
    {
        private readonly DBHelper db = new DBHelper();

        public Link() { }

        #region base method

        //GetModel
        private Model.Link GetModel(SqlDataReader dr)
        {
            Model.Link model = new Model.Link();
            // Columns are read by name from the current row; IsCheck goes through the helper's
            // boolean conversion.
            model.IsCheck = db.GetBool(dr["IsCheck"]);
            model.LinkID = db.GetInt(dr["LinkID"]);
            model.LinkName = db.GetString(dr["LinkName"]);
            model.LinkUrl = db.GetString(dr["LinkUrl"]);
            return model;
        }
        //GetList
        private List<Model.Link> GetList(SqlDataReader dr)
        {
            List<Model.Link> comList = new List<Model.Link>();
            while (dr.Read())
            {
                comList.Add(GetModel(dr));
            }
            return comList;
        }

        #endregion

        #region methods

        //Add
        public bool Add(Model.Link model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO [Velvara_Link] (");
            // LinkID is left to the database.
            sb.Append("[LinkName], [LinkUrl], [IsCheck]");
            sb.Append(") VALUES (");
            sb.Append("@LinkName, @LinkUrl, @IsCheck)");
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@LinkName",DbType.String,model.LinkName),
                db.CreateInSqlParameter("@LinkUrl",DbType.String,model.LinkUrl),
                db.CreateInSqlParameter("@IsCheck",DbType.Boolean,model.IsCheck)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Update
        public bool Update(Model.Link model)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE [Velvara_Link] SET ");
            sb.Append("[LinkName]=@LinkName, [LinkUrl]=@LinkUrl, [IsCheck]=@IsCheck ");
            sb.Append("WHERE [LinkID]=@LinkID");
            // Named binding lets @LinkID sit last while filling the WHERE clause; false is
            // returned when no row has that id.
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@LinkName",DbType.String,model.LinkName),
                db.CreateInSqlParameter("@LinkUrl",DbType.String,model.LinkUrl),
                db.CreateInSqlParameter("@IsCheck",DbType.Boolean,model.IsCheck),
                db.CreateInSqlParameter("@LinkID",DbType.Int32,model.LinkID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sb.ToString(), para) > 0;
        }

        //Delete
        public bool Delete(int LinkID)
        {
            string sql = "DELETE FROM [Velvara_Link] WHERE [LinkID]=@LinkID";
            SqlParameter[] para =
            {
                db.CreateInSqlParameter("@LinkID",DbType.Int32,LinkID)
            };
            return db.ExecuteNonQuery(CommandType.Text, sql, para) > 0;
        }

        //GetModel
        public Model.Link GetModel(int LinkID)
        {
            string sql = "SELECT * FROM [Velvara_Link] WHERE [LinkID]=" + LinkID.ToString();
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                Model.Link model = new Model.Link();
                // With no matching row the loop never runs, and a fresh Model.Link is returned
                // rather than null.
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }

        //GetList
        public List<Model.Link> GetList()
        {
            // Every link is returned, whatever its IsCheck value.
            string sql = "SELECT * FROM [Velvara_Link]";
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                return GetList(dr);
            }
        }
        
        //SetCheck
        public bool SetCheck(int LinkID, bool State)
        {
            // Loads the whole row and rewrites every column through Update, so LinkName and
            // LinkUrl go back unchanged; for a missing LinkID the empty model is sent and Update
            // normally reports false.
            Model.Link model = GetModel(LinkID);
            model.IsCheck = State;
            return Update(model);
        }

        #endregion
    }
}
