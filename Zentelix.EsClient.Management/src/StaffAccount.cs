/*
 * Holds one staff member's account record: ids, approval state and times, roles, and contact
 * details. Each virtual property reads or writes exactly one private field with no validation or
 * conversion, so times stay as strings and missing values stay null.
 */
using System.Collections.Generic;

namespace Zentelix.EsClient.Management
{
	public class StaffAccount
	{

		//
		//使用者编号(意即AccessToken)
		//
		private string userId;

		//
		//多方验证人员帐号
		//
		private string itCode;

		//
		//角色状态：apply 申请，register 附议，Approved 核准,Rejected 驳回
		//
		private string status;

		//
		//状态审核者Id
		//
		private string approverId;

		//
		//申请时间
		//
		private string regestTime;

		//
		//核准时间
		//
		private string approverTime;

		//
		//状态审核者
		//
		private string approverName;

		//
		//角色定位
		//
		private string role;

		//
		//工号
		//
		private string workno;

		//
		//该类人员所有角色
		//
		private List<UserRole> allRoles;

		//
		//使用者名
		//
		private string userName;

		//
		//使用者昵称
		//
		private string nickName;

		//
		//使用者手机号码
		//
		private string cellphone;

		//
		//使用者电邮
		//
		private string mail;

		//
		//使用者头像链接
		//
		private string headImage;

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


		public virtual string ItCode
		{
			get
			{
				return itCode;
			}
			set
			{
				this.itCode = value;
			}
		}


		/// <summary>
		/// Stored exactly as given, with no check against the states listed on its field, so any
		/// comparison must match the text exactly, including case.
		/// </summary>
		public virtual string Status
		{
			get
			{
				return status;
			}
			set
			{
				this.status = value;
			}
		}


		public virtual string ApproverId
		{
			get
			{
				return approverId;
			}
			set
			{
				this.approverId = value;
			}
		}


		/// <summary>
		/// Kept as a raw string; any date parsing or format check is left to callers, and the same
		/// holds for ApproverTime.
		/// </summary>
		public virtual string RegestTime
		{
			get
			{
				return regestTime;
			}
			set
			{
				this.regestTime = value;
			}
		}


		public virtual string ApproverTime
		{
			get
			{
				return approverTime;
			}
			set
			{
				this.approverTime = value;
			}
		}


		public virtual string ApproverName
		{
			get
			{
				return approverName;
			}
			set
			{
				this.approverName = value;
			}
		}


		/// <summary>
		/// Backed by the single role field, which is separate from AllRoles; setting one does not
		/// change the other.
		/// </summary>
		public virtual string Rle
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


		public virtual string Workno
		{
			get
			{
				return workno;
			}
			set
			{
				this.workno = value;
			}
		}


		/// <summary>
		/// Returns the stored list reference itself, so adding to or removing from the returned
		/// list changes this account. It is null until assigned.
		/// </summary>
		public virtual List<UserRole> AllRoles
		{
			get
			{
				return allRoles;
			}
			set
			{
				this.allRoles = value;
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


		public virtual string NickName
		{
			get
			{
				return nickName;
			}
			set
			{
				this.nickName = value;
			}
		}


		public virtual string Cellphone
		{
			get
			{
				return cellphone;
			}
			set
			{
				this.cellphone = value;
			}
		}


		public virtual string Mail
		{
			get
			{
				return mail;
			}
			set
			{
				this.mail = value;
			}
		}


		public virtual string HeadImage
		{
			get
			{
				return headImage;
			}
			set
			{
				this.headImage = value;
			}
		}

	}
}
