namespace Zentelix.EsCloud.Install
{
    partial class SelectPathPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPathPanel));
            this.btnSelectPath = new System.Windows.Forms.Button();
            this.txtTargetPath = new System.Windows.Forms.TextBox();
            this.labSelectPath = new System.Windows.Forms.Label();
            this.labInfo = new System.Windows.Forms.Label();
            this.labInfo01 = new System.Windows.Forms.Label();
            this.labInfo02 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnSelectPath
            // 
            resources.ApplyResources(this.btnSelectPath, "btnSelectPath");
            this.btnSelectPath.Name = "btnSelectPath";
            this.btnSelectPath.UseVisualStyleBackColor = true;
            this.btnSelectPath.Click += new System.EventHandler(this.btnSelectPath_Click);
            // 
            // txtTargetPath
            // 
            resources.ApplyResources(this.txtTargetPath, "txtTargetPath");
            this.txtTargetPath.Name = "txtTargetPath";
            this.txtTargetPath.ReadOnly = true;
            // 
            // labSelectPath
            // 
            resources.ApplyResources(this.labSelectPath, "labSelectPath");
            this.labSelectPath.Name = "labSelectPath";
            // 
            // labInfo
            // 
            resources.ApplyResources(this.labInfo, "labInfo");
            this.labInfo.Name = "labInfo";
            // 
            // labInfo01
            // 
            resources.ApplyResources(this.labInfo01, "labInfo01");
            this.labInfo01.Name = "labInfo01";
            // 
            // labInfo02
            // 
            resources.ApplyResources(this.labInfo02, "labInfo02");
            this.labInfo02.Name = "labInfo02";
            // 
            // SelectPathPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labInfo02);
            this.Controls.Add(this.labInfo01);
            this.Controls.Add(this.labInfo);
            this.Controls.Add(this.labSelectPath);
            this.Controls.Add(this.txtTargetPath);
            this.Controls.Add(this.btnSelectPath);
            this.Name = "SelectPathPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnSelectPath;
        private System.Windows.Forms.TextBox txtTargetPath;
        private System.Windows.Forms.Label labSelectPath;
        private System.Windows.Forms.Label labInfo;
        private System.Windows.Forms.Label labInfo01;
        private System.Windows.Forms.Label labInfo02;
    }
}
