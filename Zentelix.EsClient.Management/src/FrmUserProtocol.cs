using System.Drawing;
using System.Windows.Forms;
using Zentelix.EsClient.Management.Properties;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// Shows the user experience improvement agreement.
    /// </summary>
    public class FrmUserProtocol : Form
    {
        public FrmUserProtocol()
        {
            ProtocolForm.Build(this, Resources.userProtocol);
        }
    }

    /// <summary>
    /// Shows the TMC agreement.
    /// </summary>
    public class FrmTMCProtocol : Form
    {
        public FrmTMCProtocol()
        {
            ProtocolForm.Build(this, Resources.TMCProtocol);
        }
    }

    static class ProtocolForm
    {
        /// <summary>
        /// A read-only text of the agreement and a close button.
        /// </summary>
        public static void Build(Form form, string text)
        {
            TextBox txtProtocol = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = text, Location = new Point(12, 12), Size = new Size(460, 300) };
            Button btnClose = new Button { Text = "關閉", DialogResult = DialogResult.OK, Location = new Point(397, 322), Size = new Size(75, 26) };
            form.Controls.Add(txtProtocol);
            form.Controls.Add(btnClose);
            form.AcceptButton = btnClose;
            form.ClientSize = new Size(484, 360);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
        }
    }
}
