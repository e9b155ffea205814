using System;
using System.IO;
using System.Linq;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 提供ESCloud上云客户端，远程接收消息逻辑记录消息的测试功能
    /// </summary>
    internal static class RemoteMessageConsumeHelper
    {
        /// <summary>
        /// Writes consume records to rolling files under ConsumeMessage. A new file is started once
        /// a list reaches 1000 records.
        /// </summary>
        static object lockObj;

        static string _recordFileName;

        static RemoteMessageConsumeHelper()
        {
            lockObj=new object();

            Initialize();
        }

        #region internal Method
        internal static void SaveConsumeRecord(ConsumeRecordList consumeRecordList)
        {
            // The file name check, the write and the rollover run under one lock, so concurrent
            // saves never write to a file another save is switching away from.
            lock (lockObj)
            {
                // If the current file has been deleted, for example by log cleanup, writing goes
                // to a fresh file instead.
                if (!File.Exists(_recordFileName))
                    _recordFileName = GetDetailFileName();

                // Each call rewrites the entire file with the full list, so the file reflects the
                // list's current contents.
                File.WriteAllText(_recordFileName, SerializationUtils.XmlSerialize(consumeRecordList));

                // After 1000 records the list is emptied and writing moves to a new file, so the
                // full file is kept as it is.
                if (consumeRecordList.ConsumeRecords.Count >= 1000)
                {
                    consumeRecordList.ConsumeRecords.Clear();
                    _recordFileName = GetDetailFileName();
                }
            }
        }

        /// <summary>
        /// The records of the file that writing continues in, so that the first save of a new run
        /// keeps the earlier run's records in that file.
        /// </summary>
        internal static ConsumeRecordList LoadConsumeRecord()
        {
            try
            {
                if (File.Exists(_recordFileName))
                    return SerializationUtils.XmlDeserializeFromFile<ConsumeRecordList>(_recordFileName);
            }
            catch (Exception ex)
            {
                ExceptionLog("RemoteMessageConsumeHelper LoadConsumeRecord Failed", ex);
            }
            return new ConsumeRecordList();
        }
        #endregion

        #region Private Method

        private static string GetDetailFileName()
        {
            string directory = Path.Combine(PathUtils.PluginExecuteRecordPath,
                "ConsumeMessage");
            PathUtils.IssueDirectoryPathExist(directory);
            return Path.Combine(directory,
                String.Format("{0}.{1}.record", "ConsumeMessage", Guid.NewGuid().ToString("N")));
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Continues writing to the most recently written record file from an earlier run if one
        /// exists. Otherwise a new name is used.
        /// </summary>
        static void Initialize()
        {
            try
            {
                // Set first so a usable name exists even if scanning the directory fails.
                _recordFileName = GetDetailFileName();

                string directory = Path.Combine(PathUtils.PluginExecuteRecordPath,
                    "ConsumeMessage");

                PathUtils.IssueDirectoryPathExist(directory);

                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                if (directoryInfo.Exists)
                {
                    FileInfo[] fileInfos = directoryInfo.GetFiles("ConsumeMessage*.record");

                    // Sorted by last write time, so the last item is the newest file.
                    var fis = fileInfos.OrderBy(x => x.LastWriteTime);

                    var fi = fis.LastOrDefault();

                    if (fi != null)
                        _recordFileName = fi.FullName;
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("RemoteMessageConsumeHelper Initialize Failed", ex);
            }
        }

        #endregion


        #region Log

        static void DebugLog(string content)
        {
            FileLog.LogOperation("RemoteMessageConsumeHelper", content);
        }

        static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException("RemoteMessageConsumeHelper", content, ex);
        }

        #endregion
    }
}
