using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Uploads the waiting files of the send folder (I_&lt;typeKey&gt;_&lt;time&gt;_W.txt, records
    /// ended by the split string) to {EsCloudApi}/upload/&lt;typeKey&gt;, once a minute and at once
    /// when asked; a file is deleted when all its records were accepted.
    /// </summary>
    internal sealed class DataUploadService : ServiceComponent, IDataUploadService
    {
        private const string LogFileName = "DataUploadService";
        private static readonly Regex WaitingFile = new Regex(@"^[IT]_(?<typeKey>.+)_\d{17}_W\.txt$");

        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly object _uploadLock = new object();
        private Thread _thread;
        private volatile bool _cancel;

        public int UploadInterval { get; set; } = 60000;

        public void Start()
        {
            if (_thread != null)
                return;
            _cancel = false;
            _thread = new Thread(Loop) { IsBackground = true, Name = LogFileName };
            _thread.Start();
        }

        public void Stop()
        {
            _cancel = true;
            _signal.Set();
            if (_thread != null)
                _thread.Join(5000);
            _thread = null;
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void RequestUpload()
        {
            if (_thread == null)
                UploadWaitingFiles();
            else
                _signal.Set();
        }

        public void RequestDerictUpload(string dataInterface, string data, out string responseData)
        {
            Post(UploadUrl(dataInterface), data, 30000, out responseData);
        }

        public void RequestDerictUpload(string api, string typeKey, string data, int timeout, out string responseData)
        {
            Post(api, data, timeout, out responseData);
        }

        /// <summary>
        /// Uploads every waiting file; returns how many were uploaded.
        /// </summary>
        internal int UploadWaitingFiles()
        {
            int uploaded = 0;
            lock (_uploadLock)
            {
                foreach (var file in new DirectoryInfo(PathUtils.SendDataPath).GetFiles("*_W.txt"))
                {
                    var match = WaitingFile.Match(file.Name);
                    if (!match.Success)
                        continue;
                    try
                    {
                        string url = UploadUrl(match.Groups["typeKey"].Value);
                        foreach (var record in File.ReadAllText(file.FullName, Encoding.UTF8).Split(new[] { PluginDispatchServiceContainer.SplitString }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string response;
                            Post(url, record, 30000, out response);
                        }
                        file.Delete();
                        uploaded++;
                    }
                    catch (Exception ex)
                    {
                        FileLog.LogException(LogFileName, "Upload " + file.Name, ex);
                    }
                }
            }
            return uploaded;
        }

        private void Loop()
        {
            while (!_cancel)
            {
                UploadWaitingFiles();
                _signal.WaitOne(UploadInterval);
            }
        }

        private static string UploadUrl(string typeKey)
        {
            return string.Format("{0}/upload/{1}?customerCode={2}&esId={3}&accessToken={4}", EsCloudUrlUtils.EsCloudApi,
                HttpUtility.UrlEncode(typeKey), HttpUtility.UrlEncode(LicenseUtils.GetCustomerCode()),
                EsClientDeviceUtils.ReadEsId(), HttpUtility.UrlEncode(LicenseUtils.GetAccessToken(ProxyAddress)));
        }

        private static string ProxyAddress
        {
            get { return EsClientConfigUtils.ReadEsClientConfig(LogFileName).ProxyAddress; }
        }

        private static void Post(string url, string data, int timeout, out string responseData)
        {
            HttpStatusCode statusCode;
            HttpUtils.HttpPost(url, data, ProxyAddress, timeout, out statusCode, out responseData);
        }
    }
}
