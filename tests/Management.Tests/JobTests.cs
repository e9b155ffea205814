using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Management;

namespace Management.Tests
{
    public class JobTests
    {
        const string Validate = "{\"CustomerID\":\"C1\",\"ServiceCode\":\"ABCD1234\",\"Password\":\"p\",\"CustomerName\":\"Cust\"}";

        [Fact]
        public void InstallLogin_CustomerStaffAndWrongPassword()
        {
            Env.Reset("POST /api/user/login", "{\"code\":\"0\",\"UserId\":\"u1\",\"ServiceCode\":\"ABCD1234\"}",
                      "POST /api/staff/login", "{\"Error\":false,\"Result\":{\"UserId\":\"s1\"}}");
            using (var form = Ui.Open(install: true))
            {
                Ui.Get<TextBox>(form, "txtUserAccount").Text = "cust@example.com";
                Ui.Get<TextBox>(form, "txtUserPWD").Text = "pw";
                Assert.Empty(Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                Assert.Contains(Env.Requests(), r => r.StartsWith("POST /api/user/login") && r.EndsWith("account=cust@example.com&password=cHc="));
                Assert.Equal("tabPage_SettingCenter", Ui.Get<TabControl>(form, "tabControl1").SelectedTab.Name);
                Assert.Equal("u1", Ui.Get<string>(form, "UserId"));
            }
            using (var form = Ui.Open(install: true))
            {
                Ui.Get<TextBox>(form, "txtUserAccount").Text = "zentelix\\staff1";
                Ui.Get<TextBox>(form, "txtUserPWD").Text = "pw";
                Ui.Run(() => Ui.Click(form, "btnNext_Click"));
                Assert.Contains(Env.Requests(), r => r.StartsWith("POST /api/staff/login") && r.EndsWith("itCode=staff1&password=pw"));
                Assert.Equal("s1", Ui.Get<string>(form, "UserId"));
            }
            Env.Answer("POST /api/user/login", "{\"code\":\"1\",\"errMsg\":\"wrong password\"}");
            using (var form = Ui.Open(install: true))
            {
                Ui.Get<TextBox>(form, "txtUserAccount").Text = "cust@example.com";
                Ui.Get<TextBox>(form, "txtUserPWD").Text = "bad";
                Assert.Equal(new[] { "登入失敗" }, Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                Assert.Equal("tabPage_Login", Ui.Get<TabControl>(form, "tabControl1").SelectedTab.Name);
            }
            // The wizard stepping back passes the account as an argument and the password in the
            // environment, out of the command line.
            Environment.SetEnvironmentVariable("userPWD", "pw");
            using (var form = new frmManagementNew(new[] { "install", "userAccount:cust@example.com" }))
                Assert.Equal("pw", Ui.Get<TextBox>(form, "txtUserPWD").Text);
            Environment.SetEnvironmentVariable("userPWD", null);
        }

        [Fact]
        public void ServiceCode_ListsCentres_ChosenCentreActivatesAndSaves()
        {
            // A first setup: install mode, no saved licence, the login's service code lists the
            // centres, the first of them at this machine's address.
            string ip = frmManagementNew.GetAllLocalIP().First(a => !a.Contains(":"));
            Env.Reset("POST /api/user/login", "{\"code\":\"0\",\"UserId\":\"u1\",\"ServiceCode\":\"ABCD1234\"}",
                      "POST /api/customer/validate", Validate, "GET /api/EsClientConfig/EnableProducts", Env.EnableProducts,
                      "GET /api/customer/C1/registers", "[{\"SettingCenterAddress\":\"" + ip + ":7512\",\"DeviceName\":\"srv1\",\"PlacementPoint\":\"room\"},{\"SettingCenterAddress\":\":7512\",\"DeviceName\":\"x\"}]",
                      "POST /api/customer/C1/activate", "{\"code\":\"0\"}",
                      "POST /api/customer/C1/placementpoint", "0",
                      "POST /api/EsClientConfig/ProductCodeServerRole", "0",
                      "POST /api/EsClientConfig/_default", "0");
            using (var form = Ui.Open(install: true))
            {
                Ui.Get<TextBox>(form, "txtUserAccount").Text = "cust@example.com";
                Ui.Get<TextBox>(form, "txtUserPWD").Text = "pw";
                Assert.Empty(Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                var centres = Ui.Get<ListBox>(form, "radioListBox1");
                Assert.Equal(new object[] { "srv1-room" }, centres.Items.Cast<object>().ToArray());
                Assert.Equal(0, centres.SelectedIndex);
                Assert.Equal("連接成功", Ui.Get<Label>(form, "lblsettingCenterMsg").Text);
                Assert.Empty(Ui.Run(() => Ui.Click(form, "btnNext_Click")));

                Ui.Get<CheckedListBox>(form, "chkListProducts").SetItemChecked(0, true);
                Ui.Get<CheckedListBox>(form, "chkListProducts").SelectedIndex = 0;
                Ui.Get<CheckedListBox>(form, "clbServerRoles").SetItemChecked(0, true);
                Ui.Get<TextBox>(form, "txtInstallPath").Text = Path.GetTempPath();
                Assert.Empty(Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                Assert.Equal("tabPage_db", Ui.Get<TabControl>(form, "tabControl1").SelectedTab.Name);
            }
            string code = EsClientRegisterCodeUtils.ReadLocalRegisterCode();
            Assert.NotEmpty(code);
            var requests = Env.Requests();
            Assert.Contains(requests, r => r.StartsWith("POST /api/accesstoken? customerId=C1&registerCode=" + code + "&"));
            Assert.Contains(requests, r => r.StartsWith("POST /api/customer/C1/activate?token=tok serviceCode=ABCD1234&registerCode=" + code + "&"));
            Assert.Contains(requests, r => r.StartsWith("POST /api/customer/C1/placementpoint? serviceCode=ABCD1234&registerCode=" + code + "&"));
            Assert.Contains(requests, r => r.StartsWith("POST /api/EsClientConfig/ProductCodeServerRole?customerId=C1&registerCode=" + code + "&"));
            var license = LicenseUtils.ReadEsLicense();
            Assert.Equal("C1", license.CustomerID);
            Assert.Equal(code, license.RegisterCode);
            Assert.Equal(MD5Hex("ABCD1234__EsClient__p"), license.EsAccount);
            var config = EsClientConfigUtils.ReadEsClientConfig();
            Assert.True(config.IsSettingCenter);
            Assert.EndsWith(":7512", config.SettingCenterAddress);
            Assert.Contains(Env.Calls, c => c == "UpdateSettingCenter True " + config.SettingCenterAddress);
            Assert.Contains("UpdateCustomerAgreementState True", Env.Calls);
        }

        [Fact]
        public void Proxy_SavedEncryptedAndSentToService()
        {
            Env.Reset("GET /api/info", "ok");
            using (var form = Ui.Open())
            {
                Ui.Get<ComboBox>(form, "cbproxytype").SelectedIndex = 3;
                Ui.Get<TextBox>(form, "txtproxyip").Text = "127.0.0.1";
                Ui.Get<TextBox>(form, "txtproxyport").Text = Env.Cloud.Port.ToString();
                Assert.Empty(Ui.Run(() => Ui.Call(form, "linkLabel2_LinkClicked", form, null)));
                Assert.Equal("連接成功", Ui.Get<Label>(form, "label1").Text);
                Ui.Get<ComboBox>(form, "cbproxytype").SelectedIndex = 2;
                Ui.Get<TextBox>(form, "txtproxyip").Text = "127.0.0.1";
                Ui.Get<TextBox>(form, "txtproxyport").Text = Env.Cloud.Port.ToString();
                Ui.Get<TextBox>(form, "txtproxypwd").Text = "secret";
                Assert.Empty(Ui.Run(() => Ui.Call(form, "linkLabel2_LinkClicked", form, null)));
            }
            var config = EsClientConfigUtils.ReadEsClientConfig();
            Assert.Equal("2", config.ProxyType);
            Assert.NotEqual("secret", config.ProxyPwd);
            Assert.Equal("secret", DESEncrypt.Decrypt(config.ProxyPwd));
            Assert.Contains("UpdateProxyConfig 2 127.0.0.1:" + Env.Cloud.Port + " " + config.ProxyPwd, Env.Calls);
            Assert.Contains(Env.Requests(), r => r.StartsWith("GET /api/info"));
        }

        [Fact]
        public void Products_NeedRoleAndPath_ThenSaved()
        {
            Env.Reset("POST /api/customer/validate", Validate, "GET /api/EsClientConfig/EnableProducts", Env.EnableProducts,
                      "POST /api/EsClientConfig/ProductCodeServerRole", "0");
            Env.License();
            using (var form = Ui.Open())
            {
                Ui.Select(form, "tabPage_Product");
                var products = Ui.Get<CheckedListBox>(form, "chkListProducts");
                products.SetItemChecked(0, true);
                products.SelectedIndex = 0;
                Assert.Equal(new[] { "星航產品[SmartERP]未設置安裝路徑！" }, Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                Ui.Get<TextBox>(form, "txtInstallPath").Text = Path.GetTempPath();
                Assert.Equal(new[] { "星航產品[SmartERP]未選擇產品服務角色！" }, Ui.Run(() => Ui.Click(form, "btnNext_Click")));
                Ui.Get<CheckedListBox>(form, "clbServerRoles").SetItemChecked(1, true);
                Assert.Equal(new[] { "儲存成功" }, Ui.Run(() => Ui.Click(form, "btnNext_Click")));
            }
            var saved = EsClientConfigUtils.ReadEsClientConfig().CurrentProducts.Single();
            Assert.Equal(new[] { "AP" }, saved.ServerRoles.ToArray());
            Assert.Equal(Path.GetTempPath(), saved.ErpInstallPath);
            Assert.Contains("UpdateCurrentProducts 10/AP", Env.Calls);
            Assert.Contains(Env.Requests(), r => r.StartsWith("POST /api/EsClientConfig/ProductCodeServerRole?customerId=C1&") && r.Contains("\"AP\""));
        }

        [Fact]
        public void Database_AddDetectExcludeRemove()
        {
            string data = Env.Dir("sql");
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(data, "SMARTDSCSYS.db")))
            {
                conn.Open();
                new System.Data.SQLite.SQLiteCommand("CREATE TABLE DSCMB(MB003 NVARCHAR(100)); INSERT INTO DSCMB VALUES ('COMP1'),('COMP2');", conn).ExecuteNonQuery();
            }
            var sql = new SqlServerStub.TdsServer();
            sql.Start(0, data);
            Env.Reset("POST /api/customer/validate", Validate, "GET /api/EsClientConfig/EnableProducts", Env.EnableProducts,
                      "POST /api/EsClientConfig/ProductCodeServerRole", "0");
            Env.License();
            Env.Products("DBServer");
            try
            {
                using (var form = Ui.Open())
                {
                    Ui.Select(form, "tabPage_db");
                    string server = "127.0.0.1," + sql.Port;
                    Assert.Equal(new[] { "FrmAddDBConnection:" + "新增資料庫連接" }, Ui.Run(() => Ui.Click(form, "pbxAddConnection_Click"), f =>
                    {
                        Ui.Get<TextBox>(f, "txtServerName").Text = server;
                        Ui.Get<TextBox>(f, "txtAccount").Text = "sa";
                        Ui.Get<TextBox>(f, "txtPassword").Text = "pw";
                        Ui.Call(f, "btnOK_Click", f, EventArgs.Empty);
                    }));
                    Assert.Equal(server + "(SmartERP)", DBConfigUtils.ReadDBConfig().DBConnectSettings.Single().DisplayText);
                    var exclude = Ui.Get<CheckedListBox>(form, "clbExcludeDB");
                    Assert.Equal(new object[] { "COMP1", "COMP2" }, exclude.Items.Cast<object>().ToArray());

                    exclude.SetItemChecked(1, true);
                    Assert.Equal(new[] { "儲存成功" }, Ui.Run(() => Ui.Click(form, "btnSaveDB_Click")));
                    Assert.Equal(new[] { "COMP2" }, DBConfigUtils.ReadDBConfig().DBConnectSettings.Single().ExcludeDB.ToArray());

                    Ui.Run(() => Ui.Click(form, "pbxRemoveConnection_Click"));
                    Assert.Empty(DBConfigUtils.ReadDBConfig().DBConnectSettings);
                }
                Assert.Equal(3, Env.Calls.Count(c => c == "Reload"));
            }
            finally
            {
                sql.Stop();
            }
        }

        [Fact]
        public void Service_StartStopAndState()
        {
            string state = Env.Dir("svc");
            Environment.SetEnvironmentVariable("SERVICE_STATE_DIR", state);
            string exe = Env.Bin("HttpStub.exe");
            File.WriteAllLines(Path.Combine(state, "Zentelix.EsCloud.EsClient.service"), new[]
            {
                "DisplayName=EsClient", "ImagePath=\"" + exe + "\" --port " + HttpStub.StubServer.FreePort() + " --data " + state, "StartType=Auto"
            });
            Env.Reset();
            using (var form = Ui.Open())
            {
                var label = Ui.Get<Label>(form, "lblservicestate");
                Assert.Equal("服務組件已停止！  ", label.Text);
                Ui.Click(form, "stopEsclient_Click");
                Assert.Equal("服務組件正在運行！  ", label.Text);
                Ui.Click(form, "stopEsclient_Click");
                Assert.Equal("服務組件已停止！  ", label.Text);
            }
        }

        [Fact]
        public void Agreements_AuthorisationCode_AndCloseAsksFirst()
        {
            Env.Reset("POST /api/customer/validate", Validate, "GET /api/EsClientConfig/EnableProducts", Env.EnableProducts);
            Env.License(serviceCode: "ABCD1234");
            using (var form = Ui.Open())
            {
                Assert.Equal(new[] { "FrmUserProtocol:用戶體驗改善計劃" }, Ui.Run(() => Ui.Call(form, "btnViewUxImproving_LinkClicked", form, null)));
                Assert.Equal(new[] { "FrmTMCProtocol:TMC協議" }, Ui.Run(() => Ui.Call(form, "btnViewTMC_LinkClicked", form, null)));
                Assert.Equal(new[] { "frmCustomerServiceCodeVerify:驗證客服代號", "重新獲取授權碼成功" },
                    Ui.Run(() => Ui.Click(form, "btnGetAuthorizationCode_Click"), f => Ui.Call(f, "btnOK_Click", f, EventArgs.Empty)));
                Assert.Equal(MD5Hex("ABCD1234__EsClient__p"), LicenseUtils.ReadEsLicense().EsAccount);

                // A product checked but not saved: closing asks, then warns and stays open.
                Ui.Get<CheckedListBox>(form, "chkListProducts").SetItemChecked(0, true);
                Ui.Get<CheckedListBox>(form, "chkListProducts").SelectedIndex = 0;
                Ui.Get<CheckedListBox>(form, "clbServerRoles").SetItemChecked(1, true);
                Ui.Get<TextBox>(form, "txtInstallPath").Text = Path.GetTempPath();
                var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Assert.Equal(new[] { "是否關閉畫面？", "於本機訊息設定介面中之設定尚未儲存" }, Ui.Run(() => Ui.Click(form, "frmManagementNew_FormClosing", closing)));
                Assert.True(closing.Cancel);
            }
        }

        static string MD5Hex(string s) =>
            string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
    }
}
