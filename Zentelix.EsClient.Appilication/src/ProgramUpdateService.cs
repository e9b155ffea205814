/*
 * Runs a background program update against the update address and creates a Start menu shortcut
 * once the update succeeds. Start builds the updater from the configured update host and proxy
 * settings, hooks its completion event and starts it asynchronously. Stop cancels and unhooks it,
 * and Restart runs Stop then Start. The completion handler logs failures through the file log. On
 * success it rebuilds the shortcut to the management program that sits beside the setup executable
 * and writes debug-only version messages.
 */
namespace Zentelix.EsClient.Appilication
{
    using Zentelix.Common;
    using Zentelix.EsClient.Appilication.Utils;
    using Zentelix.EsClient.Utilities;
    using Zentelix.Mars.AutoUpdate;
    using Zentelix.Mars.Common;
    using Zentelix.Mars.Common.Advanced;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// 檢查更新服務
    /// </summary>
    internal class ProgramUpdateService : ServiceComponent, IProgramUpdateService
    {
        /// <summary>
        /// 開始功能表
        /// </summary>
        private const int CSIDL_COMMON_STARTMENU = 22;

        /// <summary>
        /// 客戶端更新檔位址
        /// </summary>
        /// <remarks>
        /// 檔名請使用英文大小字無法區分的版本
        /// </remarks>
        private const string ClientUpdateAddress = @"{0}/EsClient_V2";

        /// <summary>
        /// 升級記錄檔名
        /// </summary>
        private const string LogFileName = "Update";

        /// <summary>
        /// Es云管理程式檔名
        /// </summary>
        private const string EsClientManagementName = "Zentelix.EsClient.Management.exe";

        /// <summary>
        /// 程式版本管理器
        /// </summary>
        private ProgramUpdater _programUpdater;

        /// <summary>
        /// 取得系統特殊資料夾路徑
        /// </summary>
        /// <param name="hwndOwner">視窗控制代碼：IntPtr.Zero</param>
        /// <param name="lpszPath">返回的資料夾路徑，保證至少260字元</param>
        /// <param name="nFolder">特殊資料夾代碼</param>
        /// <param name="fCreate">如果不存在，則建立</param>
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// 開始
        /// </summary>
        public void Start()
        {
            //取得升級位址
            string updateAddress = string.Format(ClientUpdateAddress, EsCloudUrlUtils.EsUpdate);
            // The proxy settings are read again on each Start, so a Restart picks up changed
            // configuration.
            EsClientConfig esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
            string proxyAddress = esClientConfig.ProxyAddress;
            string proxyPort = esClientConfig.ProxyPort;
            if (!string.IsNullOrWhiteSpace(proxyPort) && !string.IsNullOrWhiteSpace(proxyAddress))
            {
                if (proxyAddress.IndexOf(":") < 0)
                {
                    proxyAddress += ":" + proxyPort;
                }
            }

            _programUpdater = new ProgramUpdater(updateAddress, proxyAddress);
            // The handler is attached before UpdateAsync so that the completion of this run
            // reaches it.
            _programUpdater.UpdateCompleted += _programUpdater_UpdateCompleted;
            _programUpdater.UpdateAsync();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            //停止更新
            if (_programUpdater != null)
            {
                _programUpdater.Cancel();
                // Unhooking before dropping the reference means a completion from the cancelled
                // updater no longer runs the handler.
                _programUpdater.UpdateCompleted -= _programUpdater_UpdateCompleted;
                _programUpdater = null;
            }
        }

        /// <summary>
        /// 重新啟動
        /// </summary>
        public void Restart()
        {
            // Stop first, so the old updater is cancelled and unhooked before Start replaces the
            // field.
            Stop();
            Start();
        }

        /// <summary>
        /// 目前是否正在執行
        /// </summary>
        public bool IsRunning
        {
            // Reports false when there is no updater, which is the case before Start and after
            // Stop.
            get { return _programUpdater != null ? _programUpdater.IsRunning : false; }
        }

        /// <summary>
        /// 更新完成時
        /// </summary>
        /// <param name="sender">事件發送者</param>
        /// <param name="e">Agent下載包事件參數</param>
        private void _programUpdater_UpdateCompleted(object sender, UpdateEventArgs e)
        {
            //注意異常錯誤顯示否則會死console
            try
            {
                // On failure the exception is logged in every case, while the version pair is
                // logged only when a download result exists.
                if (e.HasError)
                {
                    Exception ex = e.Error;
                    DownloadResult downloadResult = e.DownloadResult;
                    if (downloadResult != null)
                    {
                        UpdateLogUtils.WriteErrorLog(downloadResult.RunningVersion, downloadResult.DownloadedVersion, e.Error, false);
                    }

                    ExceptionLog("Update Error", ex);
                }
                else
                {
                    // The management program is expected in the same folder as the setup
                    // executable reported by the update.
                    string managementPath = Path.Combine(Path.GetDirectoryName(e.SetupExePath), EsClientManagementName);
                    CreateShortcut("示範服務雲組件配置工具", managementPath);
                    // DebugLog is marked Conditional("DEBUG"), so outside debug builds these calls
                    // and their string building are removed.
                    string message = string.Format("Start {0},End {1}", e.Start, e.End);
                    DebugLog(message);

                    if (e.DownloadResult != null && e.DownloadResult.HasLastVersionAndDownloaded)
                    {
                        DebugLog("RunningVersion:" + e.DownloadResult.RunningVersion);
                        DebugLog("DownloadedVersion:" + e.DownloadResult.DownloadedVersion);
                    }
                    else
                    {
                        DebugLog("No Update");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 異常記錄
        /// </summary>
        /// <param name="content">Log內容</param>
        /// <param name="ex">例外</param>
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// 除錯用記錄
        /// </summary>
        /// <param name="message">記錄訊息</param>
        [Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }

        private void CreateShortcut(string lnkName, string targetPath)
        {
            try
            {
                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                StringBuilder sb = new StringBuilder(260);
                // The buffer is given 260 characters because the call writes the path into it.
                // Code 22 asks for the common Start menu, and the false flag does not create it.
                SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_COMMON_STARTMENU, false);
                string startMenuDir = Path.Combine(sb.ToString(), "Programs");
                string lnkDir = Path.Combine(startMenuDir, lnkName);

                //如果沒有目錄就建立
                if (!Directory.Exists(lnkDir))
                    Directory.CreateDirectory(lnkDir);

                //刪除資料夾內所有檔案
                string[] files = Directory.GetFiles(lnkDir);
                // The read-only flag is cleared first so that File.Delete does not fail on
                // read-only files. This leaves the folder holding only the new shortcut.
                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                // The shortcut file is named after its folder, so a name N gives Programs\N\N.lnk.
                string lnkPath = Path.Combine(lnkDir, string.Format("{0}.lnk", lnkName));

                var ws = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(lnkPath);
                ws.Description = Path.GetFileNameWithoutExtension(targetPath);
                ws.TargetPath = targetPath;
                // In the Windows Script Host, a WindowStyle of 1 opens the target in a normal
                // window.
                ws.WindowStyle = 1;
                ws.WorkingDirectory = Path.GetDirectoryName(targetPath);
                // If the target file does not exist, this throws and the catch below ends the
                // method before Save.
                Icon icon = Icon.ExtractAssociatedIcon(targetPath);
                string iconPath = Path.Combine(new FileInfo(targetPath).Directory.FullName, "示範.ico");
                // The icon is set only when the .ico file sits beside the target; otherwise the
                // shortcut keeps its default icon.
                if (File.Exists(iconPath))
                {
                    ws.IconLocation = iconPath;
                }
                ws.Arguments = "";
                ws.Save();
            }
            catch { }
        }
    }
}
