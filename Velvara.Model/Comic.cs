namespace Velvara.Model
{
	/// <summary>
	/// Comic:实体类
	/// </summary>
	public class Comic
	{
		#region Model
		private long _ComicID;
		private int _CategoryID;
		private string _Author;
		private string _FaceExt;
		/// <summary>
		/// A char, not a string: it holds exactly one character. When left unset it is '\0', not an
		/// empty value.
		/// </summary>
		private char _Initial;
		private string _ComicName;
		private string _OtherName;
		/// <summary>
		/// State, Language and Color are plain ints. Nothing here limits their range, so any int is
		/// accepted.
		/// </summary>
		private int _State;
		private string _Tag;
		private string _Intro;
		private int _Language;
		private int _Color;
		private bool _IsTop;
		private bool _IsCheck;
        /// <summary>
        /// Visit is an int and has no guard. Adding to it past int.MaxValue wraps to a negative
        /// number in an unchecked context.
        /// </summary>
        private int _Visit;
		/// <summary>
		/// Both times are non-nullable DateTime. When unset they read as DateTime.MinValue.
		/// </summary>
		private System.DateTime _JoinTime;
		private System.DateTime _LastTime;
		public long ComicID
		{
			set{ _ComicID=value;}
			get{return _ComicID;}
		}
		public int CategoryID
		{
			set{ _CategoryID=value;}
			get{return _CategoryID;}
		}
		public string Author
		{
			set{ _Author=value;}
			get{return _Author;}
		}
		public string FaceExt
		{
			set{ _FaceExt=value;}
			get{return _FaceExt;}
		}
		public char Initial
		{
			set{ _Initial=value;}
			get{return _Initial;}
		}
		public string ComicName
		{
			set{ _ComicName=value;}
			get{return _ComicName;}
		}
		public string OtherName
		{
			set{ _OtherName=value;}
			get{return _OtherName;}
		}
		public int State
		{
			set{ _State=value;}
			get{return _State;}
		}
		public string Tag
		{
			set{ _Tag=value;}
			get{return _Tag;}
		}
		public string Intro
		{
			set{ _Intro=value;}
			get{return _Intro;}
		}
		public int Language
		{
			set{ _Language=value;}
			get{return _Language;}
		}
		public int Color
		{
			set{ _Color=value;}
			get{return _Color;}
		}
		public bool IsTop
		{
			set{ _IsTop=value;}
			get{return _IsTop;}
		}
		public bool IsCheck
		{
			set{ _IsCheck=value;}
			get{return _IsCheck;}
		}
        public int Visit
		{
			set{ _Visit=value;}
            get { return _Visit; }
		}
		public System.DateTime JoinTime
		{
			set{ _JoinTime=value;}
			get{return _JoinTime;}
		}
		public System.DateTime LastTime
		{
			set{ _LastTime=value;}
			get{return _LastTime;}
		}
		#endregion Model
        #region 构造函数
        /// <summary>
        /// Leaves numbers at 0, bools false, strings null, Initial '\0' and both times
        /// DateTime.MinValue.
        /// </summary>
        public Comic() { }

        /// <summary>
        /// The parameter order must match the field order used by callers. Swapping the adjacent
        /// int arguments (state, language, color, visit) still compiles but stores them in the
        /// wrong fields.
        /// </summary>
        public Comic(long comicID, int categoryID, string author, string faceExt, char initial, string comicName, string otherName, int state, string tag, string intro, int language, int color, bool isTop, bool isCheck, int visit, System.DateTime joinTime, System.DateTime lastTime)
        {
            _ComicID = comicID;
            _CategoryID = categoryID;
            _Author = author;
            _FaceExt = faceExt;
            _Initial = initial;
            _ComicName = comicName;
            _OtherName = otherName;
            _State = state;
            _Tag = tag;
            _Intro = intro;
            _Language = language;
            _Color = color;
            _IsTop = isTop;
            _IsCheck = isCheck;
            _Visit = visit;
            _JoinTime = joinTime;
            _LastTime = lastTime;
        }
        #endregion
    }
}
