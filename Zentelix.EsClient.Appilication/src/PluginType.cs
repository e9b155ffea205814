/*
 * Plugin types stored as int, running from Data at 0 to TMS at 8.
 */
namespace Zentelix.EsClient.Appilication
{
    public enum PluginType : int
    {
        Data,
        Internal,
        Base,
        Warning,
        Customer,
        UxImproving,
        E10Examination,
        Debug,
        TMS
    }
}
