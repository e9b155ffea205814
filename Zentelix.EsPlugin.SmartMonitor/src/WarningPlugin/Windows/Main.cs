/*
 * HardwareRemoved and SmartStatus are two IPlugin implementations with the same shape. Each has a
 * settable context property backed by a field that starts as null, and a static NLog logger named
 * ErrorFile. Each Execute returns a result built from false without touching the context.
 */
using Zentelix.EsClient.Appilication;
using System.Security.Cryptography;

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Windows
{
    /// <summary>
    /// 用于检测硬件的移除情况
    /// </summary>
    public class HardwareRemoved : IPlugin
    {
        PluginExecuteContext _context=null;
        public PluginExecuteContext PluginExecuteContext
        {
            set
            {
                _context = value;
            }
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// 日志对象
        /// </summary>
        private static readonly NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");
        /// <summary>
        /// Whatever context was assigned, including null, this returns the same false-built result.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            return new PluginExecuteResult(false);
        }
    }

    /// <summary>
    /// 用于检测硬件的SMART告警状态
    /// </summary>
    public class SmartStatus : IPlugin
    {
        PluginExecuteContext _context = null;
        public PluginExecuteContext PluginExecuteContext
        {
            set
            {
                _context = value;
            }
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// 日志对象
        /// </summary>
        private static readonly NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");
        /// <summary>
        /// Like HardwareRemoved.Execute, this never reads _context, so it returns the same result
        /// even if no context was ever set.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            return new PluginExecuteResult(false);
        }
    }
}
