/*
 * Fetches the Redfish systems collection using the address and credentials from the given XCC
 * record. It then requests each listed system and appends one HostDevice per system to that
 * record's HostDevices. The shared AuthHeader, ApiHost and ApiPath fields are set before each
 * ApiContent call.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    public partial class RedfishHelper
    {
        public void LenovoDevices(ClassLibrary.RMS.XCCInfoClass XCC)
        {
            try
            {

                AuthHeader.Account = XCC.UserAcc;
                AuthHeader.Password = XCC.UserPwd;

                ApiHost = XCC.ServerIP;
                ApiPath = "/redfish/v1/systems/";
                dynamic responseOObject = Newtonsoft.Json.Linq.JObject.Parse(ApiContent());
                List<string> odataId = new List<string>();
                foreach (var item in responseOObject.Members)
                {
                    odataId.Add((string)item["@odata.id"]);
                }

                // Each member's @odata.id is used as the request path as-is, so ApiPath still
                // holds the last system's path when the method returns.
                foreach (var item2 in odataId)
                {
                    ApiPath = item2;
                    dynamic responseOObject2 = Newtonsoft.Json.Linq.JObject.Parse(ApiContent());


                    // Properties missing from the system JSON come through as null values.
                    ClassLibrary.RMS.XCCInfoClass.HostDevice lenovo = new ClassLibrary.RMS.XCCInfoClass.HostDevice
                    {
                        HostId = responseOObject2.UUID,
                        HostName = responseOObject2.HostName,
                        Model = responseOObject2.Model,
                        BiosVersion = responseOObject2.BiosVersion,
                        SerialNumber = responseOObject2.SerialNumber
                    };
                    dynamic lenovoData = responseOObject2.Oem.Lenovo;
                    // Devices are appended without clearing, so calling this again with the same
                    // XCC adds duplicates.
                    XCC.HostDevices.Add(lenovo);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and then rethrown with its original stack trace, such as
                // an unreachable host or unparsable JSON. Devices added before the failure stay in
                // XCC.HostDevices.
                ControlLibrary.DbActionControl dbaction = new ControlLibrary.DbActionControl();
                dbaction.ExceptionLog(ex);
                throw;
            }
        }
    }

}
