using System;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 配置中心面板. No install step belongs to it (the management tool sets the setting centre),
    /// so it stays hidden.
    /// </summary>
    public class SelectSettingCenterPanel : UserControl, IInstallPanel
    {
        public SelectSettingCenterPanel(InstallController installController)
        {
            this.InstallController = installController;
        }

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = false;
        }
    }
}
