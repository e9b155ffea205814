/*
 * Part of the management form that handles products, agreements, DB settings and licensing: it
 * sends product and server-role selections to the local config service or a remote URL, and writes
 * operation-log entries that record differences between old and new product, agreement,
 * setting-center and DB-exclusion states. It adds or removes the DB settings tab depending on
 * whether a DBServer role is checked, and keeps the next-button caption in step. It also binds the
 * stored DB connections to lbxDB, whose selection fills the exclusion checklist clbExcludeDB. Any
 * change to the DB config file is followed by ReloadDBConfigConnection and then LoadDB. The parts
 * share form state: _license, _esClientConfig, UserId, LogFileName, isShowDBSetting and
 * tabPage_db.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace Zentelix.EsClient.Management
{
    public partial class frmManagementNew : Form
    {
        #region 產品配置相關

        /// <summary>
        /// Calls "UpdateCurrentProducts" on the config service at serverIp through NetworkUtils and
        /// returns true only when the reply is an EsResult with Success status. A null reply gives
        /// false. A failed cast or any other exception is caught, logged with a localized "product
        /// info save failed" message, and also gives false.
        /// </summary>
        private bool UpdateCurrentProducts(string serverIp, Collection<CurrentProduct> currentProducts)
        {
            bool result = false;
            try
            {
                EsResult es = (EsResult)NetworkUtils.DoFunctionEsClientConfigService(serverIp, null, "UpdateCurrentProducts", new object[] { currentProducts });
                if (es != null)
                {
                    result = es.StatusCode == EsResultStatus.Success;
                }
            }
            catch (Exception ex)
            {
                result = false;
                StringBuilder sb = new StringBuilder(Properties.Resources.locproduceInfo);
                sb.Append(Properties.Resources.Save);
                sb.Append(Properties.Resources.lanFail);
                sb.Append("!");
                FileLog.LogException(LogFileName, sb.ToString(), ex);
            }
            return result;
        }

        /// <summary>
        /// 检查产品的选中情况是否由选中改为没有选中
        /// </summary>
        private void RecordChanged(Collection<CurrentProduct> originalCollection, Collection<CurrentProduct> newCollection)
        {
            // The collections are copied to lists so that List.Contains and List.Find can be used.
            // Membership follows CurrentProduct's own equality.
            var originalItem = originalCollection.ToList();
            var newItem = newCollection.ToList();

            // One dictionary is reused as a template for every entry. Keys are added with Add,
            // which throws on a duplicate key, so each Add is undone with Remove before the next
            // entry is built.
            Dictionary<string, string> operationDic = RecordLogWriteHelper.GetBasicInfoDic();
            //original true, new false.
            string isChecked = false.ToString(CultureInfo.InvariantCulture);
            operationDic.Add("IsChecked", isChecked);
            //找出本产品是被取消的产品
            foreach (CurrentProduct item in originalItem.Where(a => !newItem.Contains(a)).ToList())
            {
                // Handles products present originally but absent now, logged as "code,False".
                // Example: original {A,B}, new {B,C}: A is logged False, C is logged True with its
                // roles, and B goes to the role comparison below.
                string productCode = item.ProductCode;
                operationDic.Add("ProductCode", productCode);
                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                        , productCode + "," + isChecked
                                                        , "EsClientProductChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
                operationDic.Remove("ProductCode");
            }
            operationDic.Remove("IsChecked");

            //original false, new true.
            isChecked = true.ToString(CultureInfo.InvariantCulture);
            operationDic.Add("IsChecked", isChecked);
            //找出本产品是新增的产品
            foreach (CurrentProduct item in newItem.Where(a => !originalItem.Contains(a)).ToList())
            {
                //original 中没有
                string productCode = item.ProductCode;
                operationDic.Add("ProductCode", productCode);
                // Newly checked products also carry their full serialized role list, so the log
                // shows which roles came with the product.
                operationDic.Add("ServerRoles", JsonUtils.SerializeObject(item.ServerRoles));
                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                        , productCode + "," + isChecked
                                                        , "EsClientProductChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
                operationDic.Remove("ProductCode");
                operationDic.Remove("ServerRoles");
            }
            operationDic.Remove("IsChecked");

            // Products present on both sides are compared role by role in both directions, using
            // the matching entry from the new collection.
            foreach (CurrentProduct item in originalItem.Where(a => newItem.Contains(a)).ToList())
            {
                //两者都有，比较两个产品的角色情况
                CurrentProduct itemP = item;
                CurrentProduct newProduct = newItem.Find(a => a == itemP);
                string productCode = item.ProductCode;
                operationDic.Add("ProductCode", productCode);
                //原来选中的角色里面，现在没有选中的
                List<string> originalSRItems = item.ServerRoles.Where(c => !newProduct.ServerRoles.Contains(c)).ToList();
                if (originalSRItems.Count > 0)
                {
                    isChecked = false.ToString(CultureInfo.InvariantCulture);
                    operationDic.Add("IsChecked", isChecked);
                    operationDic.Add("ServerRoles", JsonUtils.SerializeObject(originalSRItems));
                    RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                            , productCode + "," + isChecked
                                                            , "EsClientProductServerRolesChanged"
                                                            , LogFileName
                                                            , UserId
                                                            , true);
                    operationDic.Remove("IsChecked");
                    operationDic.Remove("ServerRoles");
                }
                //现在选中的，原来没有选中的
                List<string> newSRItems = newProduct.ServerRoles.Where(c => !item.ServerRoles.Contains(c)).ToList();
                if (newSRItems.Count > 0)
                {
                    isChecked = true.ToString(CultureInfo.InvariantCulture);
                    operationDic.Add("IsChecked", isChecked);
                    operationDic.Add("ServerRoles", JsonUtils.SerializeObject(newSRItems));
                    RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                            , productCode + "," + isChecked
                                                            , "EsClientProductServerRolesChanged"
                                                            , LogFileName
                                                            , UserId
                                                            , true);
                    operationDic.Remove("IsChecked");
                    operationDic.Remove("ServerRoles");
                }
                // ProductCode is removed only after both directions are checked, because both
                // entries share it.
                operationDic.Remove("ProductCode");
            }
        }


        #endregion

        #region 授权协议
        /// <summary>
        /// 检查授权协议
        /// </summary>
        private void RecordChanged(CustomerAgreementState originalState, CustomerAgreementState newState)
        {
            // Each of the three agreement flags is compared on its own. Every flag that differs
            // produces one entry carrying its new value, so zero to three entries are written per
            // call.
            Dictionary<string, string> operationDic = RecordLogWriteHelper.GetBasicInfoDic();
            //UXImproving
            bool result = newState.AgreeToUxImproving;

            if (originalState.AgreeToUxImproving != result)
            {
                RecordAgreementStateCore("UxImproving", result.ToString(CultureInfo.InvariantCulture), ref operationDic);
            }
            //TMS
            result = newState.AgreeToTMS;
            if (originalState.AgreeToTMS != result)
            {
                RecordAgreementStateCore("TMS", result.ToString(CultureInfo.InvariantCulture), ref operationDic);
            }
            //E10
            result = newState.AgreeToE10Examination;
            if (originalState.AgreeToE10Examination != result)
            {
                RecordAgreementStateCore("E10Examination", result.ToString(CultureInfo.InvariantCulture), ref operationDic);
            }
        }

        /// <summary>
        /// AgreeType and IsChecked are added with Add and removed at the end so the next call can
        /// add them again. The license identity keys are set through the indexer, so repeated calls
        /// overwrite them instead of throwing.
        /// </summary>
        private void RecordAgreementStateCore(string agreeType, string result, ref Dictionary<string, string> operationDic)
        {
            operationDic.Add("AgreeType", agreeType);
            operationDic.Add("IsChecked", result);
            operationDic["ServiceCode"] = _license.ServiceCode;
            operationDic["CustomerId"] = _license.CustomerID;
            operationDic["RegisterCode"] = _license.RegisterCode;
            RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                    , agreeType + "," + result
                                                    , "EsClientAgreeChanged"
                                                    , LogFileName
                                                    , UserId
                                                    , true);
            operationDic.Remove("AgreeType");
            operationDic.Remove("IsChecked");
        }

        #endregion

        #region EsClient 上级配置相关记录

        /// <summary>
        /// 检查上级配置的设置是否发生变化
        /// </summary>
        /// <param name="oriSettingCenter"></param>
        /// <param name="newSettingCenter"></param>
        private void RecordSettingCenterChange(EsClientConfig oriSettingCenter, EsClientConfig newSettingCenter)
        {
            // License identity keys are written once and appear in whichever entry below is
            // logged.
            Dictionary<string, string> operationDic = RecordLogWriteHelper.GetBasicInfoDic();
            operationDic["ServiceCode"] = _license.ServiceCode;
            operationDic["CustomerId"] = _license.CustomerID;
            operationDic["RegisterCode"] = _license.RegisterCode;

            if (string.IsNullOrWhiteSpace(oriSettingCenter.SettingCenterAddress)
             && !string.IsNullOrWhiteSpace(newSettingCenter.SettingCenterAddress))
            {
                operationDic["NewSettingCenterAddress"] = newSettingCenter.SettingCenterAddress;
                operationDic["OriSettingCenterAddress"] = newSettingCenter.IsSettingCenter ? "True" : "False";
                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                        , "SettingCenter"
                                                        , "EsClientSettingCenterChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
                operationDic.Remove("NewSettingCenterAddress");
                operationDic.Remove("OriSettingCenterAddress");
            }
            else if (!string.Equals(oriSettingCenter.SettingCenterAddress, newSettingCenter.SettingCenterAddress))
            {
                operationDic["OriSettingCenterAddress"] = oriSettingCenter.SettingCenterAddress;
                operationDic["OriIsSettingCenter"] = oriSettingCenter.IsSettingCenter ? "True" : "False";
                operationDic["NewSettingCenterAddress"] = newSettingCenter.SettingCenterAddress;
                operationDic["NewIsSettingCenter"] = newSettingCenter.IsSettingCenter ? "True" : "False";
                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(operationDic)
                                                        , "Change SettingCenter"
                                                        , "EsClientSettingCenterChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
                operationDic.Remove("OriSettingCenterAddress");
                operationDic.Remove("OriIsSettingCenter");
                operationDic.Remove("NewSettingCenterAddress");
                operationDic.Remove("NewIsSettingCenter");
            }
        }

        #endregion

        #region DB setting

        /// <summary>
        /// 设置 DB PageTab 的显示或隐藏
        /// </summary>
        private void SetDBPageVisible()
        {            
            // Decides from IsDBServer(null). When that is false the DB tab is removed; otherwise
            // it is added only if missing, so it never appears twice. isShowDBSetting follows the
            // result.
            TabControl.TabPageCollection pageCollection = tabControl1.TabPages;

            if (!IsDBServer(null))
            {
                //remove
                pageCollection.Remove(tabPage_db);
                this.isShowDBSetting = false;
                //同時改變 btnNext 的顯示文字
                if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
                {
                    if (this.isFromInstallStep)
                    {
                        this.btnNext.Text = "下一步";
                    }
                    else
                    {
                        this.btnNext.Text = "儲存";
                    }
                }
            }
            else
            {
                // When the DB tab is present another page follows the product tab, so the caption
                // is always "next step".
                if (!pageCollection.Contains(tabPage_db))
                {
                    //add
                    pageCollection.Add(tabPage_db);
                    this.isShowDBSetting = true;
                    //同時改變 btnNext 的顯示文字
                    if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
                    {
                        this.btnNext.Text = "下一步";
                    }
                }
            }
        }


        /// <summary>
        /// 设置 DB PageTab 的显示或隐藏
        /// </summary>
        private void DBPageVisible(bool isShowPage)
        {           
            // The caller supplies the decision. Unlike SetDBPageVisible, showing the tab here also
            // picks the caption from isFromInstallStep.
            TabControl.TabPageCollection pageCollection = tabControl1.TabPages;
            if (isShowPage)
            {
                if (!pageCollection.Contains(tabPage_db))
                {
                    //add
                    pageCollection.Add(tabPage_db);
                    this.isShowDBSetting = true;
                    //同時改變 btnNext 的顯示文字
                    if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
                    {
                        if (this.isFromInstallStep)
                        {
                            this.btnNext.Text = "下一步";
                        }
                        else
                        {
                            this.btnNext.Text = "儲存";
                        }
                    }
                }
            }
            else
            {
                //remove
                pageCollection.Remove(tabPage_db);
                this.isShowDBSetting = false;
                //同時改變 btnNext 的顯示文字
                if (tabControl1.SelectedTab == tabControl1.TabPages["tabPage_Product"])
                {
                    if (this.isFromInstallStep)
                    {
                        this.btnNext.Text = "下一步";
                    }
                    else
                    {
                        this.btnNext.Text = "儲存";
                    }
                }
            }
        }

        /// <summary>
        /// 检查产品 是否是选中的 DBServer 服務器角色 是选中的DBServer时對數據庫列表進行添加刪除操作 更新界面顯示
        /// </summary>
        /// <param name="productCodeIsCheck">产品是否选中</param>
        private void CheckDBServerIsCheck(string productCode, bool productCodeIsCheck, 
                                            CheckedListBox ServerRoles)
        {
            //检查服務器角色
            foreach (EsClientCurrentServerRoleUI item in ServerRoles.Items)
            {
                // Only the first role whose name starts with "DBServer" is checked, because of the
                // break. The tab is shown only when both that role and the product are checked. If
                // no such role exists, the tab is left as it is.
                if (item.ServerRole.StartsWith("DBServer"))
                {
                    //是 DBServer 服務器角色

                    if (item.IsChecked && productCodeIsCheck)
                    {
                        //DBServer 是選中 同時 Product 是選中的
                        this.DBPageVisible(true);
                    }
                    else
                    {
                        //否則
                        this.DBPageVisible(false);
                    }

                    break;
                }
            }
        }


        /// <summary>
        /// 检查产品是否是选中的 DBServer 服務器角色 是选中的DBServer时對數據庫列表進行添加刪除操作 更新界面顯示
        /// </summary>
        private void CheckDBServerIsCheck()
        {
            //用来判断是否显示 DB 页面
            bool isNeedShowDB = false;

            //检查产品是否选中
            foreach (var item in this.chkListProducts.CheckedItems)//被选中的产品
            {
                //产品的 DBServer 服務器角色 是 Checked 的
                List<EsClientCurrentServerRoleUI> esClientServerRoles = (from a in (item as EsClientCurrentProductUI).ServerRoles
                                                                         where (a.IsChecked && a.ServerRole.Equals("DBServer"))
                                                                         select a).ToList();
                // Unlike the overload taking a role list, this one scans every checked product for
                // a checked role named exactly "DBServer" and stops at the first hit. The tab is
                // shown if any product has one and hidden otherwise.
                if (esClientServerRoles != null && esClientServerRoles.Count > 0)
                {
                    //標紀 是需要顯示 DB 頁面
                    isNeedShowDB = true;
                    break;
                }
            }

            if (isNeedShowDB)
            {
                //顯示 DB 頁面
                this.DBPageVisible(true);
            }
            else
            {
                //否則
                this.DBPageVisible(false);
            }
        }

        /// <summary>
        /// load the db information to listbox.
        /// </summary>
        private void LoadDB(bool selectLast = false)
        {
            // With no DB config file both lists are cleared and nothing is bound.
            if (!DBConfigUtils.DBConfigExist())
            {
                this.lbxDB.DataSource = null;
                this.clbExcludeDB.Items.Clear();
                return;
            }

                DBConfig dbConfig = DBConfigUtils.ReadDBConfig();

                Collection<DBConnectSetting> dBConnectSetting = dbConfig.DBConnectSettings;

                this.lbxDB.BindingContext = this.BindingContext;
                // Binding the connection list can raise lbxDB_SelectedIndexChanged, which rebuilds
                // clbExcludeDB for the current item.
                this.lbxDB.DataSource = dBConnectSetting;
                this.lbxDB.DisplayMember = "DisplayText";

                int dbNum = dBConnectSetting.Count;
                if (selectLast && dbNum > 0)
                {
                    this.lbxDB.SelectedIndex = 0;
                }
                else
                {
                    // With nothing selected the exclusion list is emptied and the prompt returns
                    // to its generic text, so the user has to pick a connection first.
                    this.lbxDB.SelectedItem = null;
                    this.clbExcludeDB.Items.Clear();
                    label17.Text = "請選擇不需要檢測的公司資料庫";
                }
        }
        /// <summary>
        /// 将当前产品界面上内容传递给 EsClient
        /// </summary>
        /// <returns></returns>
        private bool UpdateCurrentProductsToEsclient()
        {
            // The payload holds only checked products, each with only its checked roles. Unchecked
            // products are left out entirely.
            Collection<CurrentProduct> currentProducts = new Collection<CurrentProduct>();
            foreach (var item in this.chkListProducts.CheckedItems)
            {
                EsClientCurrentProductUI current = item as EsClientCurrentProductUI;
                CurrentProduct currentProd = new CurrentProduct();
                currentProd.ProductCode = current.ProductCode;
                currentProd.ProductName = current.ProductCatogrey;
                currentProd.CustomerCode = current.ServiceCode;
                currentProd.ErpInstallPath = current.InstallPath;

                foreach (EsClientCurrentServerRoleUI server in current.ServerRoles)
                {
                    if (server.IsChecked)
                    {
                        currentProd.ServerRoles.Add(server.ServerRole);
                    }
                }

                currentProducts.Add(currentProd);
            }

            try
            {
                //更新服务器角色
                if (string.IsNullOrWhiteSpace(this._esLicenseUI.CustomerID))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(this._esLicenseUI.RegisterCode))
                {
                    return false;
                }
                
                string esId = EsClientRegisterCodeUtils.ReadNowRegisterCode();

                // The URL template takes four values: customer id, register code, the current
                // registration code and the device EsId.
                string url = string.Format(EsClientManagementRequestConst.EsClientSaveProductCodeServicerRoleUrl, this._esLicenseUI.CustomerID, this._esLicenseUI.RegisterCode, esId, EsClientDeviceUtils.ReadEsId());
                string postData = SerializationUtils.JsonSerialization(currentProducts);
                // HttpPost returns null when the request or deserialization fails. result.Equals
                // then throws, the catch below logs it, and the method returns false. Success
                // means the server body deserializes to the string "0".
                string result = HttpPost<string>(url, postData);

                if (result.Equals("0"))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, Properties.Resources.userProtocol + Properties.Resources.Save + Properties.Resources.lanFail, ex);
                return false;
            }
        }

        #endregion

        #region Http
        /// <summary>
        /// All three HTTP helpers work the same way: the proxy comes from _esClientConfig, the
        /// status code is ignored and the body is JSON-deserialized to T. Any exception, including
        /// a null _esClientConfig, is logged and default(T) is returned (null for reference types),
        /// so callers must treat null as failure.
        /// </summary>
        private T HttpFromGet<T>(string url)
        {
            try
            {
                HttpStatusCode status;
                string responseStr;
                HttpUtils.HttpGet(url, _esClientConfig.ProxyAddress, out status, out responseStr);
                return SerializationUtils.JsonDeserialize<T>(responseStr);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "激活" + Properties.Resources.lanFail, ex);
                return default(T);
            }
        }

        /// <summary>
        /// Same as HttpFromGet but sends postData through HttpUtils.HttpFormPost.
        /// </summary>
        private T HttpFromPost<T>(string url, string postData)
        {
            try
            {
                HttpStatusCode status;
                string responseStr;
                HttpUtils.HttpFormPost(url, postData, _esClientConfig.ProxyAddress, out status, out responseStr);
                return SerializationUtils.JsonDeserialize<T>(responseStr);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "激活" + Properties.Resources.lanFail, ex);
                return default(T);
            }
        }

        /// <summary>
        /// Sends postData through HttpUtils.HttpPost. UpdateCurrentProductsToEsclient uses it.
        /// </summary>
        private T HttpPost<T>(string url, string postData)
        {
            try
            {
                HttpStatusCode status;
                string responseStr;
                HttpUtils.HttpPost(url, postData, _esClientConfig.ProxyAddress, out status, out responseStr);
                return SerializationUtils.JsonDeserialize<T>(responseStr);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, Properties.Resources.lanFail, ex);
                return default(T);
            }
        }

        #endregion

        #region Event Handler
        /// <summary>
        /// 当选择ListBox中的项改变是加载资料库中 排除拣测数据中的项目
        /// </summary>
        private void lbxDB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing first ensures entries from a previously selected connection never remain,
            // even when the method returns early below.
            clbExcludeDB.Items.Clear();
            DBConnectSetting detail = this.lbxDB.SelectedItem as DBConnectSetting;

            if (detail == null)
            {
                label17.Text = "請選擇不需要檢測的公司資料庫";
                return;
            }
            // The prompt names the product of the selected connection.
            if (lbxDB.SelectedIndex != -1)
            {
                string displayText = detail.ProductName;
                label17.Text = "請選擇" + displayText + "不需要檢測的公司資料庫";
            }
            else
            {
                label17.Text = "請選擇不需要檢測的公司資料庫";
            }


            // The stored exclusions go into a set for quick lookup; duplicate names collapse into
            // one.
            HashSet<string> excludeDbs = new HashSet<string>();
            foreach (var item in detail.ExcludeDB)
            {
                excludeDbs.Add(item);
            }

            IProductDBManager productDBManager;
            //取得产品对应的数据库管理器，取不到时不加载
            if (!ProductDBManagerBase.TryGetDBManager(detail.ProductCode, out productDBManager))
            {
                return;
            }

            // Example: ExcludeDB [X] and detected [X, Y] give X checked and Y unchecked. A stored
            // exclusion that is no longer detected is not listed.
            List<string> dbNames = productDBManager.GetDetectDBs(detail);
            //加载排除的数据库
            foreach (var item in dbNames)
            {
                clbExcludeDB.Items.Add(item, excludeDbs.Contains(item));
            }
        }

        /// <summary>
        /// 删除资料库连接
        /// </summary>
        private void pbxRemoveConnection_Click(object sender, EventArgs e)
        {
            DBConnectSetting detail = this.lbxDB.SelectedItem as DBConnectSetting;
            if (detail == null)
            {
                MessageBox.Show(this, Properties.Resources.PleaseSelectRemoveProductDB, Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cancel leaves everything unchanged.
            if (MessageBox.Show(this, Properties.Resources.RemoveProductDBTip1 + detail.DisplayText + Properties.Resources.RemoveProductDBTip2, Properties.Resources.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
                {
                string msgKey = string.Empty;
                // The connection is identified by server name plus product code. On failure,
                // msgKey is a resource key that GetMsgByKey turns into the shown text.
                if (!DBConfigUtils.TryRemoveDBConnectSetting(detail.ServerName, detail.ProductCode, this.UserId, out msgKey))
                {
                    MessageBox.Show(this, this.GetMsgByKey(msgKey), Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                MessageBox.Show(this, Properties.Resources.RemoveSuccess, Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The service reloads the changed file first, then the list is rebound.
                this.ReloadDBConfigConnection();
                this.LoadDB(true);
            }
        }

        private void pbxRemoveConnection_MouseHover(object sender, EventArgs e)
        {
            // Attaches the remove-connection hint text to the icon.
            ToolTip toolTip1 = new ToolTip();
            //启用与控件一起使用的 ToolTip
            toolTip1.SetToolTip(this.pbxRemoveConnection, Properties.Resources.RemoveDBConnection);
        }
        /// <summary>
        /// 增加资料库连接
        /// </summary>
        private void pbxAddConnection_Click(object sender, EventArgs e)
        {
            // Collects checked products that have at least one checked role starting with
            // "DBServer", keeping only those roles. Example: AP and DBServer checked gives
            // [DBServer]; a product with no such role is skipped. The result goes to the add
            // dialog.
            Collection<CurrentProduct> currentProducts = new Collection<CurrentProduct>();
            foreach (var item in this.chkListProducts.CheckedItems)
            {
                EsClientCurrentProductUI current = item as EsClientCurrentProductUI;
                CurrentProduct currentProd = new CurrentProduct();
                currentProd.ProductCode = current.ProductCode;
                currentProd.ProductName = current.ProductCatogrey;
                currentProd.CustomerCode = current.ServiceCode;
                

                foreach (EsClientCurrentServerRoleUI server in current.ServerRoles)
                {
                    if (server.ServerRole.StartsWith("DBServer") && server.IsChecked)
                    {
                        currentProd.ServerRoles.Add(server.ServerRole);
                    }
                }

                if (currentProd.ServerRoles.Count > 0)
                {
                    currentProducts.Add(currentProd);
                }
            }

            FrmAddDBConnection frm = new FrmAddDBConnection(this._enableProducts, currentProducts.ToList(), this.UserId);
            // Only an OK result changes the config, so only then are the service and list
            // reloaded.
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                this.ReloadDBConfigConnection();
                this.LoadDB(true);
            }
        }

        private void pbxAddConnection_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip1 = new ToolTip();
            //启用与控件一起使用的 ToolTip
            toolTip1.SetToolTip(this.pbxAddConnection, Properties.Resources.AddDBConnection);
        }

        private void ReloadDBConfigConnection()
        {
            // Asks the local DB config service to reload its file; the reply is ignored. Every
            // change to the DB config is followed by this call.
            NetworkUtils.DoFunctionDBConfigService(NetworkUtils.LocalHost, null, "Reload", null);
        }
        #endregion

        #region 保存事件
        /// <summary>
        /// 获取界面Msgkey语言比较 对应的消息描述
        /// </summary>
        /// <param name="key">资源文件key</param>
        /// <returns></returns>
        private string GetMsgByKey(string key)
        {
            try
            {
                // For a missing key ResourceManager.GetString returns null rather than the key.
                // Only an exception falls back to returning the key itself.
                return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "get resource string error." + key, ex);
                return key;
            }
        }

        /// <summary>
        /// 保存数据库配置
        /// </summary>
        private void btnSaveDB_Click(object sender, EventArgs e)
        {
            // Outside installation, product settings must pass validation first; on failure
            // nothing is read or saved.
            if (!this.isFromInstallStep)//非安装环节配置平台 先检查产品设置是否合法
            {
                //检查是否已经选择服務器 合法性等
                if (!CheckProductSetting())
                {
                    return;
                }
            }

            //获取DB 配置
            DBConfig dBConfig = DBConfigUtils.ReadDBConfig();
            // The config is read fresh from disk. The matching entry is found by ServerName and
            // ProductCode, the same pair used to remove a connection.
            DBConnectSetting selectedDetail = this.lbxDB.SelectedItem as DBConnectSetting;

            if (selectedDetail == null)
            {
                MessageBox.Show(this, Properties.Resources.SaveNotSelectedDBConnection,Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string serverName = selectedDetail.ServerName;
            string productCode = selectedDetail.ProductCode;

            foreach (var item in dBConfig.DBConnectSettings)
            {
                if ((item.ServerName == serverName) && (item.ProductCode == productCode))
                {
                    //检查选中的列表
                    CheckedListBox.CheckedItemCollection excludeDB = this.clbExcludeDB.CheckedItems;
                    // Checked exclusion names are turned into strings for storage.
                    List<string> excludeDbCol = new List<string>(excludeDB.Count);
                    foreach (var m in excludeDB)
                    {
                        excludeDbCol.Add(m.ToString());
                    }
                    // Recording must happen before the assignment. It compares old and new lists
                    // and temporarily puts a delta into item.ExcludeDB, which the next line
                    // overwrites with the full list. If no entry matches, the config is saved
                    // unchanged.
                    RecordDBSetting_ExcludeDB(item, item.ExcludeDB, excludeDbCol);
                    item.ExcludeDB = excludeDbCol;
                    break;
                }
            }

            //储存数据库配置 重新加载
            DBConfigUtils.SaveDBConfig(dBConfig);
            // After saving, the service reloads the file so the new exclusions take effect.
            this.ReloadDBConfigConnection();
            MessageBox.Show(this, Properties.Resources.SaveSuccess, Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void RecordDBSetting_ExcludeDB(DBConnectSetting dBConnectSetting, List<string> oriExcludeDB, List<string> newExcludeDB)
        {
            // Two empty lists mean nothing changed, so nothing is logged.
            if (oriExcludeDB.Count == 0 && newExcludeDB.Count == 0)
            {
                return;
            }

            // Example: original [A, B] and new [B, C] give an "Add" entry with [C] and a "Remove"
            // entry with [A].
            List<string> currentItems = new List<string>();
            foreach (string item in newExcludeDB)
            {
                if (!oriExcludeDB.Contains(item))
                {
                    currentItems.Add(item);
                }
            }
            if (currentItems.Count > 0)
            {
                // The setting's ExcludeDB is replaced by the delta so the serialized entry shows
                // only the added names. The caller has to assign the final list afterwards.
                dBConnectSetting.ExcludeDB = currentItems;

                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(dBConnectSetting)
                                                        , "DBConnectSetting ExcludeDB Add"
                                                        , "EsClientDBConnectSettingChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
            }

            // Clear empties the same list object now held by the setting's ExcludeDB. If nothing
            // was removed, the setting keeps an empty list until the caller overwrites it.
            currentItems.Clear();
            foreach (string item in oriExcludeDB)
            {
                if (!newExcludeDB.Contains(item))
                {
                    currentItems.Add(item);
                }
            }
            if (currentItems.Count > 0)
            {
                dBConnectSetting.ExcludeDB = currentItems;

                RecordLogWriteHelper.AddOperationLog(JsonUtils.SerializeObject(dBConnectSetting)
                                                        , "DBConnectSetting ExcludeDB Remove"
                                                        , "EsClientDBConnectSettingChanged"
                                                        , LogFileName
                                                        , UserId
                                                        , true);
            }
        }

        #endregion

        #region 未授权提示界面-获取授权码
        private void btnGetAuthorizationCode_Click(object sender, EventArgs e)
        {
            // The verify dialog is prefilled with the stored service code and gets the config so
            // requests can use its proxy.
            frmCustomerServiceCodeVerify ccVerify = new frmCustomerServiceCodeVerify();
            EsLicense esLicense = LicenseUtils.ReadEsLicense();
            ccVerify.txtServiceCode.Text = esLicense.ServiceCode;
            ccVerify._esClientConfig = this._esClientConfig;

            DialogResult reeult = ccVerify.ShowDialog();

            if (reeult != DialogResult.OK)
            {
                return;
            }

            // After OK the method reads the form's license member, not the esLicense read above. A
            // null license or blank ServiceCode shows the failure message.
            if (license == null || string.IsNullOrEmpty(license.ServiceCode))
            {
                MessageBox.Show("重新獲取授權碼失敗", Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string postData = string.Format(EsClientGetCustomerIdData, license.ServiceCode);

            try
            {
                HttpStatusCode status;
                string responseStr;
                // When the config is null, an empty proxy is passed.
                HttpUtils.HttpFormPost(EsClientManagementRequestConst.EsClientGetCustomerIdUrl, postData, _esClientConfig == null ? "" : _esClientConfig.ProxyAddress, out status, out responseStr);
                var validateInfo = SerializationUtils.JsonDeserialize<UserValidateInfoWithPwd>(responseStr);

                // Success requires a non-empty CustomerID in the response.
                if (validateInfo != null && !string.IsNullOrEmpty(validateInfo.CustomerID))
                {
                    // EsAccount is the MD5 hash of the returned ServiceCode, AccountKey and the
                    // returned Password, joined in that order.
                    license.EsAccount = MD5Extension.GetHashString(validateInfo.ServiceCode + AccountKey + validateInfo.Password);
                    EsLicense = license;
                    // The stored license is read again and only EsAccount is changed before
                    // saving, so its other stored fields stay as they were.
                    EsLicense oldLicense=LicenseUtils.ReadEsLicense();
                    oldLicense.EsAccount = license.EsAccount;
                    LicenseUtils.SaveEsLicense(oldLicense);
                    MessageBox.Show("重新獲取授權碼成功", Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("重新獲取授權碼失敗", Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a malformed response, is logged and shows the same
                // failure message.
                FileLog.LogException(LogFileName, Properties.Resources.getAuthorizationCodeError, ex);
                MessageBox.Show("重新獲取授權碼失敗", Properties.Resources.Remind, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion
    }
}
