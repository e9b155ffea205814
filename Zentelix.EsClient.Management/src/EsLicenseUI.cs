/*
 * Plain holder of license and account strings for display. Every property starts null, and nothing
 * checks what is assigned.
 */
namespace Zentelix.EsClient.Management
{
    class EsLicenseUI
    {
        public string CustomerID { get; set; }
        public string ServiceCode { get; set; }
        public string CustomerName { get; set; }
        public string RegisterCode { get; set; }
        public string EsAccount { get; set; }

        public string UserName { get; set; }
        public string Token{ get; set; }
    }
}
