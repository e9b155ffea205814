using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace Zentelix.EsPlugin.SmartMonitor
{
    /// <summary>
    /// 雲端設定快取: reads what the client keeps of the cloud's settings, the plugin definition
    /// list (config\mergedPluginDefinition.list, else pluginDefinition.list) and eSClient.cfg, and
    /// the local thresholds the SmartTool saves in the Settings table.
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// Alarm thresholds of a warning plugin. From its definition entry: AlarmUnit = its
        /// collectionInterval in minutes, AlarmCycle and AlarmLimit = the warningInterval (seconds,
        /// turned into minutes) and abnormalValue of its Option's lowest warningCondition, and
        /// Conditions = all its warningConditions. Settings keys &lt;prefix&gt;AlarmLimit,
        /// &lt;prefix&gt;AlarmCycle and &lt;prefix&gt;AlarmUnit, when present, take precedence.
        /// ServerRoles = LoadCloudServerRoles().
        /// </summary>
        public AlarmInfoClass.Cloud.Setting LoadCloudPluginConfig(string typeKey, string prefix)
        {
            var setting = new AlarmInfoClass.Cloud.Setting();
            var config = FindPluginConfig(typeKey);
            if (config != null)
            {
                setting.AlarmUnit = Math.Max(1, config.CollectionInterval / 60);
                setting.AlarmCycle = setting.AlarmUnit;
                if (!string.IsNullOrWhiteSpace(config.Option))
                {
                    string interval = string.Empty, abnormal = string.Empty;
                    CommonActionControl.LoadCloudWarningCondition(config.Option, ref interval, ref abnormal);
                    if (!string.IsNullOrEmpty(interval)) setting.AlarmCycle = Math.Max(1, int.Parse(interval, CultureInfo.InvariantCulture) / 60);
                    if (!string.IsNullOrEmpty(abnormal)) setting.AlarmLimit = decimal.Parse(abnormal, CultureInfo.InvariantCulture);
                    setting.Conditions = LoadConditions(config.Option);
                }
            }

            var local = new DbActionControl().LoadSetting();
            string value;
            if (local.TryGetValue(prefix + "AlarmLimit", out value) && !string.IsNullOrWhiteSpace(value)) setting.AlarmLimit = decimal.Parse(value, CultureInfo.InvariantCulture);
            if (local.TryGetValue(prefix + "AlarmCycle", out value) && !string.IsNullOrWhiteSpace(value)) setting.AlarmCycle = (int)decimal.Parse(value, CultureInfo.InvariantCulture);
            if (local.TryGetValue(prefix + "AlarmUnit", out value) && !string.IsNullOrWhiteSpace(value)) setting.AlarmUnit = (int)decimal.Parse(value, CultureInfo.InvariantCulture);
            if (setting.AlarmUnit <= 0) setting.AlarmUnit = 1;

            // the level of an alarm comes from the conditions; without any, one at the limit
            if (setting.Conditions.Count == 0 || local.ContainsKey(prefix + "AlarmLimit"))
                setting.Conditions = new List<AlarmInfoClass.Cloud.Condition> { new AlarmInfoClass.Cloud.Condition { AbnormalValue = (double)setting.AlarmLimit, WarningInterval = setting.AlarmCycle * 60, WarningLevel = AlarmInfoClass.Cloud.Level.Warning } };

            setting.ServerRoles = LoadCloudServerRoles();
            return setting;
        }

        /// <summary>
        /// The server roles of the installed products (eSClient.cfg), the local device id (eSID)
        /// last.
        /// </summary>
        public List<string> LoadCloudServerRoles()
        {
            var roles = EsClientConfigUtils.ReadEsClientConfig().CurrentProducts
                .SelectMany(x => x.ServerRoles ?? new System.Collections.ObjectModel.Collection<string>())
                .Distinct().ToList();
            roles.Add(EsClientDeviceUtils.ReadEsId());
            return roles;
        }

        /// <summary>
        /// A plugin's collection interval in minutes (0 when it is not in the list).
        /// </summary>
        public int LoadCloudPluginInterval(string typeKey)
        {
            var config = FindPluginConfig(typeKey);
            return config == null ? 0 : config.CollectionInterval / 60;
        }

        /// <summary>
        /// 放置地點 from eSClient.cfg.
        /// </summary>
        public string LocadCloudPlacementPoint()
        {
            return EsClientConfigUtils.ReadEsClientConfig().PlacementPoint;
        }

        private static PluginConfig FindPluginConfig(string typeKey)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(PluginDefinition));
                string file = File.Exists(PathUtils.MergedPluginDefinitionPath) ? PathUtils.MergedPluginDefinitionPath : PathUtils.PluginDefinitionPath;
                var definition = (PluginDefinition)serializer.Deserialize(new StringReader(CommonActionControl.LoadCloudSetting(file)));
                return definition.PluginConfigs.FirstOrDefault(x => string.Equals(x.TypeKey, typeKey, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                new DbActionControl().ExceptionLog(ex);
                return null;
            }
        }

        private static List<AlarmInfoClass.Cloud.Condition> LoadConditions(string option)
        {
            var xdoc = XDocument.Parse(option.TrimStart().Replace("&lt;", "<").Replace("&gt;", ">"));
            return xdoc.Elements("warningOption").Elements("warningConditions").Elements("warningCondition")
                .Select(el => new AlarmInfoClass.Cloud.Condition
                {
                    AbnormalValue = double.Parse((string)el.Element("abnormalValue"), CultureInfo.InvariantCulture),
                    WarningInterval = (int?)el.Element("warningInterval") ?? 0,
                    WarningLevel = el.Element("warningLevel") == null ? AlarmInfoClass.Cloud.Level.Warning
                        : (AlarmInfoClass.Cloud.Level)Enum.Parse(typeof(AlarmInfoClass.Cloud.Level), el.Element("warningLevel").Value, true)
                }).ToList();
        }
    }
}
