using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Zentelix.EsCloud.Install;

namespace Install.Tests
{
    public class WizardTests
    {
        private sealed class Wizard : MainForm
        {
            public InstallModel Model => ((InstallController)typeof(MainForm).GetField("_installController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).InstallModel;

            /// <summary>What a window manager does when it activates the window (Mono raises
            /// Activated only through an EWMH window manager).</summary>
            public void RaiseActivated() => OnActivated(EventArgs.Empty);

            public T Find<T>(string name) where T : Control => (T)Controls.Find(name, true)[0];

            public void Click(string button)
            {
                Find<Button>(button).PerformClick();
                Application.DoEvents();
            }

            /// <summary>What the management tool sends back with SendMessage(WM_COPYDATA).</summary>
            public void CopyData(string data)
            {
                var cds = new CopyDataStruct { lpData = data, cbData = data.Length + 1 };
                IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                Marshal.StructureToPtr(cds, lParam, false);
                var message = Message.Create(Handle, 0x004A, IntPtr.Zero, lParam);
                WndProc(ref message);
            }
        }

        [Fact]
        public void Wizard_walks_its_steps_with_back_and_cancel()
        {
            TestEnv.FreshServices();
            TestEnv.Register(TestEnv.EsClientService, "/nonexistent/Zentelix.EsClient.Start.exe");
            var scpPath = TestEnv.NewDir("scp");
            using (var key = Registry.LocalMachine.CreateSubKey(Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\DSC\SCP" : @"SOFTWARE\DSC\SCP"))
            {
                key.SetValue("SCPPath", scpPath);
            }
            Dialogs.Clear();
            var wizard = new Wizard();
            wizard.Show();
            Application.DoEvents();
            wizard.RaiseActivated();

            // Introduction: first panel shown, and the existing service is reported.
            Assert.Equal("星航服務雲安裝程序", wizard.Text);
            Assert.Equal(InstallStep.Introduce, wizard.Model.CurrentStep);
            Assert.True(wizard.Find<MainPanel>("MainPanel").Visible);
            Assert.False(wizard.Find<Button>("btnPreStep").Visible);
            Assert.Contains("提示", Dialogs.Titles);

            // Install path detected from the SCP registry key.
            wizard.Click("btnNextStep");
            Assert.Equal(InstallStep.SelectInstallPath, wizard.Model.CurrentStep);
            Assert.Equal(scpPath, wizard.Find<TextBox>("txtTargetPath").Text);

            // Components: nothing chosen keeps the step; EsClient leads to product selection, whose
            // management tool is not in the wizard's folder here, so it falls back with a warning.
            wizard.Click("btnNextStep");
            Assert.Equal(InstallStep.SelectComponent, wizard.Model.CurrentStep);
            wizard.Click("btnNextStep");
            Assert.Equal(InstallStep.SelectComponent, wizard.Model.CurrentStep);
            Assert.Contains("提醒", Dialogs.Titles);
            wizard.Find<CheckBox>("chkEsClient").Checked = true;
            wizard.Click("btnNextStep");
            Assert.Equal(InstallStep.SelectComponent, wizard.Model.CurrentStep);
            Assert.Contains("錯誤", Dialogs.Titles);

            // The management tool's answer: config, licence, DB config and login joined by "_Config_".
            wizard.CopyData("{\"SettingCenterAddress\":\"center01:9000\"}_Config_{\"ServiceCode\":\"SC000001\"}");
            Assert.Equal("center01:9000", wizard.tmpEsClientConfig.SettingCenterAddress);
            Assert.Equal("SC000001", wizard.tmpEsLicense.ServiceCode);

            // Back, then Cancel answered with No keeps the wizard open.
            wizard.Click("btnPreStep");
            Assert.Equal(InstallStep.SelectInstallPath, wizard.Model.CurrentStep);
            wizard.Click("btnCancle");
            Assert.Contains("詢問", Dialogs.Titles);
            Assert.True(wizard.Visible);
            wizard.Hide();
            TestEnv.FreshServices();
        }
    }
}
