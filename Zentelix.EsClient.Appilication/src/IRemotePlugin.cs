/*
 * Extends IPlugin with ExecuteByRemote, which takes a DispatchMessage and returns a
 * PluginExecuteResult.
 */
namespace Zentelix.EsClient.Appilication
{
    public interface IRemotePlugin : IPlugin
    {
        PluginExecuteResult ExecuteByRemote(DispatchMessage message);
    }
}
