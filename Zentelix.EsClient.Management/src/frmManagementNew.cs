using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using Zentelix.EsClient.Management.Properties;
using Zentelix.EsClient.Appilication;
using System.IO;

namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        /// <summary>
        /// Every failed check shows a warning box and returns, so the selected tab stays put and
        /// the user can fix the input and press Next again; branches that succeed either switch
        /// tabs, show a save message, or close the form.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Login"])
            {
                // Before any login attempt, the proxy chosen in cbproxytype is saved and applied
                // as the global proxy, and EsClientConfig is then read again from disk.
                if (isFromInstallStep)
                {
                    int index = this.cbproxytype.SelectedIndex;
                    ProxyConfig config = checkProxyConfig(index);
                    ProxySetHelper.SaveProxyConfig(config);
                    ProxySetHelper.SetGlobalProxy(config);
                    EsClientConfig = EsClientConfigUtils.ReadEsClientConfig();
                    // Credentials are only checked when no login has happened yet; after Previous
                    // from the setting center page resets isLogin, the user has to pass this check
                    // again.
                    if (!isLogin)
                    {
                        // Trim means an account or password made only of spaces counts as empty.
                        if (string.IsNullOrEmpty(this.txtUserAccount.Text.Trim()) || string.IsNullOrEmpty(this.txtUserPWD.Text.Trim()))
                        {
                            MessageBox.Show(this, Properties.Resources.inputUserAccount_PWD, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        if (!AccountLogin())
                        {
                            MessageBox.Show(this, Properties.Resources.loginFail, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        isLogin = true;
                        this.linkSwitchAccount.Text = "切換帳號";
                        this.linkSwitchAccount.Location = new Point(113, 10);
                        // The inner loop enables only the direct children of each tab page, so the
                        // product and database pages also enable their named panels, list and
                        // picture boxes here, and set isProductCodeListEnable.
                        foreach (TabPage page in this.tabControl1.TabPages)
                        {
                            foreach (Control control in page.Controls)
                            {
                                control.Enabled = true;
                            }
                            if (page.Name == "tabPage_Product")
                            {
                                isProductCodeListEnable = true;
                                this.panel9.Enabled = true;
                                this.panel10.Enabled = true;
                                this.panel4.Enabled = true;
                                this.chkListProducts.Enabled = true;
                            }
                            if (page.Name == "tabPage_db")
                            {
                                pbxAddConnection.Enabled = true;
                                pbxRemoveConnection.Enabled = true;
                            }
                        }
                        // This flag is set before every tab switch that this handler and
                        // btnPrevious_Click make.
                        isClickPrevious_Next = true;
                        if (isFromInstallStep)
                        {
                            labelAccount.Visible = false;
                            this.btnPrevious.Visible = true;
                            this.tabControl1.SelectedTab = this.tabControl1.TabPages["tabPage_SettingCenter"];
                        }
                        else
                        {
                            linkSwitchAccount.Text = "切換帳號";
                            linkSwitchAccount.Location = new Point(153, 10);
                            labelAccount.Visible = true;
                            this.btnNext.Enabled = true;
                            this.tabControl1.SelectedTab = this.tabControl1.TabPages["tabPage_SettingCenter"];
                        }
                    }
                    else
                    {
                        // Already logged in, so the credential check and AccountLogin are skipped
                        // and the wizard just moves on to the setting center page.
                        isLogin = true;
                        isClickPrevious_Next = true;
                        if (isFromInstallStep)
                        {
                            labelAccount.Visible = false;
                            this.btnPrevious.Visible = true;
                            this.tabControl1.SelectedTab = this.tabControl1.TabPages["tabPage_SettingCenter"];
                        }
                        else
                        {
                            linkSwitchAccount.Text = "切換帳號";
                            linkSwitchAccount.Location = new Point(153, 10);
                            labelAccount.Visible = true;
                            foreach (TabPage page in this.tabControl1.TabPages)
                            {
                                foreach (Control control in page.Controls)
                                {
                                    control.Enabled = true;
                                }
                                if (page.Name == "tabPage_Product")
                                {
                                    isProductCodeListEnable = true;
                                    this.panel9.Enabled = true;
                                    this.panel10.Enabled = true;
                                    this.panel4.Enabled = true;
                                    this.chkListProducts.Enabled = true;
                                }
                                if (page.Name == "tabPage_db")
                                {
                                    pbxAddConnection.Enabled = true;
                                    pbxRemoveConnection.Enabled = true;
                                }
                            }
                            this.tabControl1.SelectedTab = this.tabControl1.TabPages["tabPage_SettingCenter"];
                        }
                    }
                    // These run after both login paths, once the tab has already changed, so
                    // service state, product list, database page visibility and database list
                    // reflect the logged-in session.
                    showservicestate();
                    LoadCurrentProductList();
                    SetDBPageVisible();
                    LoadDB(true);
                }
                else
                {
                    // Outside the install flow, this page works as a proxy settings page: Next
                    // only confirms after a successful test connection.
                    if (!isProxyTestConnect)
                    {
                        MessageBox.Show(this, "請先做測試連接", Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    MessageBox.Show(this, "儲存成功", Properties.Resources.SaveSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The flag is cleared before the reload, so the product list reloads once each
                    // time something sets _needReloadProductList.
                    if (_needReloadProductList)
                    {
                        _needReloadProductList = false;
                        LoadCurrentProductList();
                    }
                }
            }
            else if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_SettingCenter"])
            {
                // Three checks run in this order: a non-blank service code, a setting center
                // picked in radioListBox1 (SelectedIndex -1 means none), and a passed test
                // connection.
                if (string.IsNullOrWhiteSpace(txtServiceCode.Text.Trim()))
                {
                    MessageBox.Show(this, "請輸入客服代號", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (this.radioListBox1.SelectedIndex == -1)
                {
                    MessageBox.Show(this, "請選擇設置中心", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (!isSettingCenterTestConnect)
                {
                    MessageBox.Show(this, "請測試連接", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // In setting center mode, activation is posted to the cloud first, and nothing is
                // saved locally unless the response code is "0".
                if (_esClientConfig.IsSettingCenter)
                {
                    // The progress form is shown modelessly and moves through 10, 30, 50, 70, 80,
                    // 90 and 100; every failure path passes -1 before returning.
                    frmProgressBar frmPB = new frmProgressBar();
                    // olcConfig is the config as last saved on disk. It serves as the old side of
                    // the change records, and only selected fields of it are overwritten before it
                    // is saved again.
                    Zentelix.EsClient.Appilication.EsClientConfig olcConfig = EsClientConfigUtils.ReadEsClientConfig();
                    CustomerAgreementState cas = olcConfig.CustomerAgreementState;
                    // Activated, registered and the E10 examination flag are always true here;
                    // only the UX-improvement and TMS agreements come from the UI.
                    CustomerAgreementState nowCAS = new CustomerAgreementState()
                    {
                        Actived = true,
                        Registered = true,
                        AgreeToUxImproving = _esClientConfigUI.AgreeToUxImproving,
                        AgreeToE10Examination = true,
                        AgreeToTMS = _esClientConfigUI.AgreeToTMS,
                    };
                    frmPB.Show(this);
                    frmPB.OnValueChanged(10);
                    try
                    {
                        this._esClientConfig.SettingCenterAddress = txtsettingcenterip.Text.Trim() + ":" + txtsettingcenterport.Text.Trim();
                        string requestUrl = string.Format(EsClientManagementRequestConst.EsClientActivateUrl, this._license.CustomerID, _accessToken);
                        // The array order must match the placeholders in the template: {0} service
                        // code, {1} register code, {2} true, {3} UX, {4} true, {5} TMS, {6}
                        // address, {7} culture name such as "zh-TW", {8} placement point.
                        string paramData = string.Format(EsClientManagementRequestConst.EsClientActivateParamData,
                            new object[]{_license.ServiceCode,_license.RegisterCode,
                            true,_esClientConfigUI.AgreeToUxImproving,true,_esClientConfigUI.AgreeToTMS,
                            this._esClientConfig.SettingCenterAddress,Thread.CurrentThread.CurrentCulture.Name,_esClientConfig.PlacementPoint});
                        HttpStatusCode httpStatusCode;
                        string responseData;
                        // The HTTP status code is not checked; success depends only on the body
                        // parsing into a ResponseBase whose code is the string "0".
                        HttpUtils.HttpFormPost(requestUrl, paramData, _esClientConfig.ProxyAddress, out httpStatusCode, out responseData);
                        if (!string.IsNullOrWhiteSpace(responseData))
                        {
                            ResponseBase responseBase = SerializationUtils.JsonDeserialize<ResponseBase>(responseData);
                            if (responseBase == null || responseBase.code != "0")
                            {
                                FileLog.LogException(this.LogFileName, "激活" + Properties.Resources.lanFail + " activedResult is not zero.", null);
                                frmPB.OnValueChanged(-1);
                                MessageBox.Show(this, Properties.Resources.Save + Properties.Resources.lanFail + "!", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }
                        else
                        {
                            FileLog.LogException(this.LogFileName, "激活" + Properties.Resources.lanFail + " responseData is null or empty.", null);
                            frmPB.OnValueChanged(-1);
                            MessageBox.Show(this, Properties.Resources.Save + Properties.Resources.lanFail + "!", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLog.LogException(this.LogFileName, "激活" + Properties.Resources.lanFail, ex);
                        frmPB.OnValueChanged(-1);
                        MessageBox.Show(this, Properties.Resources.Save + Properties.Resources.lanFail + "!", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Reached only after activation succeeded; the catch block covers exceptions
                    // from the post and from deserialization.
                    frmPB.OnValueChanged(30);
                    RecordSettingCenterChange(olcConfig, this._esClientConfig);
                    // cas is the same object that olcConfig.CustomerAgreementState held when read,
                    // so RecordChanged gets the saved state as the old value and nowCAS as the new
                    // one, and runs only when Equals reports a difference.
                    if (!olcConfig.CustomerAgreementState.Equals(nowCAS))
                        RecordChanged(cas, nowCAS);
                    frmPB.OnValueChanged(50);
                    UpdateCurrentProductsToEsclient();
                    frmPB.OnValueChanged(70);
                    // Only these fields are copied onto the config read from disk, so any other
                    // saved settings survive the SaveEsClientConfig call below.
                    olcConfig.CustomerAgreementState = nowCAS;
                    olcConfig.IsSettingCenter = this._esClientConfig.IsSettingCenter;
                    olcConfig.SettingCenterAddress = this._esClientConfig.SettingCenterAddress;
                    olcConfig.DeviceId = this._esClientConfig.DeviceId;
                    olcConfig.DeviceName = this._esClientConfig.DeviceName;
                    olcConfig.PlacementPoint = this._esClientConfig.PlacementPoint;
                    // By this point activation has already been posted to the cloud, so a failure
                    // here leaves the cloud activated while the local config file has not been
                    // written.
                    if (!UpdateEsClientConfigToEsCloud(olcConfig))
                    {
                        frmPB.OnValueChanged(-1);
                        MessageBox.Show(this, Properties.Resources.Save + Properties.Resources.lanFail + "!", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    else
                    {
                        UpdateCustomerAgreementState("127.0.0.1",nowCAS);
                    }
                    frmPB.OnValueChanged(80);
                    // Both the saved list and the in-memory list are stamped with the license
                    // service code, so the two stay the same.
                    foreach (var item in olcConfig.CurrentProducts)
                        item.CustomerCode = this._license.ServiceCode;
                    foreach (var item in this._esClientConfig.CurrentProducts)
                        item.CustomerCode = this._license.ServiceCode;
                    EsClientConfigUtils.SaveEsClientConfig(olcConfig);
                    frmPB.OnValueChanged(90);
                    // The local service gets the setting center flag and address from
                    // _esClientConfigUI, and _esClientConfig.IsSettingCenter is synced to the UI
                    // value only after that call.
                    UpdateEsClientSettingCenter("127.0.0.1", _esClientConfigUI.IsSettingCenter, _esClientConfigUI.SettingCenterIP + ":" + _esClientConfigUI.SettingCenterPort);
                    this._esClientConfig.IsSettingCenter = _esClientConfigUI.IsSettingCenter;
                    // License, heartbeat and register code run last, after the config is saved;
                    // ExecuteHeartBeat runs on the UI thread, so the form waits for it.
                    LicenseUtils.SaveEsLicense(this._license);
                    this.ExecuteHeartBeat();
                    EsClientRegisterCodeUtils.SaveNowRegisterCode(this._license.RegisterCode);
                    frmPB.OnValueChanged(100); isClickPrevious_Next = true;
                    // In the install flow the wizard moves on to the product page; outside it the
                    // user stays on this page and sees a save message.
                    if (isFromInstallStep)
                    {
                        btnPrevious.Visible = true;
                        tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                        if (isShowDBSetting)
                        {
                            btnNext.Text = "下一步";
                        }
                        else
                        {
                            btnNext.Text = "下一步";
                        }
                    }
                    else
                    {
                        MessageBox.Show("儲存成功", Properties.Resources.SaveSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    // With both agreements unchecked, the user gets a reminder but the save still
                    // continues; there is no return here.
                    if(!chkUxImproving.Checked&&!chkTMC.Checked)
                    {
                        MessageBox.Show("請至設置中心更改協議", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    frmProgressBar frmPB = new frmProgressBar();
                    frmPB.Show(this);
                    frmPB.OnValueChanged(10);
                    // Unlike the setting center path, nothing is posted to the cloud, products are
                    // pushed before the config is read, the agreement state is copied from
                    // _esClientConfig unchanged, and CustomerCode comes from _esLicenseUI rather
                    // than _license.
                    UpdateCurrentProductsToEsclient();
                    frmPB.OnValueChanged(30);
                    Zentelix.EsClient.Appilication.EsClientConfig olcConfig = EsClientConfigUtils.ReadEsClientConfig();
                    RecordSettingCenterChange(olcConfig, this._esClientConfig);
                    olcConfig.CustomerAgreementState = this._esClientConfig.CustomerAgreementState;
                    olcConfig.IsSettingCenter = this._esClientConfig.IsSettingCenter;
                    olcConfig.SettingCenterAddress = this._esClientConfig.SettingCenterAddress;
                    olcConfig.DeviceId = this._esClientConfig.DeviceId;
                    olcConfig.DeviceName = this._esClientConfig.DeviceName;
                    olcConfig.PlacementPoint = this._esClientConfig.PlacementPoint;
                    foreach (var item in olcConfig.CurrentProducts)
                        item.CustomerCode = this._esLicenseUI.ServiceCode;
                    foreach (var item in this._esClientConfig.CurrentProducts)
                        item.CustomerCode = this._esLicenseUI.ServiceCode;
                    EsClientConfigUtils.SaveEsClientConfig(olcConfig);
                    frmPB.OnValueChanged(50);
                    UpdateEsClientSettingCenter("127.0.0.1", _esClientConfigUI.IsSettingCenter, _esClientConfigUI.SettingCenterIP + ":" + _esClientConfigUI.SettingCenterPort);
                    this._esClientConfig.IsSettingCenter = _esClientConfigUI.IsSettingCenter;
                    frmPB.OnValueChanged(70);
                    LicenseUtils.SaveEsLicense(this._license);
                    this.ExecuteHeartBeat();
                    EsClientRegisterCodeUtils.SaveNowRegisterCode(this._license.RegisterCode);
                    frmPB.OnValueChanged(100);
                    isClickPrevious_Next = true;
                    if (isFromInstallStep)
                    {
                        btnPrevious.Visible = true;
                        tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                        if (isShowDBSetting)
                        {
                            btnNext.Text = "下一步";
                        }
                        else
                        {
                            btnNext.Text = "下一步";
                        }
                    }
                    else
                    {
                        MessageBox.Show("儲存成功", Properties.Resources.SaveSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
            {
                // Product page: every checked item becomes a CurrentProduct in tempProductList,
                // and the stored list is replaced only after all checks pass.
                _esClientConfig.PlacementPoint = _esClientConfigUI.PlacementPoint;
                Collection<CurrentProduct> tempProductList = new Collection<CurrentProduct>();
                bool productExist = false;
                foreach (var item in this.chkListProducts.CheckedItems)
                {
                    EsClientCurrentProductUI esProduct = item as EsClientCurrentProductUI;
                    // Directory.Exists returns false for a blank path, so this test really asks
                    // whether any product other than code "15" has a blank install path.
                    if (esProduct.ProductCode!="15" && string.IsNullOrWhiteSpace(esProduct.InstallPath) && !Directory.Exists(esProduct.InstallPath))
                    {
                        MessageBox.Show(string.Format("星航產品[{0}]未設置安裝路徑！", esProduct.ProductCatogrey), Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // A path that is given must exist, whatever the product. Example: product "15"
                    // with a blank path passes both checks, but "15" with a missing folder fails
                    // here.
                    if (!string.IsNullOrWhiteSpace(esProduct.InstallPath) && !Directory.Exists(esProduct.InstallPath))
                    {                        
                        MessageBox.Show(string.Format("星航產品[{0}]未設置安裝路徑！", esProduct.ProductCatogrey), Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    Zentelix.EsClient.Appilication.CurrentProduct currentProduct = new CurrentProduct();
                    currentProduct.ProductCode = esProduct.ProductCode;
                    currentProduct.ProductName = esProduct.ProductCatogrey;
                    currentProduct.CustomerCode = esProduct.ServiceCode;
                    currentProduct.ErpInstallPath = esProduct.InstallPath;
                    // Only roles the user checked are copied; productExist turns true as soon as
                    // any role is added.
                    foreach (EsClientCurrentServerRoleUI esRole in esProduct.ServerRoles)
                    {
                        if (esRole.IsChecked)
                        {
                            currentProduct.ServerRoles.Add(esRole.ServerRole);
                            productExist = true;
                        }
                    }
                    // Each checked product must have at least one role, so reaching the check
                    // below with productExist false means no product was checked at all.
                    if (currentProduct.ServerRoles.Count <= 0)
                    {
                        MessageBox.Show(string.Format("星航產品[{0}]未選擇產品服務角色！", esProduct.ProductCatogrey), Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    tempProductList.Add(currentProduct);
                }
                if (!productExist)
                {
                    MessageBox.Show("請選擇產品別與產品服務角色", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // The placement point goes to the cloud only in setting center mode; a non-"0"
                // body or an exception is logged, and the save carries on.
                if (this._esClientConfig.IsSettingCenter)
                {
                    try
                    {
                        string requestUrl = string.Format(EsClientManagementRequestConst.EsClientSavePlacementPointUrl, this._license.CustomerID);
                        string paramData = string.Format(EsClientManagementRequestConst.EsClientSavePlacementPointData,
                            _esLicenseUI.ServiceCode, _esLicenseUI.RegisterCode, this.txtPlacementPoint.Text);
                        HttpStatusCode httpStatusCode;
                        string responseData;
                        HttpUtils.HttpFormPost(requestUrl, paramData, _esClientConfig.ProxyAddress, out httpStatusCode, out responseData);
                        if (!responseData.Equals("0"))
                            FileLog.LogOperation(LogFileName, "Save PlacePoint Fail.");
                    }
                    catch (Exception ex)
                    {
                        FileLog.LogException(LogFileName, Properties.Resources.userProtocol + Properties.Resources.Save + Properties.Resources.lanFail, ex);
                    }
                }
                // This runs before CurrentProducts is replaced with tempProductList further down.
                UpdateCurrentProductsToEsclient();
                // The text box value overrides the value copied from _esClientConfigUI at the
                // start of this branch and is saved at once, even if the product update below
                // fails.
                _esClientConfig.PlacementPoint = txtPlacementPoint.Text;
                Zentelix.EsClient.Appilication.EsClientConfig olcConfig = EsClientConfigUtils.ReadEsClientConfig();
                olcConfig.PlacementPoint = txtPlacementPoint.Text;
                EsClientConfigUtils.SaveEsClientConfig(olcConfig);
                // Outside the install flow, the local service has to accept the new product list
                // before it replaces the in-memory and saved lists; in the install flow it
                // replaces them directly.
                if (!isFromInstallStep)
                {
                    if (UpdateCurrentProducts("127.0.0.1", tempProductList))
                    {
                        // RecordChanged is called before the assignment, so it compares the old
                        // list with the new one.
                        RecordChanged(_esClientConfig.CurrentProducts, tempProductList);
                        _esClientConfig.CurrentProducts = tempProductList;
                        olcConfig.CurrentProducts = tempProductList;
                        EsClientConfigUtils.SaveEsClientConfig(olcConfig);
                        SetDBPageVisible();
                    }
                    else
                    {
                        StringBuilder msgproduce = new StringBuilder(Properties.Resources.locproduceInfo);
                        msgproduce.Append(Properties.Resources.Save);
                        msgproduce.Append(Properties.Resources.lanFail);
                        msgproduce.Append("!");
                        MessageBox.Show(this, msgproduce.ToString(), Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return ;
                    }
                }
                else
                {
                    RecordChanged(_esClientConfig.CurrentProducts, tempProductList);
                    _esClientConfig.CurrentProducts = tempProductList;
                    olcConfig.CurrentProducts = tempProductList;
                    EsClientConfigUtils.SaveEsClientConfig(olcConfig);
                    SetDBPageVisible();
                }
                // With no database page in the install flow, this page is the last step: results
                // go back to the installer and the form closes.
                if (!isShowDBSetting && isFromInstallStep)
                {
                    this.returnResultToInstallStep();
                    this.isInstallSetpFinish = true;
                    this.Close();
                }
                else if(!isFromInstallStep)
                {
                    MessageBox.Show("儲存成功", Properties.Resources.SaveSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    isClickPrevious_Next = true;
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_db"];
                    
                }
            }
     
            else if (tabControl1.SelectedTab==tabControl1.TabPages["tabPage_db"]&&this.isFromInstallStep)
            {
                DBConfigUtils.ReadDBConfig();
                // A database connection has to be selected in lbxDB (a null selection fails the is
                // test), and CheckDBSetting has to pass, before the wizard finishes.
                if (!(lbxDB.SelectedItem is DBConnectSetting))
                {
                    MessageBox.Show(this, "未設定產品資料庫，故無法繼續", Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                if (!CheckDBSetting())
                    return;
                this.returnResultToInstallStep();
                this.isInstallSetpFinish = true;
                this.Close();
            }
        }

        /// <summary>
        /// A new HeartBeatPlugin is created on every call, and Execute runs on the caller's thread.
        /// </summary>
        private void ExecuteHeartBeat()
        {
            var instance = new global::Zentelix.EsClient.Appilication.HeartBeatPlugin();
            instance.Execute();
        }

        /// <summary>
        /// Four JSON documents are joined with the separator "_Config_" in a fixed order: client
        /// config, license, DB config, user login. The receiver must split them in that order, e.g.
        /// "{cfg}_Config_{lic}_Config_{db}_Config_{user}".
        /// </summary>
        private void returnResultToInstallStep()
        {
            string jsonSet = SerializationUtils.JsonSerialization(_esClientConfig);
            string jsonLicense = SerializationUtils.JsonSerialization(_license);
            string jsonDBSet = SerializationUtils.JsonSerialization(DBConfigUtils.ReadDBConfig());
            // The login record takes the trimmed account and password straight from the login text
            // boxes, together with the current user id and the license service code.
            string jsonUserLogin = SerializationUtils.JsonSerialization(new UserLogin()
            {
                UserId = this.UserId,
                UserName = this.labelAccount.Text.Trim(),
                UserAccount = this.txtUserAccount.Text.Trim(),
                UserPassword = this.txtUserPWD.Text.Trim(),
                ServiceCode = this._license.ServiceCode,
            });
            string jsonResult = new StringBuilder(jsonSet)
                .Append("_Config_").Append(jsonLicense)
                .Append("_Config_").Append(jsonDBSet)
                .Append("_Config_").Append(jsonUserLogin)
                .ToString();


            // 向安装进程窗口发送消息，返回设置结果
            CopyDataStruct cds;
            // cbData counts the bytes of the string in the system default code page plus one for
            // the terminating null; for "abc" that gives 4.
            cds.dwData = (IntPtr)1;
            cds.lpData = jsonResult;
            cds.cbData = Encoding.Default.GetBytes(jsonResult).Length + 1;

            // The target window is found by title alone (null class name); SendMessage with
            // WM_COPYDATA blocks until that window has handled the message.
            SendMessage(FindWindow(null, "星航服務雲安裝程序"), WM_COPYDATA, 0, ref cds);
        }
        

        /// <summary>
        /// Steps back one page from setting center, product or database; on the login page it only
        /// sets the flag.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab != tabControl1.TabPages["tabPage_Login"])
            {
                if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_SettingCenter"])
                {
                    // Going back to login clears isLogin and hides Previous, so the next Next on
                    // the login page checks the credentials again.
                    isClickPrevious_Next = true;
                    btnPrevious.Visible = false;
                    this.isLogin = false;
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Login"];
                }
                else if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
                {
                    isClickPrevious_Next = true;
                    // The Next caption is set back to the same text that the forward steps use.
                    btnNext.Text = "下一步";
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_SettingCenter"];
                }
                else if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_db"])
                {
                    isClickPrevious_Next = true;
                    btnNext.Text = "下一步";
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                }
            }
            // Set again after the branches, so the flag is raised even when nothing changed.
            isClickPrevious_Next = true;
        }
    }
}
