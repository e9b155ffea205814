/*
 * Reads a Dell iDRAC over Redfish and fills the passed iDRACInfoClass with one HostDevice per
 * system and one StorageDrive per physical drive. Each request works by setting the shared ApiPath
 * and then calling ApiContent, so the credentials and host must be set first. Link lists are
 * collected before any path is changed. The walk goes from the systems collection to each system,
 * then to its storage controllers, then to their drives. Any failure is logged and rethrown.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;


namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    public partial class RedfishHelper
    {
        /// <summary>
        /// Only appends to iDRAC.HostDevices and iDRAC.StorageDrives and never clears them, so
        /// calling this twice on the same object adds the same entries again.
        /// </summary>
        public void DellDevices(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS.iDRACInfoClass iDRAC)
        {
            try
            {
                // These three values are reused by every ApiContent call below, so they must be
                // set before the first request.
                AuthHeader.Account = iDRAC.UserAcc;
                AuthHeader.Password = iDRAC.UserPwd;
                ApiHost = iDRAC.ServerIP;
                //=== Host Device Info ===//
                ApiPath = "/redfish/v1/Systems/";
                dynamic hostObj = JObject.Parse(ApiContent());
                List<string> uriSu = new List<string>();

                // Collection members carry only "@odata.id" links, which are gathered first
                // because ApiPath is overwritten while each system is fetched.
                foreach (var member in hostObj.Members)
                {
                    uriSu.Add((string)member["@odata.id"]);
                }
                foreach (var su in uriSu)
                {
                    ApiPath = su;
                    dynamic eachObj = JObject.Parse(ApiContent());
                    // Values are copied from the dynamic JSON, so a property missing from the
                    // system resource surfaces here as a runtime failure and not at compile time.
                    Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS.iDRACInfoClass.HostDevice sn = new Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS.iDRACInfoClass.HostDevice
                    {
                        HostId = eachObj.UUID,
                        HostName = eachObj.HostName,
                        HostModel = eachObj.Model,
                        BiosVersion = eachObj.BiosVersion,
                        SerialNumber = eachObj.SerialNumber,
                        MemorySize = eachObj.MemorySummary.TotalSystemMemoryGiB,
                        MemoryStatus = eachObj.MemorySummary.Status.Health,
                        ProcessorRealCount = eachObj.ProcessorSummary.Count,
                        ProcessorLogicalCount = eachObj.ProcessorSummary.LogicalProcessorCount,
                        ProcessorModel = eachObj.ProcessorSummary.Model,
                        ProcessorStatus = eachObj.ProcessorSummary.Status.Health,
                        SystemHealth = eachObj.Status.Health,

                    };
                    iDRAC.HostDevices.Add(sn);

                    //=== Each Storage Summary ===//
                    ApiPath = su + "/Storage";
                    // The storage collection is addressed relative to the current system's own
                    // URI.
                    dynamic storageObj = JObject.Parse(ApiContent());
                    List<string> uriStore = new List<string>();

                    foreach (var member in storageObj.Members)
                    {
                        uriStore.Add((string)member["@odata.id"]);
                    }

                    foreach (var st in uriStore)
                    {
                        ApiPath = st;
                        dynamic stObj = JObject.Parse(ApiContent());
                        int driveCount = (int)stObj["Drives@odata.count"];
                        // Controllers that report no drives are skipped without any further
                        // request.
                        if (driveCount > 0)
                        {
                            List<string> uriDriveSource = new List<string>();
                            //=== Get Drive's URI ===//
                            foreach (var dr in stObj.Drives)
                            {
                                uriDriveSource.Add((string)dr["@odata.id"]);
                            }

                            //=== Drive Details ===//
                            foreach (var st_dr in uriDriveSource)
                            {
                                ApiPath = st_dr;
                                dynamic drObj = JObject.Parse(ApiContent());
                                // Bytes divided by 1024 three times gives GiB, and the decimal
                                // cast keeps the fraction, so 480103981056 bytes becomes about
                                // 447.13.
                                Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS.iDRACInfoClass.StorageDrive dr = new Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS.iDRACInfoClass.StorageDrive
                                {
                                    DriveId = drObj.Id,
                                    DriveName = drObj.Name,
                                    DriveModel = drObj.Model,
                                    SerialNumber = drObj.SerialNumber,
                                    DriveCapacitySize = (decimal)drObj.CapacityBytes / 1024 / 1024 / 1024,
                                    DriveUsedSize = (decimal)drObj.Oem.Dell.DellPhysicalDisk.UsedSizeInBytes / 1024 / 1024 / 1024,
                                    DriveHealth = drObj.Status.Health,
                                };
                                iDRAC.StorageDrives.Add(dr);
                            } 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before the failure stay in the lists, and the bare throw rethrows
                // the original exception with its stack trace intact.
                DbActionControl db = new DbActionControl();
                db.ExceptionLog(ex);
                throw;
            }
        }
    }
}
