/*
 * Reads and writes rows of the Velvara_Comic table as Model.Comic objects through a per-instance
 * DBHelper, and turns the numeric State, Language and Color codes into display text. Every read
 * path, whether by id, by page or by a caller's SQL, maps rows through the private
 * GetModel(SqlDataReader), so any query feeding it must return all seventeen columns that method
 * reads. Add, Update and Delete each issue a single statement. SetState, SetTop, SetCheck and
 * SetLastTime instead load the whole row with GetModel(long), change one property and write every
 * column back through Update. Visit increments its counter in SQL without reading the row first.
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
    /// 漫画管理
    /// </summary>
    public class Comic
    {
        /// <summary>
        /// Each Comic instance creates its own DBHelper, and every method below runs its commands
        /// through it.
        /// </summary>
        private readonly DBHelper db = new DBHelper();

        #region 构造函数
        public Comic() { }
        #endregion

        #region 私有方法
        /// <summary>
        /// 从SqlDataReader中读取出模型
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private Model.Comic GetModel(SqlDataReader dr)
        {
            // Maps the reader's current row, so the caller must already have called Read and got
            // true. Columns are looked up by name, so a result set missing any of these names
            // makes the reader's indexer throw instead of leaving the property at its default.
            Model.Comic model = new Model.Comic();
            model.Author = db.GetString(dr["Author"]);
            model.FaceExt = db.GetString(dr["FaceExt"]);
            model.CategoryID = db.GetInt(dr["CategoryID"]);
            model.Color = db.GetInt(dr["Color"]);
            model.ComicID = db.GetLong(dr["ComicID"]);
            model.ComicName = db.GetString(dr["ComicName"]);
            // Initial is read here as a single character and written back in Add and Update as a
            // DbType.String parameter.
            model.Initial = db.GetChar(dr["Initial"]);
            model.Intro = db.GetString(dr["Intro"]);
            model.IsCheck = db.GetBool(dr["IsCheck"]);
            model.IsTop = db.GetBool(dr["IsTop"]);
            model.Language = db.GetInt(dr["Language"]);
            model.LastTime = db.GetDateTime(dr["LastTime"]);
            model.OtherName = db.GetString(dr["OtherName"]);
            model.State = db.GetInt(dr["State"]);
            model.Tag = db.GetString(dr["Tag"]);
            model.Visit = db.GetInt(dr["Visit"]);
            model.JoinTime = db.GetDateTime(dr["JoinTime"]);
            return model;
        }
        /// <summary>
        /// 从SqlDataReader中读取出模型列表
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private List<Model.Comic> GetList(SqlDataReader dr)
        {
            // Reads forward until Read returns false, so the list holds every remaining row in
            // query order and is empty, not null, when there are none. The reader is not closed
            // here; the callers' using blocks do that.
            List<Model.Comic> list = new List<Model.Comic>();
            while (dr.Read())
            {
                list.Add(GetModel(dr));
            }
            return list;
        }
        #endregion

        #region 数据基础操作
        /// <summary>
        /// 添加漫画管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public long Add(Model.Comic model)
        {
            // The INSERT lists sixteen columns and leaves ComicID out, because the new key is read
            // back after the insert instead of being supplied.
            StringBuilder content = new StringBuilder();
            content.Append("INSERT INTO [Velvara_Comic] (");
            content.Append("[CategoryID], [Author], [FaceExt], [Initial], [ComicName], [OtherName], [State], ");
            content.Append("[Tag], [Intro], [Language], [Color], [IsTop], [IsCheck], [Visit], [JoinTime], [LastTime]");
            content.Append(") VALUES (");
            content.Append("@CategoryID, @Author, @FaceExt, @Initial, @ComicName, @OtherName, @State, ");
            content.Append("@Tag, @Intro, @Language, @Color, @IsTop, @IsCheck, @Visit, @JoinTime, @LastTime)");
            // Each placeholder in the VALUES list needs a matching named parameter here, so adding
            // a column means editing the column list, the VALUES list and this array together.
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@CategoryID",DbType.Int32,model.CategoryID),             
										      db.CreateInSqlParameter("@Author",DbType.String,model.Author),             
										      db.CreateInSqlParameter("@FaceExt",DbType.String,model.FaceExt),             
										      db.CreateInSqlParameter("@Initial",DbType.String,model.Initial),             
										      db.CreateInSqlParameter("@ComicName",DbType.String,model.ComicName),             
										      db.CreateInSqlParameter("@OtherName",DbType.String,model.OtherName),             
										      db.CreateInSqlParameter("@State",DbType.Int32,model.State),             
										      db.CreateInSqlParameter("@Tag",DbType.String,model.Tag),             
										      db.CreateInSqlParameter("@Intro",DbType.String,model.Intro),             
										      db.CreateInSqlParameter("@Language",DbType.Int32,model.Language),             
										      db.CreateInSqlParameter("@Color",DbType.Int32,model.Color),             
										      db.CreateInSqlParameter("@IsTop",DbType.Boolean,model.IsTop),             
										      db.CreateInSqlParameter("@IsCheck",DbType.Boolean,model.IsCheck),             
										      db.CreateInSqlParameter("@Visit",DbType.Int32,model.Visit),             
										      db.CreateInSqlParameter("@JoinTime",DbType.DateTime,model.JoinTime),             
										      db.CreateInSqlParameter("@LastTime",DbType.DateTime,model.LastTime)            
										  };
            // 新ID在同一批语句中读取, 并发添加时不会取到其他请求的记录
            string sql = content.ToString() + ";SELECT SCOPE_IDENTITY()";
            // The batch's only result set comes from SELECT SCOPE_IDENTITY(), so the scalar read
            // here is the new row's identity value, converted to long by GetLong.
            return db.GetLong(db.ExecuteScalar(CommandType.Text, sql, sqlParameter));
        }
        /// <summary>
        /// 更新漫画管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(Model.Comic model)
        {
            // Rewrites every column except ComicID for the row whose ComicID matches the model, so
            // any property the caller has not filled is written with whatever the model holds. To
            // change a single field, load the row first, as the Set methods below do.
            StringBuilder content = new StringBuilder();
            content.Append("UPDATE [Velvara_Comic] SET ");
            content.Append("[CategoryID]=@CategoryID, [Author]=@Author, [FaceExt]=@FaceExt, [Initial]=@Initial, ");
            content.Append("[ComicName]=@ComicName, [OtherName]=@OtherName, ");
            content.Append("[State]=@State, [Tag]=@Tag, [Intro]=@Intro, [Language]=@Language, [Color]=@Color, ");
            content.Append("[IsTop]=@IsTop, [IsCheck]=@IsCheck, [Visit]=@Visit, ");
            content.Append("[JoinTime]=@JoinTime, [LastTime]=@LastTime WHERE [ComicID]=@ComicID");
            SqlParameter[] sqlParameter = {
										      db.CreateInSqlParameter("@CategoryID",DbType.Int32,model.CategoryID),             
										      db.CreateInSqlParameter("@Author",DbType.String,model.Author),             
										      db.CreateInSqlParameter("@FaceExt",DbType.String,model.FaceExt),             
										      db.CreateInSqlParameter("@Initial",DbType.String,model.Initial),             
										      db.CreateInSqlParameter("@ComicName",DbType.String,model.ComicName),             
										      db.CreateInSqlParameter("@OtherName",DbType.String,model.OtherName),             
										      db.CreateInSqlParameter("@State",DbType.Int32,model.State),             
										      db.CreateInSqlParameter("@Tag",DbType.String,model.Tag),             
										      db.CreateInSqlParameter("@Intro",DbType.String,model.Intro),             
										      db.CreateInSqlParameter("@Language",DbType.Int32,model.Language),             
										      db.CreateInSqlParameter("@Color",DbType.Int32,model.Color),             
										      db.CreateInSqlParameter("@IsTop",DbType.Boolean,model.IsTop),             
										      db.CreateInSqlParameter("@IsCheck",DbType.Boolean,model.IsCheck),             
										      db.CreateInSqlParameter("@Visit",DbType.Int32,model.Visit),             
										      db.CreateInSqlParameter("@JoinTime",DbType.DateTime,model.JoinTime),             
										      db.CreateInSqlParameter("@LastTime",DbType.DateTime,model.LastTime),            
										      db.CreateInSqlParameter("@ComicID",DbType.Int64,model.ComicID)
										  };
            // True when at least one row matched ComicID; an unknown ID gives false rather than an
            // error.
            return db.ExecuteNonQuery(CommandType.Text, content.ToString(), sqlParameter) > 0;
        }
        /// <summary>
        /// 删除漫画管理
        /// </summary>
        /// <param name="ComicID"></param>
        /// <returns></returns>
        public bool Delete(long ComicID)
        {
            // The id is formatted into the SQL text instead of being passed as a parameter. The
            // result is true only when a row was removed.
            string sql = String.Format("DELETE FROM [Velvara_Comic] WHERE [ComicID]={0}", ComicID);
            return db.ExecuteNonQuery(CommandType.Text, sql, null) > 0;
        }
        /// <summary>
        /// 获取漫画管理的模型
        /// </summary>
        /// <param name="ComicID"></param>
        /// <returns></returns>
        public Model.Comic GetModel(long ComicID)
        {
            string sql = string.Format("SELECT * FROM [Velvara_Comic] WHERE [ComicID]={0}", ComicID);
            // Looks up a single key, so at most one row is expected.
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                // Starts from a blank model, so a missing ID returns an empty object, never null.
                // Callers cannot detect "not found" with a null check and must inspect the fields
                // instead. If several rows came back, the last one read would win.
                Model.Comic model = new Model.Comic();
                while (dr.Read())
                {
                    model = GetModel(dr);
                }
                return model;
            }
        }
        /// <summary>
        /// 获取漫画管理分页数据集
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="condition"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public List<Model.Comic> GetList(int pageSize, int pageIndex, string condition, bool sort)
        {
            // GetPager receives the table, [ComicID] as the key column, the caller's condition
            // unchanged and the sort flag. Its rows are mapped by GetList(SqlDataReader), and the
            // using block closes the reader only after the list is fully built.
            using (SqlDataReader dr = db.GetPager(pageSize, pageIndex, "[Velvara_Comic]", "[ComicID]", condition, sort))
            {
                return GetList(dr);
            }
        }
        /// <summary>
        /// 获取漫画管理数据集
        /// </summary>
        /// <returns></returns>
        public List<Model.Comic> GetList(string sql)
        {
            // Runs the caller's complete SQL text as is. The query must select every column
            // GetModel reads, for example SELECT * FROM [Velvara_Comic] WHERE ..., or mapping
            // throws.
            using (SqlDataReader dr = db.ExecuteReader(CommandType.Text, sql, null))
            {
                return GetList(dr);
            }
        }
        #endregion

        #region 扩展方法
        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="ComicID"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        public bool SetState(long ComicID, int State)
        {
            // Load, change, save: the full row is read, only State changes, and Update writes all
            // sixteen columns back with the values just read. For an ID with no row, the blank
            // model from GetModel goes to Update, whose result then depends on the ComicID that
            // blank model carries.
            Model.Comic model = GetModel(ComicID);
            model.State = State;
            return Update(model);
        }
        /// <summary>
        /// 设置置顶
        /// </summary>
        /// <param name="ComicID"></param>
        /// <param name="Top"></param>
        /// <returns></returns>
        public bool SetTop(long ComicID, bool Top)
        {
            // Same load, change and save path as SetState, changing only IsTop.
            Model.Comic model = GetModel(ComicID);
            model.IsTop = Top;
            return Update(model);
        }
        /// <summary>
        /// 设置审核
        /// </summary>
        /// <param name="ComicID"></param>
        /// <returns></returns>
        public bool SetCheck(long ComicID)
        {
            // Only ever sets IsCheck to true. Nothing in this class sets it back to false except a
            // full Update with a model whose IsCheck is false.
            Model.Comic model = GetModel(ComicID);
            model.IsCheck = true;
            return Update(model);
        }
        /// <summary>
        /// 访问+1
        /// </summary>
        /// <param name="ComicID"></param>
        public void Visit(long ComicID)
        {
            // Increments in one UPDATE without loading the row, so simultaneous visits each add
            // one. An unknown ID changes nothing, and because the result is discarded, that goes
            // unreported.
            string sql = "UPDATE [Velvara_Comic] SET [Visit]=[Visit]+1 WHERE [ComicID]=@ComicID";
            db.ExecuteNonQuery(CommandType.Text, sql, db.CreateInSqlParameter("@ComicID", DbType.Int64, ComicID));
        }
        /// <summary>
        /// 设置最后更新
        /// </summary>
        /// <param name="ComicID"></param>
        public bool SetLastTime(long ComicID)
        {
            Model.Comic model = GetModel(ComicID);
            // Stamps the application server's local time from DateTime.Now, not the database
            // clock, then saves through the full Update.
            model.LastTime = DateTime.Now;
            return Update(model);
        }
        /// <summary>
        /// 获取总数
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            // Counts every row with no filter, including unchecked ones.
            string sql = "SELECT COUNT(*) FROM [Velvara_Comic]";
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }
        /// <summary>
        /// 获取总数
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public int GetCount(string condition)
        {
            // condition is placed after WHERE exactly as given, so it must be a non-empty SQL
            // predicate such as [IsCheck]=1. An empty string leaves a bare WHERE and the command
            // fails.
            string sql = "SELECT COUNT(*) FROM [Velvara_Comic] WHERE " + condition;
            object obj = db.ExecuteScalar(CommandType.Text, sql, null);
            return db.GetInt(obj);
        }
        
        /// <summary>
        /// 获取状态
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        public string GetState(int State)
        {
            string text = string.Empty;
            // 1 gives the paused text and 2 the completed text. Every other value, including 0 and
            // negatives, falls to the ongoing text, so an unrecognised code is never shown as
            // unknown.
            switch (State)
            {
                case 1:
                    text = "暂停";
                    break;
                case 2:
                    text = "完成";
                    break;
                default:
                    text = "连载";
                    break;
            }
            return text;
        }
        /// <summary>
        /// 获取语言
        /// </summary>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string GetLanguage(int Language)
        {
            string text = string.Empty;
            // 1 is traditional Chinese, 2 Japanese, 3 English and 4 other. Any other value, 0
            // included, reads as simplified Chinese.
            switch (Language)
            {
                case 1:
                    text = "繁体";
                    break;
                case 2:
                    text = "日语";
                    break;
                case 3:
                    text = "英语";
                    break;
                case 4:
                    text = "其他";
                    break;
                default:
                    text = "简体";
                    break;
            }
            return text;
        }
        /// <summary>
        /// 获取色彩
        /// </summary>
        /// <param name="Color"></param>
        /// <returns></returns>
        public string GetColor(int Color)
        {
            string text = string.Empty;
            // 1 gives the colour text and 2 the unknown text. 0 and every other value map to
            // black-and-white, so only 2 produces the unknown label.
            switch (Color)
            {
                case 1:
                    text = "彩色";
                    break;
                case 2:
                    text = "未知";
                    break;
                default:
                    text = "黑白";
                    break;
            }
            return text;
        }
        #endregion

    }
}
