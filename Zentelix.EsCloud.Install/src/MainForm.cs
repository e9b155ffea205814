/*
 * Runs the installer wizard window. It creates an InstallController and a PanelManager, maps model
 * property changes to button visibility and enabled state, and starts at the Introduce step. When
 * navigation lands on SelectProduct, it launches the management tool from the EsClient folder,
 * hides itself and blocks until that process exits. The tool can send configuration back in a
 * WM_COPYDATA message, which WndProc splits into JSON parts kept in the tmp fields. After the tool
 * exits, those values are copied into the model and the wizard advances, or it falls back to
 * SelectComponent if nothing arrived. Closing asks for confirmation unless the install finished.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Zentelix.EsClient.Appilication;
using Zentelix.EsCloud.Install.Properties;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// MainForm.cs
    /// 功能說明：安裝程序主視窗form
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Service name looked up on activation to tell the user the component is already
        /// installed.
        /// </summary>
        private const string SERVICE_NAME = "Zentelix.EsCloud.EsClient";
        private readonly InstallController _installController;
        private readonly PanelManager _panelManager;
        /// <summary>
        /// WM_COPYDATA is the Win32 message through which another process hands this window a block
        /// of data; WndProc reads its lParam as CopyDataStruct.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;//0x004A 为WM_COPYDATA消息 
        //子进程子线程
        private ConcurrentDictionary<string, Process> _dicSubProcess;
        /// <summary>
        /// Reverse index from process id to the key used in _dicSubProcess, so P_Exited, which only
        /// has the Process, can remove both entries. Both maps are created on first use through
        /// DicSubProcess and DicSubProcessId.
        /// </summary>
        private ConcurrentDictionary<int, string> _dicSubProcessId;

        //继承一个窗口类，重写WndProc方法
        protected override void WndProc(ref System.Windows.Forms.Message e)
        {
            // Only WM_COPYDATA gets extra handling; every message still reaches base.WndProc at
            // the end.
            switch (e.Msg)
            {
                case WM_COPYDATA: // 如果是WM_COPYDATA消息
                    //处理消息
                    CopyDataStruct cd = (CopyDataStruct)e.GetLParam(typeof(CopyDataStruct));
                    //获得WM_COPYDATA消息中的信息: 
                    isReceive = true;
                    // The payload is up to four JSON documents joined by the separator "_Config_"
                    // (matched ignoring case), in the order EsClientConfig, EsLicense, DBConfig,
                    // UserLogin. For example "{a}_Config_{b}" splits into two parts, so only the
                    // config and license are replaced, and tmpDBConfig and tmpUserLogin keep their
                    // earlier values.
                    string[] strReceive = System.Text.RegularExpressions.Regex.Split(cd.lpData.ToString(), "_Config_", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // A single part deserializes nothing, yet isReceive is already true, so
                    // OpenWithParams still copies whatever the tmp fields hold.
                    if (strReceive.Length > 1)
                    {
                        tmpEsClientConfig = SerializationUtils.JsonDeserialize<EsClientConfig>(strReceive[0].ToString());
                        tmpEsLicense = SerializationUtils.JsonDeserialize<EsLicense>(strReceive[1].ToString());
                        if (strReceive.Length > 2)
                        {
                            tmpDBConfig = SerializationUtils.JsonDeserialize<DBConfig>(strReceive[2].ToString());
                        }
                        if (strReceive.Length > 3)
                        {
                            tmpUserLogin = SerializationUtils.JsonDeserialize<UserLogin>(strReceive[3].ToString());
                        }
                    }
                    break;
                default:
                    break;
            }
            // Passing every message on, WM_COPYDATA included, keeps the default window handling
            // intact.
            base.WndProc(ref e); // 传递消息给系统缺省处理
        }
        
        /// <summary>
        /// Set by WndProc when data arrives and cleared at the start of each OpenWithParams run, so
        /// it tells whether the tool replied during that run.
        /// </summary>
        bool isReceive = false;
        /// <summary>
        /// Receive buffers written by WndProc and read by OpenWithParams after the tool exits. They
        /// start as empty instances, so the copy step has objects to read when some parts were
        /// never sent.
        /// </summary>
        public EsClientConfig tmpEsClientConfig = new EsClientConfig();
        public EsLicense tmpEsLicense = new EsLicense();
        public DBConfig tmpDBConfig = new DBConfig();
        public UserLogin tmpUserLogin = new UserLogin();
        public MainForm()
        {
            // The controller and panel manager are built before InitializeComponent. The
            // PropertyChanged handler is attached before Start, so the first CurrentStep change
            // already lays out the buttons.
            _installController = new InstallController();
            _panelManager = new PanelManager(_installController);

            InitializeComponent();

            // 绑定 Property Changed 事件处理程序
            _installController.InstallModel.PropertyChanged += InstallModel_PropertyChanged;

            // 初始化 Installer
            _installController.InitDefaultInstaller();

            // The step panels are placed in the split container's first area, which the designer
            // fixes in size.
            _panelManager.AddDefaultPanels(splitContainer.Panel1);

            // Start
            Start();
        }

        /// <summary>
        /// 判断服务是否已存在
        /// </summary>
        public static bool IsServiceIsExisted(string NameService)
        {
            // Enumerates all installed services and matches ServiceName exactly and
            // case-sensitively.
            List<ServiceController> pribcesses = ServiceController.GetServices().ToList();

            int serviceIndex = pribcesses.FindIndex(o => o.ServiceName == NameService);
            if (serviceIndex >= 0)
            {
                return true;
            }
            return false;
        }

        private void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Exceptions from any button update are swallowed, so they never reach the code that
            // raised the event.
            try
            {
                if (e.PropertyName == "CurrentStep")
                {
                    // InitDisplay resets visibility first. Steps not matched below, such as
                    // SelectProduct and SelectComponent, keep that default: Back, Next and Cancel
                    // shown.
                    InitDisplay();
                    if (_installController.InstallModel.CurrentStep == InstallStep.Introduce)
                    {
                        btnPreStep.Visible = false;
                        btnNextStep.Visible = true;
                        btnCancle.Visible = true;
                        btnFinish.Visible = false;
                        btnShowLog.Visible = false;
                    }
                    if (_installController.InstallModel.CurrentStep == InstallStep.ProxyServerConfiguration)
                    {
                        btnPreStep.Visible = true;
                        btnNextStep.Visible = true;
                        btnCancle.Visible = false;
                        btnFinish.Visible = false;
                        btnShowLog.Visible = false;
                    }
                    if (_installController.InstallModel.CurrentStep == InstallStep.Install)
                    {
                        btnPreStep.Visible = false;
                        btnNextStep.Visible = true;
                        // Next stays disabled during Install until a Processing change to false
                        // enables all buttons again.
                        btnNextStep.Enabled = false;
                        btnCancle.Visible = false;
                        btnFinish.Visible = false;
                        btnShowLog.Visible = false;
                    }
                    if (_installController.InstallModel.CurrentStep == InstallStep.ShowResult)
                    {
                        btnPreStep.Visible = false;
                        btnNextStep.Visible = false;
                        btnCancle.Visible = false;
                        btnFinish.Visible = true;
                        btnShowLog.Visible = true;
                        // Reaching ShowResult marks the install done, so closing the window no
                        // longer asks for confirmation.
                        isInstall = true;
                    }
                }

                // 处理中控制按钮
                if (e.PropertyName == "Processing")
                {
                    // True disables all five buttons. False enables all five, including buttons
                    // hidden for the current step. It also overrides the Install step's disabled
                    // Next and any earlier HasError lock.
                    if (_installController.InstallModel.Processing)
                    {
                        btnPreStep.Enabled = false;
                        btnNextStep.Enabled = false;
                        btnCancle.Enabled = false;
                        btnFinish.Enabled = false;
                        btnShowLog.Enabled = false;
                    }
                    else
                    {
                        btnPreStep.Enabled = true;
                        btnNextStep.Enabled = true;
                        btnCancle.Enabled = true;
                        btnFinish.Enabled = true;
                        btnShowLog.Enabled = true;
                    }
                }

                // 系统检测出错,安装组件检测出错
                if (e.PropertyName == "HasError")
                {
                    if (_installController.InstallModel.HasError)
                    {
                        // Only disables Next; a HasError change back to false does not enable it
                        // again.
                        btnNextStep.Enabled = false;
                    }
                }
            }
            catch
            { }
        }

        //初始化按钮显示
        private void InitDisplay()
        {
            btnPreStep.Visible = true;
            btnNextStep.Visible = true;
            btnCancle.Visible = true;
            btnFinish.Visible = false;
            btnShowLog.Visible = false;
        }

        //开始方法
        private void Start()
        {
            // Setting the first step raises a CurrentStep change, which lays out the buttons for
            // Introduce.
            _installController.SetSetp(InstallStep.Introduce);
        }

        private void btnNextStep_Click(object sender, EventArgs e)
        {
            _installController.NextStep();
            // The step is compared by enum name. If advancing landed on SelectProduct, product
            // selection is handed to the external tool.
            if (InstallStep.SelectProduct.ToString().Equals(_installController.InstallModel.CurrentStep.ToString()))
            {
                StringBuilder argumentsStr = new StringBuilder("install");
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                string bin = Path.Combine(currentPath, @"EsClient\0.0.0.0");
                string errorInfo;
                // OpenWithParams blocks the UI thread until the tool exits and sets the next step
                // itself; false here only means the executable was not found.
                bool result = OpenWithParams(Path.Combine(bin, "Zentelix.EsClient.Management.exe"),
                    argumentsStr.ToString(), bin, out errorInfo);
                if (!result)
                {
                    // With no executable, the wizard falls back to SelectComponent and warns the
                    // user.
                    _installController.InstallModel.CurrentStep = InstallStep.SelectComponent;
                    MessageBox.Show(@"Fabrikam服務雲組件配置工具視窗開啟失敗", Resources.Error, MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        private void btnPreStep_Click(object sender, EventArgs e)
        {
            _installController.PreStep();
            if (InstallStep.SelectProduct.ToString().Equals(_installController.InstallModel.CurrentStep.ToString()))
            {
                StringBuilder argumentsStr = new StringBuilder("install");
                // Stepping back onto SelectProduct reopens the tool, this time adding the stored
                // account as "userAccount:<value>" to the command line.
                argumentsStr.Append(" userAccount:" + _installController.InstallModel.UserLgoinData.UserAccount);
                // The password reaches the tool through the environment it inherits, which other
                // users can't read, and not through its command line.
                Environment.SetEnvironmentVariable("userPWD", _installController.InstallModel.UserLgoinData.UserPassword);
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                string bin = Path.Combine(currentPath, @"EsClient\0.0.0.0");
                string errorInfo;
                bool result = OpenWithParams(Path.Combine(bin, "Zentelix.EsClient.Management.exe"),
                    argumentsStr.ToString(), bin, out errorInfo);
                // OpenWithParams returns only after the tool has exited or was not found, so the
                // variable is cleared after every launch attempt.
                Environment.SetEnvironmentVariable("userPWD", null);
                if (!result)
                {
                    _installController.InstallModel.CurrentStep = InstallStep.SelectComponent;
                    MessageBox.Show(@"Fabrikam服務雲組件配置工具視窗開啟失敗", Resources.Error, MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        private void btnShowLog_Click(object sender, EventArgs e)
        {
            // Opens the log file with the program the shell associates with its type.
            Process.Start(FileLog.LogFileName);
        }

        private void btnCancle_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            // Marks the install done so FormClosing lets the window close without asking.
            isInstall = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Ends the whole process with exit code 0 once the form has closed, however it was
            // closed.
            Environment.Exit(0);
        }


        //调用系统打开指定的文件
        public bool OpenWithParams(string filePath, string paramsStr, string workingFolder,
            out string errorMessage, EventHandler closedEventHandler = null)
        {
            // A blank or missing path returns false before anything starts; errorMessage comes
            // back null.
            if (!FileIsExist(filePath, out errorMessage))
            {
                return false;
            }
            // Reset so that only a WM_COPYDATA arriving during this run counts.
            isReceive = false;
            Process process = null;
            var processStartInfo = new ProcessStartInfo()
            {
                FileName = filePath,
                WorkingDirectory = workingFolder,
                Arguments = paramsStr
            };
            process = Process.Start(processStartInfo);
            //隐藏父窗口
            this.Hide();

            //设置自动触发进程结束事件
            process.Exited += new EventHandler(P_Exited);

            // The optional caller handler is attached after P_Exited, so it runs after the map
            // cleanup.
            if (closedEventHandler != null)
            {
                process.Exited += closedEventHandler;
            }

            // Exited handlers are raised only once EnableRaisingEvents is true.
            process.EnableRaisingEvents = true;
            // Polls at most five times, two seconds apart (about ten seconds), writing the tool's
            // working set to the console. It stops early if the tool exits. The sleeps block the
            // UI thread.
            for (int i = 0; i < 5; i++)
            {
                if (!process.HasExited)
                {
                    process.Refresh();
                    // 程式使用的物理内存
                    Console.WriteLine("Physical Memory Usage: " + process.WorkingSet64.ToString());

                    Thread.Sleep(2000);
                }
                else
                {
                    break;
                }
            }
            //子进程和子线程不能为空且句柄不能为0
            if (!process.HasExited)
            {
                // A tool still running after the polling is recorded in both maps under its file
                // name without extension, here "Zentelix.EsClient.Management". TryAdd leaves an
                // existing entry for the same key unchanged.
                string fileNameKey = Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileNameKey, process);
                DicSubProcessId.TryAdd(process.Id, fileNameKey);
            }
            //等待与该进程下的所有线程的退出
            process.WaitForExit();
            
            // If the tool sent data, its values are copied into the model and the wizard advances
            // one step. Otherwise the wizard returns to SelectComponent.
            if (isReceive)
            {
                _installController.InstallModel.InstallSettingCenter.ServiceCode = tmpEsLicense.ServiceCode;
                _installController.InstallModel.InstallSettingCenter.RegisterCode = tmpEsLicense.RegisterCode;
                _installController.InstallModel.InstallSettingCenter.LocalRegisterCode = tmpEsLicense.LocalRegisterCode;
                _installController.InstallModel.InstallSettingCenter.CustomerName = tmpEsLicense.CustomerName;
                _installController.InstallModel.InstallSettingCenter.CustomerID = tmpEsLicense.CustomerID;
                _installController.InstallModel.InstallSettingCenter.EsAccount = tmpEsLicense.EsAccount;
                _installController.InstallModel.InstallSettingCenter.ProxyAddress = tmpEsClientConfig.ProxyAddress;
                _installController.InstallModel.InstallSettingCenter.ProxyType = tmpEsClientConfig.ProxyType;
                _installController.InstallModel.InstallSettingCenter.ProxyDomain = tmpEsClientConfig.ProxyDomain;
                _installController.InstallModel.InstallSettingCenter.ProxyPort = tmpEsClientConfig.ProxyPort;
                _installController.InstallModel.InstallSettingCenter.ProxyPwd = tmpEsClientConfig.ProxyPwd;
                _installController.InstallModel.InstallSettingCenter.ProxyUser = tmpEsClientConfig.ProxyUser;
                _installController.InstallModel.InstallSettingCenter.IsSettingCenter = tmpEsClientConfig.IsSettingCenter;
                // IsConnectSettingCenter is always the opposite of IsSettingCenter.
                _installController.InstallModel.InstallSettingCenter.IsConnectSettingCenter = !tmpEsClientConfig.IsSettingCenter;
                // SettingCenterAddress is split on ':'; "server:8080" gives IP "server" and port
                // "8080". With no colon, the IP is the whole string and the port is "". Split
                // never returns an empty array, so the IP branch always takes element 0.
                _installController.InstallModel.InstallSettingCenter.SettingCenterIP = tmpEsClientConfig.SettingCenterAddress.Split(':').Length != 0 ? tmpEsClientConfig.SettingCenterAddress.Split(':')[0] : "";
                _installController.InstallModel.InstallSettingCenter.SettingCenterPort = tmpEsClientConfig.SettingCenterAddress.Split(':').Length > 1 ? tmpEsClientConfig.SettingCenterAddress.Split(':')[1] : "";
                _installController.InstallModel.InstallSettingCenter.AgreeToUxImproving = tmpEsClientConfig.CustomerAgreementState.AgreeToUxImproving;
                _installController.InstallModel.InstallSettingCenter.AgreeToE10Examination = tmpEsClientConfig.CustomerAgreementState.AgreeToE10Examination;
                _installController.InstallModel.InstallSettingCenter.AgreeToTMS = tmpEsClientConfig.CustomerAgreementState.AgreeToTMS;
                _installController.InstallModel.InstallSettingCenter.PlacementPoint = tmpEsClientConfig.PlacementPoint;

                // Products are replaced, not merged: the list is cleared and rebuilt from the
                // tool's CurrentProducts.
                _installController.InstallModel.InstallProducts.Clear();
                foreach (var currentProduct in tmpEsClientConfig.CurrentProducts)
                {
                    InstallProduct isProudct = new InstallProduct();
                    isProudct.ProductCode = currentProduct.ProductCode;
                    isProudct.ProductName = currentProduct.ProductName;
                    isProudct.InstallPath = currentProduct.ErpInstallPath;
                    isProudct.ServiceCode = currentProduct.CustomerCode;
                    // Every product and every one of its server roles is marked checked. Each role
                    // string fills both ServerRole and ServerRoleName.
                    isProudct.IsChecked = true;
                    List<InstallServerRole> list = new List<InstallServerRole>();
                    foreach (var serverrole in currentProduct.ServerRoles)
                    {
                        InstallServerRole isServerROle = new InstallServerRole();
                        isServerROle.IsChecked = true;
                        isServerROle.ServerRole = serverrole;
                        isServerROle.ServerRoleName = serverrole;
                        list.Add(isServerROle);
                    }
                    isProudct.ServerRoles = list;
                    _installController.InstallModel.InstallProducts.Add(isProudct);
                }

                // Database settings are likewise cleared and rebuilt. If the payload had fewer
                // than three parts, tmpDBConfig still holds its earlier value.
                _installController.InstallModel.InstallDBConnectSetting.Clear();
                foreach (DBConnectSetting dbconnectsetting in tmpDBConfig.DBConnectSettings)
                {
                    InstallDBConnectSetting Installdbconnectsetting = new InstallDBConnectSetting();
                    Installdbconnectsetting.IsIntegratedSecurity= dbconnectsetting.IsIntegratedSecurity;
                    Installdbconnectsetting.DBType=dbconnectsetting.DBType;
                    Installdbconnectsetting.ServerName=dbconnectsetting.ServerName;
                    Installdbconnectsetting.Account=dbconnectsetting.Account;
                    Installdbconnectsetting.Password=dbconnectsetting.Password;
                    Installdbconnectsetting.ProductCode=dbconnectsetting.ProductCode;
                    Installdbconnectsetting.ProductName=dbconnectsetting.ProductName;
                    Installdbconnectsetting.CommonDBName=dbconnectsetting.CommonDBName;
                    Installdbconnectsetting.CommonTableName=dbconnectsetting.CommonTableName;
                    Installdbconnectsetting.ExcludeDB=dbconnectsetting.ExcludeDB;
                    _installController.InstallModel.InstallDBConnectSetting.Add(Installdbconnectsetting);
                }

                // Login data comes from tmpUserLogin, which keeps its earlier value unless the
                // payload had a fourth part.
                _installController.InstallModel.UserLgoinData.UserId = tmpUserLogin.UserId;
                _installController.InstallModel.UserLgoinData.UserName = tmpUserLogin.UserName;
                _installController.InstallModel.UserLgoinData.UserAccount = tmpUserLogin.UserAccount;
                _installController.InstallModel.UserLgoinData.UserPassword = tmpUserLogin.UserPassword;
                _installController.InstallModel.UserLgoinData.ServiceCode = tmpUserLogin.ServiceCode;
                // Moves one step past SelectProduct.
                _installController.NextStep();
            }
            else
            {
                _installController.InstallModel.CurrentStep = InstallStep.SelectComponent;
            }

            //显示父窗口
            this.Show();
            // Always true once the tool was started; what the tool did shows up only in the step
            // change.
            return true;
        }

        //判断文件是否存在并获取filePath所请求的文件或目录的信息。
        private bool FileIsExist(string filePath, out string errorMessage)
        {
            // errorMessage is null on every path.
            errorMessage = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }
            if (File.Exists(filePath))
            {
                return true;
            }
            return false;
        }

        //等待该进程下的线程退出后把子进程的信息从子进程队列中删除
        private void P_Exited(object sender, EventArgs e)
        {
            // Exited is raised on a thread-pool thread when no SynchronizingObject is set, so this
            // handler touches only the concurrent maps.
            var process = sender as Process;
            if (process == null)
            {
                return;
            }
            string processFileName;
            //子进程退出后把子进程的信息从子进程队列中删除
            if (DicSubProcessId.TryRemove(process.Id, out processFileName))
            {
                // The key found through the id removes the matching Process entry. Processes that
                // exited during the polling were never added, so both removals find nothing.
                DicSubProcess.TryRemove(processFileName, out process);
            }
        }

        //子进程队列
        private ConcurrentDictionary<string, Process> DicSubProcess
        {
            get
            {
                // Created on first access.
                if (this._dicSubProcess == null)
                {
                    this._dicSubProcess = new ConcurrentDictionary<string, Process>();
                }
                return this._dicSubProcess;
            }
        }

        //子进程id队列
        private ConcurrentDictionary<int, string> DicSubProcessId
        {
            get
            {
                if (this._dicSubProcessId == null)
                {
                    this._dicSubProcessId = new ConcurrentDictionary<int, string>();
                }
                return this._dicSubProcessId;
            }
        }

        //测试连接方法
        private void TestConnect()
        {
            // Reports success when any local TCP listener uses port 13128; no connection is
            // actually attempted.
            if (PortInUse(13128))
            {
                _installController.InstallModel.IsConnectSuccess = true;
                MessageBox.Show("測試連接成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                _installController.InstallModel.IsConnectSuccess = false;
                MessageBox.Show("測試連接失敗", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 判断端口是否被占用
        /// </summary>
        /// <param name="port">端口号</param>
        public static bool PortInUse(int port)
        {
            // Looks only at active TCP listeners, on any local address, IPv4 or IPv6; established
            // connections and UDP are not checked.
            bool inUse = false;

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();

            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// 获取本机的IPv4地址
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIP()
        {
            try
            {
                string hostName = Dns.GetHostName();   //获取本机名
                IPHostEntry localhost = Dns.GetHostEntry(hostName);
                // Returns the first IPv4 address, in the order the resolver lists them, for the
                // local host name. Returns "" when there is none or the lookup throws.
                for (int i = 0; i < localhost.AddressList.Length; i++)
                {
                    //从IP地址列表中筛选出IPv4类型的IP地址
                    //AddressFamily.InterNetwork表示此IP为IPv4,
                    //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                    if (localhost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return localhost.AddressList[i].ToString();
                    }
                }
                return "";
            }
            catch (Exception)
            { return ""; }
        }

        /// <summary>
        /// Activated fires every time the window gains focus. The checks limit the notice to the
        /// Introduce step and to once per run.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            //判断窗体激活并判断服务是否已安装(提示一次)
            if (InstallStep.Introduce.ToString().Equals(_installController.InstallModel.CurrentStep.ToString())
                && !isShowServiceIsExistedMessage
                && MainForm.IsServiceIsExisted(SERVICE_NAME))
            {
                isShowServiceIsExistedMessage = true;
                // TopMost is set only while the message box is shown and cleared right after.
                this.TopMost = true;
                MessageBox.Show("已安裝過服務雲組件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.TopMost = false;
            }
        }

        public bool isShowServiceIsExistedMessage = false;

        public bool isTestConnect = false;

        /// <summary>
        /// Set at ShowResult or by Finish; when true, FormClosing closes without asking.
        /// </summary>
        public bool isInstall = false;

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sequential layout matching the Win32 COPYDATASTRUCT fields. lpData is marshalled as a
        /// null-terminated ANSI string, and WndProc does not use cbData.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            /// <summary>
            /// WM_COPY附加的数据
            /// </summary>
            public IntPtr dwData;
            /// <summary>
            /// 参数lpData 所指向的字符串的字节数
            /// </summary>
            public Int32 cbData;
            /// <summary>
            /// 传递的字符串数据
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        #endregion

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the install is done, closing proceeds at once. Otherwise the user confirms: Yes
            // logs an abandoned install and closes, No keeps the window open.
            if (isInstall)
            {
                e.Cancel = false;
            }
            else if (MessageBox.Show("是否退出安裝？", "詢問", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    try
                    {
                        // Builds e.g. "ServiceCode:S1,  UserId:,  退出安裝程序" when the service code is
                        // "S1" and the user id is blank.
                        string userId = _installController.InstallModel.UserLgoinData.UserId;
                        string serviceCode = _installController.InstallModel.UserLgoinData.ServiceCode;
                        StringBuilder msg = new StringBuilder();
                        msg.Append("ServiceCode:");
                        msg.Append(string.IsNullOrWhiteSpace(serviceCode) ? "" : serviceCode);
                        msg.Append(",  ");
                        msg.Append("UserId:");
                        msg.Append(string.IsNullOrWhiteSpace(userId) ? "" : userId);
                        msg.Append(",  ");
                        msg.Append("退出安裝程序");
                        RecordLogWriteHelper.AddOperationLog(msg.ToString(), "EsClient Install Fail", "EsClient Install Result", "EsClient Install", userId, true);
                        // Waits 500 ms after logging before the form closes and OnClosed ends the
                        // process.
                        Thread.Sleep(500);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // Closing proceeds whether or not the logging step failed.
                    e.Cancel = false;
                }
            }
            else
            {
                // Answering No cancels the close and keeps the wizard open.
                e.Cancel = true;
            }
        }
    }
}
