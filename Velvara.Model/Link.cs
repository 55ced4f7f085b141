namespace Velvara.Model
{
	/// <summary>
	/// Link:实体类
	/// </summary>
	public class Link
	{
		#region Model
		private int _LinkID;
		private string _LinkName;
		private string _LinkUrl;
		private bool _IsCheck;
		public int LinkID
		{
			set{ _LinkID=value;}
			get{return _LinkID;}
		}
		public string LinkName
		{
			set{ _LinkName=value;}
			get{return _LinkName;}
		}
		public string LinkUrl
		{
			set{ _LinkUrl=value;}
			get{return _LinkUrl;}
		}
		public bool IsCheck
		{
			set{ _IsCheck=value;}
			get{return _IsCheck;}
		}
		#endregion Model

        #region 构造函数
        /// <summary>
        /// Leaves LinkID at 0, both strings null and IsCheck false until set.
        /// </summary>
        public Link() { }

        /// <summary>
        /// Stores linkUrl as given. No format or null check is made here.
        /// </summary>
        public Link(int linkID, string linkName, string linkUrl, bool isCheck)
        {
            _LinkID = linkID;
            _LinkName = linkName;
            _LinkUrl = linkUrl;
            _IsCheck = isCheck;
        }
        #endregion
    }
}
