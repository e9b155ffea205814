/*
 * Drives a Windows Forms install wizard and runs the chosen installers over one shared
 * InstallModel. The UI calls InitDefaultInstaller first, which registers the EsClient and Squid
 * items and fills products, setting-center defaults, database settings and login data. NextStep
 * and PreStep then move CurrentStep through the wizard, and NextStep can show a reminder dialog
 * and stay put when input is missing. Install runs every selected item's installer on a
 * BackgroundWorker. On completion it logs a summary and advances the wizard to the result step.
 * Check and Install both build an EsCloudInstallContext from the model, with the client config,
 * license and database settings serialized as XML strings.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsCloud.Install.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// Holds the wizard's navigation rules and turns the model's collected settings into installer
    /// input; all state lives in InstallModel.
    /// </summary>
    public class InstallController
    {
        public InstallController()
        {
            this.InstallModel = new InstallModel();
        }

        /// <summary>
        /// Set only in the constructor, so every method in the controller reads and writes the same
        /// model instance.
        /// </summary>
        public InstallModel InstallModel { get; private set; }
        /// <summary>
        /// Jumps straight to the given step with no validation, unlike NextStep.
        /// </summary>
        public void SetSetp(InstallStep step)
        {
            InstallModel.CurrentStep = step;
        }
        /// <summary>
        /// Moves forward according to the selected items, or keeps the current step when a rule
        /// fails. With both EsClient and Squid selected, the path is SelectComponent,
        /// SelectProduct, ProxyServerConfiguration (once the connection test succeeded), Install,
        /// then ShowResult.
        /// </summary>
        public void NextStep()
        {
            // Nothing moves at all when the model's OnInstallItemCheck returns false, whatever the
            // current step.
            if (!InstallModel.OnInstallItemCheck())
            {
                return;
            }
            switch (InstallModel.CurrentStep)
            {
                case InstallStep.Introduce:
                    InstallModel.CurrentStep = InstallStep.SelectInstallPath;
                    break;
                case InstallStep.SelectInstallPath:
                    // A blank or whitespace-only path keeps the wizard on this step after the
                    // reminder dialog.
                    if (string.IsNullOrWhiteSpace(InstallModel.TargetPath))
                    {
                        MessageBox.Show("請選擇安裝目錄", "提醒", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        InstallModel.CurrentStep = InstallStep.SelectInstallPath;
                    }
                    else
                    {
                        InstallModel.CurrentStep = InstallStep.SelectComponent;
                    }
                    break;
                case InstallStep.SelectComponent:
                    // At least one item must be selected. EsClient takes priority and leads to
                    // product selection. Squid alone leads to proxy configuration. A selection
                    // with neither EsClient nor Squid goes to Warning, which has no case in this
                    // switch, so later calls leave it there.
                    if (InstallModel.InstallItems.FindIndex(o => o.Installing) < 0)
                    {
                        MessageBox.Show("請選擇至少一項安裝項", "提醒", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        InstallModel.CurrentStep = InstallStep.SelectComponent;
                    }
                    else if (InstallModel.InstallItems.FindIndex(o => o.Name.Equals("EsClient") && o.Installing) >= 0)
                    {
                        InstallModel.CurrentStep = InstallStep.SelectProduct;
                    }
                    else if (InstallModel.InstallItems.FindIndex(o => o.Name.Equals("Squid") && o.Installing) >= 0)
                    {
                        InstallModel.CurrentStep = InstallStep.ProxyServerConfiguration;
                    }
                    else InstallModel.CurrentStep = InstallStep.Warning;
                    break;
                // Proxy configuration is only visited when Squid is also selected.
                case InstallStep.SelectProduct:
                    if (InstallModel.InstallItems.FindIndex(o => o.Name.Equals("Squid") && o.Installing) >= 0)
                    {
                        InstallModel.CurrentStep = InstallStep.ProxyServerConfiguration;
                    }
                    else
                    {
                        // Without Squid there is no connection test to run, so the flag is forced
                        // true before going to Install.
                        InstallModel.IsConnectSuccess = true;
                        InstallModel.CurrentStep = InstallStep.Install;
                    }
                    break;
                // IsConnectSuccess must already be true here; otherwise a warning is shown and the
                // step stays unchanged.
                case InstallStep.ProxyServerConfiguration:
                    if (InstallModel.IsConnectSuccess)
                    {
                        InstallModel.CurrentStep = InstallStep.Install;
                    }
                    else
                    {
                        MessageBox.Show("尚未連接測試", "警告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        InstallModel.CurrentStep = InstallStep.ProxyServerConfiguration;
                    }
                    break;
                // Reached from Worker_RunWorkerCompleted after the background install finishes,
                // which is how the wizard arrives at the result page.
                case InstallStep.Install:
                    InstallModel.CurrentStep = InstallStep.ShowResult;
                    break;
                // ShowResult is terminal; Next keeps it in place.
                case InstallStep.ShowResult:
                    InstallModel.CurrentStep = InstallStep.ShowResult;
                    break;
            }
        }

        /// <summary>
        /// Goes back one step with no checks. Introduce stays where it is. SelectProduct and
        /// Warning have no case, so Back leaves them unchanged.
        /// </summary>
        public void PreStep()
        {
            switch (InstallModel.CurrentStep)
            {
                case InstallStep.Introduce:
                    InstallModel.CurrentStep = InstallStep.Introduce;
                    break;
                case InstallStep.SelectInstallPath:
                    InstallModel.CurrentStep = InstallStep.Introduce;
                    break;
                case InstallStep.SelectComponent:
                    InstallModel.CurrentStep = InstallStep.SelectInstallPath;
                    break;
                // Always returns to SelectProduct, even when EsClient was not selected and that
                // page was skipped going forward.
                case InstallStep.ProxyServerConfiguration:
                    InstallModel.CurrentStep = InstallStep.SelectProduct;
                    break;
                // Install goes back to SelectComponent, skipping any product or proxy page visited
                // on the way in.
                case InstallStep.Install:
                    InstallModel.CurrentStep = InstallStep.SelectComponent;
                    break;
                case InstallStep.ShowResult:
                    InstallModel.CurrentStep = InstallStep.Install;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Throws when the model reports an install in progress. Otherwise it starts the work on a
        /// background thread and returns at once; the result arrives through
        /// Worker_RunWorkerCompleted.
        /// </summary>
        public void Install()
        {
            if (InstallModel.Processing)
            {
                throw new InvalidOperationException(Resources.Installing);
            }
            // A new worker is created per call. Processing is set inside worker_DoWork, not here.
            var worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after worker_DoWork ends. It builds a summary such as "ServiceCode:S1,  UserId:u1,
        /// &lt;DisplayName&gt;:&lt;status&gt;" for each selected item and writes it to the
        /// operation log.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string userId = InstallModel.UserLgoinData.UserId;
            string serviceCode = InstallModel.UserLgoinData.ServiceCode;
            var sb = new StringBuilder();
            sb.Append("ServiceCode:");
            sb.Append(serviceCode);
            sb.Append(",  ");
            sb.Append("UserId:");
            sb.Append(userId);
            // Becomes false if any selected item failed. Items never attempted still count as a
            // success here.
            bool bInstallResult = true;
            foreach (var p in InstallModel.InstallItems)
            {
                if (p.Installing)
                {
                    if (p.InstallFailed)
                    {
                        bInstallResult = false;
                    }
                    sb.Append(",  ");
                    sb.Append(p.DisplayName + ":");
                    // Failed is checked before Installed. A selected item reached neither state
                    // when the user stopped after an earlier failure, and it gets the
                    // not-installed text.
                    sb.Append(p.InstallFailed ? "安裝失敗" : (p.Installed ? "安裝成功" : "沒有安裝"));
                }
            }
            // The log title and summary depend only on bInstallResult; the per-item detail stays
            // in the message body.
            RecordLogWriteHelper.AddOperationLog(sb.ToString(), bInstallResult ? "EsClient Install Success" : "EsClient Install Fail", "EsClient Install Result", "EsClient Install", userId, true);
            // Advances the wizard from Install to ShowResult once the log has been written.
            NextStep();
        }

        /// <summary>
        /// Installs each selected item in list order on the worker thread, recording Installed or
        /// InstallFailed on the item itself.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Guards against a second Install call while this loop runs. It is cleared after the
            // loop, including when the user stops early.
            InstallModel.Processing = true;
            foreach (var p in InstallModel.InstallItems)
            {
                if (p.Installing)
                {
                    try
                    {
                        // The context is rebuilt for every item, so the config, license and
                        // database XML strings are regenerated each time. SourcePath is the
                        // process's current directory.
                        InstallModel.GetInstaller(p).Install(new EsCloudInstallContext() { SourcePath = Environment.CurrentDirectory, InstallToTargetPathDirectly = true, TargetPath = InstallModel.TargetPath, EsClientCofing = GenerateEsClintConfig(), EsLicense = GenerateEsLicense(), DBConfig = GenerateDBConfig() });
                        p.Installed = true;
                    }
                    catch (Exception e1)
                    {
                        FileLog.Log(e1.Message, e1);
                        p.InstallFailed = true;
                        string info = string.Format(Resources.ErrorText, p.DisplayName);
                        string message = string.Format(Resources.ErrorMessage, e1.Message);
                        // After a failure the user is asked whether to continue. Any answer other
                        // than Yes stops the loop, and the remaining items are not attempted.
                        if (DialogResult.Yes != MessageBox.Show(string.Format("{0}\n{1}", info, message), Resources.InstallError, MessageBoxButtons.YesNo, MessageBoxIcon.Error))
                        {
                            break;
                        }
                    }
                }
            }
            // Only reached when no exception escapes the loop, since each installer call is
            // wrapped in try/catch.
            InstallModel.Processing = false;
        }

        /// <summary>
        /// Looks up a single registry value to prefill TargetPath. Any failure, such as a missing
        /// key or an invalid path, leaves TargetPath untouched and sets TargetPathDetected to
        /// false.
        /// </summary>
        public void DetectSCPPath()
        {
            bool find = false;
            string skey;
            // On a 64-bit OS the key is read under the Wow6432Node branch.
            if (Environment.Is64BitOperatingSystem)
            {
                skey = @"SOFTWARE\Wow6432Node\DSC\SCP";
            }
            else
            {
                skey = @"SOFTWARE\DSC\SCP";
            }

            try
            {
                // DirectoryInfo.FullName normalizes the stored value into an absolute path.
                var scpPath = RegistUtils.GetStringValue(skey, "SCPPath");
                InstallModel.TargetPath = new System.IO.DirectoryInfo(scpPath).FullName;
                find = true;
            }
            catch (Exception)
            {
            }
            InstallModel.TargetPathDetected = find;
        }

        /// <summary>
        /// Tries four registry keys in order and stops at the first whose Status is exactly
        /// "Installed". An exception on one key moves on to the next.
        /// </summary>
        public void DetectPath()
        {
            string[] regKeyPaths = new[]
                                   {
                                       @"SOFTWARE\Wow6432Node\Zentelix\E10\LicenseCenter",
                                       @"SOFTWARE\Wow6432Node\Zentelix\E10\APServer",
                                       @"SOFTWARE\Wow6432Node\Zentelix\E10\WebServer",
                                       @"SOFTWARE\Wow6432Node\Zentelix\E10\DeployServer"
                                   };
            bool find = false;
            foreach (var regKeyPath in regKeyPaths)
            {
                try
                {
                    var status = RegistUtils.GetStringValue(regKeyPath, "Status");
                    if (string.Equals(status, "Installed"))
                    {
                        string installDir = RegistUtils.GetStringValue(regKeyPath, "InstallDir");
                        // Uses the parent of InstallDir: an InstallDir of C:\E10\APServer yields
                        // C:\E10. A root directory has no parent, and the resulting exception is
                        // caught before find is set.
                        InstallModel.TargetPath = new System.IO.DirectoryInfo(installDir).Parent.FullName;
                        find = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            InstallModel.TargetPathDetected = find;
        }

        public void SetTargetPath(string targetPath)
        {

            InstallModel.TargetPath = targetPath;
        }

        public void Cancle()
        {

        }

        /// <summary>
        /// Matching uses exact, case-sensitive Name comparison. Every matching item is updated, and
        /// an unknown name changes nothing.
        /// </summary>
        public void SetInstall(string installName, bool installing)
        {
            foreach (var p in InstallModel.InstallItems)
            {
                if (string.Equals(p.Name, installName))
                {
                    p.Installing = installing;
                }
            }
        }

        /// <summary>
        /// Registers the two built-in items, each paired with its installer through AddInstallItem,
        /// then initializes the rest of the model.
        /// </summary>
        public void InitDefaultInstaller()
        {
            InstallModel.AddInstallItem(new InstallItem
                                        {
                                            Name = "EsClient",
                                            DisplayName = Resources.EsClient,
                                            Description = Resources.EsClientDescription
                                        }, new EsClientInstaller());

            InstallModel.AddInstallItem(new InstallItem
                                        {
                                            Name = "Squid",
                                            DisplayName = Resources.EsCloudProxy,
                                            Description = Resources.EsCloudProxyDescription,
                                        }, new SquidInstaller());
            // Products are reloaded from the config file on every call; the other three
            // initializers only fill values that are still null.
            InitInstallParoducts();
            InitInstallSettingCenter();
            InitInstallDBConnectSetting();
            InitiallUSerLoginData();
        }

        /// <summary>
        /// Creates defaults only when none exist, so settings entered earlier survive a second
        /// initialization. With these empty IP and port values, GenerateEsClintConfig produces ":"
        /// as the address.
        /// </summary>
        private void InitInstallSettingCenter()
        {
            if (InstallModel.InstallSettingCenter == null)
                InstallModel.InstallSettingCenter = new InstallSettingCenter
                                                    {
                                                        IsSettingCenter = true,
                                                        SettingCenterIP = "",
                                                        SettingCenterPort = "",
                                                        IsConnectSettingCenter = false,
                                                        AgreeToUxImproving = false,
                                                        AgreeToE10Examination = false,
                                                        ProxyAddress = ""
                                                    };
        }

        /// <summary>
        /// Rebuilds InstallProducts from the config file. A missing or unreadable file leaves the
        /// list empty rather than null.
        /// </summary>
        private void InitInstallParoducts()
        {
            var installParamsSection = ReadProductParamsSection();
            if (InstallModel.InstallProducts == null)
                InstallModel.InstallProducts = new List<InstallProduct>();
            // Clearing first keeps repeated calls from duplicating products.
            if (InstallModel.InstallProducts.Count > 0)
                InstallModel.InstallProducts.Clear();
            if (installParamsSection != null && installParamsSection.ProductList != null)
            {
                foreach (var p in installParamsSection.ProductList)
                {
                    // The product's display category is looked up as a resource named by
                    // ProductName. ResourceManager.GetString returns null when no such resource
                    // exists.
                    var serverRoles = InitInstallServerRoles(p.ServerRoleList);
                    InstallModel.InstallProducts.Add(new InstallProduct()
                                                     {
                                                         ProductCode = p.ProductCode,
                                                         ProductCatogrey =Resources.ResourceManager.GetString( p.ProductName),
                                                         InstallPath = "",
                                                         IsChecked = false,
                                                         ServiceCode = "",
                                                         ServerRoles = serverRoles
                                                     });
                }
            }
        }

        private void InitInstallDBConnectSetting()
        {
            if (InstallModel.InstallDBConnectSetting == null)
            {
                InstallModel.InstallDBConnectSetting = new List<InstallDBConnectSetting>();
            }
        }

        private void InitiallUSerLoginData()
        {
            if (InstallModel.UserLgoinData == null)
            {
                InstallModel.UserLgoinData = new UserLgoinData();
            }
        }

        /// <summary>
        /// Any read or parse error is swallowed, and the result is null.
        /// </summary>
        private InstallParamsSection ReadProductParamsSection()
        {
            try
            {
                // The path is relative, so it resolves against the current directory, the same one
                // used as SourcePath for installers.
                return SerializationUtils.XmlDeserializeFromFile<InstallParamsSection>(@"Bin\installParams.cfg");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies each configured role with IsChecked false. A null input gives an empty list, so
        /// products always carry a non-null role list.
        /// </summary>
        private List<InstallServerRole> InitInstallServerRoles(List<ServerRoleSection> serverRoleList)
        {
            var installServerRoles = new List<InstallServerRole>();
            if (serverRoleList != null)
            {
                foreach (var s in serverRoleList)
                {
                    installServerRoles.Add(new InstallServerRole()
                                           {
                                               ServerRole = s.ServerRole,
                                               ServerRoleName = s.ServerRoleName,
                                               IsChecked = false
                                           });
                }
            }
            return installServerRoles;
        }
        /// <summary>
        /// Resets and refills CheckResult by asking each selected installer to validate the same
        /// context Install would pass. HasError is true exactly when some installer returned at
        /// least one message.
        /// </summary>
        public void Check()
        {
            InstallModel.CheckResult.Clear();
            InstallModel.HasError = false;
            foreach (var p in InstallModel.InstallItems)
            {
                if (p.Installing)
                {
                    var messages = InstallModel.GetInstaller(p).Check(new EsCloudInstallContext()
                    {
                        SourcePath = System.Environment.CurrentDirectory,
                        InstallToTargetPathDirectly = true,
                        TargetPath = InstallModel.TargetPath,
                        EsClientCofing = GenerateEsClintConfig(),
                        EsLicense = GenerateEsLicense(),
                        DBConfig = GenerateDBConfig()
                    });
                    // A null result from an installer means it has nothing to report.
                    if (messages == null)
                    {
                        continue;
                    }
                    foreach (var msg in messages)
                    {
                        InstallModel.CheckResult.Add(new InstallCheckItem() { Description = msg });
                        InstallModel.HasError = true;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the setting center's license fields to XML. Any exception, for example a null
        /// InstallSettingCenter before initialization, yields an empty string.
        /// </summary>
        private string GenerateEsLicense()
        {
            string esLicenseSerialize = "";
            try
            {
                Zentelix.EsClient.Appilication.EsLicense esLicense = new Zentelix.EsClient.Appilication.EsLicense
                {
                    ServiceCode = InstallModel.InstallSettingCenter.ServiceCode,
                    EsAccount = InstallModel.InstallSettingCenter.EsAccount,
                    CustomerID = InstallModel.InstallSettingCenter.CustomerID,
                    RegisterCode = InstallModel.InstallSettingCenter.RegisterCode,
                    LocalRegisterCode = InstallModel.InstallSettingCenter.LocalRegisterCode,
                    CustomerName = InstallModel.InstallSettingCenter.CustomerName
                };
                esLicenseSerialize = Zentelix.EsClient.Appilication.SerializationUtils.XmlSerialize(esLicense);
            }
            catch
            {
            }
            return esLicenseSerialize;
        }

        /// <summary>
        /// Serializes the client settings to XML, including the proxy details, the agreement flags
        /// and the checked products. On any exception it returns an empty string.
        /// </summary>
        private string GenerateEsClintConfig()
        {
            string esClientConfigSerialize = "";
            try
            {
                // Any exception from ReadEsId is ignored so that config generation still proceeds.
                Zentelix.EsClient.Appilication.EsClientDeviceUtils.ReadEsId();
            }
            catch
            {
            }
            try
            {
                Zentelix.EsClient.Appilication.EsClientConfig esClientConfig = new Zentelix.EsClient.Appilication.EsClientConfig
                {
                    IsSettingCenter = InstallModel.InstallSettingCenter.IsSettingCenter,
                    SettingCenterAddress = InstallModel.InstallSettingCenter.SettingCenterIP + ":" + InstallModel.InstallSettingCenter.SettingCenterPort,
                    ProxyAddress = InstallModel.InstallSettingCenter.ProxyAddress,
                    ProxyType = InstallModel.InstallSettingCenter.ProxyType,
                    ProxyDomain = InstallModel.InstallSettingCenter.ProxyDomain,
                    ProxyPort = InstallModel.InstallSettingCenter.ProxyPort,
                    ProxyPwd = InstallModel.InstallSettingCenter.ProxyPwd,
                    ProxyUser = InstallModel.InstallSettingCenter.ProxyUser,
                    PlacementPoint = InstallModel.InstallSettingCenter.PlacementPoint,
                    CustomerAgreementState = new Zentelix.EsClient.Appilication.CustomerAgreementState
                    {
                        Actived = false,
                        Registered = false,
                        AgreeToUxImproving = InstallModel.InstallSettingCenter.AgreeToUxImproving,
                        AgreeToE10Examination = InstallModel.InstallSettingCenter.AgreeToE10Examination
                    },
                    CurrentProducts = GetCurrentProducts()
                };
                esClientConfigSerialize = Zentelix.EsClient.Appilication.SerializationUtils.XmlSerialize(esClientConfig);
            }
            catch
            {
            }
            return esClientConfigSerialize;
        }

        /// <summary>
        /// Wraps every stored database connection setting into one DBConfig and serializes it. Any
        /// failure, such as a null settings list, returns an empty string.
        /// </summary>
        private string GenerateDBConfig()
        {
            string dbConfigSerialize = "";
            try
            {
                Zentelix.EsClient.Appilication.DBConfig dbConfig = new Zentelix.EsClient.Appilication.DBConfig
                {
                    DBConnectSettings = GetDBConnectSetting()
                };
                dbConfigSerialize = Zentelix.EsClient.Appilication.SerializationUtils.XmlSerialize(dbConfig);
            }
            catch
            {
            }
            return dbConfigSerialize;
        }

        /// <summary>
        /// Copies each model setting field by field into the client library's type, keeping the
        /// list order.
        /// </summary>
        private System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.DBConnectSetting> GetDBConnectSetting()
        {
            System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.DBConnectSetting> dbConnectSettings = new System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.DBConnectSetting>();
            foreach (var p in InstallModel.InstallDBConnectSetting)
            {
                dbConnectSettings.Add(new Zentelix.EsClient.Appilication.DBConnectSetting
                {
                    IsIntegratedSecurity = p.IsIntegratedSecurity,
                    DBType = p.DBType,
                    ServerName = p.ServerName,
                    Account = p.Account,
                    Password = p.Password,
                    ProductCode = p.ProductCode,
                    ProductName = p.ProductName,
                    CommonDBName = p.CommonDBName,
                    CommonTableName = p.CommonTableName,
                    ExcludeDB = p.ExcludeDB
                });
            }
            return dbConnectSettings;
        }

        /// <summary>
        /// Includes only checked products, each stamped with the setting center's ServiceCode as
        /// CustomerCode.
        /// </summary>
        private System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.CurrentProduct> GetCurrentProducts()
        {
            System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.CurrentProduct> currentProducts = new System.Collections.ObjectModel.Collection<Zentelix.EsClient.Appilication.CurrentProduct>();
            foreach (var p in InstallModel.InstallProducts)
            {
                // Products loaded by InitInstallParoducts start unchecked, so nothing is included
                // until the UI sets IsChecked.
                if (p.IsChecked)
                    currentProducts.Add(new Zentelix.EsClient.Appilication.CurrentProduct()
                    {
                        CustomerCode = InstallModel.InstallSettingCenter.ServiceCode,
                        ErpInstallPath = p.InstallPath,
                        ProductCode = p.ProductCode,
                        ProductName = p.ProductName,
                        ServerRoles = GetServerRoles(p.ServerRoles)
                    });
            }
            return currentProducts;
        }

        /// <summary>
        /// Returns the role identifiers of the checked entries only, in list order; an empty or
        /// all-unchecked list gives an empty collection.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> GetServerRoles(List<InstallServerRole> serverRoles)
        {
            System.Collections.ObjectModel.Collection<string> _serverRoles = new System.Collections.ObjectModel.Collection<string>();
            foreach (var p in serverRoles)
            {
                if (p.IsChecked)
                    _serverRoles.Add(p.ServerRole);
            }
            return _serverRoles;
        }
    }
}
