/*
 * Loads SMTP and Slack notification settings from a DbActionControl store into the window's
 * fields, lets the user edit them, and writes them back. The constructor fills the fields through
 * LoadDbSetting. BtnSave_Click collects every field into one key/value dictionary and saves it.
 * The SMTP password is kept as aesEncryptBase64 output and decrypted with aesDecryptBase64 when
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IPtextbox;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace Zentelix.EsPlugin.SmartTool {
    /// <summary>
    /// 關於視窗
    /// </summary>
    public partial class InfoWindow : Window {

        /// <summary>
        /// Webhook 記錄值
        /// </summary>
        private string cacheWebHook { get; set; }

        public InfoWindow() {
            InitializeComponent();

            // Runs after InitializeComponent, because it writes into the named controls that
            // InitializeComponent creates.
            LoadDbSetting();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// 讀取設定
        /// </summary>
        private void LoadDbSetting() {
            try {
                var db = new DbActionControl();
                var settingDict = db.LoadSetting();
                // An empty dictionary leaves the fields at their XAML defaults. Otherwise every
                // key read below must be present, or the indexer throws and the exception is
                // rethrown to the caller.
                if (settingDict.Any()) {
                    this.SmtpHost.Text = settingDict["SmtpHost"];
                    this.SmtpPort.Text = settingDict["SmtpPort"];
                    this.SmtpAccount.Text = settingDict["SmtpAccount"];
                    // An empty stored password skips decryption and leaves the password box blank.
                    if (!string.IsNullOrEmpty(settingDict["SmtpPw"]))
                        this.SmtpPw.Password = SmartLibrary.ControlLibrary.CommonActionControl.StringEncrypt.aesDecryptBase64(settingDict["SmtpPw"]);
                    this.SmtpMailTo.Text = settingDict["SmtpMailTo"];
                    this.SmtpMailFrom.Text = settingDict["SmtpMailFrom"];
                    // Any stored number other than 1 unchecks the box; text that is not a number
                    // makes int.Parse throw.
                    this.SmtpSsl.IsChecked = int.Parse(settingDict["SmtpSsl"]) == 1 ? true : false;

                    this.SlackWebhook.Text = settingDict["SlackWebhook"];
                    this.SlackProxyHost.Text = settingDict["SlackProxyHost"];
                    if (!string.IsNullOrEmpty(settingDict["SlackProxyPort"]))
                        this.SlackProxyPort.Text = settingDict["SlackProxyPort"];
                }
            } catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// 設定儲存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e) {
            var db = new DbActionControl();
            var d = new Dictionary<string, string>();
            d.Add("SmtpHost", this.SmtpHost.Text);
            d.Add("SmtpPort", this.SmtpPort.Text);
            d.Add("SmtpAccount", this.SmtpAccount.Text);
            // An empty password is saved as an empty string, which is the same case the load check
            // skips.
            var aesEncodePw = string.Empty;
            if (!string.IsNullOrEmpty(this.SmtpPw.Password))
                aesEncodePw = SmartLibrary.ControlLibrary.CommonActionControl.StringEncrypt.aesEncryptBase64(this.SmtpPw.Password);
            d.Add("SmtpPw", aesEncodePw);
            d.Add("SmtpMailTo", this.SmtpMailTo.Text);
            // No field feeds this key, so it is always saved empty.
            d.Add("SmtpMailBcc", "");
            d.Add("SmtpMailFrom", this.SmtpMailFrom.Text);
            // Convert.ToInt32 on the boxed bool? gives 1 for true, and 0 for false or null.
            d.Add("SmtpSsl", Convert.ToInt32(this.SmtpSsl.IsChecked).ToString());
            d.Add("SlackWebhook", this.SlackWebhook.Text);
            d.Add("SlackProxyHost", this.SlackProxyHost.Text);
            d.Add("SlackProxyPort", this.SlackProxyPort.Text);

            // Both calls receive the full dictionary; only the group name differs.
            db.SaveSetting(d, "Smtp");
            db.SaveSetting(d, "Slack");
            MessageBox.Show("儲存成功！！" + Environment.NewLine + "請重啟<服務雲組件>服務(或等候10分鐘後自動同步更新)！");
        }
    }
}
