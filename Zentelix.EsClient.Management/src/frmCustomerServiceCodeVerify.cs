using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// Asks for the service code and lets the dialog end with OK only when the cloud knows the
    /// customer of that code.
    /// </summary>
    public class frmCustomerServiceCodeVerify : Form
    {
        public TextBox txtServiceCode;

        public EsClientConfig _esClientConfig;

        public frmCustomerServiceCodeVerify()
        {
            Label label = new Label { Text = "客服代號", AutoSize = true, Location = new Point(12, 16) };
            txtServiceCode = new TextBox { Location = new Point(90, 12), Size = new Size(150, 23), MaxLength = 8 };
            Button btnOK = new Button { Text = "確定", Location = new Point(84, 48), Size = new Size(75, 26) };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(165, 48), Size = new Size(75, 26) };
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[] { label, txtServiceCode, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(254, 86);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "驗證客服代號";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                HttpStatusCode status;
                string responseStr;
                HttpUtils.HttpFormPost(EsClientManagementRequestConst.EsClientGetCustomerIdUrl,
                    string.Format(EsClientManagementRequestConst.EsClientGetCustomerIdData, txtServiceCode.Text.Trim()),
                    _esClientConfig == null ? "" : _esClientConfig.ProxyAddress, out status, out responseStr);
                UserValidateInfoWithPwd validateInfo = SerializationUtils.JsonDeserialize<UserValidateInfoWithPwd>(responseStr);
                if (validateInfo != null && !string.IsNullOrEmpty(validateInfo.CustomerID))
                {
                    DialogResult = DialogResult.OK;
                    return;
                }
            }
            catch (Exception ex)
            {
                FileLog.LogException("EsClientManagement", "verify service code", ex);
            }
            MessageBox.Show(this, "客服代號驗證失敗", Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
