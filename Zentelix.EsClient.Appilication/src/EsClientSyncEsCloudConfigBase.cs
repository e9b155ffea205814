/*
 * Runs a subclass's DoUpdate on a background thread whenever an update is requested, and lazily
 * caches the client config and an access token for that work. Start creates the thread, and
 * RequestUpdate signals a manual-reset event the thread waits on. Stop sets the cancel flag,
 * signals the event and waits for a running update to end. A request made before Start leaves the
 * event set, so the worker runs an update as soon as it starts.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    internal abstract class EsClientSyncEsCloudConfigBase : ServiceComponent, IEsClientSyncEsCloudConfig
    {
        /// <summary>
        /// Manual-reset, so a signal stays set until the worker resets it. Several requests made
        /// before that reset lead to a single update.
        /// </summary>
        private readonly ManualResetEvent _broadcastMre = new ManualResetEvent(false);
        private Thread _broadcastThread;

        private EsClientConfig _currentConfig;
        

        private string _accessToken;

        protected abstract string LogFileName { get; }

        protected abstract string ThreadName { get; }

        protected abstract void DoUpdate();

        public EsClientConfig EsClientConfig
        {
            get
            {
                if (_currentConfig == null)
                {
                    _currentConfig = EsClientConfigUtils.ReadEsClientConfig();
                }
                return _currentConfig;
            }
        }

        public string AccessToken
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_accessToken))
                {
                    try
                    {
                        // If the call fails, the error is logged and the token stays empty, so the
                        // next read tries again.
                        _accessToken = LicenseUtils.GetAccessToken(EsClientConfig.ProxyAddress);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("获取token异常 ", ex);
                    }

                }
                return _accessToken;
            }
        }

        /// <summary>
        /// Marked volatile so the worker thread sees a Stop made on another thread.
        /// </summary>
        private volatile bool _cancel;
        public bool IsCancel
        {
            get { return _cancel; }
            private set { _cancel = value; }
        }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            Initialize();
            _broadcastThread.Start();
        }
        private void Initialize()
        {
            // Each Start creates a new thread and clears the cancel flag left by an earlier Stop.
            _broadcastThread = new Thread(Execute) { IsBackground = true, Name = ThreadName };
            IsCancel = false;
        }

        private void Execute()
        {
            while (!IsCancel)
            {
                try
                {
                    // Reset right after waking, so a request made during an update starts
                    // another one.
                    _broadcastMre.WaitOne();
                    _broadcastMre.Reset();
                    IsRunning = true;
                    // A wake caused by Stop ends the loop here without calling DoUpdate.
                    if (IsCancel)
                    {
                        break;
                    }
                    DoUpdate();
                }
                catch (Exception ex)
                {
                    // An exception from DoUpdate is logged, and the loop goes back to waiting for
                    // the next request.
                    ExceptionLog("Broadcast Failed", ex);
                }
                finally
                {
                    IsRunning = false;
                }
            }
        }

        public void Stop()
        {
            IsCancel = true;
            _broadcastMre.Set();
            int count = 0;
            // Polls every 100 ms and aborts the worker after more than 25 polls, about 2.6
            // seconds. If Stop arrived during an update, the worker exits without resetting the
            // event, so a later Start runs an update at once.
            while (IsRunning)
            {
                Thread.Sleep(100);
                DebugLog("Waiting Thread Stop:" + (++count));
                if (count > 25)
                {
                    DebugLog("Thread.Abort();");
                    _broadcastThread.Abort();
                }
            }
        }
        protected void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        [Conditional("DEBUG")]
        protected void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

        public virtual void RefreshCache()
        {
            // Re-reads the config and clears the token, so the next AccessToken read fetches a new
            // one with the current proxy address.
            _currentConfig = EsClientConfigUtils.ReadEsClientConfig();
            _accessToken = null;
        }

        /// <summary>
        /// Wakes the worker; if it is mid-update, another update follows.
        /// </summary>
        public void RequestUpdate()
        {
            DebugLog(string.Format("RequestUpdate"));
            _broadcastMre.Set();
        }
    }
}
