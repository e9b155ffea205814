using System;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// The tool starts at the sign-in window; LoginWindows opens the guide once the licence's
    /// service code is entered.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main() => new App().Run(new LoginWindows());
    }
}
