namespace Velvara.Model
{
    /// <summary>
	/// Chapter:实体类
	/// </summary>
	public class Chapter
	{
		#region Model
        /// <summary>
        /// The IDs are long, but OrderID is int, so page positions within a volume are limited to
        /// the int range.
        /// </summary>
        private long _ChapterID;
        private long _VolumeID;
		private string _ImgPath;
		private int _OrderID;
		public long ChapterID
		{
			set{ _ChapterID=value;}
			get{return _ChapterID;}
		}
		public long VolumeID
		{
			set{ _VolumeID=value;}
			get{return _VolumeID;}
		}
		public string ImgPath
		{
			set{ _ImgPath=value;}
			get{return _ImgPath;}
		}
		public int OrderID
		{
			set{ _OrderID=value;}
			get{return _OrderID;}
		}
		#endregion Model

        #region 构造函数
        /// <summary>
        /// Leaves both IDs and OrderID at 0 and ImgPath null until set.
        /// </summary>
        public Chapter() { }
        public Chapter(long chapterID, long volumeID, string imgPath, int orderID)
        {
            _ChapterID = chapterID;
            _VolumeID = volumeID;
            _ImgPath = imgPath;
            _OrderID = orderID;
        }
        #endregion
    }
}
