/*
 * Keeps one process-wide RabbitMQ consumer in static state: a connection, a channel and an
 * EventingBasicConsumer. Callers set QueueName, RoutingKey and, if needed, the host and port, then
 * call InitEventingBasicConsumer. That method first tears down any earlier connection through
 * Cleanup. It then connects, through a tunnelling socket when the proxy settings ask for one, and
 * declares a durable direct exchange and an auto-deleting queue with TTL and length limits.
 * Finally it starts consuming with automatic acknowledgement. Each received body is Base64 text;
 * it is decoded to a UTF-8 string and passed to ProcessMessageAction.
 */
using System;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

namespace Zentelix.EsClient.Appilication
{
    public static class RabbitMQFactory
    {
        const string LogFileName = "RemotePluginDispatchService";

        /// <summary>
        /// True only while InitEventingBasicConsumer is building a connection; Init returns at once
        /// while it is set, and Cleanup does nothing while it is set.
        /// </summary>
        private static bool _isConnecting = false;

        /// <summary>
        /// Starts at the defaults from EsCloudUrlUtils; the MQ_Host and MQ_Port setters override
        /// them, and ResetHostAndPort restores them.
        /// </summary>
        private static string _mq_Host = EsCloudUrlUtils.MqDefaultHost;

        private static int _mq_Port = EsCloudUrlUtils.MqDefaultPort;

        private static string MQ_UserName = "<MQ_USERNAME>";

        private static string MQ_Password = "<MQ_PASSWORD>";

        private static string MQ_Exchange = "remotedispatch";

        private static string MQ_Exchange_Type = "direct";

        /// <summary>
        /// Queue arguments: messages expire after 300000 ms (5 minutes) and an unused queue is
        /// deleted after 600000 ms (10 minutes). The queue holds at most 10 messages; under
        /// RabbitMQ's default overflow rule, the oldest message is dropped when an eleventh
        /// arrives.
        /// </summary>
        private static Dictionary<string, object> arguments = new Dictionary<string, object>()
        {
            {"x-message-ttl",300000},  //消息的过期时间，单位：ms
            {"x-expires",600000},//队列过期时间，单位：ms   
            {"x-max-length",10}//所允许的队列消息最大长度  
        };

        private static ConnectionFactory _mq_Factory = null;

        private static IConnection _mq_Connection;

        private static IModel _mMQ_Channel;


        public static string MQ_Host
        {
            get { return _mq_Host; }
            set
            {
                _mq_Host = value;
            }
        }

        public static int MQ_Port
        {
            get { return _mq_Port; }
            set
            {
                _mq_Port = value;
            }
        }

        /// <summary>
        /// Must be set before InitEventingBasicConsumer, which declares this queue and binds it to
        /// the exchange with RoutingKey.
        /// </summary>
        public static string QueueName { get; set; }

        public static string RoutingKey { get; set; }

        /// <summary>
        /// Replaced on each successful init; the dispatch service reads it to judge whether the
        /// consumer is still alive.
        /// </summary>
        public static EventingBasicConsumer EventingBasicConsumer { get; set; }

        /// <summary>
        /// Called once for each received message, with the decoded text.
        /// </summary>
        public static Action<string> ProcessMessageAction { get; set; }

        private static void Connection_ConnectionShutdown(object sender, ShutdownEventArgs e)
        {

        }

        /// <summary>
        /// Undoes any host and port set through the MQ_Host and MQ_Port setters.
        /// </summary>
        internal static void ResetHostAndPort()
        {
            _mq_Host = EsCloudUrlUtils.MqDefaultHost;
            _mq_Port = EsCloudUrlUtils.MqDefaultPort;
        }

        public static void InitEventingBasicConsumer()
        {
            // Re-entry guard so that a second caller returns at once instead of building a
            // parallel connection. It stands outside the try, so that return leaves the flag to
            // the caller that is connecting.
            if (_isConnecting)
            {
                return;
            }
            try
            {
                Cleanup();
                _isConnecting = true;
                try
                {
                    // With automatic recovery off, a dropped connection is not reopened by the
                    // client; a new call to InitEventingBasicConsumer is needed, which the
                    // dispatch service's CheckConsumer makes.
                    _mq_Factory = new ConnectionFactory()
                    {
                        HostName = MQ_Host,
                        Port = MQ_Port,
                        UserName = MQ_UserName,
                        Password = MQ_Password,
                        AutomaticRecoveryEnabled = false
                    };
                    // Must run before CreateConnection, because the factory's socket factory is
                    // used when the connection opens.
                    SetSocketFactory(_mq_Factory);
                    _mq_Connection = _mq_Factory.CreateConnection();
                    _mq_Connection.ConnectionShutdown += Connection_ConnectionShutdown;
                    _mMQ_Channel = _mq_Connection.CreateModel();
                    // A direct exchange sends a message only to queues whose binding key equals
                    // the message's routing key.
                    _mMQ_Channel.ExchangeDeclare(MQ_Exchange, MQ_Exchange_Type, true);
                    // Prefetch size 0 (no byte limit) and count 1, applied per consumer rather
                    // than to the whole channel.
                    _mMQ_Channel.BasicQos(0, 1, false);

                    // Durable, not exclusive, auto-deleted once its last consumer is gone, with
                    // the TTL, expiry and length limits above.
                    _mMQ_Channel.QueueDeclare(QueueName, true, false, true, arguments);
                    _mMQ_Channel.QueueBind(QueueName, MQ_Exchange, RoutingKey);
                    EventingBasicConsumer = new EventingBasicConsumer(_mMQ_Channel);
                    EventingBasicConsumer.Received += (_, args) =>
                    {
                        // The body holds Base64 text. For example, the bytes of "aGk=" decode to
                        // the bytes of "hi", which become the string "hi". A body that is not
                        // valid Base64 throws FormatException inside this handler.
                        byte[] buffer = args.Body.ToArray();
                        buffer = Convert.FromBase64String(Encoding.UTF8.GetString(buffer));
                        string s = Encoding.UTF8.GetString(buffer);
                        ProcessMessageAction.Invoke(s);
                    };
                    // autoAck is true, so the broker treats each message as acknowledged on
                    // delivery, and a message whose handling throws is not delivered again.
                    _mMQ_Channel.BasicConsume(QueueName, true, EventingBasicConsumer);
                    Console.WriteLine("connected!");
                    DebugLog("connected!");
                }
                catch (Exception ex)
                {
                    ExceptionLog("", ex);
                    Console.WriteLine("connect failed!");
                    DebugLog("connect failed!");
                    Cleanup();
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("InitEventingBasicConsumer error.", ex);
            }
            finally
            {
                _isConnecting = false;
            }
        }


        /// <summary>
        /// Leaves the default sockets in place when ProxyType is blank, "0" or "3". For any other
        /// value, every socket the factory opens goes through a TunneledTcpClient to the configured
        /// proxy, using ProxyPort parsed as an integer, or 0 if it does not parse.
        /// </summary>
        private static void SetSocketFactory(ConnectionFactory factory)
        {
            int port;
            ProxyConfig proxyConfig = ProxySetHelper.ReadProxyConfig();
            string proxyType = proxyConfig.ProxyType;
            if (string.IsNullOrWhiteSpace(proxyType) || "0".Equals(proxyType) || "3".Equals(proxyType))
            {
                return;
            }
            string proxyPort = proxyConfig.ProxyPort;
            if (!int.TryParse(proxyPort, out port))
            {
                port = 0;
            }
            // The lambda captures proxyConfig and port, so the settings read now are used for
            // every socket this factory opens later.
            factory.SocketFactory = (addressFamily) => new TunneledTcpClient(addressFamily, proxyConfig.ProxyAddress, port, proxyConfig.ProxyUser, proxyConfig.ProxyPwd);
        }

        /// <summary>
        /// Closes the channel before the connection and then drops both references. Each step
        /// catches and logs its own errors, so a failed Close still leaves the field null. An
        /// object that is already closed is only dropped.
        /// </summary>
        private static void Cleanup()
        {
            try
            {
                if (_isConnecting) return;
                #region 释放队列
                DebugLog("connection cleanup begin!");
                if (_mMQ_Channel != null && _mMQ_Channel.IsOpen)
                {
                    try
                    {
                        _mMQ_Channel.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("RabbitMQ重新连接，正在尝试关闭之前的Channel[接收]，但遇到错误", ex);
                    }
                }

                try
                {
                    _mMQ_Channel = null;
                }
                catch (Exception ex)
                {
                    ExceptionLog("RabbitMQ重新连接，正在尝试关闭之前的Channel[接收]，但遇到错误", ex);
                }
                if (_mq_Connection != null && _mq_Connection.IsOpen)
                {
                    try
                    {
                        // Detached before Close, so the shutdown that Close raises is not
                        // delivered to the handler.
                        _mq_Connection.ConnectionShutdown -= Connection_ConnectionShutdown;
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("RabbitMQ重新连接，正在尝试关闭之前的连接，但遇到错误", ex);
                    }
                    try
                    {
                        _mq_Connection.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("RabbitMQ重新连接，正在尝试关闭之前的连接，但遇到错误", ex);
                    }
                }
                try
                {
                    _mq_Connection = null;
                }
                catch (Exception ex)
                {
                    ExceptionLog("RabbitMQ重新连接，正在尝试关闭之前的连接，但遇到错误", ex);
                }
                DebugLog("connection cleanup end!");
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionLog("Cleanup error.", ex);
            }
        }

        /// <summary>
        /// Public entry point for tearing the consumer down; it does nothing while a connect is in
        /// progress.
        /// </summary>
        public static void ShutDownConsumer()
        {
            Cleanup();
        }

        #region 日志

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method, together with the evaluation of
        /// its argument, from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }

        #endregion

    }
}
