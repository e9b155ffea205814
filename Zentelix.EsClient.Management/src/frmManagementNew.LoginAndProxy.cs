/*
 * Runs the management form's login, proxy settings, local Windows service control and the
 * service-code lookup that picks a setting center. Login posts the credentials to one of two cloud
 * endpoints, chosen by the account's form, and on success sets UserId and writes an operation log
 * entry. The shared license object is updated in place and then reassigned to EsLicense. A proxy
 * choice passes from the combo box through reloadProxyStatus, which sets which fields are
 * editable, and checkProxyConfig, which sets which values are kept, to SaveProxy, which validates,
 * saves, applies and pushes the config to the local service and then to each listed server. An
 * eight-character service code fetches the customer and its registered setting centers into
 * radioListBox1, and testSettingCenterConnect then probes the chosen center.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        /// <summary>
        /// Returns true only when the cloud sends back a success response. UserId is cleared first,
        /// so a failed attempt leaves it empty. An account starting with "zentelix\" goes to the
        /// customer-service login with the name after the backslash and a URL-escaped password. Any
        /// other account goes to the customer login with the whole trimmed name and a
        /// Base64-encoded password. An exception is logged and the method falls through to return
        /// false.
        /// </summary>
        private bool AccountLogin()
        {
            UserId = "";
            if (txtUserAccount.Text.Trim().StartsWith("zentelix\\"))
            {
                try
                {
                    // When splitting on the backslash gives more than one part, index 1 is taken,
                    // so "zentelix\staff01" sends "staff01". The password is escaped because it is
                    // placed into form-encoded data.
                    string loginData = string.Format(EsClientManagementRequestConst.EsCloudCustomerServiceLoginData, txtUserAccount.Text.Trim().Split('\\').Length > 1 ? txtUserAccount.Text.Trim().Split('\\')[1] : txtUserAccount.Text.Trim(), Uri.EscapeDataString(txtUserPWD.Text));
                    HttpStatusCode statusCode;
                    string responseData;
                    // The proxy address is an empty string when no config is loaded. The HTTP
                    // status code is not checked; only the deserialized body decides the outcome.
                    HttpUtils.HttpFormPost(EsClientManagementRequestConst.EsCloudCustomerServiceLoginUrl, loginData, _esClientConfig == null ? "" : _esClientConfig.ProxyAddress, out statusCode, out responseData);
                    ZentelixAuthorizeResponse authorizeResponse = SerializationUtils.JsonDeserialize<ZentelixAuthorizeResponse>(responseData);
                    // For this endpoint, success means a non-null response whose Error flag is
                    // false.
                    if (authorizeResponse != null && !authorizeResponse.Error)
                    {
                        labelAccount.Text = txtUserAccount.Text.Trim().Split('\\').Length > 1 ? txtUserAccount.Text.Trim().Split('\\')[1] : txtUserAccount.Text.Trim();
                        UserId = authorizeResponse.StaffAccount.UserId;
                        // The log text is a JSON-like fragment of license and device fields with
                        // unquoted values. The operation label tells an install-flow login, or one
                        // reached by going back from a later install step, apart from a normal
                        // login.
                        StringBuilder message = new StringBuilder();
                        message.Append("\"CustomerID\": " + license.CustomerID);
                        message.Append(" , \"ServiceCode\": " + license.ServiceCode);
                        message.Append(" , \"DeviceName\": " + Dns.GetHostName());
                        message.Append(" , \"DeviceID\": " + EsClientDeviceUtils.ReadEsId());
                        message.Append(" , \"RegisterCode\": " + license.RegisterCode);
                        RecordLogWriteHelper.AddOperationLog(message.ToString(), isFromInstallStep ? (isPreviousStepFromInstall ? "Install Login (PreviousStep)" : "Install Login") : "Login", "EsClient Login", LogFileName, UserId, true);
                        return true;
                    }
                    else
                    {
                        FileLog.LogOperation(LogFileName, "LogIn Fail. " + authorizeResponse.ErrInfo);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    FileLog.LogException(LogFileName, Zentelix.EsClient.Management.Properties.Resources.loginFail, ex);
                }
            }
            else
            {
                try
                {
                    // The first format argument is passed as an empty string, and only the account
                    // and the encoded password vary.
                    string loginData = string.Format(EsClientManagementRequestConst.EsCloudCustomerLoginData, "", txtUserAccount.Text.Trim(), Base64Utils.EncodeBase64(txtUserPWD.Text));
                    HttpStatusCode statusCode;
                    string responseData;
                    HttpUtils.HttpFormPost(EsClientManagementRequestConst.EsCloudCustomerLoginUrl, loginData, _esClientConfig == null ? "" : _esClientConfig.ProxyAddress, out statusCode, out responseData);
                    AuthorizeResponse authorizeResponse = SerializationUtils.JsonDeserialize<AuthorizeResponse>(responseData);
                    // For this endpoint, success is a code equal to the string "0".
                    if (authorizeResponse != null && authorizeResponse.code == "0")
                    {
                        UserId = authorizeResponse.UserId;
                        labelAccount.Text = txtUserAccount.Text.Trim();
                        // During the install flow, one specific account clears the service code
                        // instead of taking it from the response.
                        if (isFromInstallStep && "setup.user@company.example".Equals(txtUserAccount.Text.Trim()))
                        {
                            license.ServiceCode = "";
                            this.EsLicense = license;
                        }
                        else
                        {
                            // In every other case the service code from the response is applied
                            // only when _license has none, so an existing service code is kept.
                            if (_license == null || _license.ServiceCode == null || _license.ServiceCode == "")
                            {
                                license.ServiceCode = authorizeResponse.ServiceCode;
                                this.EsLicense = license;
                            }
                        }
                        // The same log fragment and operation label are built as in the
                        // customer-service branch.
                        StringBuilder message = new StringBuilder();
                        message.Append("\"CustomerID\": " + license.CustomerID);
                        message.Append(" , \"ServiceCode\": " + license.ServiceCode);
                        message.Append(" , \"DeviceName\": " + Dns.GetHostName());
                        message.Append(" , \"DeviceID\": " + EsClientDeviceUtils.ReadEsId());
                        message.Append(" , \"RegisterCode\": " + license.RegisterCode);
                        RecordLogWriteHelper.AddOperationLog(message.ToString(), isFromInstallStep ? (isPreviousStepFromInstall ? "Install Login (PreviousStep)" : "Install Login") : "Login", "EsClient Login", LogFileName, UserId, true);
                        return true;
                    }
                    else
                    {

                        FileLog.LogOperation(LogFileName, "LogIn Fail. " + authorizeResponse.errMsg);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    FileLog.LogException(LogFileName, Zentelix.EsClient.Management.Properties.Resources.loginFail, ex);
                }
            }
            return false;
        }


        /// <summary>
        /// Opens the registration page through the shell, which hands the URL to the default
        /// handler.
        /// </summary>
        private void linkRegister_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://portal.example/#/");
        }

        /// <summary>
        /// Changing the proxy type hides the test-result panel and resets isProxyTestConnect. The
        /// new index is stored as a string in _esClientConfig, and the input fields are enabled or
        /// cleared to suit it. The flag is set back to true only when CheckProxy finds that the
        /// in-memory config still matches the saved one.
        /// </summary>
        private void cbproxytype_SelectedIndexChanged(object sender, EventArgs e)
        {
            panel3.Visible = false;
            isProxyTestConnect = false;
            int selectIndex = cbproxytype.SelectedIndex;
            if (_esClientConfig != null && !String.Equals(_esClientConfig.ProxyType, selectIndex.ToString()))
            {
                _esClientConfig.ProxyType = selectIndex.ToString();
            }
            reloadProxyStatus(selectIndex);

            if (CheckProxy())
            {
                isProxyTestConnect = true;
            }
        }

        /// <summary>
        /// Compares the in-memory _esClientConfig with the config read again from disk. The proxy
        /// type must be non-blank on disk and equal in both. Each other field (address, domain,
        /// port, user, password) passes when it is blank on disk or equal. Example: disk has type
        /// "3", a blank address and port "8080". Memory with type "3" and port "8080" gives true;
        /// memory port "3128" gives false. A null _esClientConfig gives false.
        /// </summary>
        private bool CheckProxy()
        {
            EsClientConfig _checkEsClientConfig = EsClientConfigUtils.ReadEsClientConfig();
            if (this._esClientConfig != null && !string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyType) && string.Equals(this._esClientConfig.ProxyType, _checkEsClientConfig.ProxyType))
            {
                if (string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyAddress) || string.Equals(this._esClientConfig.ProxyAddress, _checkEsClientConfig.ProxyAddress))
                {
                    if (string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyDomain) || string.Equals(this._esClientConfig.ProxyDomain, _checkEsClientConfig.ProxyDomain))
                    {
                        if (string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyPort) || string.Equals(this._esClientConfig.ProxyPort, _checkEsClientConfig.ProxyPort))
                        {
                            if (string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyUser) || string.Equals(this._esClientConfig.ProxyUser, _checkEsClientConfig.ProxyUser))
                            {
                                if (string.IsNullOrWhiteSpace(_checkEsClientConfig.ProxyPwd) || string.Equals(this._esClientConfig.ProxyPwd, _checkEsClientConfig.ProxyPwd))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Index 0 or 1 disables and empties all five proxy boxes. Index 2 enables all of them.
        /// Index 3 enables only address and port and empties user, password and domain. Any other
        /// index changes only _esClientConfigUI.ProxyType.
        /// </summary>
        private void reloadProxyStatus(int proxyType)
        {
            _esClientConfigUI.ProxyType = proxyType;
            if (proxyType.Equals(0) || proxyType.Equals(1))
            {
                txtproxyip.Enabled = false;
                txtproxyport.Enabled = false;
                txtproxyuser.Enabled = false;
                txtproxypwd.Enabled = false;
                txtproxydomain.Enabled = false;
                txtproxyip.Text = "";
                txtproxyport.Text = "";
                txtproxyuser.Text = "";
                txtproxypwd.Text = "";
                txtproxydomain.Text = "";
            }
            else if (proxyType.Equals(2))
            {
                txtproxyip.Enabled = true;
                txtproxyport.Enabled = true;
                txtproxyuser.Enabled = true;
                txtproxypwd.Enabled = true;
                txtproxydomain.Enabled = true;
            }
            else if (proxyType.Equals(3))
            {
                txtproxyip.Enabled = true;
                txtproxyport.Enabled = true;
                txtproxyuser.Enabled = false;
                txtproxypwd.Enabled = false;
                txtproxydomain.Enabled = false;
                txtproxyuser.Text = "";
                txtproxypwd.Text = "";
                txtproxydomain.Text = "";
            }
        }

        /// <summary>
        /// Builds a ProxyConfig from the form using the same per-type field rules as
        /// reloadProxyStatus. For type 2 an empty box leaves its property at the ProxyConfig
        /// default rather than setting "". Type 3 sets the credentials to empty strings and copies
        /// only address and port. Any other index yields a config with just ProxyType set.
        /// </summary>
        private ProxyConfig checkProxyConfig(int proxyType)
        {
            ProxyConfig proxyConfig = new ProxyConfig();
            proxyConfig.ProxyType = proxyType.ToString();
            if (proxyType.Equals(0) || proxyType.Equals(1))
            {
                proxyConfig.ProxyAddress = "";
                proxyConfig.ProxyPort = "";
                proxyConfig.ProxyPwd = "";
                proxyConfig.ProxyUser = "";
                proxyConfig.ProxyDomain = "";
            }
            else if (proxyType.Equals(2))
            {
                if (txtproxyip.Text != null && !string.IsNullOrEmpty(txtproxyip.Text))
                {
                    proxyConfig.ProxyAddress = txtproxyip.Text;
                }
                if (txtproxyport.Text != null && !string.IsNullOrEmpty(txtproxyport.Text))
                {
                    proxyConfig.ProxyPort = txtproxyport.Text;
                }
                if (txtproxypwd.Text != null && !string.IsNullOrEmpty(txtproxypwd.Text))
                {
                    // The password is the only value trimmed, and it is DES-encrypted before it is
                    // stored in the config. The other fields are kept exactly as typed.
                    proxyConfig.ProxyPwd = Zentelix.EsClient.Appilication.DESEncrypt.Encrypt(txtproxypwd.Text.Trim());
                }
                if (txtproxyuser.Text != null && !string.IsNullOrEmpty(txtproxyuser.Text))
                {
                    proxyConfig.ProxyUser = txtproxyuser.Text;
                }
                if (txtproxydomain.Text != null && !string.IsNullOrEmpty(txtproxydomain.Text))
                {
                    proxyConfig.ProxyDomain = txtproxydomain.Text;
                }
            }
            else if (proxyType.Equals(3))
            {
                proxyConfig.ProxyPwd = "";
                proxyConfig.ProxyUser = "";
                proxyConfig.ProxyDomain = "";
                if (txtproxyip.Text != null && !string.IsNullOrEmpty(txtproxyip.Text))
                {
                    proxyConfig.ProxyAddress = txtproxyip.Text;
                }
                if (txtproxyport.Text != null && !string.IsNullOrEmpty(txtproxyport.Text))
                {
                    proxyConfig.ProxyPort = txtproxyport.Text;
                }
            }
            return proxyConfig;
        }


        /// <summary>
        /// The steps run in a fixed order: validate, save, apply globally, then push to the local
        /// service at 127.0.0.1. A failed validation returns before anything is saved. A failed
        /// local push returns false before any remote server is contacted.
        /// </summary>
        private bool SaveProxy()
        {
            int proxyType = cbproxytype.SelectedIndex;

            ProxyConfig proxyConfig = checkProxyConfig(proxyType);
            bool flag = ProxySetHelper.CheckProxy(proxyConfig);
            if (!flag)
            {
                MessageBox.Show(this, Zentelix.EsClient.Management.Properties.Resources.addreError + "！", Zentelix.EsClient.Management.Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            ProxySetHelper.SaveProxyConfig(proxyConfig);
            ProxySetHelper.SetGlobalProxy(proxyConfig);

            if (!UpdateEsClientProxyConfig("127.0.0.1", proxyConfig))
            {
                MessageBox.Show(this, "更新" + Zentelix.EsClient.Management.Properties.Resources.lochost + "代理" + Zentelix.EsClient.Management.Properties.Resources.lanFail + "！", Zentelix.EsClient.Management.Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Remote failures do not fail the method. Each server's IsSuccessed_Proxy records "1"
            // for success or "2" for failure, so the result can be shown per server.
            foreach (var iitem in _esClientServerUIs)
            {
                if (UpdateEsClientProxyConfig(iitem.IP, proxyConfig))
                {
                    iitem.IsSuccessed_Proxy = "1";
                }
                else
                {
                    iitem.IsSuccessed_Proxy = "2";
                }
            }
            return true;
        }

        /// <summary>
        /// Calls UpdateProxyConfig on the config service at serverIp. A null result counts as
        /// success. A non-null result is cast to EsResult, and only a Success status passes. Any
        /// exception, including a failed cast, is logged and returns false.
        /// </summary>
        private bool UpdateEsClientProxyConfig(string serverIp, ProxyConfig proxyConfig)
        {
            try
            {
                object esresult = NetworkUtils.DoFunctionEsClientConfigService(serverIp, null, "UpdateProxyConfig", new object[] { proxyConfig });
                if (esresult != null)
                {
                    var res = ((EsResult)esresult).StatusCode;
                    if (res != EsResultStatus.Success)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ee)
            {
                FileLog.LogException(LogFileName, "激活" + Zentelix.EsClient.Management.Properties.Resources.lanFail, ee);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles the local Windows service: when it is stopped it is started and the wait targets
        /// Running; otherwise it is stopped and the wait targets Stopped. The button stays disabled
        /// during the wait. It is re-enabled afterwards by showservicestate, or by the catch if an
        /// error occurs.
        /// </summary>
        private void stopEsclient_Click(object sender, EventArgs e)
        {
            string smsg = "停止";
            ServiceControllerStatus resultSC = ServiceControllerStatus.Stopped;
            if (WindowService.GetWinServiceState() == ServiceControllerStatus.Stopped)
            {
                smsg = Zentelix.EsClient.Management.Properties.Resources.startup;
                resultSC = ServiceControllerStatus.Running;
            }
            try
            {
                stopEsclient.Enabled = false;
                lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + "正在" + smsg + "......   ";
                // Refresh paints the in-progress label before the blocking wait below starts.
                this.Refresh();
                // The state is read again here instead of reusing the earlier check, so the action
                // taken follows the state at this moment.
                if (WindowService.GetWinServiceState() == ServiceControllerStatus.Stopped)
                {
                    WindowService.StartWinService();
                }
                else
                {
                    WindowService.StopWinService();
                }
                // Polls once a second, up to 60 times, so the UI thread can block for about a
                // minute. Reaching the target ends the loop early; running out of tries continues
                // without an error.
                for (int i = 0; i < 60; i++)
                {
                    if (WindowService.GetWinServiceState() == resultSC)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                showservicestate();
            }
            catch (Exception ex)
            {
                stopEsclient.Enabled = true;
                lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + smsg + Zentelix.EsClient.Management.Properties.Resources.lanFail + "......   ";
                imgservicestate.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                FileLog.LogException(LogFileName, ex);
            }
        }

        /// <summary>
        /// Maps the current service state to label text, icon and button caption. Running and
        /// Stopped re-enable the button with a stop or start caption. The two pending states
        /// disable it. Any other state leaves the UI as it is. Each branch queries the state again,
        /// so the state can change between checks. An exception shows a failure text and re-enables
        /// the button.
        /// </summary>
        private void showservicestate()
        {
            try
            {
                if (WindowService.GetWinServiceState() == ServiceControllerStatus.Running)
                {
                    lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + "正在" + Zentelix.EsClient.Management.Properties.Resources.run + "！  ";
                    imgservicestate.Image = Zentelix.EsClient.Management.Properties.Resources.success_16;
                    stopEsclient.Text = Zentelix.EsClient.Management.Properties.Resources.stopServen;
                    stopEsclient.Enabled = true;
                }
                else if (WindowService.GetWinServiceState() == ServiceControllerStatus.Stopped)
                {
                    lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + "已停止！  ";
                    imgservicestate.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                    stopEsclient.Enabled = true;
                    stopEsclient.Text = Zentelix.EsClient.Management.Properties.Resources.startServer;
                }
                else if (WindowService.GetWinServiceState() == ServiceControllerStatus.StartPending)
                {
                    lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + "正在" + Zentelix.EsClient.Management.Properties.Resources.startup + "......  ";
                    stopEsclient.Enabled = false;
                }
                else if (WindowService.GetWinServiceState() == ServiceControllerStatus.StopPending)
                {
                    lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + "正在停止......  ";
                    stopEsclient.Enabled = false;
                }
            }
            catch (Exception)
            {
                lblservicestate.Text = Zentelix.EsClient.Management.Properties.Resources.servercom + Zentelix.EsClient.Management.Properties.Resources.join + Zentelix.EsClient.Management.Properties.Resources.lanFail + "！  ";
                imgservicestate.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                stopEsclient.Enabled = true;
            }

        }

        /// <summary>
        /// Scans the installed services one by one and matches on an exact, case-sensitive name.
        /// </summary>
        private bool ServiceIsExisted(string serviceName)
        {
            foreach (ServiceController s in ServiceController.GetServices())
            {
                if (s.ServiceName == serviceName)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// A new ToolTip object is created on every hover event.
        /// </summary>
        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {
            ToolTip tp = new ToolTip();
            tp.SetToolTip(this.pictureBox1, "如果您是重新安裝本機的服務組件，為避免其他已連接本機設置中心的Client受到影響，您可以選擇您之前已設定的設置中心進行替換，或是新建一個設置中心");
        }

        /// <summary>
        /// The protocol dialog is shown modally and disposed when it closes.
        /// </summary>
        private void btnViewUxImproving_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (FrmUserProtocol frm = new FrmUserProtocol())
            {
                frm.Text = Zentelix.EsClient.Management.Properties.Resources.userProtocol;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// The same modal show-and-dispose pattern is used for the second protocol dialog.
        /// </summary>
        private void btnViewTMC_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (FrmTMCProtocol frm = new FrmTMCProtocol())
            {
                frm.Text = Zentelix.EsClient.Management.Properties.Resources.TMCProtocol;
                frm.ShowDialog();
            }
        }


        private void getSettingCenterData()
        {

        }


        /// <summary>
        /// Returns every address the host name resolves to, IPv4 and IPv6 alike, in resolver order.
        /// If resolution fails, a message box is shown and an empty list is returned.
        /// </summary>
        public static List<string> GetAllLocalIP()
        {
            List<string> ipList = new List<string>();
            try
            {
                IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < ipHostEntry.AddressList.Length; i++)
                {
                    ipList.Add(ipHostEntry.AddressList[i].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Zentelix.EsClient.Management.Properties.Resources.getLocalIpError + ":" + ex.Message);
            }

            return ipList;
        }

        /// <summary>
        /// Returns the first IPv4 address of this host. It returns "" when there is none or on
        /// error, and shows a warning in the error case.
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < ipHostEntry.AddressList.Length; i++)
                {
                    if (ipHostEntry.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ipHostEntry.AddressList[i].ToString();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(Zentelix.EsClient.Management.Properties.Resources.getLocalIpError + ":" + ex.Message, Zentelix.EsClient.Management.Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return "";
            }
        }

        /// <summary>
        /// Fetches a customer's registered devices through the configured proxy, so _esClientConfig
        /// must not be null here. A blank response or an exception gives null. Otherwise the
        /// deserialized list is returned with entries that lack a usable setting-center address
        /// removed.
        /// </summary>
        private List<CurrentRegisterInfo> GetCurrentRegisterInfo(string customerId)
        {
            try
            {
                HttpStatusCode status;
                string responseStr;
                HttpUtils.HttpGet(string.Format(EsClientManagementRequestConst.CurrentRegisterInfoGetUrl, EsCloudUrlUtils.EsCloudApi, customerId), _esClientConfig.ProxyAddress, out status, out responseStr);
                if (!string.IsNullOrWhiteSpace(responseStr))
                {
                    List<CurrentRegisterInfo> currentRegisterInfos = SerializationUtils.JsonDeserialize<List<CurrentRegisterInfo>>(responseStr);
                    if (currentRegisterInfos != null)
                    {
                        // The loop runs over a ToArray copy so that Remove can change the list
                        // without breaking the enumeration.
                        foreach (var item in currentRegisterInfos.ToArray())
                        {
                            if (string.IsNullOrWhiteSpace(item.SettingCenterAddress))
                            {
                                currentRegisterInfos.Remove(item);
                            }
                            else
                            {
                                if (":7512".StartsWith(item.SettingCenterAddress.Trim()))
                                {
                                    currentRegisterInfos.Remove(item);
                                }
                            }
                        }
                    }
                    // This can be null when the body does not deserialize into a list.
                    return currentRegisterInfos;
                }
                return null;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, Zentelix.EsClient.Management.Properties.Resources.loginFail, ex);
                return null;
            }
        }

        /// <summary>
        /// Choosing a new setting center sets both register codes from the locally stored one and
        /// then adds the local entry to the list.
        /// </summary>
        private void linkNewSettingCenter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            license.LocalRegisterCode = license.RegisterCode = EsClientRegisterCodeUtils.ReadLocalRegisterCode();
            this.EsLicense = license;
            localIsSettingCenter();
        }

        /// <summary>
        /// isCreateLocalSettingCenter ensures the local entry is added only once. The entry is
        /// added through a temporary ListBox's item collection and selected as the last item.
        /// </summary>
        private void localIsSettingCenter()
        {
            if (!this.isCreateLocalSettingCenter)
            {
                this.isCreateLocalSettingCenter = true;
                ListBox tmp = new ListBox();
                tmp.Items.Add("本機為設置中心");
                radioListBox1.Items.AddRange(tmp.Items);
                radioListBox1.SelectedIndex = radioListBox1.Items.Count - 1;
            }
        }

        /// <summary>
        /// Runs only when the trimmed text is exactly 8 characters long. It looks up the customer
        /// for the service code. If the customer is found and has registered setting centers, they
        /// are listed and one is preselected. If it is found with none, the local register code is
        /// used and only the local entry is offered. If it is not found, fresh GUID codes are
        /// generated. In every case the license fields are updated before the dependent pages
        /// reload.
        /// </summary>
        private void txtServiceCode_TextChanged(object sender, EventArgs e)
        {
            if (txtServiceCode.Text.Trim().Length == 8)
            {
                try
                {
                    if (currentRegisters != null)
                    {
                        // Empties the previous list in place before the new lookup.
                        currentRegisters.Clear();
                    }
                    HttpStatusCode statusCode;
                    string loginData = string.Format(EsClientGetCustomerIdData, txtServiceCode.Text.Trim());
                    string responseData;
                    HttpUtils.HttpFormPost(EsClientManagementRequestConst.EsClientGetCustomerIdUrl, loginData, _esClientConfig == null ? "" : _esClientConfig.ProxyAddress, out statusCode, out responseData);
                    UserValidateInfoWithPwd userValidateInfo = SerializationUtils.JsonDeserialize<UserValidateInfoWithPwd>(responseData);
                    if (userValidateInfo != null && !string.IsNullOrEmpty(userValidateInfo.CustomerID))
                    {
                        currentRegisters = GetCurrentRegisterInfo(userValidateInfo.CustomerID);
                        if (currentRegisters != null && currentRegisters.Count > 0)
                        {
                            radioListBox1.Items.Clear();
                            int localindex = -1;
                            foreach (var item in currentRegisters)
                            {
                                if (item.SettingCenterAddress != null && !string.IsNullOrEmpty(_esClientConfig.SettingCenterAddress) && item.SettingCenterAddress.StartsWith(_esClientConfig.SettingCenterAddress.Split(':').Length > 0 ? _esClientConfig.SettingCenterAddress.Split(':')[0] : ""))
                                {
                                    ListBox tmp = new ListBox();
                                    if (_esClientConfig.IsSettingCenter)
                                    {
                                        // When this machine is configured as the setting center
                                        // and the configured host starts with the first local IPv4
                                        // address, the flag is set. localIsSettingCenter then will
                                        // not add a second local entry.
                                        if ((_esClientConfig.SettingCenterAddress.Split(':').Length > 0 ? _esClientConfig.SettingCenterAddress.Split(':')[0] : "").StartsWith(GetLocalIP()))
                                        {
                                            this.isCreateLocalSettingCenter = true;
                                        }
                                    }
                                    // The display text is "DeviceName-PlacementPoint", with a
                                    // missing part left empty, so an entry with no placement point
                                    // shows as "PC01-".
                                    tmp.Items.Add((string.IsNullOrEmpty(item.DeviceName) ? "" : item.DeviceName) + "-" + (string.IsNullOrEmpty(item.PlacementPoint) ? "" : item.PlacementPoint));
                                    radioListBox1.Items.AddRange(tmp.Items);
                                    localindex = radioListBox1.Items.Count - 1;
                                }
                                else
                                {
                                    ListBox tmp = new ListBox();
                                    tmp.Items.Add((string.IsNullOrEmpty(item.DeviceName) ? "" : item.DeviceName) + "-" + (string.IsNullOrEmpty(item.PlacementPoint) ? "" : item.PlacementPoint));
                                    radioListBox1.Items.AddRange(tmp.Items);
                                }
                            }
                            // Setting the index to -1 first makes the next assignment a real
                            // change, even when the same index was already selected. With no
                            // match, the first item is selected instead.
                            if (localindex != -1)
                            {
                                this.radioListBox1.SelectedIndex = -1;
                                this.radioListBox1.SelectedIndex = localindex;
                            }
                            else
                            {
                                this.radioListBox1.SelectedIndex = -1;
                                if (radioListBox1.Items.Count > 0)
                                {
                                    this.radioListBox1.SelectedIndex = 0;
                                }
                            }
                        }
                        else
                        {
                            // The setting-center flag is cleared before the local entry is offered
                            // again.
                            this.isCreateLocalSettingCenter = false;
                            if (license == null || string.IsNullOrEmpty(license.LocalRegisterCode) || license.ServiceCode != txtServiceCode.Text.Trim())
                            {
                                license.RegisterCode = EsClientRegisterCodeUtils.ReadLocalRegisterCode();
                            }
                            else
                            {
                                license.RegisterCode = EsClientRegisterCodeUtils.ReadLocalRegisterCode();
                            }
                            this.EsLicense = license;
                            radioListBox1.Items.Clear();
                            localIsSettingCenter();
                        }



                        // For a found customer, the license takes the service code, name and
                        // customer ID. EsAccount is the MD5 hash of the service code, AccountKey
                        // and the returned password joined together.
                        license.ServiceCode = txtServiceCode.Text.Trim();
                        license.CustomerName = userValidateInfo.CustomerName;
                        license.EsAccount = MD5Extension.GetHashString(txtServiceCode.Text.Trim() + AccountKey + userValidateInfo.Password);
                        license.CustomerID = userValidateInfo.CustomerID;
                        this.EsLicense = license;
                    }
                    else
                    {
                        // When no customer is found and the license has no local code, or holds a
                        // different service code, a new 32-hex-digit GUID becomes both register
                        // codes. Otherwise the stored local code is reused. CustomerID is also set
                        // to a fresh GUID, and the port box is enabled.
                        this.isCreateLocalSettingCenter = false;
                        if (license == null || string.IsNullOrEmpty(license.LocalRegisterCode) || license.ServiceCode != txtServiceCode.Text.Trim())
                        {
                            license.RegisterCode = Guid.NewGuid().ToString("N");
                            license.LocalRegisterCode = license.RegisterCode;
                        }
                        else
                        {
                            license.RegisterCode = license.LocalRegisterCode;
                        }
                        radioListBox1.Items.Clear();
                        localIsSettingCenter();
                        license.ServiceCode = txtServiceCode.Text.Trim();
                        license.CustomerName = userValidateInfo == null ? null : userValidateInfo.CustomerName;
                        // With no response the password part is null, which C# concatenation
                        // treats as an empty string.
                        license.EsAccount = MD5Extension.GetHashString(txtServiceCode.Text.Trim() + AccountKey + (userValidateInfo == null ? null : userValidateInfo.Password));
                        license.CustomerID = Guid.NewGuid().ToString("N");
                        this.EsLicense = license;
                        txtsettingcenterport.Enabled = true;
                    }
                    // Once the license has changed, the service state, product list, database page
                    // and databases are reloaded in this order.
                    showservicestate();
                    LoadCurrentProductList();
                    SetDBPageVisible();
                    LoadDB(true);
                }
                catch (Exception ex)
                {
                    FileLog.LogException(LogFileName, Zentelix.EsClient.Management.Properties.Resources.loginFail, ex);
                    return;
                }
            }
        }


        /// <summary>
        /// Probes the setting center at the IP and port in _esClientConfigUI. The panel is hidden
        /// and the flag cleared first, so any failure leaves isSettingCenterTestConnect false. On
        /// success both consent checkboxes are loaded from _esClientConfigUI and the flag is set to
        /// true. For a local setting center the checkboxes are enabled; for a remote one they are
        /// disabled.
        /// </summary>
        private bool testSettingCenterConnect()
        {
            string settingCenterIPAddress = _esClientConfigUI.SettingCenterIP;
            string settingCenterPort = _esClientConfigUI.SettingCenterPort;
            pnlsettingCenter.Visible = false;
            this.isSettingCenterTestConnect = false;
            if (_esClientConfigUI.IsSettingCenter)
            {
                try
                {
                    // Convert.ToInt32 throws on a non-numeric port, and CheckIpPort throws on a
                    // malformed IP. Both errors reach the outer catch and are reported as a
                    // failure. When CheckIpPort returns true, success is reported without calling
                    // TestConnection.
                    if (CheckIpPort(settingCenterIPAddress, Convert.ToInt32(settingCenterPort)))
                    {
                        imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.success_16;
                        lblsettingCenterMsg.Text = "連接成功";
                        pnlsettingCenter.Visible = true;
                        chkUxImproving.Checked = _esClientConfigUI.AgreeToUxImproving;
                        chkTMC.Checked = _esClientConfigUI.AgreeToTMS;
                        chkUxImproving.Enabled = true;
                        chkTMC.Enabled = true;
                        this.isSettingCenterTestConnect = true;
                        return true;
                    }

                    TestConnectionResult testConnectionResult = null;
                    try
                    {
                        // A null result or a non-Success status is a failure. An invalid cast is
                        // caught by the inner catch and reported the same way.
                        object esresult = NetworkUtils.DoFunctionEsClientConfigService(settingCenterIPAddress, null, "TestConnection", null);
                        if (esresult != null)
                        {
                            testConnectionResult = (TestConnectionResult)esresult;
                        }
                    }
                    catch (Exception ee)
                    {
                        imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                        lblsettingCenterMsg.Text = "連接失敗";
                        pnlsettingCenter.Visible = true;
                        return false;
                    }
                    if (testConnectionResult == null || testConnectionResult.StatusCode != EsResultStatus.Success)
                    {
                        imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                        lblsettingCenterMsg.Text = "連接失敗";
                        pnlsettingCenter.Visible = true;
                        return false;
                    }
                    imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.success_16;
                    lblsettingCenterMsg.Text = "連接成功";
                    pnlsettingCenter.Visible = true;
                    chkUxImproving.Checked = _esClientConfigUI.AgreeToUxImproving;
                    chkTMC.Checked = _esClientConfigUI.AgreeToTMS;
                    chkUxImproving.Enabled = true;
                    chkTMC.Enabled = true;
                    this.isSettingCenterTestConnect = true;
                    return true;
                }
                catch (Exception ex)
                {
                    imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                    lblsettingCenterMsg.Text = "連接失敗";
                    pnlsettingCenter.Visible = true;
                    return false;
                }
            }
            else
            {
                // A remote setting center is checked only through the TestConnection call, with
                // the same null and status rules.
                TestConnectionResult testConnectionResult = null;
                try
                {
                    object esresult = NetworkUtils.DoFunctionEsClientConfigService(settingCenterIPAddress, null, "TestConnection", null);
                    if (esresult != null)
                    {
                        testConnectionResult = (TestConnectionResult)esresult;
                    }
                }
                catch (Exception ee)
                {
                    imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                    lblsettingCenterMsg.Text = "連接失敗";
                    pnlsettingCenter.Visible = true;
                    return false;
                }
                if (testConnectionResult == null || testConnectionResult.StatusCode != EsResultStatus.Success)
                {
                    imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                    lblsettingCenterMsg.Text = "連接失敗";
                    pnlsettingCenter.Visible = true;
                    return false;
                }
                else
                {
                    chkUxImproving.Checked = _esClientConfigUI.AgreeToUxImproving;
                    chkTMC.Checked = _esClientConfigUI.AgreeToTMS;
                    chkUxImproving.Enabled = false;
                    chkTMC.Enabled = false;
                    imgsettingCenter.Image = Zentelix.EsClient.Management.Properties.Resources.success_16;
                    lblsettingCenterMsg.Text = "連接成功";
                    this.isSettingCenterTestConnect = true;
                    pnlsettingCenter.Visible = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Parses the address before the try, so a malformed address throws to the caller. Opens an
        /// IPv4 TCP socket, which the using block disposes. The method returns false when the
        /// connect completes and true when it throws a SocketException. Other exceptions, such as
        /// one for an out-of-range port, propagate to the caller.
        /// </summary>
        private bool CheckIpPort(string ipAddress, int portNum)
        {
            //设置服务器的IP地址和端口号
            IPAddress address = IPAddress.Parse(ipAddress);

            try
            {
                //设置服务器IP地址和断开号
                IPEndPoint endPoint = new IPEndPoint(address, portNum);
                using (Socket tempSocket =
                           new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    tempSocket.Connect(endPoint);
                    tempSocket.Close();
                    return false;
                }
            }
            catch (SocketException ex)
            {
                return true;
            }
        }

    }
}
