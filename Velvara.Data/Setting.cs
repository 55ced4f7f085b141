/*
 * Runs arbitrary SQL for settings and reads the single settings row with SetID 1.
 */
using System.Data;
using System.Data.SqlClient;

namespace Velvara.Data
{
    //Setting data service class
    public class Setting
    {
        private readonly DBHelper db = new DBHelper();

        public Setting() { }

        #region methods

        //Query
        public bool Query(string strSQL)
        {
            return db.ExecuteNonQuery(CommandType.Text, strSQL, null) > 0;
        }

        //GetSet
        public SqlDataReader GetSet()
        {
            // The reader is returned open, so the caller must dispose it.
            return db.ExecuteReader(CommandType.Text, "SELECT * FROM [Velvara_Setting] WHERE [SetID]=1", null);
        }
        
        #endregion
    }
}
