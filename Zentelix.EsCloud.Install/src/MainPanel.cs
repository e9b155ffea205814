/*
 * Introduction page: a user control with a title, info text and logo that is visible only while
 * the shared install model is on the Introduce step. It subscribes to the model's two events when
 * constructed and detaches them in its explicit IDisposable implementation.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    public partial class MainPanel : UserControl, IInstallPanel
    {

        #region Interface Method

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            // Visibility is recomputed from the model's step each time this is called and does not
            // change between calls.
            this.Visible = (this.InstallController.InstallModel.CurrentStep == InstallStep.Introduce);
        }

        #endregion
        #region Constructors

        public MainPanel(InstallController installController)
        {
            InitializeComponent();
            this.InstallController = installController;


            // The constructor dereferences the controller's model, so the controller passed in
            // must not be null.
            this.InstallController.InstallModel.PropertyChanged +=
                 new PropertyChangedEventHandler(InstallModel_PropertyChanged);

            this.InstallController.InstallModel.ReportInstallProgress +=
                new EventHandler<EsCloudInstallEventArgs>(InstallModel_ReportInstallProgress);
        }

        void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        void InstallModel_ReportInstallProgress(object sender, EsCloudInstallEventArgs e)
        {
        }
        private bool _disposed = false;
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // The flag makes repeated calls do nothing; the handlers can be removed with new
            // delegates because delegates to the same method on the same instance compare equal.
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
