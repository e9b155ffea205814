using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class VeeamInfoControl
    {
        public List<VeeamInfoClass> GetInfo()
        {
            var infos = new List<VeeamInfoClass>();
            DbActionControl da = new DbActionControl();
            
            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Veeam);
                Parallel.ForEach(devices, (device) =>
                {
                    try
                    {
                        var info = new VeeamInfoClass();
                        info.DeviceID = device.ID;
                        info.ServerIP = device.Ip;
                        info.ServerPort = device.Port;
                        info.UserAcc = device.Acc;
                        if ((device.Pwd != null) && (!String.IsNullOrEmpty(device.Pwd)))
                            info.UserPwd = CommonActionControl.StringEncrypt.aesDecryptBase64(device.Pwd);
                        if ((!String.IsNullOrEmpty(info.ServerIP)) && (info.ServerIP != "0.0.0.0") )
                        {
                            SummaryInfo(ref info);
                            da.InsertData(info);
                            // The body runs on several threads at once and List<T> does not
                            // support concurrent Add, hence the lock.
                            lock (infos)
                            {
                                infos.Add(info);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                throw;
            } 
            return infos;
        }

        /// <summary>
        /// Makes two calls. First, a POST to sessionMngr with Basic credentials, whose returned
        /// string becomes the X-RestSvcSessionId header. Second, a GET of job_statistics carrying
        /// that header alone. Because info is passed by ref, the caller's variable ends up pointing
        /// at a new object built from the response.
        /// </summary>
        private void SummaryInfo(ref VeeamInfoClass info)
        {
            try
            {
                string url = string.Format("http://{0}:{1}/api/sessionMngr/?v=latest", info.ServerIP, info.ServerPort);
                string url1 = string.Format("http://{0}:{1}/api/reports/summary/job_statistics", info.ServerIP, info.ServerPort);
                int HttpStatusCode = 0;
                string str = string.Format("{0}:{1}", info.UserAcc, info.UserPwd);
                // The Basic value is the Base64 of "user:password" in UTF-8, so "u:p" becomes
                // "dTpw".
                byte[] bStr = Encoding.GetEncoding("utf-8").GetBytes(str);
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(bStr)));
                string ResponseContent = CommonActionControl.NetService.GetResponse(CommonActionControl.NetService.HttpMethod.Post, url, "", ref HttpStatusCode, "", headers, "X-RestSvcSessionId");
                // Authorization is removed so the second request authenticates by the session
                // header only.
                headers.Remove("Authorization");
                headers.Add("X-RestSvcSessionId", ResponseContent);

                ResponseContent = CommonActionControl.NetService.GetResponse(CommonActionControl.NetService.HttpMethod.Get, url1, "", ref HttpStatusCode, "", headers, "");

                // Element lookups must use this namespace. A missing element yields null, whose
                // .Value throws, and int.Parse throws on non-numeric text. Either one aborts
                // SummaryInfo, so the device is logged but not inserted.
                XDocument xdoc = XDocument.Parse(ResponseContent);
                XNamespace xd = "http://www.veeam.com/ent/v1.0";
                // xdoc.Elements() yields only the root element, so the query produces at most one
                // record.
                var qry = xdoc.Elements().Select(x => new VeeamInfoClass
                {
                    RunningJobs = int.Parse(x.Element(xd + "RunningJobs").Value),
                    ScheduledJobs = int.Parse(x.Element(xd + "ScheduledJobs").Value),
                    ScheduledBackupJobs = int.Parse(x.Element(xd + "ScheduledBackupJobs").Value),
                    ScheduledReplicaJobs = int.Parse(x.Element(xd + "ScheduledReplicaJobs").Value),
                    TotalJobRuns = int.Parse(x.Element(xd + "TotalJobRuns").Value),
                    SuccessfulJobRuns = int.Parse(x.Element(xd + "SuccessfulJobRuns").Value),
                    WarningsJobRuns = int.Parse(x.Element(xd + "WarningsJobRuns").Value),
                    FailedJobRuns = int.Parse(x.Element(xd + "FailedJobRuns").Value),
                    MaxJobDuration = int.Parse(x.Element(xd + "MaxJobDuration").Value),
                    MaxBackupJobDuration = int.Parse(x.Element(xd + "MaxBackupJobDuration").Value),
                    MaxReplicaJobDuration = int.Parse(x.Element(xd + "MaxReplicaJobDuration").Value),
                    MaxDurationBackupJobName = x.Element(xd + "MaxDurationBackupJobName").Value,
                    MaxDurationReplicaJobName = x.Element(xd + "MaxDurationReplicaJobName").Value
                });

                // Only DeviceID, ServerIP and ServerPort are copied onto the new record; the
                // account and password of the original do not carry over.
                var item = qry.FirstOrDefault();
                if (item != null)
                {
                    item.DeviceID = info.DeviceID;
                    item.ServerIP = info.ServerIP;
                    item.ServerPort = info.ServerPort;
                    info = item;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
