namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// LinuxInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class LinuxInfoClass : EsxiInfoClass
    {
    }
}
