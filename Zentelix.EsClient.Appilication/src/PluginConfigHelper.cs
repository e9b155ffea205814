/*
 * Builds the list of plugins the client will load and decides which of them may run for the
 * current customer. ReadPluginDefinition reads the default definition file, appends the built-in
 * plugins for the given category, reads the custom definition file, lets custom entries override,
 * disable or extend the defaults by TypeKey, and writes the result to a per-category merged file.
 * Both definition files are recreated as empty XML when missing or unreadable. The public checks
 * then filter plugins by agreement flags, products and server roles, and the two log builders
 * format the reason a plugin was not loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 插件配置
    /// </summary>
    public static class PluginConfigHelper
    {
        /// <summary>
        /// Default FileLog name for ReadPluginDefinition when callers pass none of their own.
        /// </summary>
        private const string LOG_FILE_NAME = "PluginConfigHelper";

        /// <summary>
        /// 获取插件配置
        /// </summary>
        /// <returns>插件定义配置</returns>
        public static PluginDefinition ReadPluginDefinition(PluginCategory pluginCategory = PluginCategory.Normal, string logName = LOG_FILE_NAME)
        {
            // The order matters: built-in plugins are added before the merge so a custom entry
            // with the same TypeKey can replace or disable them, and the merged file is written
            // only after disabled entries are dropped.
            var definition = LoadDefaultPluginDefinition(logName);
            LoadInnerPlugin(definition, pluginCategory);
            var customDefinition = LoadCustomizePluginDefinition(logName);
            MergedPluginDefinition(definition, customDefinition);
            // A failed write of the merged file is only logged; the merged definition is still
            // returned.
            SerializedMergedFile(pluginCategory, definition, logName);

            return definition;
        }

        private static void SerializedMergedFile(PluginCategory pluginCategory, PluginDefinition pluginDefinition, string logName)
        {
            var mergedPath = GetMergedPluginDefinitionPath(pluginCategory);
            try
            {
                File.WriteAllText(mergedPath, SerializationUtils.XmlSerialize(pluginDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLog(logName, "save merged pluginDefinition file error." + mergedPath, ex);
            }
        }

        private static string GetMergedPluginDefinitionPath(PluginCategory pluginCategory)
        {
            // Normal and any category other than ByRemote and BySocket share the plain merged
            // path.
            switch (pluginCategory)
            {
                case PluginCategory.ByRemote:
                    return PathUtils.MergedByRemotePluginDefinitionPath;
                case PluginCategory.BySocket:
                    return PathUtils.MergedBySocketPluginDefinitionPath;
            }
            return PathUtils.MergedPluginDefinitionPath;
        }



        /// <summary>
        /// 默认配置不存在，或读取默认配置失败
        /// </summary>
        /// <param name="logName">log名称</param>
        /// <returns>插件定义配置</returns>
        private static PluginDefinition LoadDefaultPluginDefinition(string logName)
        {
            var path = PathUtils.PluginDefinitionPath;
            // A missing file is created holding an empty definition, so later calls find and parse
            // it.
            if (!File.Exists(path))
            {
                DebugLog(logName, "LoadDefaultPluginDefinition by create new config.");
                return CreateDefaultPluginDefinition(path);
            }
            PluginDefinition definition;
            try
            {
                definition = SerializationUtils
                    .XmlDeserialize<PluginDefinition>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                ExceptionLog(logName, "LoadDefaultPluginDefinition Failed", ex);
                DebugLog(logName, "LoadDefaultPluginDefinition Failed, Create Empty Config");
                // An unreadable file is overwritten with an empty definition, so its previous
                // content is lost; a write error inside CreateDefaultPluginDefinition is not
                // caught here and reaches the caller of ReadPluginDefinition.
                definition = CreateDefaultPluginDefinition(path);
            }

            return definition;
        }

        private static PluginDefinition CreateDefaultPluginDefinition(string path)
        {
            var definition = new PluginDefinition();
            // Writes the empty definition before returning it, so the file on disk and the
            // returned object start out the same.
            File.WriteAllText(path, SerializationUtils
                .XmlSerialize(definition));
            return definition;
        }

        private static void LoadInnerPlugin(PluginDefinition pluginDefinition,PluginCategory pluginCaegory)
        {
            var configs = pluginDefinition.PluginConfigs;
            // These three are added for every category, after whatever the default file already
            // listed; they go only into the in-memory definition, not into the default file.
            configs.Add(ServerStatusPlugin.GetPluginConfig());
            configs.Add(EsClientLogsCleanPlugin.GetPluginConfig());
            configs.Add(EsUpdateUrlCheckPlugin.GetPluginConfig());
            // ByRemote adds five extra plugins plus a heartbeat built for ByRemote; Normal,
            // BySocket and any other value add only a heartbeat built for Normal.
            switch (pluginCaegory)
            {
                case PluginCategory.ByRemote:
                    configs.Add(EsClientLogPlugin.GetPluginConfig());
                    configs.Add(TestRemotePlugin.GetPluginConfig());
                    configs.Add(TestRemoteTimeOutPlugin.GetPluginConfig());
                    configs.Add(TestRemoteExceptionPlugin.GetPluginConfig());
                    configs.Add(TestUploadDataPlugin.GetPluginConfig());
                    configs.Add(HeartBeatPlugin.GetPluginConfig(pluginCaegory));
                    break;
                case PluginCategory.Normal:
                case PluginCategory.BySocket:
                default:
                    configs.Add(HeartBeatPlugin.GetPluginConfig(PluginCategory.Normal));
                    break;
            }
        }

        /// <summary>
        /// 自定义配置不存在，创建新的配置
        /// </summary>
        /// <param name="logName"></param>
        /// <returns></returns>
        private static CustomizePluginDefinition LoadCustomizePluginDefinition(string logName)
        {
            var path = PathUtils.CustomizePluginDefinitionPath;
            // Same missing-or-unreadable handling as the default file: an empty custom definition
            // is written and used, which leaves the defaults unchanged by the merge.
            if (!File.Exists(path))
            {
                DebugLog(logName, "LoadCustomizePluginDefinition by create new config.");
                return CreateCustomizePluginDefinition(path);
            }
            CustomizePluginDefinition definition;
            try
            {
                definition = SerializationUtils
                    .XmlDeserialize<CustomizePluginDefinition>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                ExceptionLog(logName, "LoadCustomizePluginDefinition Failed", ex);
                DebugLog(logName, "LoadCustomizePluginDefinition Failed, Create Empty Config");
                definition = CreateCustomizePluginDefinition(path);
            }

            return definition;
        }

        private static CustomizePluginDefinition CreateCustomizePluginDefinition(string path)
        {
            var definition = new CustomizePluginDefinition();
            File.WriteAllText(path, SerializationUtils
                .XmlSerialize(definition));
            return definition;
        }

        /// <summary>
        /// 合并配置
        /// </summary>
        /// <param name="pluginDefinition">默认配置</param>
        /// <param name="customizePluginDefinition">自定义配置</param>
        private static void MergedPluginDefinition(PluginDefinition pluginDefinition,
            CustomizePluginDefinition customizePluginDefinition)
        {
            var customPluginConfigs = customizePluginDefinition.PluginConfigs;//用户自定义
            // Custom entries indexed by TypeKey; a TypeKey repeated in the custom list makes
            // Dictionary.Add throw ArgumentException, which no method here catches.
            var customSet = new Dictionary<string, CustomizePluginConfig>();
            if (customPluginConfigs != null && customPluginConfigs.Count > 0)
            {
                foreach (var customPluginConfig in customPluginConfigs)
                {
                    customSet.Add(customPluginConfig.TypeKey, customPluginConfig);
                }
            }
            var pluginConfigs = pluginDefinition.PluginConfigs;//插件默认注册
            var mergedPluginConfigs = new Collection<PluginConfig>();
            // Worked example: defaults A(on), B(off), C(on) and custom B(on), C(off), D(on) give
            // A, custom B, D: B's custom entry replaces the disabled default, C's disabled custom
            // entry removes C even though its default is enabled, and D is new.
            foreach (var pluginConfig in pluginConfigs)
            {
                var typeKey = pluginConfig.TypeKey;
                CustomizePluginConfig config;
                if (!customSet.TryGetValue(typeKey, out config))
                {
                    if (!pluginConfig.IsEnable)
                        continue;
                    mergedPluginConfigs.Add(pluginConfig);
                }
                else
                {

                    // A disabled custom entry hides the default entirely; its key is not removed,
                    // but the final loop skips it again because it is disabled.
                    if (!config.IsEnable)
                        continue;
                    mergedPluginConfigs.Add(config);
                    // Removing the key marks the custom entry as used so it is not appended a
                    // second time below; if the default list holds the same TypeKey twice, the
                    // second copy therefore falls back to the default entry.
                    customSet.Remove(typeKey);
                }
            }
            // Custom entries whose TypeKey matched no default are appended after the defaults when
            // enabled.
            if (customSet.Count > 0)
            {
                foreach (var customPluginConfig in customSet.Values)
                {
                    if (!customPluginConfig.IsEnable)
                        continue;
                    mergedPluginConfigs.Add(customPluginConfig);
                }
            }
            // The collection is replaced rather than edited, so the input definition ends up
            // holding only enabled entries.
            pluginDefinition.PluginConfigs = mergedPluginConfigs;
        }

        /// <summary>
        /// Merges two given files without adding built-in plugins and without writing a merged
        /// file; nothing here catches failures from reading either file.
        /// </summary>
        internal static PluginDefinition MergedPluginDefinition(string defaultPluginDefinitionPath, string customizePluginDefinitionPath)
        {
            var defaultPluginDefinition = SerializationUtils.XmlDeserializeFromFile<PluginDefinition>(defaultPluginDefinitionPath);
            var customizePluginDefinition = SerializationUtils.XmlDeserializeFromFile<CustomizePluginDefinition>(customizePluginDefinitionPath);
            MergedPluginDefinition(defaultPluginDefinition, customizePluginDefinition);
            return defaultPluginDefinition;
        }

        /// <summary>
        /// 判断是否可以载入
        /// </summary>
        /// <param name="customerAgreementState">客户授权状态</param>
        /// <param name="pluginType">插件类型</param>
        /// <returns>成功true -or- 失败false</returns>
        public static bool CheckEnableByAgreement(CustomerAgreementState customerAgreementState, PluginType pluginType)
        {
            // Data, Internal and Debug plugins load regardless of state; Base, Warning and
            // Customer need both Actived and Registered; the three agreement types also need their
            // own flag. For example, a UxImproving plugin with Actived and Registered true but
            // AgreeToUxImproving false is refused. Any type not listed returns false.
            switch (pluginType)
            {
                case PluginType.Base:
                    return customerAgreementState.Actived & customerAgreementState.Registered;
                case PluginType.Data:
                case PluginType.Internal:
                case PluginType.Debug:
                    return true;
                case PluginType.Warning:
                case PluginType.Customer:
                    return customerAgreementState.Actived & customerAgreementState.Registered;
                case PluginType.E10Examination:
                    return customerAgreementState.AgreeToE10Examination & customerAgreementState.Actived & customerAgreementState.Registered;
                case PluginType.UxImproving:
                    return customerAgreementState.AgreeToUxImproving & customerAgreementState.Actived & customerAgreementState.Registered;
                case PluginType.TMS:
                    return customerAgreementState.AgreeToTMS & customerAgreementState.Actived & customerAgreementState.Registered;
            }
            return false;
        }

        /// <summary>
        /// 获取签署协议为开
        /// </summary>
        /// <param name="pluginConfig">插件配置</param>
        /// <param name="customerAgreementState">客户授权状态</param>
        /// <returns>签署协议为开 -or- 空字符串</returns>
        public static string GetAgreementNotLoadedLog(PluginConfig pluginConfig, CustomerAgreementState customerAgreementState)
        {
            // Returns an empty string when either input is null; otherwise a line such as
            // Agreement Not Match:[key],registered:[True],uxImproving:[False],... with the
            // booleans in their default text form.
            if (pluginConfig == null || customerAgreementState == null)
                return String.Empty;
            var sb = new StringBuilder("Agreement Not Match:[");
            sb.Append(pluginConfig.TypeKey);
            sb.Append("],registered:[");
            sb.Append(customerAgreementState.Registered);
            sb.Append("],uxImproving:[");
            sb.Append(customerAgreementState.AgreeToUxImproving);
            sb.Append("],e10Examination:[");
            sb.Append(customerAgreementState.AgreeToE10Examination);
            sb.Append("],TMS:[");
            sb.Append(customerAgreementState.AgreeToTMS);
            sb.Append("],pluginType:[");
            sb.Append(pluginConfig.PluginType);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// 获取符合产品配置及授权的可执行产品列表
        /// </summary>
        /// <param name="currentProducts">用户产品</param>
        /// <param name="pluginProducts">插件生效产品</param>
        /// <param name="authProducts">授权产品</param>
        /// <param name="executeProducts">符合产品配置及授权的可执行产品列表</param>
        /// <returns>成功true -or- 失败false</returns>
        public static bool TryGetPluginExecuteProducts(Collection<CurrentProduct> currentProducts,
            Collection<EnableProduct> pluginProducts, Collection<string> authProducts, out Collection<Product> executeProducts)
        {
            // Each EnableProduct is handled on its own, so the same current product can be added
            // more than once when several entries match it, for example both ALL and its own code.
            executeProducts = new Collection<Product>();
            foreach (var enableProduct in pluginProducts)
            {
                string productCode = enableProduct.ProductCode;
                // ALL, in any letter case, selects every current product that passes the role
                // check and skips the authorization list.
                if ("ALL".Equals(productCode, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var currentProduct in currentProducts)
                    {
                        //ignore authentication for all
                        if (CheckEnableByServerRole(currentProduct.ServerRoles, enableProduct.EnableServerRoles))
                        {
                            executeProducts.Add(CreateProduct(currentProduct));
                        }
                    }
                }
                else
                {
                    // A specific code picks only the first current product with that code,
                    // ignoring case, and needs both a role match and an entry in authProducts.
                    // Example: current ERP with role Web, plugin entry ERP with role Web and
                    // authProducts containing erp gives one product and true; an empty
                    // authProducts gives false.
                    var currentProduct = currentProducts.FirstOrDefault(x => x.ProductCode.Equals(productCode, StringComparison.InvariantCultureIgnoreCase));
                    if (currentProduct != null)
                    {
                        if (CheckEnableByServerRole(currentProduct.ServerRoles, enableProduct.EnableServerRoles) && CheckAuthProduct(productCode, authProducts))
                        {
                            executeProducts.Add(CreateProduct(currentProduct));
                        }
                    }
                }
            }
            // True exactly when at least one product qualified; executeProducts is never null,
            // even on false.
            bool authed = executeProducts.Count > 0;
            return authed;
        }

        #region ProductAndServerRole
        private static bool CheckEnableByServerRole(Collection<string> currentRoles, IEnumerable<string> enableRoles)
        {
            // An enabled role of ALL matches at once; otherwise a current role of ALL or an equal
            // role, ignoring case, matches. With an empty enableRoles the loop never runs, so the
            // result is false even if the current roles contain ALL.
            foreach (var roleString in enableRoles)
            {
                if ("ALL".Equals(roleString, StringComparison.InvariantCultureIgnoreCase))
                    return true;
                foreach (var role in currentRoles)
                {
                    //ESCAL-2074 VAR包含role,enablerole
                    if ("ALL".Equals(role, StringComparison.InvariantCultureIgnoreCase) || roleString.Equals(role, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        private static bool CheckAuthProduct(string productCode, Collection<string> authProducts)
        {
            // Blank codes are refused before ALL is tested, and ALL is accepted without looking at
            // authProducts.
            if (string.IsNullOrWhiteSpace(productCode))
                return false;
            else if ("ALL".Equals(productCode, StringComparison.InvariantCultureIgnoreCase))
                return true;
            var product = authProducts.FirstOrDefault(x => productCode.Equals(x, StringComparison.InvariantCultureIgnoreCase));
            return product != null;
        }

        private static Product CreateProduct(CurrentProduct product)
        {
            // Copies only the product code, customer code and server roles from the current
            // product.
            return new Product()
            {
                ProductCode = product.ProductCode,
                CustomerCode = product.CustomerCode,
                ServerRoles = product.ServerRoles,
            };
        }

        /// <summary>
        /// 检查是否在当前产品范围内
        /// </summary>
        /// <param name="currentProducts">当前产品定义列表</param>
        /// <param name="enableProducts">生效产品定义列表</param>
        /// <returns>正确true -or- 错误 false</returns>
        private static bool CheckEnableByProduct(Collection<CurrentProduct> currentProducts, Collection<EnableProduct> enableProducts)
        {
            // The first enabled product whose code equals a current product's code, compared in
            // upper case, settles the result with its role check, even when that check fails;
            // later entries are not tried. An enabled code of ALL returns true without any role
            // check.
            foreach (var enableProduct in enableProducts)
            {
                string enableProductCode = enableProduct.ProductCode.ToUpper();
                if (enableProductCode.Equals("ALL"))
                    return true;
                foreach (var currentProduct in currentProducts)
                {
                    string currentProductCode = currentProduct.ProductCode.ToUpper();
                    if (currentProductCode.Equals(enableProductCode))
                    {
                        return CheckEnableByServerRole(currentProduct.ServerRoles, enableProduct.EnableServerRoles);
                    }
                }
            }
            return false;
        }

        #endregion

        public static string GetProductRoleNotLoadedLog(PluginConfig pluginConfig, Collection<CurrentProduct> currentProducts, Collection<string> authProductList)
        {
            // Returns an empty string when any input is null; otherwise the three lists are
            // written as JSON between brackets after the plugin's TypeKey.
            if (pluginConfig == null || currentProducts == null || authProductList == null)
                return String.Empty;
            var sb = new StringBuilder("Server Role Not Match:[");
            sb.Append(pluginConfig.TypeKey);
            sb.Append("],configProducts:[");
            sb.Append(SerializationUtils.JsonSerialization(currentProducts));
            sb.Append("],pluginProducts:[");
            sb.Append(SerializationUtils.JsonSerialization(pluginConfig.EnableProducts));
            sb.Append("],authProducts:[");
            sb.Append(SerializationUtils.JsonSerialization(authProductList));
            sb.Append("]");
            return sb.ToString();
        }

        private static void ExceptionLog(string logName, string content, Exception ex)
        {
            FileLog.LogException(logName, content, ex);
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method and the evaluation of their arguments
        /// are dropped from builds without the DEBUG symbol, so these messages appear only in debug
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string logName, string message)
        {
            FileLog.LogOperation(logName, message);
        }
    }
}
