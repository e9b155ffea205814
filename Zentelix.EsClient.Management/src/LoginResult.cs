namespace Zentelix.EsClient.Management
{
	/// <summary>
	/// Status and Activated default to false until they are set.
	/// </summary>
	class LoginResult
	{

			//
			//登入状态
			//
		public bool Status { get; set; }

			//
			//由后台发行的Access Token (UserId or PersonCode),后续所有API调用皆需
			//
		public string AccessToken { get; set; }

        //
        //租户标识
        //
        public string CustomerID { get; set; }

			//
			//租户名
			//
		public string CustomerName { get; set; }

			//
			//企业服务标识
			//
		public string ServiceCode { get; set; }

			//
			//注册码
			//
		public string RegisterCode { get; set; }

			//
			//是否已激活
			//
		public bool Activated { get; set; }

	}
}
