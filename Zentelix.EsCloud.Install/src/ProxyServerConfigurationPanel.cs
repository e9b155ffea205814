using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 代理服务器配置面板: the connection test sets InstallModel.IsConnectSuccess, which the Next
    /// step of ProxyServerConfiguration requires.
    /// </summary>
    public class ProxyServerConfigurationPanel : UserControl, IInstallPanel
    {
        /// <summary>
        /// Port the proxy listens on (the same one MainForm's connection test checks).
        /// </summary>
        private const int ProxyPort = 13128;
        private readonly Label _labResult;

        public ProxyServerConfigurationPanel(InstallController installController)
        {
            this.InstallController = installController;
            var btnTestConnect = new Button { Name = "btnTestConnect", Text = "測試連接", AutoSize = true, Location = new Point(30, 20) };
            _labResult = new Label { Name = "labResult", AutoSize = true, Location = new Point(30, 60) };
            btnTestConnect.Click += (s, e) => TestConnect();
            this.Controls.Add(btnTestConnect);
            this.Controls.Add(_labResult);
        }

        /// <summary>
        /// Success means something on this machine listens on the proxy port.
        /// </summary>
        public void TestConnect()
        {
            this.InstallController.InstallModel.IsConnectSuccess = MainForm.PortInUse(ProxyPort);
            _labResult.Text = this.InstallController.InstallModel.IsConnectSuccess ? "測試連接成功" : "測試連接失敗";
        }

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = this.InstallController.InstallModel.CurrentStep == InstallStep.ProxyServerConfiguration;
        }
    }
}
