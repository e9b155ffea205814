using System.Drawing;
using System.Windows.Forms;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// Progress of a save; it closes itself at 100 or on -1 (failure).
    /// </summary>
    public class frmProgressBar : Form
    {
        private ProgressBar progressBar1;

        public frmProgressBar()
        {
            progressBar1 = new ProgressBar { Location = new Point(12, 12), Size = new Size(300, 23) };
            Controls.Add(progressBar1);
            ClientSize = new Size(324, 47);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "儲存中";
        }

        public void OnValueChanged(int value)
        {
            if (value < 0 || value >= 100)
            {
                Close();
                return;
            }
            progressBar1.Value = value;
            Refresh();
        }
    }
}
