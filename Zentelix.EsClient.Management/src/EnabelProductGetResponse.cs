/*
 * Extends ResponseBase with a product list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Zentelix.EsClient.Management
{
	public class EnabelProductGetResponse : ResponseBase
	{
        //response.all_products 能使用的產品包
        public List<EnabelProduct> enabelProducts { get; set; }
	}
}
