/*
 * Receives remote plugin requests from RabbitMQ and runs them. Start, Stop, Restart and
 * CheckConsumer each hold one mutex while they build or tear down the static consumer in
 * RabbitMQFactory; StartConsumer picks the broker address from the proxy settings and names a
 * fresh queue on every start. ProcessMessage checks the signature, records the session so a
 * repeated session is skipped, and runs the plugin through ExcutePlugin. Sync requests are waited
 * on and their result is logged remotely; other requests run in the background and send their
 * result to a callback API or save it as a file for the upload service.
 */
using Zentelix.Common;
using Zentelix.Common.Advanced;
using Zentelix.EsClient.Appilication.Properties;
using RabbitMQ.Client.Events;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    class RemotePluginDispatchService : ServiceComponent, IRemotePluginDispatchService
    {
        /// <summary>
        /// Serializes start, stop, restart and check. A Mutex is owned by the thread that acquired
        /// it: that thread may acquire it again, and only that thread may release it.
        /// </summary>
        private readonly Mutex _operationMutex = new Mutex();

        /// <summary>
        /// Session ids already handled, loaded once when the service is built;
        /// AnalysisDispatchMessage checks this list, adds to it and saves it.
        /// </summary>
        private ConsumeRecordList _consumeRecordList = RemoteMessageConsumeHelper.LoadConsumeRecord();

        /// <summary>
        /// Written after each data payload in the files that RequestUpload saves.
        /// </summary>
        const string SplitString = "4dec3227-4ad5-48b8-b766-49b4509138cc";

        const int TryTimes = 3;

        const int WaitTimeOutInterval = 5000;

        IDataUploadService _dataUploadService;

        EsClientConfig _esClientConfig;

        /// <summary>
        /// Set only after StartConsumer returns, and read by CheckConsumer to decide whether the
        /// consumer should be running.
        /// </summary>
        private volatile bool _isStarted;

        /// <summary>
        /// Serializes the file writes in RequestUpload.
        /// </summary>
        private object lockObj = new object();

        #region 远程指令

        const string ServiceCodeGetUrl = "{0}/esclientservice/{1}/servicecode";

        #endregion

        #region 日志

        const string LogFileName = "RemotePluginDispatchService";

        #endregion

        #region 远程插件触发相关

        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            DebugLog("Start");
            // Acquired before the try, so a TimeoutException while waiting skips the finally and
            // never releases a mutex this thread does not hold.
            GetOperationRight();
            try
            {
                Initialize();
                StartConsumer();
                // InitEventingBasicConsumer logs and swallows its own connect errors, so this is
                // set even when the broker could not be reached; CheckConsumer later finds no
                // running consumer and tries again.
                _isStarted = true;
            }
            catch (Exception ex)
            {
                ExceptionLog("Error in Start,Rool Back", ex);
                try
                {
                    // Rolls back a partial start. Because the mutex is reentrant for this thread,
                    // Stop can acquire it again, and its own release leaves the outer hold for the
                    // finally below. Any error from Stop is dropped, and the original exception is
                    // rethrown with its stack.
                    Stop();
                }
                catch (Exception)
                {

                }
                throw;
            }
            finally
            {
                ReleaseOperationRight();
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            DebugLog("Stop");
            GetOperationRight();
            try
            {
                ShutDownConsumer();
                _isStarted = false;
            }
            finally
            {
                ReleaseOperationRight();
            }
        }

        public void Restart()
        {
            DebugLog("Restart");
            GetOperationRight();
            try
            {
                // Tears down only when started, then rereads the config so a changed MQ address
                // takes effect on the new connection.
                if (_isStarted)
                {
                    ShutDownConsumer();
                    _isStarted = false;
                }
                Initialize();
                StartConsumer();
                _isStarted = true;
            }
            finally
            {
                ReleaseOperationRight();
            }
        }

        /// <summary>
        /// 检查连接支持
        /// </summary>
        public void CheckConsumer()
        {
            // The outer catch also takes a TimeoutException from GetOperationRight, so a check
            // never throws to its caller.
            try
            {
                GetOperationRight();
                try
                {
                    if (!_isStarted)
                    {
                        return;
                    }
                    // Rebuilds the consumer when it is missing, not running, or its channel is
                    // gone or closed; because automatic recovery is off, this is the reconnect
                    // path.
                    if (RabbitMQFactory.EventingBasicConsumer == null ||
                        !RabbitMQFactory.EventingBasicConsumer.IsRunning ||
                        RabbitMQFactory.EventingBasicConsumer.Model == null ||
                        !RabbitMQFactory.EventingBasicConsumer.Model.IsOpen)
                    {
                        try
                        {
                            DebugLog("Shutdown Consumer Begin");
                            ShutDownConsumer();
                            DebugLog("Shutdown Consumer Success");
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("Shutdown Consumer Error!", ex);
                        }
                        // Runs even if the shutdown failed; each start declares a new queue with a
                        // fresh name.
                        try
                        {
                            DebugLog("Start Consumer Begin");
                            StartConsumer();
                            DebugLog("Start Consumer Success");
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("Start Consumer Error!", ex);
                        }
                    }
                    else
                    {
                        DebugLog("Consumer is running");
                    }
                }
                finally
                {
                    ReleaseOperationRight();
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("ReStart Consumer Error!", ex);
            }
        }

        IDataUploadService DataUploadService
        {
            // Resolved on first use and cached; while the provider returns null, it is asked again
            // on the next access.
            get { return _dataUploadService ?? (_dataUploadService = (IDataUploadService)ResourceServiceProvider.GetService(typeof(IDataUploadService), null)); }
        }

        private void GetOperationRight()
        {
            int test = 0;
            // The wait grows with each try: 5000 ms, then 10000, then 15000. After the third
            // timeout test equals TryTimes and the method throws, about 30 seconds after it began.
            while (!_operationMutex.WaitOne((++test) * WaitTimeOutInterval))
            {
                if (test == TryTimes)
                {
                    throw new TimeoutException(MsgLibrary.RemotePluginDispatchServiceOperationTimeOut);
                }
            }
        }

        private void ReleaseOperationRight()
        {
            // Must run on the thread that called GetOperationRight, since a Mutex cannot be
            // released by another thread.
            _operationMutex.ReleaseMutex();
        }

        private void Initialize()
        {
            // Must run before StartConsumer, which reads MqAddress from this config;
            // UploadMessageLog also takes its HTTP proxy from it.
            _esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
        }

        private void StartConsumer()
        {
            // The routing key is the customer code and the device id joined by "__". For customer
            // "C1" and device "E9", the key is "C1__E9" and the queue is "C1__E9__" followed by 32
            // hex digits, so each start declares a new queue.
            var licenseId = LicenseUtils.GetCustomerCode() + "__" + EsClientDeviceUtils.ReadEsId();
            var qName = licenseId + "__" + Guid.NewGuid().ToString("N");
            try
            {
                ProxyConfig ProxyConfig = ProxySetHelper.ReadProxyConfig();
                var mqAdds = _esClientConfig.MqAddress;
                var proxyType = ProxyConfig.ProxyType;
                var mqData = new StringBuilder("proxyType:");
                mqData.Append(proxyType);
                mqData.Append("mqProxy:");
                mqData.Append(mqAdds);
                DebugLog(mqData.ToString());
                // Only proxy type "3" with a non-blank MqAddress overrides the broker address,
                // splitting it at the first colon. "abc:5673" gives host "abc" and port 5673.
                // "abc:x" or "abc:1:2" keeps host "abc", but the port does not parse, so
                // EsCloudDefaultMqPort is used. An address with no colon, or with a colon first,
                // is only logged, and the host and port keep their earlier values.
                if (("3".Equals(proxyType)) && (!string.IsNullOrWhiteSpace(mqAdds)))
                {
                    DebugLog("begin");
                    var firstIndexOf = mqAdds.IndexOf(":");
                    if (firstIndexOf > 0)
                    {
                        var mq_Host = mqAdds.Substring(0, firstIndexOf);
                        var port = mqAdds.Substring(firstIndexOf + 1);
                        int mq_Port;
                        if (!Int32.TryParse(port, out mq_Port))
                        {
                            mq_Port = EsCloudUrlUtils.EsCloudDefaultMqPort;
                        }
                        DebugLog(mq_Host + mq_Port);

                        RabbitMQFactory.MQ_Host = mq_Host;
                        RabbitMQFactory.MQ_Port = mq_Port;
                    }
                    else
                    {
                        DebugLog("MqAddress invalid, value is " + mqAdds);
                    }
                }
                else
                {
                    // Any other proxy type, or a blank MqAddress, goes back to the default host
                    // and port.
                    RabbitMQFactory.ResetHostAndPort();
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the consumer still starts with whatever host and
                // port are set.
                ExceptionLog("获取代理服务器地址失败", ex);
            }
            RabbitMQFactory.QueueName = qName;
            RabbitMQFactory.RoutingKey = licenseId;
            RabbitMQFactory.InitEventingBasicConsumer();
            RabbitMQFactory.ProcessMessageAction = ProcessMessage;
        }

        private void ProcessMessage(string signMsg)
        {
            try
            {
                // signMsg is the Base64-decoded text from RabbitMQFactory; its message field is
                // itself a JSON string.
                var res = SerializationUtils.JsonDeserialize<SignaturedMessage>(signMsg);
                DispatchMessage message = null;
                try
                {
                    // A parse failure here is logged but does not stop processing; the signature
                    // below is checked against the raw message string, not the parsed object.
                    message = SerializationUtils.JsonDeserialize<DispatchMessage>(res.message);
                }
                catch (Exception ex)
                {
                    ExceptionLog("Signatured Message Serialization Error", ex);
                }
                if (!SignatureUtils.VerifySignature(res.signature, res.message))
                {
                    DebugLog("Illegal request");
                    return;
                }
                UploadMessageLog(message.sessionId, "ConsumeMQ", "", "ConsumeMQ");
                // Parses the message again through the consumed-session check, which returns null
                // for a session already handled or for text that cannot be processed, so
                // duplicates stop here.
                message = AnalysisDispatchMessage(res.message);
                if (message == null)
                {
                    return;
                }
                // Sync requests run the plugin on a pool thread through the delegate's BeginInvoke
                // and wait up to 500000 ms (8 minutes 20 seconds). The result is reported only
                // through UploadMessageLog.
                if (message.header.communicationType == CommunicationType.Sync)
                {
                    Thread threadToKill = null;
                    Func<DispatchMessage, PluginExecuteResultGetResponse> wrappedWebPageGetter = new Func<DispatchMessage, PluginExecuteResultGetResponse>((mes) =>
                    {
                        PluginExecuteResultGetResponse res1 = new PluginExecuteResultGetResponse();
                        try
                        {
                            // Records the pool thread running the plugin, so the waiter below can
                            // abort it on timeout.
                            threadToKill = Thread.CurrentThread;
                            return ExcutePlugin(message);
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("插件执行异常", ex);
                            UploadMessageLog(message.sessionId, "", "PLUGIN_EXECUTE_FAILED", "");
                            res1.code = "1";
                            res1.errMsg = ex.Message;
                            res1.data = "";
                            return res1;
                        }
                    });

                    try
                    {
                        var task = wrappedWebPageGetter.BeginInvoke(message, null, null);
                        if (task.AsyncWaitHandle.WaitOne(500000))
                        {
                            PluginExecuteResultGetResponse pluginRes = wrappedWebPageGetter.EndInvoke(task);
                            UploadMessageLog(message.sessionId, "ResponseFromEsclient", "", SerializationUtils.JsonSerialization(pluginRes));
                        }
                        else
                        {
                            // On timeout, aborts the plugin's thread and reports a code "1" result
                            // with a time-out message.
                            threadToKill.Abort();
                            PluginExecuteResultGetResponse pluginRes = new PluginExecuteResultGetResponse();
                            pluginRes.code = "1";
                            pluginRes.errMsg = "Plugin Execute Time Out!";
                            pluginRes.data = "";
                            UploadMessageLog(message.sessionId, "ResponseFromEsclient", "", SerializationUtils.JsonSerialization(pluginRes));
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("获取插件执行结果异常", ex);
                    }
                }
                else
                {
                    // Other requests log the start, then run the plugin in the background; the
                    // callback handles the result on a pool thread once the call completes.
                    UploadMessageLog(message.sessionId, "ExcutePlugin", "", "");
                    ExcutePluginMethod excute = new ExcutePluginMethod(ExcutePlugin);
                    excute.BeginInvoke(message, (result) =>
                    {
                        try
                        {
                            PluginExecuteResultGetResponse pluginRes = new PluginExecuteResultGetResponse();
                            // 12 * 25 * 60 * 1000 = 18,000,000 ms, that is, five hours.
                            if (result.AsyncWaitHandle.WaitOne(12 * 25 * 60 * 1000))
                            {
                                pluginRes = excute.EndInvoke(result);
                            }
                            else
                            {
                                pluginRes = new PluginExecuteResultGetResponse();
                                pluginRes.code = "1";
                                pluginRes.errMsg = "Plugin Execute Time Out!";
                                pluginRes.data = "";
                                UploadMessageLog(message.sessionId, "ResponseFromEsclient", "", SerializationUtils.JsonSerialization(pluginRes));
                            }
                            UploadMessageLog(message.sessionId, "ResponseFromEsclient", "", SerializationUtils.JsonSerialization(pluginRes));
                            // With a callback API, the whole result JSON is posted there with a
                            // 60000 ms timeout, whatever its code. Without one, only a successful
                            // result ("0") has its data saved for upload, so a failure reaches
                            // only the message log.
                            if (!string.IsNullOrEmpty(message.header.callbakeApi))
                            {
                                string m;
                                DataUploadService.RequestDerictUpload(message.header.callbakeApi, message.header.typeKey, SerializationUtils.JsonSerialization(pluginRes), 60000, out m);
                            }
                            else
                            {
                                if (pluginRes.code == "0")
                                {
                                    RequestUpload(message.header.typeKey, pluginRes.data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("异步执行异常", ex);
                        }
                    }, message);
                }

            }
            catch (Exception ex)
            {
                ExceptionLog("Consume Error!", ex);
            }
        }

        internal void RequestUpload(string typeKey, string data)
        {
            #region 保存执行信息，等待上传

            // The file name is built from UploadType.I's name, the type key and a millisecond
            // timestamp, as in "<name>_abc_<yyyyMMddHHmmssfff>_W.txt" for type key "abc";
            // FileMode.Create replaces any file of the same name.
            var wFileName = UploadType.I.ToString() + "_" + typeKey + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_W.txt";
            Stream stream = new FileStream(Path.Combine(PathUtils.SendDataPath, wFileName), FileMode.Create, FileAccess.ReadWrite);
            try
            {
                lock (lockObj)
                {
                    // The payload is followed by SplitString before it is written as UTF-8.
                    var dataContent = data + SplitString;
                    byte[] bytes = Encoding.UTF8.GetBytes(dataContent);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("保存插件执行数据异常", ex);
            }
            finally
            {
                stream.Close();
                stream = null;
            }

            #endregion
            // Runs after the file is closed, even when the write failed and was only logged.
            DataUploadService.RequestUpload();
        }


        private string GetServiceCode()
        {
            string api = EsCloudUrlUtils.EsCloudApi + "/" + LicenseUtils.GetCustomerCode() + "/servicecode";
            HttpStatusCode status = 0;
            try
            {
                string resultData;
                HttpUtils.HttpGet(api, _esClientConfig.ProxyAddress, out status, out resultData);
                if (status == HttpStatusCode.OK)
                    return resultData;
                DebugLog("Get Service Code Failed!");
                return "";
            }
            catch (Exception e)
            {
                ExceptionLog(string.Format("Get Service Code:{0}", api), e);
                return "";
            }
        }


        private void ShutDownConsumer()
        {
            RabbitMQFactory.ShutDownConsumer();
        }

        DispatchMessage AnalysisDispatchMessage(string message)
        {
            // Deduplicates by session id. The record is added and saved before the plugin runs, so
            // a session counts as consumed even if its plugin later fails. Any exception,
            // including a parse error, is logged and yields null.
            try
            {
                var disMsg = SerializationUtils.JsonDeserialize<DispatchMessage>(message);
                if (_consumeRecordList != null && _consumeRecordList.ConsumeRecords != null && _consumeRecordList.ConsumeRecords.Count > 0)
                {
                    if (_consumeRecordList.ConsumeRecords.FindIndex(o => o.SessionId == disMsg.sessionId) >= 0)
                    {
                        DebugLog("This Message has been consumed! SessionId : " + disMsg.sessionId);
                        return null;
                    }
                }
                _consumeRecordList.ConsumeRecords.Add(new ConsumeRecord { SessionId = disMsg.sessionId, ConsumeTime = DateTime.Now });
                RemoteMessageConsumeHelper.SaveConsumeRecord(_consumeRecordList);
                return disMsg;
            }
            catch (Exception ex)
            {
                ExceptionLog("AnalysisDispatchMessage Error!", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns code "0" with empty data when the plugin needs no upload, or code "0" with
        /// packaged JSON when it does. It returns code "1" when no plugin could be created or when
        /// the plugin threw. Plugin errors are turned into a result rather than thrown.
        /// </summary>
        internal PluginExecuteResultGetResponse ExcutePlugin(DispatchMessage message)
        {
            DebugLog(string.Format("ExcuteByRemote"));

            PluginExecuteResultGetResponse res = new PluginExecuteResultGetResponse();
            IRemotePlugin plugin = null;

            try
            {
                plugin = InitPluginInstance(message.header.typeKey);
                if (plugin != null)
                {
                    DebugLog(string.Format("Excute RemotePlugin " + message.header.typeKey));
                    var result = plugin.ExecuteByRemote(message);
                    if (!result.NeedUpload)
                    {
                        res.data = "";
                        DebugLog(string.Format("RemotePlugin " + message.header.typeKey + " No Need Upload "));
                    }
                    else
                    {
                        res.data = PackageData(result.DataContent, plugin.PluginExecuteContext);
                        DebugLog(string.Format("RemotePlugin " + message.header.typeKey + " Package Data  "));
                    }
                    res.code = "0";
                    res.errMsg = "";
                }
                else
                {
                    DebugLog(string.Format("Get RemotePlugin " + message.header.typeKey + " is null"));
                    res.code = "1";
                    res.data = "";
                    res.errMsg = "Get RemotePlugin " + message.header.typeKey + " is null";
                }
            }
            catch (Exception e)
            {
                ExceptionLog(string.Format("Excute Error"), e);
                res.code = "1";
                res.data = "";
                res.errMsg = e.Message;
            }
            finally
            {

                // Cleans up whatever was created: the plugin is disconnected as a service
                // component first and disposed afterwards. When plugin is null, both casts give
                // null and both steps are skipped.
                var serviceComponent = plugin as IServiceComponent;
                if (serviceComponent != null)
                {
                    ServiceComponent.Disconnection(serviceComponent);
                }
                var disposer = plugin as IDisposable;
                if (disposer != null)
                {
                    disposer.Dispose();
                }
            }

            return res;
        }

        private string PackageData(string dataContent, PluginExecuteContext pluginExecuteContext)
        {
            // Wraps the plugin's content with the server name and products from its execute
            // context, stamped with the current local time, and returns it as JSON.
            var uploadData = new UploadData
            {
                ServerName = pluginExecuteContext.ServerName,
                CollectedTime = DateTime.Now,
                DataContent = dataContent,
                Products = pluginExecuteContext.CurrentProducts
            };

            var uploadJson = SerializationUtils.JsonSerialization(uploadData);
            return uploadJson;
        }

        private void UploadMessageLog(string sessionId, string operateType, string status, string data)
        {
            // For session "s1", operation "ConsumeMQ" and an empty status, the path ends
            // "/dispatchmessage/log/s1/ConsumeMQ?consumeDeviceId=" followed by the device id and
            // "&status=".
            var api = string.Format("{0}/dispatchmessage/log/{1}/{2}?consumeDeviceId={3}&status={4}", EsCloudUrlUtils.EsCloudMtServiceApi, sessionId, operateType, EsClientDeviceUtils.ReadEsId(), status);
            try
            {
                HttpStatusCode status1;
                string temp;
                // Uses a 2000 ms timeout; errors are only logged, so remote logging never stops
                // message processing.
                HttpUtils.HttpPost(api, data, _esClientConfig.ProxyAddress, 2000, out status1, out temp);
            }
            catch (Exception e)
            {
                ExceptionLog(string.Format("UploadMessageLog:{0}", api), e);
            }

        }

        IRemotePlugin InitPluginInstance(string typeKey)
        {
            // Reads the definitions and config afresh on every call. Null is returned, with no
            // plugin created, when the client is not registered, the type key has no config, the
            // agreement does not enable the plugin type, or no allowed products remain.
            var pluginDefinition = ReadPluginDefinitions();
            EsClientConfig esConfig = EsClientConfigUtils.ReadEsClientConfig();
            if (!esConfig.CustomerAgreementState.Registered)
            {
                DebugLog("Not Registered,Start None Plugin");
                return null;
            }
            var hostName = Dns.GetHostName();
            var pluginConfig = pluginDefinition.PluginConfigs.FirstOrDefault(o => o.TypeKey == typeKey);
            if (pluginConfig == null)
            {
                return null;
            }

            if (!PluginConfigHelper.CheckEnableByAgreement(esConfig.CustomerAgreementState, pluginConfig.PluginType))
            {
                DebugLog(PluginConfigHelper.GetAgreementNotLoadedLog(pluginConfig, esConfig.CustomerAgreementState));
                return null;
            }

            Collection<Product> currentProducts;
            if (!PluginConfigHelper.TryGetPluginExecuteProducts(esConfig.CurrentProducts, pluginConfig.EnableProducts, esConfig.AuthProducts, out currentProducts))
            {
                DebugLog(PluginConfigHelper.GetProductRoleNotLoadedLog(pluginConfig, esConfig.CurrentProducts, esConfig.AuthProducts));
                return null;
            }

            PluginExecuteContext pluginExecuteContext = new PluginExecuteContext(pluginConfig, currentProducts, EsClientDeviceUtils.ReadEsId());

            // Type.GetType returns null for a name it cannot resolve, and CreateInstance then
            // throws; ExcutePlugin catches this and reports it as code "1".
            IRemotePlugin plugin = (IRemotePlugin)Activator.CreateInstance(Type.GetType(pluginConfig.AssemblyQualifiedName));
            plugin.PluginExecuteContext = pluginExecuteContext;
            var serviceComponent = plugin as IServiceComponent;
            if (serviceComponent != null)
            {
                // Connects the plugin to this service's provider and call context; ExcutePlugin's
                // finally undoes this with Disconnection.
                Connection(plugin, ResourceServiceProvider, ServiceCallContext);
            }
            return plugin;
        }

        static PluginDefinition ReadPluginDefinitions()
        {
            // Reads only the plugin definitions of the ByRemote category, logging under this
            // service's log name.
            return PluginConfigHelper.ReadPluginDefinition(PluginCategory.ByRemote, LogFileName);
        }

        private void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        [Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }

        #endregion

        /// <summary>
        /// Delegate type used to run ExcutePlugin asynchronously through BeginInvoke in
        /// ProcessMessage.
        /// </summary>
        private delegate PluginExecuteResultGetResponse ExcutePluginMethod(DispatchMessage message);
    }
}
