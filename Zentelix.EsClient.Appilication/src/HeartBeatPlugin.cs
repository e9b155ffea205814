using Zentelix.EsClient.Encryption;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Zentelix.EsClient.Appilication
{
	/// <summary>
	/// Reports licence, device and address details. Scheduled runs and remote calls return the same
	/// JSON.
	/// </summary>
	public class HeartBeatPlugin
        :IRemotePlugin
	{
        internal const string TYPE_KEY="HeartBeat";

        public PluginExecuteContext PluginExecuteContext { get; set; }

        #region IRemotePlugin Members

        public PluginExecuteResult Execute()
        {
            // True marks the result as data to upload.
            return new PluginExecuteResult(true, GetHeartBeatInfo());
        }

        #endregion


        #region IRemotePlugin Members

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            return new PluginExecuteResult(true, GetHeartBeatInfo());
        }

        #endregion


        #region Private Method
        /// <summary>
        /// 获取客户ID、注册码、设备信息等心跳信息
        /// </summary>
        /// <returns></returns>
        string GetHeartBeatInfo()
        {

            // The config is read on every call, so changes to the placement point or
            // setting-centre flag appear in the next heartbeat.
            var esClientConfig= EsClientConfigUtils.ReadEsClientConfig();

            HeartBeat heartBeatInfo = new HeartBeat
            {
                CustomerID = LicenseUtils.GetCustomerID(),
                RegisterCode = LicenseUtils.GetRegisterCode(),
                DeviceId=EsClientDeviceUtils.ReadEsId(),
                DeviceName = Dns.GetHostName(),
                PlacementPoint = esClientConfig.PlacementPoint,
                IsSettingCenter = esClientConfig.IsSettingCenter,
                EsClientVersion = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name,
                ServerAddress=GetIP4Address()
            };

            return SerializationUtils.JsonSerialization(heartBeatInfo);
        }

        /// <summary>
        /// 获取服务器IPv4地址
        /// </summary>
        /// <returns></returns>
        string GetIP4Address()
        {
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return string.Empty;
        }
        #endregion

        #region internal static Method

        /// <summary>
        /// The category is a parameter so callers can register the same heartbeat under a different
        /// category; by default it is Normal.
        /// </summary>
        internal static PluginConfig   GetPluginConfig(PluginCategory pluginCategory = PluginCategory.Normal)
        {
            return new PluginConfig
            {
                TypeKey = TYPE_KEY,
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.HeartBeatPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.I,
                CollectionInterval = 60 * 60 * 24,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                ResetTimer = true,
                ExecuteDelay = 30,
                Option = "",
                PluginType = PluginType.Base,
                PluginCategory = pluginCategory, 
                IsEnable = true
            };
        }
        #endregion
    }
}
