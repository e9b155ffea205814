/*
 * Routes exception and information logging to FileLog. A subclass that overrides LogFileName with
 * a non-empty name gets its own named log; otherwise the unnamed FileLog overloads are used.
 */
using System;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;

namespace Zentelix.EsPlugin.Evsalin.Implement
{
    public class LogServiceBase : ILogService
    {
        /// <summary>
        /// 日志名称，文件名或者表名
        /// </summary>
        public virtual string LogFileName { get; }

        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="content">异常描述</param>
        /// <param name="exception">异常实例</param>
        public void RecordException(string content, Exception exception)
        {
            // LogFileName has no setter or initializer, so it is null in the base class. Only an
            // override can select the named overload.
            if (! string.IsNullOrEmpty(LogFileName))
            {
                FileLog.LogException(LogFileName, content, exception);
            }
            else
            {
                FileLog.LogException(content, exception);
            }   
        }

        /// <summary>
        /// 记录日志信息
        /// </summary>
        /// <param name="content">日志信息</param>
        public void RecordInformation(string content)
        {
            if (!string.IsNullOrEmpty(LogFileName))
            {
                FileLog.LogOperation(LogFileName, content);
            }
            else
            {
                FileLog.LogOperation(content);
            }
        }
    }
}
