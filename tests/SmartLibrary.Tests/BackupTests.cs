using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup;

namespace SmartLibrary.Tests
{
    public class BackupTests
    {
        readonly DbActionControl da = Db.Control();

        [Fact]
        public void VeeamJobStatisticsOverRest()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/api/");
            http.Start();
            string auth = null, session = null;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = http.GetContext();
                        if (c.Request.HttpMethod == "POST" && c.Request.Url.AbsolutePath == "/api/sessionMngr/")
                        {
                            auth = c.Request.Headers["Authorization"];
                            c.Response.Headers["X-RestSvcSessionId"] = "S-1";
                        }
                        else if (c.Request.Url.AbsolutePath == "/api/reports/summary/job_statistics")
                        {
                            session = c.Request.Headers["X-RestSvcSessionId"];
                            var xml = "<JobStatisticsReportFrame xmlns=\"http://www.veeam.com/ent/v1.0\">" + string.Concat(new[] { "RunningJobs", "ScheduledJobs", "ScheduledBackupJobs", "ScheduledReplicaJobs", "TotalJobRuns", "SuccessfulJobRuns", "WarningsJobRuns", "FailedJobRuns", "MaxJobDuration", "MaxBackupJobDuration", "MaxReplicaJobDuration" }.Select((n, i) => $"<{n}>{i + 1}</{n}>"))
                                + "<MaxDurationBackupJobName>Nightly</MaxDurationBackupJobName><MaxDurationReplicaJobName/></JobStatisticsReportFrame>";
                            var body = Encoding.UTF8.GetBytes(xml);
                            c.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        c.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();

            var device = Db.Device(DeviceInfoClass.Item.Veeam);
            device.Operator = "U"; device.Port = port; device.Acc = "veeam"; device.Pwd = CommonActionControl.StringEncrypt.aesEncryptBase64("secret");
            da.UpdateDevice(device);
            Zentelix.EsPlugin.SmartLibrary.HelperLibrary.MemoryCache<System.Collections.Generic.List<DeviceInfoClass.Row>>.Remove("deviceRecords");

            var info = Assert.Single(new VeeamInfoControl().GetInfo());
            http.Stop();
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("veeam:secret")), auth);
            Assert.Equal("S-1", session);
            Assert.Equal(8, info.FailedJobRuns);
            Assert.Equal("Nightly", info.MaxDurationBackupJobName);
            Assert.Equal(8L, Db.Scalar<long>("SELECT FailedJobRuns FROM VeeamInfo WHERE DeviceID = @ID", new { device.ID }));
        }
    }
}
