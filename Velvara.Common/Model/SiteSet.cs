using System.Data.SqlClient;


using Velvara.Model;
namespace Velvara.Common.Model 
{
    /// <summary>
    /// Each property only stores and returns its backing field with no checks, so any value,
    /// including null, is accepted.
    /// </summary>
    public class SiteSet
    {
        #region "设置项的常量"
        /// <summary>
        ///关键字
        /// </summary>   
        private string _Keywords;
        /// <summary>
        ///描述
        /// </summary>   
        private string _Description;
        /// <summary>
        ///主题
        /// </summary>   
        private string _Theme;
        /// <summary>
        ///网站地址
        /// </summary>   
        private string _SiteUrl;
        /// <summary>
        ///网站标题
        /// </summary>   
        private string _SiteTitle;
        /// <summary>
        ///后缀
        /// </summary>   
        private string _Ext;
        /// <summary>
        ///是否保留航标
        /// </summary>   
        private string _SaveFace;
        /// <summary>
        ///语言包
        /// </summary>   
        private string _Locale;
        /// <summary>
        ///版权
        /// </summary>   
        private string _CopyRight;
        /// <summary>
        ///备案信息
        /// </summary>   
        private string _BottomDesc;

        /// <summary>
        ///关键字
        /// </summary>   
        public string KeyWords
        {
            set { this._Keywords = value; }
            get { return _Keywords; }
        }

        /// <summary>
        ///描述
        /// </summary>   
        public string Description
        {
            set { this._Description = value; }
            get { return _Description; }
        }

        /// <summary>
        ///主题
        /// </summary>   
        public string Theme
        {
            set { this._Theme = value; }
            get { return _Theme; }
        }

        /// <summary>
        ///网站地址
        /// </summary>   
        public string SiteUrl
        {
            set { this._SiteUrl = value; }
            get { return _SiteUrl; }
        }

        /// <summary>
        ///网站标题
        /// </summary>   
        public string SiteTitle
        {
            set { this._SiteTitle = value; }
            get { return _SiteTitle; }
        }

        /// <summary>
        ///后缀
        /// </summary>   
        public string Ext
        {
            set { this._Ext = value; }
            get { return _Ext; }
        }

        /// <summary>
        ///是否保留航标
        /// </summary>   
        public string SaveFace
        {
            set { this._SaveFace = value; }
            get { return _SaveFace; }
        }

        /// <summary>
        ///语言包
        /// </summary>   
        public string Locale
        {
            set { this._Locale = value; }
            get { return _Locale; }
        }

        /// <summary>
        ///版权
        /// </summary>   
        public string CopyRight
        {
            set { this._CopyRight = value; }
            get { return _CopyRight; }
        }

        /// <summary>
        ///备案信息
        /// </summary>   
        public string BottomDesc
        {
            set { this._BottomDesc = value; }
            get { return _BottomDesc; }
        }

        #endregion


        #region "基础方法"
        /// <summary>
        /// The column names must match what the reader returns; an absent column makes the indexer
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static SiteSet GetSet()
        {
            System.Data.SqlClient.SqlDataReader dr = new Velvara.Data.Setting().GetSet(); 
           SiteSet model = new SiteSet();
           // Every row overwrites the same model, so with several rows the last one wins, and with
           // no rows all properties stay null.
           while(dr.Read ())
           {
               // A NULL column arrives as DBNull, whose ToString is the empty string, so a stored
               // NULL becomes "" rather than null.
               model.CopyRight = dr["CopyRight"].ToString();
               model.BottomDesc = dr["BottomDesc"].ToString();
               model.Description = dr["Description"].ToString();
               model.Ext = dr["Ext"].ToString();
               model.KeyWords = dr["KeyWords"].ToString();
               // Locale selects the language file that SiteLoad.MntLan reads, named <Locale>.xml
               // under the Locale folder.
               model.Locale = dr["Locale"].ToString();
               model.SaveFace = dr["SaveFace"].ToString();
               model.SiteTitle = dr["SiteTitle"].ToString();
               model.SiteUrl = dr["SiteUrl"].ToString();
               model.Theme = dr["Theme"].ToString();
           }
           // This method receives the reader and closes it once all rows are read.
           dr.Close(); dr.Dispose();
           // The returned object is never null, even when the query returns no rows.
           return model; 
        }
        #endregion
    }
}
