/*
 * Declares an empty class with no members.
 */
namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Report.Windows
{
    public class ServerInfoClass
    {
    }
}
