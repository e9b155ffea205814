using System.Windows;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
    }
}
