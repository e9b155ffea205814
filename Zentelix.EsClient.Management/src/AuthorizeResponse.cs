/*
 * Extends ResponseBase with the fields of an authorization reply: token, customer, user, service
 * and a duplicated-license flag. Each virtual property simply reads or writes its private field
 * with no checks, so an unset string reads as null.
 */
namespace Zentelix.EsClient.Management
{
	public class AuthorizeResponse : ResponseBase
	{

		private string accessToken;

		private string customerCode;

		private string userId;

		private bool licenseDuplicated;

		private string serviceCode;

		private string userName;

		public virtual string AccessToken
		{
			get
			{
				return accessToken;
			}
			set
			{
				this.accessToken = value;
			}
		}


		public virtual string CustomerCode
		{
			get
			{
				return customerCode;
			}
			set
			{
				this.customerCode = value;
			}
		}


		public virtual string UserId
		{
			get
			{
				return userId;
			}
			set
			{
				this.userId = value;
			}
		}


		/// <summary>
		/// False until set, so a reply that never assigns it reads as not duplicated.
		/// </summary>
		public virtual bool LicenseDuplicated
		{
			get
			{
				return licenseDuplicated;
			}
			set
			{
				this.licenseDuplicated = value;
			}
		}


		public virtual string ServiceCode
		{
			get
			{
				return serviceCode;
			}
			set
			{
				this.serviceCode = value;
			}
		}


		public virtual string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				this.userName = value;
			}
		}

	}
}
