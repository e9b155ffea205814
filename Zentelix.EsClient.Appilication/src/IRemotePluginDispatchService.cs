/*
 * Contract for remote plugin dispatch with Start, Stop and Restart plus a CheckConsumer call.
 */
namespace Zentelix.EsClient.Appilication
{
    public interface IRemotePluginDispatchService
    {
        void Start();
        void Stop();
        void Restart();
        void CheckConsumer();
    }
}
