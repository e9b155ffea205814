using System.Collections.Generic;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// A product row of the product list, with its roles and install path.
    /// </summary>
    class EsClientCurrentProductUI
    {
        public EsClientCurrentProductUI()
        {
            ServerRoles = new List<EsClientCurrentServerRoleUI>();
        }

        public string ProductCode { get; set; }
        public string ProductCatogrey { get; set; }
        public string ServiceCode { get; set; }
        public string InstallPath { get; set; }
        public List<EsClientCurrentServerRoleUI> ServerRoles { get; set; }

        public override string ToString()
        {
            return ProductCatogrey;
        }
    }
}
