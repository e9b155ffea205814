/*
 * Adds a static string key and a struct with a pointer-sized tag, a byte count and a string to the
 * management form.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Zentelix.EsClient.Appilication;
using System.ServiceProcess;





namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        private static string AccountKey = "__EsClient__";

        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// LPStr marshals this string as a null-terminated ANSI character pointer; cbData is
            /// not filled in by the marshaller.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string lpData;
        }
    }
}
