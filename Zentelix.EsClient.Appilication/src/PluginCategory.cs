/*
 * Plugin categories Normal, ByRemote and BySocket, with int values 0, 1 and 2.
 */
namespace Zentelix.EsClient.Appilication
{
    public enum PluginCategory :int
    {
        Normal,
        ByRemote,
        BySocket
    }
}
