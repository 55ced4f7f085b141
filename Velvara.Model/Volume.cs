namespace Velvara.Model
{
    /// <summary>
	/// Volume:实体类
	/// </summary>
	public class Volume
	{
		#region Model
        /// <summary>
        /// VolumeID and ComicID are long and must match the long ComicID on Comic. OrderID is an
        /// int.
        /// </summary>
        private long _VolumeID;
        private long _ComicID;
        private string _VolumeName;
        private int _OrderID;
		public long VolumeID
		{
			set{ _VolumeID=value;}
			get{return _VolumeID;}
		}
		public long ComicID
		{
			set{ _ComicID=value;}
			get{return _ComicID;}
		}
		public string VolumeName
		{
			set{ _VolumeName=value;}
			get{return _VolumeName;}
		}
		public int OrderID
		{
			set{ _OrderID=value;}
			get{return _OrderID;}
		}
		#endregion Model

        #region 构造函数
        /// <summary>
        /// Leaves both IDs and OrderID at 0 and VolumeName null until set.
        /// </summary>
        public Volume() { }
        public Volume(long volumeID, long comicID, string volumeName, int orderID)
        {
            _VolumeID = volumeID;
            _ComicID = comicID;
            _VolumeName = volumeName;
            _OrderID = orderID;
        }
        #endregion
    }
}
