using System;
using Zentelix.EsClient.Common;
using Newtonsoft.Json;
using System.Globalization;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    internal sealed class TestUploadDataPlugin : ServiceComponent,  IRemotePlugin
    {
        internal const string TYPE_KEY = "TestUploadData";

        /// <summary>
        /// For example, 20240101120000.50 is produced. It has to parse as a decimal below, which
        /// the digits and single dot allow.
        /// </summary>
        internal const string DATE_TIME_FORMAT = "yyyyMMddHHmmss.ff";

        private static JsonSerializerSettings _jsonSerializerSettings;

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            string timestamp;
            string option = PluginExecuteContext.PluginConfig.Option;
            // A non-empty Option is used as the alarm value as given instead of the current time.
            if (String.IsNullOrWhiteSpace(option))
            {
                timestamp = DateTime
                    .Now
                    .ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
            }
            else
            {
                timestamp = option;
            }

            return new PluginExecuteResult(true, 
                GetAlarmRecordString(timestamp,EsClientDeviceUtils.ReadEsId(),"127.0.0.1"));
        }


        /// <summary>
        /// The body content is used as the alarm value and the header's device id as the device. A
        /// missing header or body throws.
        /// </summary>
        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            DispatchMessageHeader header = message.header;
            if (header == null)
            {
                throw new ArgumentException("message.header is null");
            }

            DispatchMessageBody body=message.body;
            if (body == null)
            {
                throw new ArgumentException("message.body is null");
            }

            return new PluginExecuteResult(true,
                GetAlarmRecordString(body.content, header.deviceId, "127.0.0.1"));
        }

        /// <summary>
        /// Builds a one-element JSON array holding a fixed test alarm whose value is the timestamp.
        /// A timestamp that is not a number makes decimal.Parse throw FormatException.
        /// </summary>
        private string GetAlarmRecordString(string timestamp, string deviceId, string deviceIp)
        {
            if (String.IsNullOrWhiteSpace(timestamp))
            {
                throw new ArgumentNullException("timestamp");
            }

            // One value is shared so the start, end and record times are identical.
            var time=DateTime.Now;

            decimal alarmValue =decimal.Parse(timestamp, CultureInfo.InvariantCulture);

            var alarmRecord = new AlarmRecord
            {
                AlarmNo = 999,
                AlarmValue = alarmValue,
                DeviceNo = 10,
                DeviceItem = "Windows",
                StartTime = time,
                EndTime = time,
                RecordTime = time,
                warningLevel = 2,
                DeviceID = deviceId,
                DeviceIP = deviceIp
            };


            return JsonConvert
                .SerializeObject(new[] { alarmRecord },
                    Formatting.Indented, JsonSerializerSettings);
        }

        /// <summary>
        /// Created once and reused. Concurrent first calls may each create an instance, and the
        /// last one is kept.
        /// </summary>
        private static JsonSerializerSettings JsonSerializerSettings
        {
            get
            {
                if (_jsonSerializerSettings == null)
                {
                    _jsonSerializerSettings = new JsonSerializerSettings
                    {
                        DateFormatString = "yyyy-MM-dd HH:mm:ss"
                    };
                }

                return _jsonSerializerSettings;
            }
        }

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = TYPE_KEY,
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.TestUploadDataPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.I,
                CollectionInterval = Int32.MaxValue,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                ResetTimer = true,
                ExecuteDelay = Int32.MaxValue,
                Option = string.Empty,
                PluginType = PluginType.Base,
                PluginCategory = PluginCategory.ByRemote,
                IsEnable = true
            };
        }
    }
}
