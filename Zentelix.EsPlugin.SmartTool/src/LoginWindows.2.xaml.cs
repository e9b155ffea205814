/*
 * Builds the login window in code. It shows a picture, a user-name box, a password box and exit
 * and login buttons. Logging in checks the input against the service code read from the license,
 * then opens the guide window and closes this one.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// LoginWindows.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindows : Window
    {
        public LoginWindows() => InitializeComponent();

        /// <summary>
        /// Assigns imgLogin, UserId, UserPw, btnExit and btnLogin, which the click handlers read.
        /// </summary>
        public void InitializeComponent()
        {
            StackPanel root = new StackPanel();
            root.Margin = new Thickness(10);

            imgLogin = new Image();
            root.Children.Add(imgLogin);

            UserId = new TextBox();
            UserId.Margin = new Thickness(0, 5, 0, 0);
            root.Children.Add(UserId);

            UserPw = new PasswordBox();
            UserPw.Margin = new Thickness(0, 5, 0, 0);
            root.Children.Add(UserPw);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 10, 0, 0);

            btnExit = new Button();
            btnExit.Content = "退出";
            btnExit.Margin = new Thickness(0, 0, 5, 0);
            btnExit.Click += new RoutedEventHandler(BtnExit_Click);
            buttons.Children.Add(btnExit);

            btnLogin = new Button();
            btnLogin.Content = "登錄";
            btnLogin.Click += new RoutedEventHandler(BtnLogin_Click);
            buttons.Children.Add(btnLogin);

            root.Children.Add(buttons);

            this.Content = root;
        }

        private BitmapSource BitmapFromBase64(string b64string)
        {
            byte[] buffer = Convert.FromBase64String(b64string);

            using (MemoryStream ms = new System.IO.MemoryStream(buffer))
            {
                // OnLoad decodes the whole image before the using block disposes the stream.
                return BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.UserId.Text) && !string.IsNullOrEmpty(this.UserPw.Password))
            {
                EsLicense license = LicenseUtils.ReadEsLicense();
                // For a license service code "A1", login needs user name "A1" and password "A1".
                if (license.ServiceCode == this.UserId.Text && this.UserId.Text == this.UserPw.Password)
                {
                    GuideWindow windows = new GuideWindow();
                    windows.Show();
                    this.Close();
                }
                else
                {
                    MessageBox.Show("用戶名或密碼不正確!!");
                }



            }
            else
            {
                MessageBox.Show("用戶名或密碼不得為空!!");
            }
        }
    }
}
