/*
 * Supplies product data: the ERP patch FTP account, product and program version strings, the
 * account sets and extend data as a string.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    public interface IProductCustomDataService
    {
        FTPAccount GetErpPatchFTPAccount();
        String GetProductVersion();
        List<AccountSet> GetProductAccountSets();
        String GetExtendData();
        String GetProgramVersion();
    }
}
