/*
 * Starts the WinForms app. It sets visual styles and text rendering, records the thread's culture
 * name, then runs frmManagementNew, passing the arguments only when the first one is "install".
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Zentelix.EsClient.Appilication;


namespace Zentelix.EsClient.Management
{
    static  class Program
    {
        public static string _lan = "zh-TW";

        /// <summary>
        /// 应用程序的主进入点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);

            // Replaces the "zh-TW" default with the starting thread's culture, e.g. "en-US".
            _lan = Thread.CurrentThread.CurrentCulture.Name;
            if (args != null && args.Length > 0 && args[0] == "install")
            {
                Application.Run(new frmManagementNew(args));
            }
            else
            {
                Application.Run(new frmManagementNew());
            }
        }
    }
}
