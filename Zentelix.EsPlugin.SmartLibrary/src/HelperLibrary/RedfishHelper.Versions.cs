/*
 * Reads version text from HP and Dell server management controllers by parsing Redfish JSON
 * replies with dynamic JObject access. Each method writes credentials, host and path onto this
 * shared helper instance before every ApiContent call, and those settings stay on the instance
 * afterwards. Failures are logged to the database and rethrown.
 */
using System;
using System.Web;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    public partial class RedfishHelper
    {
        /// <summary>
        /// Holds the login pair that each version method copies into AuthHeader.
        /// </summary>
        public class AuthInfo
        {
            public string Account { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// 取得HP版本
        /// </summary>
        public string HpVersion(iLOInfoClass iLO)
        {
            var viewversion = string.Empty;
            try
            {
                AuthHeader.Account = iLO.UserAcc;
                AuthHeader.Password = iLO.UserPwd;
                this.ApiHost = iLO.ServerIP;
                this.ApiPath = "/redfish/v1/";
                dynamic oResult = JObject.Parse(this.ApiContent());
                var oOem = oResult.Oem;
                // Oem.Hpe is checked first, falling back to Oem.Hp; if both are absent, reading
                // Manager raises an exception that the catch logs and rethrows.
                var oHpOem = oOem.Hpe;
                if (oHpOem == null)
                {
                    oHpOem = oOem.Hp;
                }
                if (oHpOem.Manager != null && oHpOem.Manager[0] != null)
                {
                    var oManager = oHpOem.Manager[0];
                    // The ManagerType of the first Manager entry becomes the result; without a
                    // Manager list, the empty string is returned.
                    viewversion = oManager.ManagerType;
                }
            }
            catch (System.Exception ex)
            {
                var dac = new DbActionControl();
                dac.ExceptionLog(ex);
                // A bare throw keeps the original stack trace for callers after logging.
                throw;
            }
            return viewversion;
        }

        /// <summary>
        /// 取得DELL iDRAC版本
        /// </summary>
        public string DellVersion(iDRACInfoClass iDRAC)
        {
            var viewversion = string.Empty;
            try
            {
                AuthHeader.Account = iDRAC.UserAcc;
                AuthHeader.Password = iDRAC.UserPwd;
                this.ApiHost = iDRAC.ServerIP;
                this.ApiPath = "/redfish/v1/Systems/System.Embedded.1";
                dynamic oResult = JObject.Parse(this.ApiContent());
                viewversion = oResult.Model;
                // The second request replaces ApiPath, so the model must be read first.
                this.ApiPath = "/redfish/v1/Managers/iDRAC.Embedded.1";
                oResult = JObject.Parse(this.ApiContent());
                var oiDRAC = oResult.FirmwareVersion;
                if (viewversion != null && oiDRAC != null)
                {
                    // For example, Model "R740" and FirmwareVersion "4.1" give "R740(iDRAC 4.1)";
                    // if either is missing, only the model, or null, is returned.
                    viewversion = string.Format("{0}(iDRAC {1})", viewversion, oiDRAC);
                }
            }
            catch (System.Exception ex)
            {
                var dac = new DbActionControl();
                dac.ExceptionLog(ex);
                throw;
            }
            return viewversion;
        }

        public RedfishHelper()
        {
            // AuthHeader must exist before the version methods set Account and Password, and the
            // port defaults to HTTPS 443.
            this.AuthHeader = new AuthInfo();
            this.ApiPort = 443;
        }
    }
}
