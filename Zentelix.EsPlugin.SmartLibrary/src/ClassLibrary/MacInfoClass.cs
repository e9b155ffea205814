namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// MacInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class MacInfoClass : EsxiInfoClass
    {
    }
}
