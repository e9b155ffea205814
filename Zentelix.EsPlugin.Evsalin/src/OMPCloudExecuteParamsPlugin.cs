/*
 * Keeps the record file of the OMPCloudUploadEvsalinData task holding a last execution time inside
 * the nightly 23:30–23:59 window. Whenever the record had to be created or corrected, it restarts
 * that task through the plugin dispatch container. Execute runs DoUpdate, which builds the file
 * path and asks GenerateRecord whether it wrote anything. Only then does DoUpdate resolve the
 * container and restart the task. CalculateDate supplies the replacement time of 23:50 on the
 * previous day.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.Common;
using System.IO;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    public class OMPCloudExecuteParamsPlugin : ServiceComponent, IPlugin
    {
        private static readonly string LogFileName = "OMPCloudExecuteParamsPlugin";

        #region
        /// <summary>
        /// 插件执行上下文
        /// </summary>
        public PluginExecuteContext PluginExecuteContext { get; set; }

        
        /// <summary>
        /// 定期利假期任务启动
        /// </summary>
        /// <returns>执行结果</returns>
        public PluginExecuteResult Execute()
        {
            // The same result is returned whatever DoUpdate did.
            DoUpdate();
            return new PluginExecuteResult(false, string.Empty);
        }
        
        
        /// <summary>
        ///  用于更新OMP私有云上数据记录档
        /// </summary>
        private void DoUpdate()
        {
            string recordFileName = "OMPCloudUploadEvsalinData.record";
            var filePath = Path.Combine(PathUtils.PluginExecuteRecordPath, recordFileName);

            // A record already inside the window causes no write and no restart, so repeated runs
            // are quiet until the time drifts out.
            if (GenerateRecord(filePath))
            {
                // The container is resolved only when a restart is actually needed.
                var pluginDispatchServiceContainer = (IPluginDispatchServiceContainer)base.ResourceServiceProvider.GetService(typeof(IPluginDispatchServiceContainer), null);
                
                //计划排程重启消息处理插件
                pluginDispatchServiceContainer.Restart("OMPCloudUploadEvsalinData");
            }
        }
        #endregion
        
        /// <summary>
        /// 过账的记录档
        /// </summary>
        /// <param name="recordPath"></param>
        /// <returns></returns>
        private bool GenerateRecord(string recordPath)
        {
            bool flag = false;
            ExecuteRecord record = new ExecuteRecord();
            if (!File.Exists(recordPath))
            {
                record = new ExecuteRecord()
                {
                    TypeKey = "OMPCloudUploadEvsalinData",
                    LastExecuteTime = CalculateDate()//默认为前一天晚上23点50分
            };

                flag = true;
            }
            else
            {
                // An existing file is read back as XML, matching the XmlSerialize call that writes
                // it.
                record = SerializationUtils.XmlDeserializeFromFile<ExecuteRecord>(recordPath);

                //记录时间不在23点30分至23点59分之间时，重设为前一天的23点50分
                
                if (record.LastExecuteTime.TimeOfDay < new System.DateTime(2018, 11, 11, 23, 30, 0).TimeOfDay ||
                    record.LastExecuteTime.TimeOfDay > new System.DateTime(2018, 11, 11, 23, 59, 0).TimeOfDay)
                {
                    // Only the time of day is compared; the calendar date in the bounds is
                    // ignored. For example, a stored 22:00 or 23:59:30 (later than 23:59:00) is
                    // reset, while 23:45 is kept.
                    record.LastExecuteTime = CalculateDate();
                    flag = true;
                }
            }
            // Writing only on change leaves a valid record file untouched.
            if (flag)
                File.WriteAllText(recordPath, SerializationUtils.XmlSerialize(record));

            return flag;
        }
        /// <summary>
        /// 产生需要执行定期利假期数据过账的时间
        /// 本次设定为每晚过账一次
        /// 设定为前一天的23点50分
        /// </summary>
        /// <returns></returns>
        private System.DateTime CalculateDate()
        {
            //昨天
            System.DateTime datetimeNow = System.DateTime.Now.AddDays(-1);

            //过账时间是每天的23点50分
            System.DateTime lockDatetime = new System.DateTime(datetimeNow.Year, datetimeNow.Month, datetimeNow.Day, 23, 50, 0);
            // For example, a call at 10:00 on the 17th returns 23:50 on the 16th. That time lies
            // inside the window, so a record rewritten with it passes the check on the next run.
            return lockDatetime;
        }
    }
}
