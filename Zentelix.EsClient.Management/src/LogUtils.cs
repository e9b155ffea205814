/*
 * Thin wrappers over FileLog: ExceptionLog always writes, while DebugLog takes effect only in
 * DEBUG builds.
 */
using System;
using Zentelix.EsClient.Appilication;
using System.Diagnostics;


namespace Zentelix.EsClient.Management
{
    static class LogUtils
    {
        internal static void ExceptionLog(string logFileName, string content, Exception ex)
        {
            FileLog.LogException(logFileName, content, ex);
        }

        /// <summary>
        /// When DEBUG is not defined, calls to DebugLog are removed, including the evaluation of
        /// their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugLog(string logFileName, string content)
        {
            FileLog.LogOperation(logFileName, content);
        }
    }
}
