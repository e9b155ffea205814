// Stand-in for the cloud's side of remote dispatch (the cloud that commands clients can't be had):
// builds a DispatchMessage, signs it the way the client checks (SignatureUtils: Base64 HMAC-SHA256
// keyed with the client's EsAccount), wraps it as SignaturedMessage JSON in Base64, and publishes
// it to the exchange "remotedispatch" with the client's routing key <customerCode>__<esId>.
using System;
using System.Collections.Generic;
using System.Text;
using RabbitMQ.Client;
using Zentelix.EsClient.Appilication;

namespace DispatchPublisher
{
    public static class Publisher
    {
        public static string Sign(DispatchMessage message, string signingKey, bool tamper = false)
        {
            string json = SerializationUtils.JsonSerialization(message);
            string signature = SignatureUtils.Sign(json, signingKey);
            var signed = new SignaturedMessage { message = tamper ? json.Replace(message.sessionId, message.sessionId + "x") : json, signature = signature };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializationUtils.JsonSerialization(signed)));
        }

        public static void Publish(string host, int port, string user, string password, string routingKey, string body)
        {
            var factory = new ConnectionFactory { HostName = host, Port = port, UserName = user, Password = password };
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                channel.ExchangeDeclare("remotedispatch", "direct", true);
                channel.BasicPublish("remotedispatch", routingKey, null, Encoding.UTF8.GetBytes(body));
            }
        }

        /// <summary>
        /// DispatchPublisher.exe --routing C__E --key ESACCOUNT --typekey TestRemote [--async] [--content X]
        ///   [--callback URL] [--session ID] [--device ESID] [--host localhost] [--port 5672] [--user U] [--password P] [--tamper]
        /// The header's deviceId is the client's esId, from the routing key unless --device is given.
        /// </summary>
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "host", "localhost" }, { "port", "5672" }, { "user", "<MQ_USERNAME>" }, { "password", "<MQ_PASSWORD>" },
                { "session", Guid.NewGuid().ToString("N") }, { "content", "" }, { "callback", null }
            };
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-');
                options[name] = name == "async" || name == "tamper" ? "true" : args[++i];
            }
            var message = new DispatchMessage
            {
                sessionId = options["session"],
                header = new DispatchMessageHeader
                {
                    typeKey = options["typekey"],
                    communicationType = options.ContainsKey("async") ? CommunicationType.Async : CommunicationType.Sync,
                    callbakeApi = options["callback"],
                    deviceId = options.ContainsKey("device") ? options["device"] : options["routing"].Substring(options["routing"].IndexOf("__") + 2)
                },
                body = new DispatchMessageBody { content = options["content"] }
            };
            string body = Sign(message, options["key"], options.ContainsKey("tamper"));
            Publish(options["host"], int.Parse(options["port"]), options["user"], options["password"], options["routing"], body);
            Console.WriteLine("Published " + message.sessionId);
            return 0;
        }
    }
}
