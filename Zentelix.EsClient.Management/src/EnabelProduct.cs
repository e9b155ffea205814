using System.Collections.Generic;

namespace Zentelix.EsClient.Management
{
	/// <summary>
	/// Per the comments, ProductCode and ProductCategory may be left unset when products are not
	/// split into general and dedicated kinds.
	/// </summary>
	public class EnabelProduct
	{
        //
        //genertic code
        //沒分泛用與專用時可略過
        //
        public string ProductCode { get; set; }
        /// <summary>
        /// 服务角色,业务且角色指定时
        /// </summary>
        public List<EnabelServerRole> ServerRoles { get; set; }

        /// <summary>
        /// 客户端租户编号
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        //Product Category code
        //沒分泛用與專用時可略過
        /// </summary>
        public string ProductCategory { get; set; }
    }
}
