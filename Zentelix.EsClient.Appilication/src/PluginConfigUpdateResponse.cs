/*
 * Response that carries two plugin definition strings, a default one and a customized one.
 */
namespace Zentelix.EsClient.Appilication
{
    public sealed class PluginConfigUpdateResponse : ResponseBase
    {
        public string DefaultPluginDefinition { get; set; }

        public string CustomizePluginDefinition { get; set; }
    }
}
