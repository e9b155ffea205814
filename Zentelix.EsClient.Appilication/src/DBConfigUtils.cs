/*
 * Keeps a list of database connection settings in one XML file and edits it through
 * read-modify-write cycles. ReadDBConfig deserializes the file, TryAddDBConnectSetting and
 * TryRemoveDBConnectSetting change the loaded list, and SaveDBConfig writes the whole object back,
 * so every edit rewrites the file. Entries are identified by the pair of server name and product
 * code, failures come back as error keys rather than exceptions, and changes can be recorded in an
 * operation log.
 */
using System;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    using ObjectModelCollection = System.Collections.ObjectModel.Collection<DBConnectSetting>;

    public static class DBConfigUtils
    {
        private const string LogFileName = "DBConfigUtils";

        /// <summary>
        /// The path is captured once when the class is first used, not looked up again on each
        /// call.
        /// </summary>
        private static readonly string _configPath = PathUtils.DBConfigPath;

        public static DBConfig ReadDBConfig()
        {
            try
            {
                return SerializationUtils.XmlDeserializeFromFile<DBConfig>(_configPath);
            }
            catch (System.Exception e)
            {
                // Any read or parse failure yields an empty DBConfig; it is written to disk only
                // when no file exists, so an unreadable existing file is left in place rather than
                // overwritten.
                ExceptionLog("ReadDBConfig", e);
                DebugLog("读取失败 返回一份空的配置");
                var config = new DBConfig();
                if (!DBConfigExist())
                {
                    SaveDBConfig(config);
                }
                return config;
            }
        }

        public static bool SaveDBConfig(DBConfig config)
        {
            try
            {
                // Serializes the whole configuration and replaces the file; a failure is logged
                // and reported as false instead of thrown.
                File.WriteAllText(_configPath, SerializationUtils.XmlSerialize(config));
                return true;
            }
            catch (System.Exception ex)
            {
                ExceptionLog("SaveDBConfig error." + _configPath, ex);
                return false;
            }
        }
        public static bool DBConfigExist()
        {
            return File.Exists(_configPath) ? true : false;
        }

        public static bool DeleteDBConfig()
        {
            // A missing file already counts as deleted, so the call returns true.
            if (!DBConfigExist())
            {
                return true;
            }
            else
            {
                try
                {
                    // Clears attributes such as read-only first, because File.Delete fails on a
                    // read-only file.
                    File.SetAttributes(_configPath, FileAttributes.Normal);
                    File.Delete(_configPath);
                    return true;
                }
                catch (System.Exception ex)
                {
                    ExceptionLog("DeleteDBConfig error." + _configPath, ex);
                    return false;
                }
            }
        }


        /// <summary>
        /// 添加数据库连接配置
        /// </summary>
        /// <param name="errorMsgKey">ErrorMessageDefine.Key</param>
        public static bool TryAddDBConnectSetting(DBConnectSetting dbConnectSetting, out string errorMsgKey)
        {
            return TryAddDBConnectSetting(dbConnectSetting, null, out errorMsgKey);
        }
        /// <summary>
        /// 添加数据库连接配置
        /// </summary>
        /// <param name="errorMsgKey">ErrorMessageDefine.Key</param>
        /// <param name="userId">记录操作日志的用户</param>
        public static bool TryAddDBConnectSetting(DBConnectSetting dbConnectSetting, string userId, out string errorMsgKey)
        {
            var config = ReadDBConfig();

            var dbConnectSettings = config.DBConnectSettings;

            DBConnectSetting setting;
            // A setting whose server name and product code both match an existing entry is
            // rejected before anything is written; adding ServerName "A" with ProductCode "P"
            // twice returns false with key DuplicateServerNameProduct on the second call.
            if (TryFoundDBConnectSetting(dbConnectSettings, dbConnectSetting.ServerName, dbConnectSetting.ProductCode, out setting))
            {
                errorMsgKey = "DuplicateServerNameProduct";
                return false;
            }

            dbConnectSettings.Add(dbConnectSetting);

            if (!SaveDBConfig(config))
            {
                errorMsgKey = "SaveDBConnectSettingError";
                return false;
            }

            // The operation log is written only after a successful save and only for a non-blank
            // user id; the overload without userId passes null and skips it.
            if (!string.IsNullOrWhiteSpace(userId))
            {
                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(dbConnectSetting),
                                                "DBConnectSetting Add",
                                                "EsClientDBConnectSettingChanged",
                                                LogFileName,
                                                userId,
                                                true);
            }

            errorMsgKey = null;
            return true;
        }


        private static bool TryFoundDBConnectSetting(ObjectModelCollection dbConnectSettings
                                                    , string serverName
                                                    , string productCode
                                                    , out DBConnectSetting dbConnectSetting)
        {
            foreach (var item in dbConnectSettings)
            {
                // Both fields are compared ordinally and case-sensitively with ==, and the first
                // matching entry wins.
                if (item.ServerName == serverName && item.ProductCode == productCode)
                {
                    dbConnectSetting = item;
                    return true;
                }
            }
            dbConnectSetting = null;
            return false;
        }

        /// <summary>
        /// 删除数据库连接配置
        /// </summary>
        /// <param name="errorMsgKey">ErrorMessageDefine.Key</param>
        public static bool TryRemoveDBConnectSetting(string serverName, string productCode, out string errorMsgKey)
        {
            return TryRemoveDBConnectSetting(serverName,productCode, null, out errorMsgKey);
        }


        /// <summary>
        /// 删除数据库连接配置
        /// </summary>
        /// <param name="errorMsgKey">ErrorMessageDefine.Key</param>
        /// <param name="userId">记录操作日志的用户</param>
        public static bool TryRemoveDBConnectSetting(string serverName, string productCode, string userId, out string errorMsgKey)
        {
            var config = ReadDBConfig();

            DBConnectSetting dbConnectSetting = null;
            var dbConnectSettings = config.DBConnectSettings;

            if (TryFoundDBConnectSetting(dbConnectSettings, serverName, productCode, out dbConnectSetting))
            {
                // Removes the entry only from the loaded copy; the change reaches disk through
                // SaveDBConfig below, and the log entry is written before that save.
                dbConnectSettings.Remove(dbConnectSetting);

                if (!string.IsNullOrWhiteSpace(userId))
                {
                    RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(dbConnectSetting),
                                                    "DBConnectSetting Remove",
                                                    "EsClientDBConnectSettingChanged",
                                                    LogFileName,
                                                    userId,
                                                    true);
                }

                SaveDBConfig(config);
                errorMsgKey = null;
                return true;
            }

            errorMsgKey = "RemoveDBNotFound";
            return false;
        }

        private static void ExceptionLog(string content, System.Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are compiled away in
        /// builds without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
