/*
 * Validates and saves the settings on the management form, mostly around closing it. The
 * FormClosing handler decides whether the window may close: always during a finished install step,
 * after a yes/no prompt during an unfinished one, and otherwise only after the prompt and two
 * checks. Those checks compare the checked products and roles with the saved client config file
 * and make sure every product with a DBServer role has a database connection entry.
 * CheckProductSetting runs the same per-product validation, then writes the placement point and
 * product list to the setting center, the local service and the config file. The remaining
 * handlers cover proxy testing, tooltips, excluded databases, Enter-key navigation and disposal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Zentelix.EsClient.Appilication;
using System.Net;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        //關閉視窗事件
        private void frmManagementNew_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The install-step flags pick one of three paths; only a finished install step closes
            // the form with no prompt.
            if (isFromInstallStep && isInstallSetpFinish)
            {
                // Setting Cancel to false lets the close go ahead; true in the other branches
                // keeps the form open.
                e.Cancel = false;
                return;
            }
            else if (isFromInstallStep && !isInstallSetpFinish)
            {
                // During an unfinished install step the yes/no prompt alone decides, and no
                // product or database checks run.
                if (System.Windows.Forms.MessageBox.Show("是否關閉畫面？", "詢問",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    e.Cancel = false;
                    return;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                if (System.Windows.Forms.MessageBox.Show("是否關閉畫面？", "詢問",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The && short-circuits, so CheckDBSetting runs only once the product settings
                    // match the saved file. Each check shows its own warning and tab before
                    // returning false, so a refused close always tells the user why.
                    if (CheckProductCode_ServerRoleIsSave() && CheckDBSetting())
                    {
                        e.Cancel = false;
                        return;
                    }
                    e.Cancel = true;
                    return;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        //檢查產品別與產品角色是否有勾選 
        private bool CheckProductCode_ServerRole()
        {
            // Copies the placement point from the UI model into the working config before
            // validating, just as the other two validators do.
            _esClientConfig.PlacementPoint = _esClientConfigUI.PlacementPoint;
            bool checkIfAtLeastOneChecked = false;
            foreach (var currentProduct in chkListProducts.CheckedItems)
            {
                var product = currentProduct as EsClientCurrentProductUI;
                // For any product whose code is not "15", a blank install path is rejected. A
                // blank path is never an existing directory, so the Exists test adds nothing once
                // the string is blank.
                if (product.ProductCode != "15" && string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // A path that is filled in but points to no existing directory is rejected for
                // every product code, "15" included.
                if (!string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // This object only gathers the checked role names for counting and is not kept
                // after the loop.
                var check = new CurrentProduct();
                foreach (var serverRole in product.ServerRoles)//得到角色的名稱
                {
                    if (serverRole.IsChecked)
                    {
                        check.ServerRoles.Add(serverRole.ServerRole);
                        checkIfAtLeastOneChecked = true;
                    }
                }

                // Each checked product needs at least one checked role. The first product without
                // one stops the check, shows its name and returns false.
                if (check.ServerRoles.Count <= 0)//如果為0，跳出視窗提示該產品線并未選擇服務角色
                {
                    var errMsg = string.Format("恆甫產品[{0}]未選擇產品服務角色！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // This is reached with the flag still false only when no product is checked at all,
            // since any checked product without a role has already returned false in the loop.
            if (!checkIfAtLeastOneChecked)
            {
                tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                MessageBox.Show("請選擇產品別與產品服務角色", Management.Properties.Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        //檢查 產品別與產品角色是否有勾選 是否儲存設定
        private bool CheckProductCode_ServerRoleIsSave()
        {
            // The loop repeats the validation in CheckProductCode_ServerRole, but also builds a
            // CurrentProduct for each checked product so the result can be compared with the file.
            _esClientConfig.PlacementPoint = _esClientConfigUI.PlacementPoint;
            var newEsClientCurrentProducts = new Collection<CurrentProduct>();
            var checkIfAtLeastOneChecked = false;
            foreach (var currentProduct in chkListProducts.CheckedItems)
            {
                var product = currentProduct as EsClientCurrentProductUI;
                if (product.ProductCode != "15" && string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                var productSetting = new CurrentProduct();
                productSetting.ProductCode = product.ProductCode;
                productSetting.CustomerCode = product.ServiceCode;
                productSetting.ProductName = product.ProductCatogrey;
                productSetting.ErpInstallPath = product.InstallPath;
                foreach (var serverRole in product.ServerRoles)//得到角色的名稱
                {
                    if (serverRole.IsChecked)
                    {
                        productSetting.ServerRoles.Add(serverRole.ServerRole);
                        checkIfAtLeastOneChecked = true;
                    }
                }

                if (productSetting.ServerRoles.Count <= 0)//如果為0，跳出視窗提示該產品線并未選擇服務角色
                {
                    var errMsg = string.Format("恆甫產品[{0}]未選擇產品服務角色！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Products are collected in the order they appear among the checked items of the
                // list.
                newEsClientCurrentProducts.Add(productSetting); //添加到 newEsClientCurrentProducts 集合中                 
            }

            if (!checkIfAtLeastOneChecked)
            {
                tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                MessageBox.Show("請選擇產品別與產品服務角色", Management.Properties.Resources.Warning, 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            //判斷儲存的數據是否有被修改，沒保存的給出提示
            //得到當前文件中的產品信息
            EsClientConfig esClientConfig = EsClientConfigUtils.ReadEsClientConfig();

            //ori---老數據
            List<CurrentProduct> oriItem = esClientConfig.CurrentProducts.ToList();

            //new---新數據
            List<CurrentProduct> newItem = newEsClientCurrentProducts.ToList();

            // Saved products with no counterpart among the checked ones are treated as unsaved
            // removals. A pair counts as a match when the saved code contains the new code as a
            // substring: for example, new "15" matches saved "15", and new "1" would also match
            // saved "15".
            List<CurrentProduct> listOri = oriItem.Where(a => !newItem.Exists(t => a.ProductCode.Contains(t.ProductCode))).ToList();

            if (listOri != null && listOri.Count > 0)
            {
                MessageBox.Show("於本機訊息設定介面中之設定尚未儲存", Management.Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // This is the reverse direction: a checked product whose code contains no saved
            // product code means an unsaved addition.
            List<CurrentProduct> listNew = newItem.Where(a => !oriItem.Exists(t => a.ProductCode.Contains(t.ProductCode))).ToList();
            if (listNew != null && listNew.Count > 0)
            {
                MessageBox.Show("於本機訊息設定介面中之設定尚未儲存", Management.Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Each saved product that has a match is paired by Find with the first checked product
            // whose code is a substring of its own, using the same containment rule as above.
            foreach (var item in oriItem.Where(a => newItem.Exists(t => a.ProductCode.Contains(t.ProductCode))).ToList())
            {
                CurrentProduct cp = newItem.Find(a => item.ProductCode.Contains(a.ProductCode));
                // Role lists are compared as sets in both directions, so order and repeats do not
                // matter. Saved [A,B] against checked [B,A] passes, while saved [A] against
                // checked [A,C] fails at list2.
                List<string> list1 = item.ServerRoles.Where(a => !cp.ServerRoles.Contains(a)).ToList();
                if (list1 != null && list1.Count > 0)
                {
                    MessageBox.Show("於本機訊息設定介面中之設定尚未儲存", Management.Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                List<string> list2 = cp.ServerRoles.Where(a => !item.ServerRoles.Contains(a)).ToList();
                if (list2 != null && list2.Count > 0)
                {
                    MessageBox.Show("於本機訊息設定介面中之設定尚未儲存", Management.Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            // True here means every checked product is valid and its codes and roles agree with
            // the config file on disk.
            return true;
        }

        //檢查產品別與產品角色是否有勾選 并保存產品別和產品角色至記事本
        private bool CheckProductSetting()
        {
            _esClientConfig.PlacementPoint = _esClientConfigUI.PlacementPoint;
            var newEsClientCurrentProducts = new Collection<CurrentProduct>();
            var checkIfAtLeastOneChecked = false;
            foreach (var currentProduct in chkListProducts.CheckedItems)
            {
                var product = currentProduct as EsClientCurrentProductUI;
                if (product.ProductCode != "15" && string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!string.IsNullOrWhiteSpace(product.InstallPath) && !Directory.Exists(product.InstallPath))
                {
                    var errMsg = string.Format("恆甫產品[{0}]未設置安裝路徑！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                var currentProductSetting = new CurrentProduct();
                currentProductSetting.ProductCode = product.ProductCode;
                currentProductSetting.CustomerCode = product.ServiceCode;
                currentProductSetting.ProductName = product.ProductCatogrey;
                currentProductSetting.ErpInstallPath = product.InstallPath;
                foreach (var serverRole in product.ServerRoles)//得到角色的名稱
                {
                    if (serverRole.IsChecked)
                    {
                        currentProductSetting.ServerRoles.Add(serverRole.ServerRole);
                        checkIfAtLeastOneChecked = true;
                    }
                }

                if (currentProductSetting.ServerRoles.Count <= 0)//如果為0，跳出視窗提示該產品線并未選擇服務角色
                {
                    var errMsg = string.Format("恆甫產品[{0}]未選擇產品服務角色！", product.ProductCatogrey);
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(errMsg, Management.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                newEsClientCurrentProducts.Add(currentProductSetting); //添加到 newEsClientCurrentProducts 集合中                 
            }

            if (!checkIfAtLeastOneChecked)
            {
                tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                MessageBox.Show("請選擇產品別與產品服務角色", Management.Properties.Resources.Warning, 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // The placement point is posted to the setting center only when IsSettingCenter is
            // set. A reply other than "0", or any exception during the post, is only logged and
            // the save goes on.
            if (_esClientConfig.IsSettingCenter)
            {
                //先保存場域資訊
                try
                {
                    // The URL is built from the license customer ID, and the form body from the
                    // service code, register code and the placement point text box.
                    string svcCenter = string.Format(EsClientManagementRequestConst.EsClientSavePlacementPointUrl, _license.CustomerID);
                    HttpStatusCode _result;
                    string data = string.Format(EsClientManagementRequestConst.EsClientSavePlacementPointData, _esLicenseUI.ServiceCode, _esLicenseUI.RegisterCode, txtPlacementPoint.Text);
                    string ret;
                    HttpUtils.HttpFormPost(svcCenter, data, _esClientConfig.ProxyAddress, out _result, out ret);
                    if (!ret.Equals("0"))
                    {
                        FileLog.LogOperation(LogFileName, "Save PlacePoint Fail.");
                    }
                }
                catch (Exception e)
                {
                    FileLog.LogException(LogFileName, Management.Properties.Resources.userProtocol + Management.Properties.Resources.Save + Management.Properties.Resources.lanFail,e);
                }
            }
            // This runs whether or not the setting-center post succeeded.
            UpdateCurrentProductsToEsclient();

            //設定場域資訊
            _esClientConfig.PlacementPoint = txtPlacementPoint.Text;
            // The config is read again from disk so that only the placement point changes here.
            // This write takes effect before the product update below, and a later failure does
            // not undo it.
            EsClientConfig esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
            esClientConfig.PlacementPoint = txtPlacementPoint.Text;
            EsClientConfigUtils.SaveEsClientConfig(esClientConfig);
            //變更服務角色及安裝路徑 
            if (!isFromInstallStep)//不是第一步
            {
                // Outside the install step, the new product list is sent to the local address
                // first. The in-memory and file configs are replaced only if that call reports
                // success.
                if (UpdateCurrentProducts("127.0.0.1", newEsClientCurrentProducts))
                {
                    // RecordChanged is called before the assignment, so it still sees the old
                    // product list next to the new one.
                    RecordChanged(_esClientConfig.CurrentProducts, newEsClientCurrentProducts);
                    _esClientConfig.CurrentProducts = newEsClientCurrentProducts;
                    esClientConfig.CurrentProducts = newEsClientCurrentProducts;
                    // This save writes the object already holding the new placement point, so the
                    // file ends up with both changes.
                    EsClientConfigUtils.SaveEsClientConfig(esClientConfig);
                }
                else
                {
                    // The failure text is joined from three resource strings plus "!" and shown
                    // while the product tab is selected.
                    var msg = new StringBuilder(Zentelix.EsClient.Management.Properties.Resources.locproduceInfo);
                    msg.Append(Zentelix.EsClient.Management.Properties.Resources.Save);
                    msg.Append(Zentelix.EsClient.Management.Properties.Resources.lanFail);
                    msg.Append("!");
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_Product"];
                    MessageBox.Show(this, msg.ToString(),
                        Zentelix.EsClient.Management.Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            return true;
        }

        //檢查DB是否有做設定，設定則是true，反之false
        private bool CheckDBSetting()
        {
            // Only products with a checked role whose name starts with "DBServer" are collected,
            // holding only those roles. Products without such a role are left out and need no
            // database entry.
            var newEsClientCurrentProducts = new Collection<CurrentProduct>();
            foreach (var currentProduct in chkListProducts.CheckedItems)
            {
                var product = currentProduct as EsClientCurrentProductUI;
                var productSetting = new CurrentProduct();
                productSetting.ProductCode = product.ProductCode;
                productSetting.ProductName = product.ProductCatogrey;
                productSetting.CustomerCode = product.ServiceCode;
                foreach (var serverRole in product.ServerRoles)
                {
                    if (serverRole.ServerRole.StartsWith("DBServer") && serverRole.IsChecked)
                    {
                        productSetting.ServerRoles.Add(serverRole.ServerRole);
                    }
                }
                if (productSetting.ServerRoles.Count > 0)
                {
                    newEsClientCurrentProducts.Add(productSetting);
                }
            }

            DBConfig dbConfig = DBConfigUtils.ReadDBConfig();

            foreach (var currentProduct in newEsClientCurrentProducts)
            {
                // Codes are matched exactly with Equals here. Any number of connection entries for
                // a product is enough, and zero entries means it is missing.
                var exists = dbConfig.DBConnectSettings.Where(a => a.ProductCode.Equals(currentProduct.ProductCode)).ToList();
                if (exists == null || exists.Count <= 0)
                {
                    // The first product without an entry switches to the database tab and names
                    // the product. The parentheses are left out when the product name is blank.
                    tabControl1.SelectedTab = tabControl1.TabPages["tabPage_db"];
                    MessageBox.Show("尚有產品線" + (String.IsNullOrWhiteSpace(currentProduct.ProductName) ? "" : "(" + currentProduct.ProductName + ")") + "之資料庫未做設定", Management.Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            return true;
        }

        //是否進行過連線，當修改連線設定後，將注意使用者需再離線
        private void txtsettingcenterip_TextChanged(object sender, EventArgs e)
        {
            // Any edit to the setting-center address clears the tested-connection flag. It also
            // puts the two consent boxes back to the values in the UI model and hides and disables
            // them, so a new connection test is needed before they can be used again.
            isSettingCenterTestConnect = false;
            chkUxImproving.Checked = _esClientConfigUI.AgreeToUxImproving;
            chkTMC.Checked = _esClientConfigUI.AgreeToTMS;
            pnlsettingCenter.Visible = false;
            chkUxImproving.Enabled = false;
            chkTMC.Enabled = false;
        }

        //Proxy測試連線
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ProxyTestConnect();
        }

        //Proxy連線
        private void ProxyTestConnect()
        {
            // SaveProxy's boolean result alone picks the success or failure icon and text. The
            // result panel is shown in both cases.
            if (SaveProxy())
            {
                pictureBox2.Image = Zentelix.EsClient.Management.Properties.Resources.success_16;
                label1.Text = "連接成功";
                panel3.Visible = true;
                // isProxyTestConnect records the result of the latest test, so a failed retry
                // clears an earlier success.
                isProxyTestConnect = true;
            }
            else
            {
                pictureBox2.Image = Zentelix.EsClient.Management.Properties.Resources.fail_16;
                label1.Text = "連接失敗";
                panel3.Visible = true;
                isProxyTestConnect = false;
            }
        }

        //滑鼠指標事件
        private void pictureBox3_MouseHover(object sender, EventArgs e)
        {
            // A new ToolTip is created and attached to the icon each time the pointer hovers over
            // it, showing help for the cloud account login.
            System.Windows.Forms.ToolTip t = new ToolTip();
            t.SetToolTip(this.pictureBox3, "使用雲管家的帳號密碼，例：escloud@cloud.example\n若沒有帳號，可以點擊\"註冊\"連結進入到恆甫服務雲頁面先行註冊再登入");
        }

        //滑鼠指標事件
        private void pictureBox4_MouseHover(object sender, EventArgs e)
        {
            // The tooltip explains that the placement point field records where the device is
            // located.
            System.Windows.Forms.ToolTip t = new ToolTip();
            t.SetToolTip(this.pictureBox4, "記錄該設備是放置在什麼地方");
        }

        /// <summary>
        /// Changes to the excluded-database list are written to the DB config file at once, but
        /// only during the install step; outside it the handler does nothing.
        /// </summary>
        private void clbExcludeDB_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the box changes state, so the handler reads e.NewValue
            // instead of the list's current checked state. The database name comes from the list's
            // selected item.
            if (isFromInstallStep)
            {
                CheckedListBox clbExcludeDB = (CheckedListBox)sender;
                if (clbExcludeDB.SelectedIndex == -1)
                {
                    return;
                }
                // The config is read fresh from disk, and the entry to change is found by both
                // server name and product code of the connection selected in lbxDB.
                DBConfig dbConfig = DBConfigUtils.ReadDBConfig();
                DBConnectSetting connnectSetting = lbxDB.SelectedItem as DBConnectSetting;
                if (connnectSetting == null)
                {
                    return;
                }
                string serverName = connnectSetting.ServerName;
                string productCode = connnectSetting.ProductCode;
                foreach (var item in dbConfig.DBConnectSettings)
                {
                    if (item.ServerName != serverName || item.ProductCode != productCode)
                    {
                        continue;
                    }
                    // The change is made on a copy, so RecordDBSetting_ExcludeDB can be given the
                    // old list and the new list before the old one is replaced.
                    List<string> excludeDB = new List<string>(item.ExcludeDB);
                    if (e.NewValue == CheckState.Checked)
                    {
                        excludeDB.Add(clbExcludeDB.SelectedItem.ToString());
                    }
                    else
                    {
                        // Remove does nothing if the name is not in the list.
                        excludeDB.Remove(clbExcludeDB.SelectedItem.ToString());
                    }
                    RecordDBSetting_ExcludeDB(item, item.ExcludeDB, excludeDB);
                    item.ExcludeDB = excludeDB;
                    // The same list is given to both the file's entry and the list box's object,
                    // so the UI and the saved config agree. break stops after the first match.
                    connnectSetting.ExcludeDB = excludeDB;
                    break;
                }
                // The save runs even when no entry matched, and then writes the config back as it
                // was read.
                DBConfigUtils.SaveDBConfig(dbConfig); //寫回到 資料庫設置檔                  
            }
        }

        private void txtUserAccount_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the account box moves focus to the password box.
            if (e.KeyCode == Keys.Enter)
            {
                txtUserPWD.Focus();
            }
        }

        private void txtUserPWD_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the password box acts like a click on the Next button, so the user
            // can submit without the mouse.
            if (e.KeyCode == Keys.Enter)
            {
                btnNext.PerformClick();
            }
        }

        /// <summary>
        /// This handler takes no action when the binding source's current item changes.
        /// </summary>
        private void esClientConfigUIbindingSource_CurrentChanged(object sender, EventArgs e)
        {

        }

        
        /// <summary>
        /// The designer components container is disposed only when disposing is true, which is an
        /// explicit Dispose rather than finalization. The base Form then releases its own resources
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
