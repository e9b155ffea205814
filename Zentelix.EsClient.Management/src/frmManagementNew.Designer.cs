using System.Drawing;
using System.Windows.Forms;

namespace Zentelix.EsClient.Management
{
    partial class frmManagementNew
    {
        /// <summary>
        /// The normal window: proxy settings on the first page, no login.
        /// </summary>
        public frmManagementNew()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Install mode, opened by the installer as "install [userAccount:X]"; the account, and the
        /// password in the userPWD environment variable, come back when the installer steps back.
        /// </summary>
        public frmManagementNew(string[] args)
        {
            InitializeComponent();
            isFromInstallStep = true;
            foreach (string arg in args)
            {
                if (arg.StartsWith("userAccount:"))
                {
                    txtUserAccount.Text = arg.Substring("userAccount:".Length);
                    txtUserPWD.Text = System.Environment.GetEnvironmentVariable("userPWD") ?? "";
                    isPreviousStepFromInstall = true;
                }
                else if (arg.StartsWith("userPWD:"))
                {
                    txtUserPWD.Text = arg.Substring("userPWD:".Length);
                }
            }
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.esClientConfigUIbindingSource = new BindingSource(this.components) { DataSource = typeof(EsClientConfigUI) };
            this.tabControl1 = new TabControl { Location = new Point(8, 8), Size = new Size(584, 420) };
            this.tabPage_Login = new TabPage { Name = "tabPage_Login", Text = "登入" };
            this.tabPage_SettingCenter = new TabPage { Name = "tabPage_SettingCenter", Text = "設置中心" };
            this.tabPage_Product = new TabPage { Name = "tabPage_Product", Text = "產品" };
            this.tabPage_db = new TabPage { Name = "tabPage_db", Text = "資料庫" };
            this.tabControl1.TabPages.AddRange(new TabPage[] { this.tabPage_Login, this.tabPage_SettingCenter, this.tabPage_Product, this.tabPage_db });

            // Login page: account (install mode) and proxy.
            this.labelAccount = new Label { AutoSize = true, Location = new Point(16, 12) };
            this.linkSwitchAccount = new LinkLabel { AutoSize = true, Location = new Point(153, 10) };
            this.pnlLogin = new Panel { Location = new Point(0, 32), Size = new Size(576, 70) };
            this.txtUserAccount = new TextBox { Location = new Point(110, 4), Size = new Size(300, 23) };
            this.txtUserPWD = new TextBox { Location = new Point(110, 36), Size = new Size(300, 23), PasswordChar = '*' };
            this.pictureBox3 = new PictureBox { Location = new Point(416, 7), Size = new Size(16, 16), BorderStyle = BorderStyle.FixedSingle };
            this.linkRegister = new LinkLabel { Text = "註冊", AutoSize = true, Location = new Point(440, 8) };
            this.pnlLogin.Controls.AddRange(new Control[] { Caption("帳號", 16, 8), this.txtUserAccount, this.pictureBox3, this.linkRegister, Caption("密碼", 16, 40), this.txtUserPWD });
            this.cbproxytype = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 112), Size = new Size(300, 23) };
            this.cbproxytype.Items.AddRange(new object[] { "不使用代理", "使用瀏覽器設定", "手動設定", "經由EsClient代理" });
            this.txtproxyip = new TextBox { Location = new Point(110, 144), Size = new Size(200, 23) };
            this.txtproxyport = new TextBox { Location = new Point(350, 144), Size = new Size(60, 23) };
            this.txtproxyuser = new TextBox { Location = new Point(110, 176), Size = new Size(150, 23) };
            this.txtproxypwd = new TextBox { Location = new Point(310, 176), Size = new Size(100, 23), PasswordChar = '*' };
            this.txtproxydomain = new TextBox { Location = new Point(110, 208), Size = new Size(150, 23) };
            this.linkLabel2 = new LinkLabel { Text = "測試連接", AutoSize = true, Location = new Point(110, 246) };
            this.panel3 = new Panel { Location = new Point(200, 240), Size = new Size(250, 24), Visible = false };
            this.pictureBox2 = new PictureBox { Location = new Point(4, 4), Size = new Size(16, 16) };
            this.label1 = new Label { AutoSize = true, Location = new Point(24, 4) };
            this.panel3.Controls.AddRange(new Control[] { this.pictureBox2, this.label1 });
            this.tabPage_Login.Controls.AddRange(new Control[] { this.labelAccount, this.linkSwitchAccount, this.pnlLogin,
                Caption("代理類型", 16, 116), this.cbproxytype, Caption("代理地址", 16, 148), this.txtproxyip, Caption("埠", 320, 148), this.txtproxyport,
                Caption("代理帳號", 16, 180), this.txtproxyuser, Caption("密碼", 270, 180), this.txtproxypwd, Caption("網域", 16, 212), this.txtproxydomain,
                this.linkLabel2, this.panel3 });

            // Setting-centre page.
            this.txtServiceCode = new TextBox { Location = new Point(110, 12), Size = new Size(150, 23), MaxLength = 8 };
            this.btnGetAuthorizationCode = new Button { Text = "重新獲取授權碼", Location = new Point(280, 10), Size = new Size(140, 26) };
            this.pictureBox1 = new PictureBox { Location = new Point(84, 50), Size = new Size(16, 16), BorderStyle = BorderStyle.FixedSingle };
            this.radioListBox1 = new ListBox { Location = new Point(110, 46), Size = new Size(300, 100) };
            this.linkNewSettingCenter = new LinkLabel { Text = "新建設置中心", AutoSize = true, Location = new Point(420, 50) };
            this.txtsettingcenterip = new TextBox { Location = new Point(110, 156), Size = new Size(150, 23) };
            this.txtsettingcenterport = new TextBox { Location = new Point(300, 156), Size = new Size(60, 23) };
            this.pnlsettingCenter = new Panel { Location = new Point(110, 186), Size = new Size(300, 24), Visible = false };
            this.imgsettingCenter = new PictureBox { Location = new Point(4, 4), Size = new Size(16, 16) };
            this.lblsettingCenterMsg = new Label { AutoSize = true, Location = new Point(24, 4) };
            this.pnlsettingCenter.Controls.AddRange(new Control[] { this.imgsettingCenter, this.lblsettingCenterMsg });
            this.chkUxImproving = new CheckBox { Text = "同意參加用戶體驗改善計劃", AutoSize = true, Location = new Point(16, 222), Enabled = false };
            this.btnViewUxImproving = new LinkLabel { Text = "檢視", AutoSize = true, Location = new Point(300, 224) };
            this.chkTMC = new CheckBox { Text = "同意TMC協議", AutoSize = true, Location = new Point(16, 252), Enabled = false };
            this.btnViewTMC = new LinkLabel { Text = "檢視", AutoSize = true, Location = new Point(300, 254) };
            this.tabPage_SettingCenter.Controls.AddRange(new Control[] { Caption("客服代號", 16, 16), this.txtServiceCode, this.btnGetAuthorizationCode,
                Caption("設置中心", 16, 50), this.pictureBox1, this.radioListBox1, this.linkNewSettingCenter,
                Caption("設置中心IP", 16, 160), this.txtsettingcenterip, Caption("埠", 270, 160), this.txtsettingcenterport, this.pnlsettingCenter,
                this.chkUxImproving, this.btnViewUxImproving, this.chkTMC, this.btnViewTMC });

            // Product page: placement point, products, roles and install path of the selected product.
            this.panel9 = new Panel { Location = new Point(8, 8), Size = new Size(560, 32) };
            this.txtPlacementPoint = new TextBox { Location = new Point(100, 4), Size = new Size(300, 23) };
            this.pictureBox4 = new PictureBox { Location = new Point(410, 7), Size = new Size(16, 16), BorderStyle = BorderStyle.FixedSingle };
            this.panel9.Controls.AddRange(new Control[] { Caption("部署位置", 8, 8), this.txtPlacementPoint, this.pictureBox4 });
            this.panel10 = new Panel { Location = new Point(8, 44), Size = new Size(270, 340) };
            this.chkListProducts = new CheckedListBox { Location = new Point(0, 20), Size = new Size(270, 310), CheckOnClick = true };
            this.panel10.Controls.AddRange(new Control[] { Caption("產品", 0, 0), this.chkListProducts });
            this.panel4 = new Panel { Location = new Point(286, 44), Size = new Size(280, 340) };
            this.clbServerRoles = new CheckedListBox { Location = new Point(0, 20), Size = new Size(280, 240), CheckOnClick = true };
            this.txtInstallPath = new TextBox { Location = new Point(0, 290), Size = new Size(280, 23) };
            this.panel4.Controls.AddRange(new Control[] { Caption("產品服務角色", 0, 0), this.clbServerRoles, Caption("安裝路徑", 0, 270), this.txtInstallPath });
            this.tabPage_Product.Controls.AddRange(new Control[] { this.panel9, this.panel10, this.panel4 });

            // Database page.
            this.lbxDB = new ListBox { Location = new Point(8, 28), Size = new Size(260, 330) };
            this.pbxAddConnection = new PictureBox { Location = new Point(8, 364), Size = new Size(16, 16), Image = Properties.Resources.success_16 };
            this.pbxRemoveConnection = new PictureBox { Location = new Point(32, 364), Size = new Size(16, 16), Image = Properties.Resources.fail_16 };
            this.label17 = new Label { AutoSize = true, Location = new Point(280, 8), Text = "請選擇不需要檢測的公司資料庫" };
            this.clbExcludeDB = new CheckedListBox { Location = new Point(280, 28), Size = new Size(290, 330), CheckOnClick = true };
            this.btnSaveDB = new Button { Text = "儲存", Location = new Point(480, 362), Size = new Size(90, 26) };
            this.tabPage_db.Controls.AddRange(new Control[] { Caption("資料庫連接", 8, 8), this.lbxDB, this.pbxAddConnection, this.pbxRemoveConnection, this.label17, this.clbExcludeDB, this.btnSaveDB });

            // Bottom bar: service state and the wizard buttons.
            this.imgservicestate = new PictureBox { Location = new Point(12, 442), Size = new Size(16, 16) };
            this.lblservicestate = new Label { AutoSize = true, Location = new Point(32, 442) };
            this.stopEsclient = new Button { Text = "啟動服務", Location = new Point(250, 436), Size = new Size(100, 26) };
            this.btnPrevious = new Button { Text = "上一步", Location = new Point(400, 436), Size = new Size(90, 26) };
            this.btnNext = new Button { Text = "下一步", Location = new Point(500, 436), Size = new Size(90, 26) };

            // Events.
            this.esClientConfigUIbindingSource.CurrentChanged += this.esClientConfigUIbindingSource_CurrentChanged;
            this.tabControl1.Selecting += this.tabControl1_Selecting;
            this.linkSwitchAccount.LinkClicked += this.linkSwitchAccount_LinkClicked;
            this.txtUserAccount.KeyDown += this.txtUserAccount_KeyDown;
            this.txtUserPWD.KeyDown += this.txtUserPWD_KeyDown;
            this.pictureBox3.MouseHover += this.pictureBox3_MouseHover;
            this.linkRegister.LinkClicked += this.linkRegister_LinkClicked;
            this.cbproxytype.SelectedIndexChanged += this.cbproxytype_SelectedIndexChanged;
            this.linkLabel2.LinkClicked += this.linkLabel2_LinkClicked;
            this.txtServiceCode.TextChanged += this.txtServiceCode_TextChanged;
            this.btnGetAuthorizationCode.Click += this.btnGetAuthorizationCode_Click;
            this.pictureBox1.MouseHover += this.pictureBox1_MouseHover;
            this.radioListBox1.SelectedIndexChanged += this.radioListBox1_SelectedIndexChanged;
            this.linkNewSettingCenter.LinkClicked += this.linkNewSettingCenter_LinkClicked;
            this.txtsettingcenterip.TextChanged += this.txtsettingcenterip_TextChanged;
            this.txtsettingcenterip.TextChanged += this.configUI_Changed;
            this.txtsettingcenterport.TextChanged += this.configUI_Changed;
            this.txtPlacementPoint.TextChanged += this.configUI_Changed;
            this.chkUxImproving.CheckedChanged += this.configUI_Changed;
            this.chkTMC.CheckedChanged += this.configUI_Changed;
            this.btnViewUxImproving.LinkClicked += this.btnViewUxImproving_LinkClicked;
            this.btnViewTMC.LinkClicked += this.btnViewTMC_LinkClicked;
            this.pictureBox4.MouseHover += this.pictureBox4_MouseHover;
            this.chkListProducts.SelectedIndexChanged += this.chkListProducts_SelectedIndexChanged;
            this.clbServerRoles.ItemCheck += this.clbServerRoles_ItemCheck;
            this.txtInstallPath.TextChanged += this.txtInstallPath_TextChanged;
            this.lbxDB.SelectedIndexChanged += this.lbxDB_SelectedIndexChanged;
            this.pbxAddConnection.Click += this.pbxAddConnection_Click;
            this.pbxAddConnection.MouseHover += this.pbxAddConnection_MouseHover;
            this.pbxRemoveConnection.Click += this.pbxRemoveConnection_Click;
            this.pbxRemoveConnection.MouseHover += this.pbxRemoveConnection_MouseHover;
            this.clbExcludeDB.ItemCheck += this.clbExcludeDB_ItemCheck;
            this.btnSaveDB.Click += this.btnSaveDB_Click;
            this.stopEsclient.Click += this.stopEsclient_Click;
            this.btnPrevious.Click += this.btnPrevious_Click;
            this.btnNext.Click += this.btnNext_Click;
            this.Load += this.frmManagementNew_Load;
            this.FormClosing += this.frmManagementNew_FormClosing;

            this.ClientSize = new Size(600, 472);
            this.Controls.AddRange(new Control[] { this.tabControl1, this.imgservicestate, this.lblservicestate, this.stopEsclient, this.btnPrevious, this.btnNext });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "星航服務雲組件配置工具";
        }

        private static Label Caption(string text, int x, int y)
        {
            return new Label { Text = text, AutoSize = true, Location = new Point(x, y) };
        }

        private BindingSource esClientConfigUIbindingSource;
        private TabControl tabControl1;
        private TabPage tabPage_Login;
        private TabPage tabPage_SettingCenter;
        private TabPage tabPage_Product;
        private TabPage tabPage_db;
        private Label labelAccount;
        private LinkLabel linkSwitchAccount;
        private Panel pnlLogin;
        private TextBox txtUserAccount;
        private TextBox txtUserPWD;
        private PictureBox pictureBox3;
        private LinkLabel linkRegister;
        private ComboBox cbproxytype;
        private TextBox txtproxyip;
        private TextBox txtproxyport;
        private TextBox txtproxyuser;
        private TextBox txtproxypwd;
        private TextBox txtproxydomain;
        private LinkLabel linkLabel2;
        private Panel panel3;
        private PictureBox pictureBox2;
        private Label label1;
        private TextBox txtServiceCode;
        private Button btnGetAuthorizationCode;
        private PictureBox pictureBox1;
        private ListBox radioListBox1;
        private LinkLabel linkNewSettingCenter;
        private TextBox txtsettingcenterip;
        private TextBox txtsettingcenterport;
        private Panel pnlsettingCenter;
        private PictureBox imgsettingCenter;
        private Label lblsettingCenterMsg;
        private CheckBox chkUxImproving;
        private LinkLabel btnViewUxImproving;
        private CheckBox chkTMC;
        private LinkLabel btnViewTMC;
        private Panel panel9;
        private TextBox txtPlacementPoint;
        private PictureBox pictureBox4;
        private Panel panel10;
        private CheckedListBox chkListProducts;
        private Panel panel4;
        private CheckedListBox clbServerRoles;
        private TextBox txtInstallPath;
        private ListBox lbxDB;
        private PictureBox pbxAddConnection;
        private PictureBox pbxRemoveConnection;
        private Label label17;
        private CheckedListBox clbExcludeDB;
        private Button btnSaveDB;
        private PictureBox imgservicestate;
        private Label lblservicestate;
        private Button stopEsclient;
        private Button btnPrevious;
        private Button btnNext;
    }
}
