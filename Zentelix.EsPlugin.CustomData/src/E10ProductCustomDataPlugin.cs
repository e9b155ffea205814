/*
 * Reads the product version from a version file that PathUtils locates: GetProductVersion
 * deserializes the file as XML into VersionObject and returns its Version. Any failure is logged
 * and gives an empty string. The other overrides return fixed or empty values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zentelix.EsClient.Appilication;


namespace Zentelix.EsPlugin.CustomData
{
    public class E10ProductCustomDataPlugin: ProductCustomDataPluginBase
    {
        const string LogFileName = "E10ProductCustomDataPlugin";


        public override string GetProductVersion()
        {
            string result = "";
            try
            {
                string versionPath;
                // When no version path is found, the method returns "" without logging.
                if (PathUtils.TryGetVersionPath(out versionPath))
                {
                    VersionObject vo = SerializationUtils
                        .XmlDeserialize<VersionObject>(File.ReadAllText(versionPath));

                    result = vo.Version;
                }
            }
            catch (Exception ex)
            {
                base.ExceptionLog(LogFileName, ex);
            }

            return result;
        }


        
        public override string GetProgramVersion()
        {
            string result = "";
            return result;
        }


        public override FTPAccount GetErpPatchFTPAccount()
        {
            // Each call builds a new FTPAccount with fixed credentials.
            return new FTPAccount
            {
                FTPUser = "Patch@zentelix.com",
                FTPPassword = "28682266"
            };
        }


        public override List<AccountSet> GetProductAccountSets()
        {
            var list = new List<AccountSet>();
            return list;
        }

        public override string GetExtendData()
        {
            return "";
        }

    }
}
