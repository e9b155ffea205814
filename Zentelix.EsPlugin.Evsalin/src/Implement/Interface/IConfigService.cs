/*
 * Supplies the ITM service host address to the services and plugins.
 */
namespace Zentelix.EsPlugin.Evsalin.Implement.Interface
{
    public interface IConfigService
    {
        string GetITMServiceHost();
    }
}
