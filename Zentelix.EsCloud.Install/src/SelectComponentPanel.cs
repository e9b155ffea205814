using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 选择安装项面板: one check box per install item; ticking one marks it for installing.
    /// </summary>
    public class SelectComponentPanel : UserControl, IInstallPanel
    {
        public SelectComponentPanel(InstallController installController)
        {
            this.InstallController = installController;
            var top = 20;
            foreach (var item in this.InstallController.InstallModel.InstallItems)
            {
                var name = item.Name;
                var check = new CheckBox
                {
                    Name = "chk" + name,
                    Text = item.DisplayName,
                    Checked = item.Installing,
                    AutoSize = true,
                    Location = new Point(30, top)
                };
                check.CheckedChanged += (s, e) => this.InstallController.SetInstall(name, check.Checked);
                this.Controls.Add(check);
                this.Controls.Add(new Label { Text = item.Description, AutoSize = true, Location = new Point(50, top + 24) });
                top += 60;
            }
        }

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = this.InstallController.InstallModel.CurrentStep == InstallStep.SelectComponent;
        }
    }
}
