using System;
using System.IO;
using System.Net;
using System.Web;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The licence of this client (eSLicense.xml in the config folder) and the cloud access token
    /// issued for it.
    /// </summary>
    public static class LicenseUtils
    {
        private const string LogFileName = "LicenseUtils";

        /// <summary>
        /// Throws when the licence file is missing or unreadable.
        /// </summary>
        public static EsLicense ReadEsLicense()
        {
            return SerializationUtils.XmlDeserializeFromFile<EsLicense>(PathUtils.EsLicensePath);
        }

        public static void SaveEsLicense(EsLicense license)
        {
            File.WriteAllText(PathUtils.EsLicensePath, SerializationUtils.XmlSerialize(license));
        }

        public static string GetCustomerCode()
        {
            return Read(l => l.ServiceCode);
        }

        public static string GetCustomerID()
        {
            return Read(l => l.CustomerID);
        }

        public static string GetRegisterCode()
        {
            return Read(l => l.RegisterCode);
        }

        public static string GetAccessToken(string proxyAddress)
        {
            return GetAccessToken(null, proxyAddress);
        }

        public static string GetAccessToken(string oldToken, string proxyAddress)
        {
            return GetAccessToken(null, oldToken, proxyAddress);
        }

        /// <summary>
        /// Asks the cloud for an access token for the given licence, or the saved one when none is
        /// given ({EsCloudApi}/accesstoken); the old token, when given, is sent along to be
        /// replaced. Returns an empty string on failure.
        /// </summary>
        public static string GetAccessToken(EsLicense license, string oldToken, string proxyAddress)
        {
            try
            {
                license = license ?? ReadEsLicense();
                string data = string.Format("customerId={0}&registerCode={1}&esAccount={2}&oldToken={3}",
                    HttpUtility.UrlEncode(license.CustomerID), HttpUtility.UrlEncode(license.RegisterCode),
                    HttpUtility.UrlEncode(license.EsAccount), HttpUtility.UrlEncode(oldToken ?? string.Empty));
                HttpStatusCode statusCode;
                string content;
                HttpUtils.HttpFormPost(EsCloudUrlUtils.EsCloudApi + "/accesstoken", data, proxyAddress, out statusCode, out content);
                var response = SerializationUtils.JsonDeserialize<ResponseBase>(content);
                if (response != null && "0".Equals(response.Code))
                    return response.Data ?? string.Empty;
                FileLog.LogException(LogFileName, "GetAccessToken refused: " + (response == null ? content : response.ErrMsg), null);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "GetAccessToken", ex);
            }
            return string.Empty;
        }

        private static string Read(Func<EsLicense, string> field)
        {
            try
            {
                return field(ReadEsLicense()) ?? string.Empty;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "ReadEsLicense", ex);
                return string.Empty;
            }
        }
    }
}
