namespace Zentelix.EsCloud.Install
{
    partial class SelectProductPanel
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectProductPanel));
            this.chkListProducts = new System.Windows.Forms.CheckedListBox();
            this.labSelectComponent = new System.Windows.Forms.Label();
            this.txtproductpath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnSelectPath = new System.Windows.Forms.Button();
            this.chkListServerRoles = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.chkBasePlugins = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkListProducts
            // 
            this.chkListProducts.CheckOnClick = true;
            this.chkListProducts.FormattingEnabled = true;
            resources.ApplyResources(this.chkListProducts, "chkListProducts");
            this.chkListProducts.Name = "chkListProducts";
            this.chkListProducts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkListProducts_ItemCheck);
            this.chkListProducts.SelectedIndexChanged += new System.EventHandler(this.chkListProducts_SelectedIndexChanged);
            this.chkListProducts.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.chkListProducts_Format);
            // 
            // labSelectComponent
            // 
            resources.ApplyResources(this.labSelectComponent, "labSelectComponent");
            this.labSelectComponent.Name = "labSelectComponent";
            // 
            // txtproductpath
            // 
            resources.ApplyResources(this.txtproductpath, "txtproductpath");
            this.txtproductpath.Name = "txtproductpath";
            this.txtproductpath.TextChanged += new System.EventHandler(this.txtproductpath_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btnSelectPath
            // 
            resources.ApplyResources(this.btnSelectPath, "btnSelectPath");
            this.btnSelectPath.Name = "btnSelectPath";
            this.btnSelectPath.UseVisualStyleBackColor = true;
            this.btnSelectPath.Click += new System.EventHandler(this.btnSelectPath_Click);
            // 
            // chkListServerRoles
            // 
            this.chkListServerRoles.CheckOnClick = true;
            this.chkListServerRoles.FormattingEnabled = true;
            resources.ApplyResources(this.chkListServerRoles, "chkListServerRoles");
            this.chkListServerRoles.Name = "chkListServerRoles";
            this.chkListServerRoles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkListServerRoles_ItemCheck);
            this.chkListServerRoles.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.chkListServerRoles_Format);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkBasePlugins
            // 
            resources.ApplyResources(this.chkBasePlugins, "chkBasePlugins");
            this.chkBasePlugins.Checked = true;
            this.chkBasePlugins.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBasePlugins.Name = "chkBasePlugins";
            this.chkBasePlugins.UseVisualStyleBackColor = true;
            // 
            // SelectProductPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkBasePlugins);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chkListServerRoles);
            this.Controls.Add(this.btnSelectPath);
            this.Controls.Add(this.txtproductpath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labSelectComponent);
            this.Controls.Add(this.chkListProducts);
            this.Name = "SelectProductPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckedListBox chkListProducts;
        private System.Windows.Forms.Label labSelectComponent;
        private System.Windows.Forms.TextBox txtproductpath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnSelectPath;
        private System.Windows.Forms.CheckedListBox chkListServerRoles;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkBasePlugins;
    }
}
