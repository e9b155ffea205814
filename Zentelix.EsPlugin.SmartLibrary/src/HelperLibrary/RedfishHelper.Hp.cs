/*
 * Reads the Redfish systems collection from a server, then fetches each listed system and turns it
 * into a host device record added to the given iLO info object. The shared AuthHeader, ApiHost and
 * ApiPath values are set first and ApiPath is re-pointed before each ApiContent call, so each
 * request's target depends on that order. Health values come from the Oem.Hpe block, or from
 * Oem.Hp when Hpe is missing. Any failure is logged and rethrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Web;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    /// <summary>
    /// Redfish Base
    /// </summary>
    public partial class RedfishHelper
    {
        /// <summary>
        /// 取得HP主機Devices
        /// </summary>
        public void HpDevices(ClassLibrary.RMS.iLOInfoClass iLO)
        {
            try
            {
                // Credentials and host go into shared state that ApiContent reads, and they stay
                // set after this method returns.
                AuthHeader.Account = iLO.UserAcc;
                AuthHeader.Password = iLO.UserPwd;
                ApiHost = iLO.ServerIP;
                ApiPath = "/redfish/v1/systems/";

                dynamic rspBase = JObject.Parse(ApiContent());
                List<string> members = new List<string>();

                // Each member's @odata.id is a path that becomes ApiPath for a follow-up request
                // to that system.
                foreach (var item in rspBase.Members)
                {
                    members.Add((string)item["@odata.id"]);
                }

                foreach (string item in members)
                {
                    ApiPath = item;
                    dynamic model = JObject.Parse(ApiContent());

                    ClassLibrary.RMS.iLOInfoClass.HostDevice hostDevice = new ClassLibrary.RMS.iLOInfoClass.HostDevice()
                    {
                        HostId = model.UUID,
                        HostName = model.HostName,
                        Model = model.Model,
                        BiosVersion = model.BiosVersion,
                        SerialNumber = model.SerialNumber
                    };
                    var Oem = model.Oem;
                    var hpe = Oem.Hpe;
                    // If neither Oem.Hpe nor Oem.Hp is present, hpe stays null and the next member
                    // access throws, which lands in the catch block.
                    if (hpe == null)
                    {
                        hpe = Oem.Hp;
                    }
                    hostDevice.HostOs = hpe.HostOS.OsName;
                    hostDevice.AgentlessManagementServiceHealth = hpe.AggregateHealthStatus.AgentlessManagementService;
                    // The null-conditional short-circuits the whole chain, so a category missing
                    // from AggregateHealthStatus leaves that field null instead of throwing.
                    hostDevice.BiosOrHardwareHealth = hpe.AggregateHealthStatus.BiosOrHardwareHealth?.Status.Health;
                    hostDevice.FansHealth = hpe.AggregateHealthStatus.Fans?.Status.Health;
                    hostDevice.MemoryHealth = hpe.AggregateHealthStatus.Memory?.Status.Health;
                    hostDevice.NetworkHealth = hpe.AggregateHealthStatus.Network?.Status.Health;
                    hostDevice.PowerSuppliesHealth = hpe.AggregateHealthStatus.PowerSupplies?.Status.Health;
                    hostDevice.ProcessorsHealth = hpe.AggregateHealthStatus.Processors?.Status.Health;
                    hostDevice.SmartStorageBatteryHealth = hpe.AggregateHealthStatus.SmartStorageBattery?.Status.Health;
                    hostDevice.StorageHealth = hpe.AggregateHealthStatus.Storage?.Status.Health;
                    hostDevice.TemperaturesHealth = hpe.AggregateHealthStatus.Temperatures?.Status.Health;
                    // A device is added only after all its fields are read, so a system that
                    // throws midway adds nothing.
                    iLO.HostDevices.Add(hostDevice);
                }
            }
            catch (Exception ex)
            {
                new DbActionControl().ExceptionLog(ex);
                // Devices added before the failure remain in iLO.HostDevices.
                throw;
            }
        }
    }
}
