/*
 * Loads and stores the client configuration as XML at PathUtils.EsClientConfigPath, serializing
 * reads and writes within the process through one shared lock. A missing file is replaced by a
 * default configuration that is saved at once, while an unreadable file yields a default that is
 * not saved. The logName overloads let callers send errors to a log name of their own.
 */
using System;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    public static class EsClientConfigUtils
    {
        private const string LOG_NAME = "EsClientConfigUtils";

        private static readonly object _fileLock = new object();

        public static EsClientConfig ReadEsClientConfig()
        {
            return ReadEsClientConfig(LOG_NAME);
        }

        public static EsClientConfig ReadEsClientConfig(string logName)
        {
            lock (_fileLock)
            try
            {
                var filePath = PathUtils.EsClientConfigPath;
                if (!File.Exists(filePath))
                {
                    // Creating the file calls SaveEsClientConfig, which takes _fileLock again on
                    // the same thread; this works because Monitor locks are re-entrant.
                    return CreateNewConfig(true);
                }
                else
                {   
                    return SerializationUtils.XmlDeserializeFromFile<EsClientConfig>(PathUtils.EsClientConfigPath);
                }
            }
            catch (System.Exception e)
            {
                ExceptionLog("ReadEsClientConfig error.", e, logName);
                DebugLog("读取失败 返回一份空的配置",logName);
                // Passing false keeps the unreadable file on disk instead of replacing it with
                // defaults.
                return CreateNewConfig(false);
            }
        }

        static EsClientConfig CreateNewConfig(bool needSaveConfig = true)
        {
            var config = new EsClientConfig();
            if (needSaveConfig)
            {
                SaveEsClientConfig(config);
            }
            return config;
        }

        public static void SaveEsClientConfig(EsClientConfig config)
        {
            SaveEsClientConfig(config, LOG_NAME);
        }

        public static void SaveEsClientConfig(EsClientConfig config, string logName)
        {
            lock (_fileLock)
            try
            {
                File.WriteAllText(PathUtils.EsClientConfigPath, SerializationUtils.XmlSerialize(config));
            }
            catch (System.Exception e)
            {
                ExceptionLog("SaveEsClientConfig error.", e, logName);
            }
        }

        public static bool EsClientConfigAreEqual(EsClientConfig left, EsClientConfig right)
        {
            // The same reference, including both being null, counts as equal without serializing.
            if ((object)left == (object)right)
            {
                return true;
            }

            try
            {
                // Equality means identical XML text, so every serialized member must match; a
                // serialization error is logged and reported as not equal.
                return string.Equals(SerializationUtils.XmlSerialize(left), SerializationUtils.XmlSerialize(right));
            }
            catch(Exception exc)
            {
                ExceptionLog("EsClientConfigAreEqual error", exc);
                return false;
            }
        }

        private static void ExceptionLog(string content, System.Exception ex, string logName = "EsClientConfigUtils")
        {
            FileLog.LogException(logName, content, ex);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string content, string logName = "EsClientConfigUtils")
        {
            FileLog.LogOperation(logName, content);
        }
    }
}
