/*
 * Implements an IPlugin that does no work when executed. The context property only stores and
 * returns whatever the host assigns, and Execute returns a result built from false.
 */
using Zentelix.EsClient.Appilication;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Windows
{
    public class Smart : IPlugin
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
        public PluginExecuteResult Execute()
        {
            // The result is fixed, so neither the assigned context nor the logger is read here.
            return new PluginExecuteResult(false);
        }
    }
}
