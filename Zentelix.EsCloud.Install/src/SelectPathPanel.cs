/*
 * Install-path page: a read-only text box shows the target folder, and the panel is visible only
 * on the SelectInstallPath step. On load it asks the controller to detect a path, and a folder
 * picked in the browse dialog is handed to the controller. The text box is refreshed only when the
 * model raises PropertyChanged for TargetPath. Subscriptions made in the constructor are removed
 * in the explicit IDisposable implementation.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    public partial class SelectPathPanel : UserControl, IInstallPanel
    {
        #region Interface Method

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = (this.InstallController.InstallModel.CurrentStep == InstallStep.SelectInstallPath);
        }

        #endregion
        #region Constructors

        public SelectPathPanel(InstallController installController)
        {
            InitializeComponent();
            this.InstallController = installController;

            this.InstallController.InstallModel.PropertyChanged +=
                 new PropertyChangedEventHandler(InstallModel_PropertyChanged);

            this.InstallController.InstallModel.ReportInstallProgress +=
                new EventHandler<EsCloudInstallEventArgs>(InstallModel_ReportInstallProgress);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Detection runs before base.OnLoad, so it completes before any Load event subscribers
            // run.
            this.InstallController.DetectSCPPath();
            base.OnLoad(e);
        }

        void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared as a literal string, and every other property change
            // is ignored.
            if (e.PropertyName == "TargetPath")
            {
                this.txtTargetPath.Text = this.InstallController.InstallModel.TargetPath;
            }

        }

        void InstallModel_ReportInstallProgress(object sender, EsCloudInstallEventArgs e)
        {
        }
        private bool _disposed = false;
        #endregion


        #region Events

        void labInfo03_P1_Click(object sender, EventArgs e)
        {
            this.InstallController.DetectPath();
        }

        private void btnSelectPath_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                // Cancelling leaves the current path untouched, and the using block disposes the
                // dialog either way.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    this.InstallController.SetTargetPath(folderDialog.SelectedPath);
                }
            }
        }

        #endregion




        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // The flag prevents the handlers from being detached a second time.
            if (!_disposed)
            {
                this.InstallController.InstallModel.PropertyChanged -=
                 new PropertyChangedEventHandler(InstallModel_PropertyChanged);

                this.InstallController.InstallModel.ReportInstallProgress -=
                    new EventHandler<EsCloudInstallEventArgs>(InstallModel_ReportInstallProgress);
                _disposed = true;
            }
        }
        #endregion
    }
}
