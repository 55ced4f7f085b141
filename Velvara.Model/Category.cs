namespace Velvara.Model
{
	/// <summary>
	/// Category:实体类
	/// </summary>
	public class Category
	{
		#region Model
		private int _CategoryID;
		private string _CategoryName;
		private string _SaveName;
		private string _SeoKey;
		private string _SeoDes;
		public int CategoryID
		{
			set{ _CategoryID=value;}
			get{return _CategoryID;}
		}
		public string CategoryName
		{
			set{ _CategoryName=value;}
			get{return _CategoryName;}
		}
		public string SaveName
		{
			set{ _SaveName=value;}
			get{return _SaveName;}
		}
		public string SeoKey
		{
			set{ _SeoKey=value;}
			get{return _SeoKey;}
		}
		public string SeoDes
		{
			set{ _SeoDes=value;}
			get{return _SeoDes;}
		}
		#endregion Model
        #region 构造函数
        /// <summary>
        /// Leaves CategoryID at 0 and all four strings null. Callers must set them before use.
        /// </summary>
        public Category(){ }
        /// <summary>
        /// Fields are assigned without checks, so empty or null names are stored as given.
        /// </summary>
        public Category(int categoryID, string categoryName, string saveName, string seoKey, string seoDes)
        {
            _CategoryID = categoryID;
            _CategoryName = categoryName;
            _SaveName = saveName;
            _SeoKey = seoKey;
            _SeoDes = seoDes;
        }
        #endregion

    }
}
