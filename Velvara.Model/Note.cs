namespace Velvara.Model
{
    /// <summary>
	/// Note:实体类
	/// </summary>
	public class Note
	{
		#region Model
		private int _NoteID;
		private int _AdminID;
		private string _Title;
		private string _Content;
        private string _Url;
        private bool _IsTop;
		private System.DateTime _PostTime;
		private string _PostIP;
		public int NoteID
		{
			set{ _NoteID=value;}
			get{return _NoteID;}
		}
		public int AdminID
		{
			set{ _AdminID=value;}
			get{return _AdminID;}
		}
		public string Title
		{
			set{ _Title=value;}
			get{return _Title;}
		}
		public string Content
		{
			set{ _Content=value;}
			get{return _Content;}
		}
        public string Url
        {
            set { _Url = value; }
            get { return _Url; }
        }
        public bool IsTop
        {
            set { _IsTop = value; }
            get { return _IsTop; }
        }
		/// <summary>
		/// This is a plain DateTime, so it cannot hold null. An unset value reads as
		/// DateTime.MinValue rather than as missing.
		/// </summary>
		public System.DateTime PostTime
		{
			set{ _PostTime=value;}
			get{return _PostTime;}
		}
		public string PostIP
		{
			set{ _PostIP=value;}
			get{return _PostIP;}
		}
		#endregion Model
        #region 构造函数
        /// <summary>
        /// Leaves every field at its default: NoteID and AdminID are 0, strings are null, IsTop is
        /// false and PostTime is DateTime.MinValue.
        /// </summary>
        public Note() { }
        /// <summary>
        /// The parameter Url has the same name as the property. Inside this body, Url refers to the
        /// parameter, so the field gets the passed value.
        /// </summary>
        public Note(int noteID, int adminID, string title, string content, string Url, bool isTop, System.DateTime postTime, string postIP)
        {
            _NoteID = noteID;
            _AdminID = adminID;
            _Title = title;
            _Content = content;
            _Url = Url;
            _IsTop = isTop;
            _PostTime = postTime;
            _PostIP = postIP;
        }
        #endregion

    }
}
