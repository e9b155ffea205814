/*
 * Pairs a user id with one role. StaffAccount.AllRoles holds a list of these, and both properties
 * start null.
 */
namespace Zentelix.EsClient.Management
{
	public class UserRole
	{
		//
		//使用者编号(意即AccessToken)
		//
		private string userId;

		//
		//角色
		//
		private string role;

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


		public virtual string Role
		{
			get
			{
				return role;
			}
			set
			{
				this.role = value;
			}
		}

	}
}
