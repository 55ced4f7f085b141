namespace Velvara.Model
{
	/// <summary>
	/// Admin:实体类
	/// </summary>
	public class Admin
	{
		#region Model
		private int _AdminID;
		private string _LoginName;
		private string _LoginPass;
		private string _UserName;
		private string _Email;
		public int AdminID
		{
			set{ _AdminID=value;}
			get{return _AdminID;}
		}
		public string LoginName
		{
			set{ _LoginName=value;}
			get{return _LoginName;}
		}
		public string LoginPass
		{
			set{ _LoginPass=value;}
			get{return _LoginPass;}
		}
		public string UserName
		{
			set{ _UserName=value;}
			get{return _UserName;}
		}
		public string Email
		{
			set{ _Email=value;}
			get{return _Email;}
		}
		#endregion Model
        #region 构造函数
        /// <summary>
        /// Leaves every field at its default: AdminID is 0 and the four strings are null until set.
        /// </summary>
        public Admin(){}
        /// <summary>
        /// Assigns straight to the fields. The setters do no checking either, so either path stores
        /// the values exactly as given.
        /// </summary>
        public Admin(int adminID, string loginName, string loginPass, string userName, string email)
        {
             _AdminID = adminID;
             _LoginName = loginName;
             _LoginPass = loginPass;
             _UserName = userName;
             _Email = email;
        }
        #endregion

    }
}
