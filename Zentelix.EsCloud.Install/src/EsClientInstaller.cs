/*
 * Installs or repairs the EsClient Windows service and its files, raising progress from 1 to 100
 * percent through the base class event. InstallCore finds the root folder. If the service already
 * exists, it either starts it and returns early (same folder, not forced, files matching the
 * manifest) or stops and uninstalls it, moving the old files when the folder changed. It then
 * copies the source files, writes configs, registers the service, adds a Start Menu shortcut and
 * starts the service. Each helper reports inside the percent range it is given, and the ranges
 * passed follow one another in call order.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Zentelix.Mars.AutoUpdate;
using Utils = Zentelix.Mars.AutoUpdate.AutoUpdateUtils;

namespace Zentelix.EsCloud.Install
{
	#region using
	using IWshRuntimeLibrary;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using System.Text;
	#endregion
    public class EsClientInstaller : EsCloudInstallerBase
    {
        /// <summary>
        /// Shell folder id for the all-users Start Menu, passed to SHGetSpecialFolderPath in
        /// CreateShortcut.
        /// </summary>
        const int CSIDL_COMMON_STARTMENU = 22;
        const string EsClientSubDirectoryName = "EsClient";
        /// <summary>
        /// Used only as a folder name in path building, so every install places its binaries in
        /// this same version folder.
        /// </summary>
        const string InstallingVersion = "0.0.0.0";
        const string WindowsServiceName = "Zentelix.EsCloud.EsClient";
        const string ExecuteableFileName = "Zentelix.EsClient.Start.exe";
        /// <summary>
        /// Process name without extension, handed to ForceStopWindowsService together with the
        /// service name when a running service has to be stopped.
        /// </summary>
        const string ProcessName = "Zentelix.EsClient.Start";
        const string EsClientManagementName = "Zentelix.EsClient.Management.exe";

        /// <summary>
        /// Returns the folder the client ends up in: the existing folder on the early return,
        /// otherwise the new EsClient folder. Exceptions from path lookup, the source copy, service
        /// install or uninstall reach the caller.
        /// </summary>
        protected override EsCloudInstallResult InstallCore(EsCloudInstallContext context)
        {
            OnReportProgress(new EsCloudInstallEventArgs { Percent = 1, Message = Resource.InstallStepDetect });

            var insallPath = GetInsallPath(context);
            var esInstallSubPath = (Path.Combine(insallPath, EsClientSubDirectoryName));
            var esInstallApplicationPath = Path.Combine(Path.Combine(esInstallSubPath, InstallingVersion), ExecuteableFileName);
            var sourceRootDirectory = Path.Combine(context.SourcePath, EsClientSubDirectoryName);

            string currentApplicationPath, oldWindowsServiceName;
            bool esClientServiceRunning;

            // When the service is registered, its application path, registered name and running
            // flag come back through the out values and the upgrade block runs. Otherwise that
            // block is skipped and a fresh install follows.
            if (WindowsServiceUtils.TryGetWindowsServiceInfo(WindowsServiceName, out currentApplicationPath, out oldWindowsServiceName, out esClientServiceRunning))
            {
                //j校驗是否安裝了，如果已安裝了，則更新路徑設置等參照開啟
                var currentEsAppliationPathInfo = new DirectoryInfo(currentApplicationPath);
                var currentInstallPhysicalPath = currentEsAppliationPathInfo.Parent.FullName;
                // Full paths without trailing separators, compared ignoring letter case, so the
                // same folder written differently counts as the same path.
                var isSamePath = string.Equals(
                    Path.GetFullPath(esInstallSubPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    Path.GetFullPath(currentInstallPhysicalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase);

                // Early return only when the folder is the same, the install is not forced and
                // every manifest file is present with a matching MD5. Any other outcome, including
                // a failed check, falls through to reinstalling over the existing service.
                if (isSamePath && context.ForceInstall == false)
                {
                    //j如果已安裝了，則驗證是否安裝版本完整
                    if (ValidIsComplete(currentApplicationPath, 10, 20))
                    {
                        // Only a stopped service is started here; a running, intact install is
                        // left as it is.
                        if (!esClientServiceRunning)
                        {
                            OnReportProgress(new EsCloudInstallEventArgs { Percent = 50, Message = Resource.InstallStepStart });
                            WindowsServiceUtils.StartService(WindowsServiceName);
                        }

                        OnReportProgress(new EsCloudInstallEventArgs { Percent = 100, Message = Resource.InstalledAlready });

                        return new EsCloudInstallResult
                        {
                            InstalledPath = currentInstallPhysicalPath,
                            Message = Resource.InstalledAlready
                        };
                    }
                }
                //j如未安裝過，則直接開始安裝
                if (esClientServiceRunning)
                {
                    //j如果esclient服務已開啟，則暫停服務
                    OnReportProgress(new EsCloudInstallEventArgs { Percent = 20, Message = Resource.InstallStepStop });
                    // Stopped before uninstalling and before any file is overwritten; the process
                    // name is passed along with the service name.
                    WindowsServiceUtils.ForceStopWindowsService(WindowsServiceName, ProcessName);
                }

                //j卸載原有服務
                OnReportProgress(new EsCloudInstallEventArgs { Percent = 30, Message = Resource.InstallStepUnistall });
                // Removes the service registered under the fixed name and throws if it is still
                // present, which aborts the run before any files are copied.
                UninstallService(oldWindowsServiceName);

                // When the folder moved, the old content is copied into the new folder first,
                // without throwing, so files present only in the old install survive. The source
                // copy runs afterwards and overwrites anything it also ships.
                if (!isSamePath)
                {
                    //j拷贝文件
                    CopyDirectory(currentInstallPhysicalPath, esInstallSubPath, 40, 50, throwException:false);
                }

                //j清除文件
                if (!isSamePath)
                {
                    // The old folder is removed only after its content was copied; failures here
                    // are reported, not thrown.
                    CleanDirectory(currentInstallPhysicalPath, 50, 60);
                }
            }

            //j拷贝文件
            CopyDirectory(sourceRootDirectory, esInstallSubPath, 60, 70, throwException: true);
            // The last argument false means a failure writing config files does not stop service
            // registration.
            GenerateEsClintConfig(esInstallSubPath, context.EsClientCofing, context.EsLicense, context.DBConfig, 70,  75, false);
            //j安裝服務
            OnReportProgress(new EsCloudInstallEventArgs { Percent = 75, Message = Resource.InstallStepInstall });
            // Registers the service at the version folder's executable; throws if the service does
            // not exist afterwards.
            InstallService(esInstallApplicationPath);

            //j開啟服務
            OnReportProgress(new EsCloudInstallEventArgs { Percent = 80, Message = Resource.InstallStepStart });
            var esclinetMGTFilePath = Path.Combine(Path.Combine(esInstallSubPath, InstallingVersion), EsClientManagementName);
            // Shortcut to the management tool in the same version folder; CreateShortcut swallows
            // all errors, so this step cannot fail the install.
            CreateShortcut("服務雲組件配置工具", esclinetMGTFilePath);
            // Started last, once files, config and service registration are in place.
            WindowsServiceUtils.StartService(WindowsServiceName);

            OnReportProgress(new EsCloudInstallEventArgs { Percent = 100, Message = Resource.InstallStepFinish });

            return new EsCloudInstallResult
            {
                InstalledPath = esInstallSubPath,
                Message = Resource.InstallStepFinish
            };
        }

        /// <summary>
        /// Picks the root folder in priority order: TargetPath when InstallToTargetPathDirectly is
        /// set, otherwise the first non-empty sibling component path whose parent (grandparent for
        /// the two SBEP paths) exists. For example, ApServerInstallPath D:\Zentelix\ApServer gives
        /// D:\Zentelix. Throws GetInstallPathFailed when nothing matches.
        /// </summary>
        private string GetInsallPath(EsCloudInstallContext context)
        {
            try
            {
                // Returned as given, with no existence check.
                if (context.InstallToTargetPathDirectly)
                {
                    return context.TargetPath;
                }

                if (!string.IsNullOrEmpty(context.ApServerInstallPath))
                {
                    var d = new DirectoryInfo(context.ApServerInstallPath);
                    // A path with no parent, such as a drive root, makes Parent null and throws
                    // here; the catch below wraps that.
                    if (d.Parent.Exists)
                    {
                        return d.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.LicenseCenterInstallPath))
                {
                    var d = new DirectoryInfo(context.LicenseCenterInstallPath);
                    if (d.Parent.Exists)
                    {
                        return d.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.WebServerInstallPath))
                {
                    var d = new DirectoryInfo(context.WebServerInstallPath);
                    if (d.Parent.Exists)
                    {
                        return d.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.DeployServerInstallPath))
                {
                    var d = new DirectoryInfo(context.DeployServerInstallPath);
                    if (d.Parent.Exists)
                    {
                        return d.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.SBEPServerInstallPath))
                {
                    var d = new DirectoryInfo(context.SBEPServerInstallPath);
                    // SBEP paths sit one level deeper, so D:\Zentelix\SBEP\Server gives
                    // D:\Zentelix.
                    if (d.Parent.Parent.Exists)
                    {
                        return d.Parent.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.SBEPWechatInstallPath))
                {
                    var d = new DirectoryInfo(context.SBEPWechatInstallPath);
                    if (d.Parent.Parent.Exists)
                    {
                        return d.Parent.Parent.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(context.DocumentServerInstallerPath))
                {
                    var d = new DirectoryInfo(context.DocumentServerInstallerPath);
                    if (d.Parent.Exists)
                    {
                        return d.Parent.FullName;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception during the lookup, e.g. from an invalid path string, is rethrown
                // with the original as inner exception.
                throw new EsCloudInstallException(Resource.GetInstallPathException, exception);
            }

            // Reached when every candidate is empty or its parent folder does not exist.
            throw new EsCloudInstallException(Resource.GetInstallPathFailed);
        }

        /// <summary>
        /// Registers the service for fileName through one of two helpers, chosen by whether the
        /// file exists. It then sets the service's description and display name in the registry.
        /// </summary>
        private static void InstallService(string fileName)
        {
            if (File.Exists(fileName))
            {
                WindowsServiceUtils.InstallService(WindowsServiceName, fileName);
            }
            else
            {
                WindowsServiceUtils.InstallServiceWithCommond(WindowsServiceName, fileName);
            }

            // Written on a best-effort basis: any registry failure, including a missing service
            // key, is ignored.
            try
            {
                RegistUtils.SetValue("SYSTEM\\CurrentControlSet\\Services\\" + WindowsServiceName, "Description", Resource.EsclientDescription);
                RegistUtils.SetValue("SYSTEM\\CurrentControlSet\\Services\\" + WindowsServiceName, "DisplayName", Resource.EsclientDescription);
            }
            catch (Exception) { }

            // Success is judged only by the service existing afterwards, whichever helper was
            // used.
            if (!WindowsServiceUtils.ServiceIsExisted(WindowsServiceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.InstallService, WindowsServiceName));
            }
        }
        /// <summary>
        /// Removes the service registered under WindowsServiceName and throws if it still exists
        /// afterwards.
        /// </summary>
        private static void UninstallService(string fileName)
        {
            WindowsServiceUtils.UnInstallServiceWithCommond(WindowsServiceName);

            if (WindowsServiceUtils.ServiceIsExisted(WindowsServiceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.UninstallService, WindowsServiceName));
            }
        }

        /// <summary>
        /// Checks that every file listed in validVersionPath\FileManifest.xml exists and has the
        /// listed MD5, reporting each file between percentStart and percentEnd. Returns false on a
        /// missing manifest, on the first missing or differing file, or on any read or parse error.
        /// A manifest with no files returns true. Each failure reports percentEnd.
        /// </summary>
        private bool ValidIsComplete(string validVersionPath, int percentStart, int percentEnd)
        {
            var percent= percentStart;
            OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepBeginValid , Percent = percent});

            var fileManifestPath = Path.Combine(validVersionPath, "FileManifest.xml");
            if (!File.Exists(fileManifestPath))
            {
                percent = percentEnd;
                OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.ValidFileFailed1, Percent = percent});
                return false;
            }

            try
            {
                var manifest = Utils.Deserialize<FileManifest>(File.ReadAllText(fileManifestPath));

                var count = manifest.Files.Count;
                var percentCount = percentEnd - percentStart;
                var index = 0;

                foreach (var f in manifest.Files)
                {
                    index++;
                    var message = string.Format(Resource.ValidFile, f.Path);
                    // Multiplying before dividing keeps the integer steps even: range 10 to 20
                    // with 3 files reports 13, 16, 20. The division only runs inside the loop, so
                    // count is never zero here.
                    percent = percentStart + (index * percentCount / count);

                    OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });

                    var filePath = Path.Combine(validVersionPath, f.Path);
                    if (!File.Exists(filePath))
                    {
                        message = string.Format(Resource.ValidFileFailed2, f.Path);
                        percent = percentEnd;
                        OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent }); return false;
                    }
                    // Ordinal, case-sensitive comparison, so the manifest's MD5 text must match
                    // the letter case ComputeMD5IgnoreError produces.
                    if (!string.Equals(Utils.ComputeMD5IgnoreError(filePath), f.MD5))
                    {
                        message = string.Format(Resource.ValidFileFailed3, f.Path);
                        percent = percentEnd;
                        OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                var message = string.Format(Resource.ValidFileFailed4, e.Message);
                percent = percentEnd;
                OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });
                return false;
            }

            OnReportProgress(new EsCloudInstallEventArgs { Percent = percentEnd, Message = Resource.InstallStepEndValid});
            return true;
        }

        /// <summary>
        /// Deletes every file, then every subfolder recursively, then the root itself, reporting
        /// each item between percentStart and percentEnd. A per-item failure is reported with
        /// CleanFailed1 and skipped. A failure listing the folder or deleting the root is reported
        /// with CleanFailed2. Errors are reported, not thrown, and the end message follows either
        /// way.
        /// </summary>
        private void CleanDirectory(string directory, int percentStart, int percentEnd)
        {
            var percent = percentStart;
            OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepBeginClean, Percent = percent});

            string message;
            try
            {
                var d = new DirectoryInfo(directory);
                var fs = d.GetFiles("*", SearchOption.AllDirectories);
                var ds = d.GetDirectories("*", SearchOption.AllDirectories);
                // Files and folders share one counter, so percent advances across both loops: 4
                // files and 1 folder from 50 to 60 give 52, 54, 56, 58, 60.
                var count = fs.Length + ds.Length;
                var percentCount = percentEnd - percentStart;
                var index = 0;
                foreach (FileInfo t in fs)
                {
                    index++;
                    percent = percentStart + (index * percentCount / count);

                    try
                    {
                        t.Delete();
                        message = string.Format(Resource.CleanFile, t.Name);
                    }
                    catch (Exception e)
                    {
                        message = string.Format(Resource.CleanFailed1, t.FullName, e.Message);
                    }

                    OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });
                }

                foreach (var t in ds)
                {
                    index++;
                    percent = percentStart + (index * percentCount / count);

                    try
                    {
                        t.Delete(true);
                        message = string.Format(Resource.CleanDirectory, t.Name);
                    }
                    catch (Exception e)
                    {
                        message = string.Format(Resource.CleanFailed1, t.FullName, e.Message);
                    }

                    OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });
                }

                // Non-recursive delete: it succeeds only if the loops left the root empty,
                // otherwise the outer catch reports CleanFailed2.
                d.Delete();
            }
            catch (Exception e)
            {
                percent = percentEnd;
                message = string.Format(Resource.CleanFailed2, directory, e.Message);
                OnReportProgress(new EsCloudInstallEventArgs { Message = message, Percent = percent });
            }

            OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepEndClean, Percent = percentEnd });
         }

        /// <summary>
        /// Mirrors from into to: creates missing subfolders first, then copies each file whose MD5
        /// differs from the target's, reporting each item within the percent range. With
        /// throwException true the first error propagates. With false, each failure is reported
        /// with CopyFailed1 and the copy continues.
        /// </summary>
        private void CopyDirectory(string from, string to, int percentStart, int percentEnd, bool throwException)
        {
            var percent = percentStart;
            OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepBeginCopy, Percent = percent });

            string message;
            try
            {
                var directoryInfo = new DirectoryInfo(from);

                var fileInfos = directoryInfo.GetFiles("*", SearchOption.AllDirectories);
                var dirInfos = directoryInfo.GetDirectories("*", SearchOption.AllDirectories);
                var count=fileInfos.Length + dirInfos.Length;
                var percentCount = percentEnd - percentStart;
                var index = 0;
                // Folders are created before any file so each target file's parent folder already
                // exists.
                foreach (var info in dirInfos)
                {
                    index++;
                    percent = percentStart + (index * percentCount / count);

                    // Target paths come from replacing the text of from inside each full path, so
                    // from must be written exactly as the enumerated paths begin. For example,
                    // D:\Src\EsClient\bin with from D:\Src\EsClient and to D:\Zentelix\EsClient
                    // becomes D:\Zentelix\EsClient\bin.
                    var targetInfo = new DirectoryInfo(info.FullName.Replace(from, to));
                    try
                    {
                        if (!targetInfo.Exists)
                        {
                            targetInfo.Create();
                        }
                        message = string.Format(Resource.CopyDirectory, targetInfo.Name);
                    }
                    catch (Exception e)
                    {
                        if (throwException)
                        {
                            throw;
                        }
                        message = string.Format(Resource.CopyFailed1, info.FullName, targetInfo.FullName, e.Message);
                    }
                   
                    OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
                }

                foreach (var info in fileInfos)
                {
                    var targetInfo = new FileInfo(info.FullName.Replace(from, to));
                    index++;
                    percent = percentStart + (index * percentCount / count);

                    try
                    {
                        // Copies only when source and target hashes differ, compared ignoring
                        // letter case; otherwise it just resets the target's attributes to Normal.
                        if (!string.Equals(Utils.ComputeMD5IgnoreError(info.FullName), Utils.ComputeMD5IgnoreError(targetInfo.FullName), StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtils.Copy(info.FullName, targetInfo.FullName);
                        }
                        else
                        {
                            FileUtils.IssueFileNormal(targetInfo.FullName);
                        }

                        message = string.Format(Resource.CopyFile, targetInfo.Name);
                    }
                    catch (Exception e)
                    {
                        if (throwException)
                        {
                            // Rethrown unchanged; the outer catch rethrows it again, so the caller
                            // sees the original exception.
                            throw;
                        }
                        message = string.Format(Resource.CopyFailed1, info.FullName, targetInfo.FullName, e.Message);
                    }

                    OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
                }
            }
            catch (Exception e)
            {
                // Reached for errors outside the per-item handlers, such as a missing source
                // folder during enumeration.
                if (throwException)
                {
                    throw;
                }
                percent = percentEnd;
                message = string.Format(Resource.CopyFailed1, @from, to, e.Message);
                OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
            }

            OnReportProgress(new EsCloudInstallEventArgs { Percent = percentEnd, Message = Resource.InstallStepEndCopy});
        }

        /// <summary>
        /// Writes InstallConfig.xml under the current user's Documents\Zentelix\EsClient\config,
        /// then the component configs under installPath\config. Null or empty content leaves that
        /// file untouched. With throwException false, errors are dropped and the end percent is
        /// still reported.
        /// </summary>
        private void GenerateEsClintConfig(string installPath, string esClientCofing, string esLicense,string dbConfig, int percentStart, int percentEnd, bool throwException)
        {
            var percent = percentStart;
            OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepBeginCopy, Percent = percent });

            try
            {
                // {0} receives installPath, e.g. D:\Zentelix\EsClient gives
                // <EsClientPatch>D:\Zentelix\EsClient</EsClientPatch>.
                string installXMLConfigTemplate = @"<InstallConfig>
    <EsClientPatch>{0}</EsClientPatch>
</InstallConfig>";
                //Step1 创建安装配置文件
                var installConfigDirectroy = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zentelix"), EsClientSubDirectoryName), "config");
                // CreateDirectory also creates any missing parent folders along the way.
                if(!Directory.Exists(installConfigDirectroy))Directory.CreateDirectory(installConfigDirectroy);
                // Overwritten on every run, so it always holds the latest install folder.
                File.WriteAllText(Path.Combine(installConfigDirectroy, "InstallConfig.xml"), string.Format(installXMLConfigTemplate, installPath));

                //Step2 创建各组件配置文件
                var configDirectory = Path.Combine(installPath, "config");
                if (!Directory.Exists(configDirectory)) Directory.CreateDirectory(configDirectory);

                if (!string.IsNullOrEmpty(esClientCofing))
                {
                    var esClientConfigPath = Path.Combine(configDirectory, "eSClient.cfg");
                    // WriteAllText replaces the whole file; nothing is merged with an earlier
                    // config.
                    File.WriteAllText(esClientConfigPath, esClientCofing);
                }
                if (!string.IsNullOrEmpty(esLicense))
                {
                    var esClientConfigPath = Path.Combine(configDirectory, "eSLicense.xml");
                    File.WriteAllText(esClientConfigPath, esLicense);
                }
                if (!string.IsNullOrEmpty(dbConfig))
                {
                    var esClientConfigPath = Path.Combine(configDirectory, "db.cfg");
                    File.WriteAllText(esClientConfigPath, dbConfig);
                }

                percent = percentEnd; 
            }
            catch (Exception e)
            {
                if (throwException)
                {
                    throw;
                }
                percent = percentEnd; 
            }


            OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message =Resource .SaveConfigMsg});
        }
        
        /// <summary>
        /// No pre-install checks: Check returns null rather than an empty array, so callers have to
        /// handle null.
        /// </summary>
        protected override string[] CheckCore(EsCloudInstallContext context)
        {
            return null;
        }

        /// <summary>
        /// Creates Programs\&lt;lnkName&gt;\&lt;lnkName&gt;.lnk in the all-users Start Menu
        /// pointing at targetPath, working in the target's folder. The icon comes from a fixed-name
        /// .ico file beside the target when present. Any error is swallowed, so a problem just
        /// leaves no shortcut.
        /// </summary>
        private void CreateShortcut(string lnkName,string targetPath)
        {
            try
            {
                //告诉系统开始菜单(全部用户)的holder。并合并两个经配置的路径。  
                //名为 CSIDL_COMMON_STARTMENU 的常量 ,所有用户   
                WshShell shell = new WshShell();
                // Buffer the API fills with the Start Menu folder path.
                StringBuilder lc = new StringBuilder(260); // MAX_PATH  
                 SHGetSpecialFolderPath(IntPtr.Zero, lc, CSIDL_COMMON_STARTMENU, false);
           
                 string startPath = System.IO.Path.Combine(lc.ToString(), "Programs");
                string startLnkPath = System.IO.Path.Combine(startPath, lnkName);
                // On later runs the folder is reused: its files are cleared, with attributes reset
                // so read-only ones can be deleted, leaving no earlier file beside the new
                // shortcut.
                if (!System.IO.Directory.Exists(startLnkPath))
                {
                    System.IO.Directory.CreateDirectory(startLnkPath);
                }
                else
                {
                    var files = System.IO.Directory.GetFiles(startLnkPath);
                    foreach (var d in files)
                    {
                        System.IO.File.SetAttributes(d, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(d);
                    }
                }
                var shortcutAddress = System.IO.Path.Combine(startLnkPath, string.Format("{0}.lnk", lnkName));
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
                shortcut.Description = System.IO.Path.GetFileNameWithoutExtension(targetPath);
                shortcut.TargetPath = targetPath;
                shortcut.WindowStyle = 1;
                shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath);
                Icon icon = Icon.ExtractAssociatedIcon(targetPath);
                var defaultIconFile = System.IO.Path.Combine(new System.IO.FileInfo(targetPath).Directory.FullName, "鼎捷.ico");
                if (System.IO.File.Exists(defaultIconFile))
                { 
                    shortcut.IconLocation = defaultIconFile;
                }
                shortcut.Arguments = "";
                shortcut.Save();
            }
            catch (Exception e)
            {
            }
        }

        #region dll
        /// <summary>
        /// Shell API that writes a special folder's path into the given buffer; with fCreate false
        /// the folder is not created when absent.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);        

        #endregion
    }
}
