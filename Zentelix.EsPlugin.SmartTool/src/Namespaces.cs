// Namespaces that LoginWindows.xaml.cs and CleanWindow.xaml.cs import but that hold no types the
// tool uses; declared here so their using lines resolve.
namespace Zentelix.EsPlugin.SmartTool.History { }
namespace Zentelix.EsPlugin.SmartTool.Common.Theme { }
namespace Zentelix.EsPlugin.SmartLibrary.Model { }
namespace SmartLibrary { }
