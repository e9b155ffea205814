using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// Adds a database connection for one of the products holding a DBServer role; the connection
    /// is tested and then saved to db.cfg.
    /// </summary>
    public class FrmAddDBConnection : Form
    {
        private readonly string _userId;
        private ComboBox cboProduct;
        private TextBox txtServerName;
        private CheckBox chkIntegratedSecurity;
        private TextBox txtAccount;
        private TextBox txtPassword;

        public FrmAddDBConnection(List<EnabelProduct> enableProducts, List<CurrentProduct> currentProducts, string userId)
        {
            _userId = userId;
            cboProduct = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "ProductName", Location = new Point(100, 12), Size = new Size(220, 23) };
            cboProduct.Items.AddRange(currentProducts.ToArray());
            if (cboProduct.Items.Count > 0)
            {
                cboProduct.SelectedIndex = 0;
            }
            txtServerName = new TextBox { Location = new Point(100, 44), Size = new Size(220, 23) };
            chkIntegratedSecurity = new CheckBox { Text = "Windows驗證", AutoSize = true, Location = new Point(100, 74) };
            txtAccount = new TextBox { Location = new Point(100, 102), Size = new Size(220, 23) };
            txtPassword = new TextBox { Location = new Point(100, 134), Size = new Size(220, 23), PasswordChar = '*' };
            chkIntegratedSecurity.CheckedChanged += (s, e) => txtAccount.Enabled = txtPassword.Enabled = !chkIntegratedSecurity.Checked;
            Button btnOK = new Button { Text = "確定", Location = new Point(164, 170), Size = new Size(75, 26) };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(245, 170), Size = new Size(75, 26) };
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "產品", AutoSize = true, Location = new Point(12, 16) }, cboProduct,
                new Label { Text = "伺服器", AutoSize = true, Location = new Point(12, 48) }, txtServerName, chkIntegratedSecurity,
                new Label { Text = "帳號", AutoSize = true, Location = new Point(12, 106) }, txtAccount,
                new Label { Text = "密碼", AutoSize = true, Location = new Point(12, 138) }, txtPassword,
                btnOK, btnCancel
            });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(334, 208);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Properties.Resources.AddDBConnection;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CurrentProduct product = cboProduct.SelectedItem as CurrentProduct;
            string serverName = txtServerName.Text.Trim();
            if (product == null || serverName.Length == 0)
            {
                MessageBox.Show(this, "請選擇產品並輸入伺服器", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            bool integrated = chkIntegratedSecurity.Checked;
            string account = integrated ? null : txtAccount.Text.Trim();
            string password = integrated ? null : txtPassword.Text;
            string errorMsg;
            if (!ProductDBManagerBase.CheckDBConnection(serverName, integrated, out errorMsg, account, password))
            {
                MessageBox.Show(this, Properties.Resources.join + Properties.Resources.lanFail + ": " + errorMsg, Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IProductDBManager manager;
            ProductDBManagerBase.TryGetDBManager(product.ProductCode, out manager);
            DBConnectSetting setting = new DBConnectSetting(serverName, integrated, product.ProductCode, product.ProductName, account, password,
                manager == null ? null : manager.CommonDBName, manager == null ? null : manager.CommonDBTableName);
            string msgKey;
            if (!DBConfigUtils.TryAddDBConnectSetting(setting, _userId, out msgKey))
            {
                MessageBox.Show(this, Properties.Resources.ResourceManager.GetString(msgKey) ?? msgKey, Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
