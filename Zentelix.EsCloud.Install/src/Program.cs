/*
 * Starts the installer: it configures WinForms, installs global exception handlers, stops unless
 * the process runs as an administrator, and then runs the main form. Both exception handlers
 * format the failure through GetExceptionMsg, show it in an error box and append it to the file
 * log.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Zentelix.EsCloud.Install{
    static class Program{
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(){
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Must precede creating any form; CatchException routes UI-thread exceptions to
            // ThreadException instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            // Covers exceptions from other threads, which ThreadException does not receive.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
               
            // Without the Administrator role a warning is shown and Main returns before any form
            // exists.
            if(!IsAdministrator()){
                MessageBox.Show(Properties.Resources.RunAsAdministrator,
                    Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Application.Run(new MainForm());
        }
        
        static private bool IsAdministrator(){
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e){
            string exceptionText = GetExceptionMsg(e.Exception, e.ToString());
            MessageBox.Show(exceptionText, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);

            FileLog.Log(exceptionText);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e){
            // ExceptionObject need not be an Exception; the as-cast then gives null and the event
            // args' ToString text is reported instead.
            string exceptionText = GetExceptionMsg(e.ExceptionObject as Exception, e.ToString());
            MessageBox.Show(exceptionText, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);

            FileLog.Log(exceptionText);
        }

        /// <summary>
        /// Starts with the resource title line, then adds the type name, message and stack trace,
        /// or only backStr when ex is null.
        /// </summary>
        static string GetExceptionMsg(Exception ex, string backStr){
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Properties.Resources.Title);
            if (ex != null) {
                sb.AppendLine(Properties.Resources.ExceptionType  + ex.GetType().Name);
                sb.AppendLine(Properties.Resources.ExceptionMessage + ex.Message);
                sb.AppendLine(Properties.Resources.ExceptionStackTrace + ex.StackTrace);
            } else {
                sb.AppendLine(Properties.Resources.ExceptionUnhandle + backStr);
            }
            return sb.ToString();
        }
    }
}
