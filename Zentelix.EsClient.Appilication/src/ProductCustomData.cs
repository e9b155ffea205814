/*
 * Data holders for product-specific details, including account sets and an FTPAccount whose user
 * and password are public fields.
 */
using System.Collections.Generic;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    public class ProductCustomData
    {
        public string ProductVersion { get; set; }
        public List<AccountSet> ProductAccountSets { get; set; }
        public FTPAccount ErpPatchFTPAccount { get; set; }
        public string ExtendData { get; set; }

        public string ProgramVersion { get; set; }
    }
    public class FTPAccount
    {
        public string FTPUser;
        public string FTPPassword;
    }
}
