/*
 * Carries an authorization reply: an error flag, code and message, a token, and the account as a
 * StaffAccount. Unlike AuthorizeResponse, it does not derive from ResponseBase.
 */
namespace Zentelix.EsClient.Management
{
	public class ZentelixAuthorizeResponse
	{

		//
		//成功與否
		//
		private bool error;

		//
		//错误码
		//
		private string errCode;

		//
		//错误讯息
		//
		private string errInfo;

		//
		//回传资讯
		//
		private StaffAccount result;

		//
		//皆有效的token，登入时回传的token
		//
		private string token;

		//
		//成功与否
		//
		public virtual bool Error
		{
			get
			{
				return error;
			}
			set
			{
				this.error = value;
			}
		}


		//
		//錯誤碼
		//
		public virtual string ErrCode
		{
			get
			{
				return errCode;
			}
			set
			{
				this.errCode = value;
			}
		}


		//
		//错误讯息
		//
		public virtual string ErrInfo
		{
			get
			{
				return errInfo;
			}
			set
			{
				this.errInfo = value;
			}
		}


		//
		//帐号详细资讯
		//
		public virtual StaffAccount Result
		{
			get
			{
				return result;
			}
			set
			{
				this.result = value;
			}
		}


		//
		//皆有效的token
		//
		public virtual string Token
		{
			get
			{
				return token;
			}
			set
			{
				this.token = value;
			}
		}


		/// <summary>
		/// A second name for the result field: setting StaffAccount replaces what Result returns,
		/// and the reverse, because both read and write the same reference.
		/// </summary>
		public virtual StaffAccount StaffAccount
		{
			get
			{
				return result;
			}
			set
			{
				this.result = value;
			}
		}

	}
}
