/*
 * Internal contract with Start and Stop, a cache refresh and an update request.
 */
namespace Zentelix.EsClient.Appilication
{
    interface IEsClientSyncEsCloudConfig
    {
        void Start();
        void Stop();
        void RefreshCache();
        void RequestUpdate();
    }
}
