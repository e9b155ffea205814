/*
 * Part of a WPF window class that declares internal fields for an image, a text box, a password
 * box and two buttons, so other code in the assembly can reach them.
 */
using System.Windows;
using System.Windows.Controls;
using Zentelix.EsPlugin.SmartTool.History;
using NLog;
using Zentelix.EsPlugin.SmartTool.Common.Theme;
using Zentelix.EsPlugin.SmartTool.Common;
using Zentelix.EsPlugin.SmartLibrary;
using SmartLibrary;

namespace Zentelix.EsPlugin.SmartTool
{
    public partial class LoginWindows : Window
    {
        internal Image imgLogin;
        internal TextBox UserId;
        /// <summary>
        /// A WPF PasswordBox has no Text property; code reads the entry through its Password
        /// property.
        /// </summary>
        internal PasswordBox UserPw;
        internal Button btnExit;
        internal Button btnLogin;
    }
}
