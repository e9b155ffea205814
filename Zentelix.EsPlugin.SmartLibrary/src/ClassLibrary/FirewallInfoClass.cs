namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// FirewallInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class FirewallInfoClass : EsxiInfoClass
    {
    }
}
