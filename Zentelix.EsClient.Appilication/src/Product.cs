/*
 * Data holder pairing a customer code and a product code with a collection of server role strings.
 */
using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    public class Product
    {
        public string CustomerCode { get; set; }
        public string ProductCode { get; set; }
        public Collection<string> ServerRoles { get; set; }
    }
}
