using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        private const int WM_COPYDATA = 0x004A;

        private bool isFromInstallStep;
        private bool isInstallSetpFinish;
        private bool isLogin;
        private bool isClickPrevious_Next;
        private bool isProductCodeListEnable;
        private bool isProxyTestConnect;
        private bool isSettingCenterTestConnect;
        private bool isShowDBSetting = true;
        private bool isCreateLocalSettingCenter;
        private bool isPreviousStepFromInstall;
        private bool _needReloadProductList;

        private EsClientConfig _esClientConfig;
        private EsClientConfigUI _esClientConfigUI;
        private EsLicense _license;
        private EsLicense license;
        private EsLicenseUI _esLicenseUI;
        private string _token;
        private List<EnabelProduct> _enableProducts = new List<EnabelProduct>();
        private List<EsClientServerUI> _esClientServerUIs = new List<EsClientServerUI>();
        private List<CurrentRegisterInfo> currentRegisters;
        private string UserId = "";
        private string LogFileName = "EsClientManagement";
        private string EsClientGetCustomerIdData = EsClientManagementRequestConst.EsClientGetCustomerIdData;

        /// <summary>
        /// No WinForms synchronization context on the UI thread: the handlers make their WCF calls
        /// to the client service synchronously there, and under Mono such a call can otherwise wait
        /// for a completion posted to the blocked UI thread until the binding's one-minute timeout.
        /// Runs before the first form (a control) is constructed.
        /// </summary>
        static frmManagementNew()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// The client config being edited; setting it refreshes the UI settings and their controls.
        /// </summary>
        public EsClientConfig EsClientConfig
        {
            get { return _esClientConfig; }
            set
            {
                _esClientConfig = value;
                if (string.IsNullOrEmpty(value.DeviceId))
                {
                    value.DeviceId = EsClientDeviceUtils.ReadEsId();
                }
                if (string.IsNullOrEmpty(value.DeviceName))
                {
                    value.DeviceName = Dns.GetHostName();
                }
                CustomerAgreementState state = value.CustomerAgreementState ?? new CustomerAgreementState();
                string[] address = (value.SettingCenterAddress ?? "").Split(':');
                int proxyType;
                _esClientConfigUI = new EsClientConfigUI
                {
                    ProxyType = int.TryParse(value.ProxyType, out proxyType) ? proxyType : 0,
                    AgreeToUxImproving = state.AgreeToUxImproving,
                    AgreeToTMS = state.AgreeToTMS,
                    PlacementPoint = value.PlacementPoint,
                    IsSettingCenter = value.IsSettingCenter,
                    SettingCenterIP = address[0],
                    SettingCenterPort = address.Length > 1 ? address[1] : "",
                };
                esClientConfigUIbindingSource.DataSource = _esClientConfigUI;
                txtsettingcenterip.Text = _esClientConfigUI.SettingCenterIP;
                txtsettingcenterport.Text = _esClientConfigUI.SettingCenterPort;
                txtPlacementPoint.Text = _esClientConfigUI.PlacementPoint;
                chkUxImproving.Checked = _esClientConfigUI.AgreeToUxImproving;
                chkTMC.Checked = _esClientConfigUI.AgreeToTMS;
            }
        }

        /// <summary>
        /// Keeps the UI settings in step with the control that changed.
        /// </summary>
        private void configUI_Changed(object sender, EventArgs e)
        {
            if (sender == txtsettingcenterip)
                _esClientConfigUI.SettingCenterIP = txtsettingcenterip.Text.Trim();
            else if (sender == txtsettingcenterport)
                _esClientConfigUI.SettingCenterPort = txtsettingcenterport.Text.Trim();
            else if (sender == txtPlacementPoint)
                _esClientConfigUI.PlacementPoint = txtPlacementPoint.Text;
            else if (sender == chkUxImproving)
                _esClientConfigUI.AgreeToUxImproving = chkUxImproving.Checked;
            else if (sender == chkTMC)
                _esClientConfigUI.AgreeToTMS = chkTMC.Checked;
        }

        /// <summary>
        /// The licence being edited; setting it refreshes the licence shown on the form.
        /// </summary>
        public EsLicense EsLicense
        {
            get { return _license; }
            set
            {
                _license = value;
                _esLicenseUI = new EsLicenseUI
                {
                    CustomerID = value.CustomerID,
                    ServiceCode = value.ServiceCode,
                    CustomerName = value.CustomerName,
                    RegisterCode = value.RegisterCode,
                    EsAccount = value.EsAccount,
                    UserName = labelAccount.Text,
                };
            }
        }

        /// <summary>
        /// The cloud access token of the licence being set up, asked for once.
        /// </summary>
        private string _accessToken
        {
            get
            {
                if (string.IsNullOrEmpty(_token))
                {
                    _token = LicenseUtils.GetAccessToken(_license, null, _esClientConfig.ProxyAddress);
                }
                return _token;
            }
        }

        private void frmManagementNew_Load(object sender, EventArgs e)
        {
            EsClientConfig = EsClientConfigUtils.ReadEsClientConfig();
            try
            {
                license = LicenseUtils.ReadEsLicense();
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "ReadEsLicense", ex);
                license = new EsLicense();
            }
            EsLicense = license;
            ProxyConfig proxyConfig = ProxySetHelper.ReadProxyConfig();
            ProxySetHelper.SetGlobalProxy(proxyConfig);
            int proxyType;
            cbproxytype.SelectedIndex = int.TryParse(proxyConfig.ProxyType, out proxyType) && proxyType >= 0 && proxyType <= 3 ? proxyType : 0;
            if (proxyType == 2 || proxyType == 3)
            {
                txtproxyip.Text = proxyConfig.ProxyAddress;
                txtproxyport.Text = proxyConfig.ProxyPort;
                txtproxyuser.Text = proxyConfig.ProxyUser;
                txtproxypwd.Text = proxyConfig.ProxyPwd;
                txtproxydomain.Text = proxyConfig.ProxyDomain;
            }
            btnPrevious.Visible = false;
            if (isFromInstallStep)
            {
                // Everything past the login page waits for the login.
                foreach (TabPage page in tabControl1.TabPages)
                {
                    if (page == tabPage_Login)
                    {
                        continue;
                    }
                    foreach (Control control in page.Controls)
                    {
                        control.Enabled = false;
                    }
                }
                pbxAddConnection.Enabled = false;
                pbxRemoveConnection.Enabled = false;
            }
            else
            {
                pnlLogin.Visible = false;
                isLogin = true;
                txtServiceCode.Text = license.ServiceCode;
                if (txtServiceCode.Text.Trim().Length != 8)
                {
                    LoadCurrentProductList();
                    SetDBPageVisible();
                    LoadDB(true);
                }
                showservicestate();
            }
        }

        /// <summary>
        /// Fills the product list with the products the customer may use, checking those in the
        /// client config with their roles and install paths.
        /// </summary>
        private void LoadCurrentProductList()
        {
            EnabelProductGetResponse response = null;
            if (!string.IsNullOrWhiteSpace(license.ServiceCode))
            {
                response = HttpFromGet<EnabelProductGetResponse>(string.Format(EsClientManagementRequestConst.EsClientEnableProductGetUrl, license.CustomerID, license.ServiceCode));
            }
            // A failed request is tried again after the proxy is saved.
            _needReloadProductList = response == null;
            if (response != null && response.code == "0" && response.enabelProducts != null)
            {
                _enableProducts = response.enabelProducts;
            }
            chkListProducts.Items.Clear();
            clbServerRoles.Items.Clear();
            foreach (EnabelProduct product in _enableProducts)
            {
                CurrentProduct current = _esClientConfig.CurrentProducts.FirstOrDefault(p => p.ProductCode == product.ProductCode);
                EsClientCurrentProductUI productUI = new EsClientCurrentProductUI
                {
                    ProductCode = product.ProductCode,
                    ProductCatogrey = string.IsNullOrEmpty(product.ProductCategory) ? product.ProductCode : product.ProductCategory,
                    ServiceCode = string.IsNullOrEmpty(product.CustomerCode) ? license.ServiceCode : product.CustomerCode,
                    InstallPath = current == null ? "" : current.ErpInstallPath,
                };
                foreach (EnabelServerRole role in product.ServerRoles ?? new List<EnabelServerRole>())
                {
                    productUI.ServerRoles.Add(new EsClientCurrentServerRoleUI
                    {
                        ServerRole = role.ServerRole,
                        ServerRoleName = role.ServerRoleName,
                        IsChecked = current != null && current.ServerRoles.Contains(role.ServerRole),
                    });
                }
                chkListProducts.Items.Add(productUI, current != null);
            }
        }

        /// <summary>
        /// Sends the client config to the cloud; the cloud answers "0" on success.
        /// </summary>
        private bool UpdateEsClientConfigToEsCloud(EsClientConfig config)
        {
            string url = string.Format(EsClientManagementRequestConst.EsClientConfigUpdateUrl, _license.CustomerID, _license.RegisterCode, EsClientDeviceUtils.ReadEsId());
            string result = HttpPost<string>(url, SerializationUtils.JsonSerialization(config));
            return "0".Equals(result);
        }

        private bool UpdateCustomerAgreementState(string serverIp, CustomerAgreementState state)
        {
            return CallEsClientConfigService(serverIp, "UpdateCustomerAgreementState", state);
        }

        private bool UpdateEsClientSettingCenter(string serverIp, bool isSettingCenter, string settingCenterAddress)
        {
            return CallEsClientConfigService(serverIp, "UpdateSettingCenter", isSettingCenter, settingCenterAddress);
        }

        private bool CallEsClientConfigService(string serverIp, string funcName, params object[] parameters)
        {
            try
            {
                EsResult es = (EsResult)NetworkUtils.DoFunctionEsClientConfigService(serverIp, null, funcName, parameters);
                return es != null && es.StatusCode == EsResultStatus.Success;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, funcName + Properties.Resources.lanFail, ex);
                return false;
            }
        }

        /// <summary>
        /// Whether a product of the client config holds a DBServer role.
        /// </summary>
        private bool IsDBServer(object state)
        {
            return _esClientConfig.CurrentProducts.Any(p => p.ServerRoles.Any(r => r.StartsWith("DBServer")));
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // In the installer, pages change only through Next and Previous.
            if (isFromInstallStep && !isClickPrevious_Next)
            {
                e.Cancel = true;
            }
            isClickPrevious_Next = false;
            if (!e.Cancel && e.TabPage == tabPage_SettingCenter && string.IsNullOrEmpty(txtServiceCode.Text) && !string.IsNullOrEmpty(license.ServiceCode))
            {
                txtServiceCode.Text = license.ServiceCode;
            }
        }

        private void linkSwitchAccount_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            isLogin = false;
            txtUserAccount.Text = "";
            txtUserPWD.Text = "";
            btnPrevious.Visible = false;
            isClickPrevious_Next = true;
            tabControl1.SelectedTab = tabPage_Login;
            txtUserAccount.Focus();
        }

        /// <summary>
        /// A chosen register joins that machine's setting centre; the last entry "本機為設置中心"
        /// (or a register at one of this machine's addresses) makes this machine the centre. The
        /// connection is tested at once.
        /// </summary>
        private void radioListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = radioListBox1.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            string address;
            bool isLocal;
            if (currentRegisters != null && index < currentRegisters.Count)
            {
                address = currentRegisters[index].SettingCenterAddress.Trim();
                isLocal = GetAllLocalIP().Contains(address.Split(':')[0]);
                license.RegisterCode = EsClientRegisterCodeUtils.ReadLocalRegisterCode();
            }
            else
            {
                string localIp = GetLocalIP();
                address = (string.IsNullOrEmpty(localIp) ? NetworkUtils.LocalHost : localIp) + ":" + NetworkUtils.DefaultEsClientPorts[0];
                isLocal = true;
            }
            string[] ipport = address.Split(':');
            txtsettingcenterip.Text = ipport[0];
            txtsettingcenterport.Text = ipport.Length > 1 ? ipport[1] : NetworkUtils.DefaultEsClientPorts[0];
            _esClientConfigUI.IsSettingCenter = isLocal;
            _esClientConfig.IsSettingCenter = isLocal;
            _esClientConfig.SettingCenterAddress = txtsettingcenterip.Text + ":" + txtsettingcenterport.Text;
            testSettingCenterConnect();
        }

        private void chkListProducts_SelectedIndexChanged(object sender, EventArgs e)
        {
            EsClientCurrentProductUI product = chkListProducts.SelectedItem as EsClientCurrentProductUI;
            clbServerRoles.Items.Clear();
            txtInstallPath.Text = product == null ? "" : product.InstallPath;
            if (product == null)
            {
                return;
            }
            foreach (EsClientCurrentServerRoleUI role in product.ServerRoles)
            {
                clbServerRoles.Items.Add(role, role.IsChecked);
            }
        }

        private void clbServerRoles_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ((EsClientCurrentServerRoleUI)clbServerRoles.Items[e.Index]).IsChecked = e.NewValue == CheckState.Checked;
        }

        private void txtInstallPath_TextChanged(object sender, EventArgs e)
        {
            EsClientCurrentProductUI product = chkListProducts.SelectedItem as EsClientCurrentProductUI;
            if (product != null)
            {
                product.InstallPath = txtInstallPath.Text.Trim();
            }
        }
    }
}
