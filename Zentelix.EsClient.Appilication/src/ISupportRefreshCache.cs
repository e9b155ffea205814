/*
 * Single-method contract for types that expose a RefreshCache call.
 */
namespace Zentelix.EsClient.Appilication
{
    interface ISupportRefreshCache
    {
        void RefreshCache();
    }
}
