using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 警告面板, shown on the Warning step (no install item the wizard knows was chosen).
    /// </summary>
    public class WarningPanel : UserControl, IInstallPanel
    {
        public WarningPanel(InstallController installController)
        {
            this.InstallController = installController;
            this.Controls.Add(new Label { Name = "labWarning", Text = Properties.Resources.Warning, AutoSize = true, Location = new Point(30, 20) });
        }

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = this.InstallController.InstallModel.CurrentStep == InstallStep.Warning;
        }
    }
}
