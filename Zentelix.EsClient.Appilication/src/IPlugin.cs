/*
 * Plugin contract with a settable execution context and an Execute call returning a
 * PluginExecuteResult.
 */
namespace Zentelix.EsClient.Appilication
{
    public interface IPlugin
    {
        PluginExecuteContext PluginExecuteContext { get; set; }
        PluginExecuteResult Execute();
    }
}
