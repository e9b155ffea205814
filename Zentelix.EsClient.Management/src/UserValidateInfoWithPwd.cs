/*
 * Holds login validation fields plus a Password string. Activated defaults to false, and every
 * string defaults to null.
 */
namespace Zentelix.EsClient.Management
{
    class UserValidateInfoWithPwd
    {
        public bool Activated { get; set; }
        public string CustomerID { get; set; }
        public string ServiceCode { get; set; }
        public string RegisterCode { get; set; }
        public string Password { get; set; }
        public string CustomerName { get; set; }
    }

}
