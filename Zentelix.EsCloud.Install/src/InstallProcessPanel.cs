/*
 * Shows install progress: a grid bound to those controller install items whose Installing flag is
 * set, plus a progress bar and a message label. The constructor subscribes to the model's
 * PropertyChanged and ReportInstallProgress events. Each handler routes through Invoke when called
 * off the UI thread, so the model may raise these events from a worker thread. Loading the control
 * starts the installation through the controller, and the explicit IDisposable.Dispose detaches
 * both handlers once.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    public partial class InstallProcessPanel : UserControl, IInstallPanel, IDisposable
    {
        /// <summary>
        /// Guards the explicit Dispose so the two event handlers are removed only once.
        /// </summary>
        private bool _disposed = false;

        private delegate void GridViewDataSource();

        /// <summary>
        /// When called off the UI thread it calls itself again on the UI thread. On the UI thread
        /// it rebinds the grid to a new filtered list, so the grid holds only the items that are
        /// Installing at the moment of the change.
        /// </summary>
        private void InvokeGridViewAddRows()
        {
            if (this.InvokeRequired)
            {
                GridViewDataSource foo = new GridViewDataSource(InvokeGridViewAddRows);
                this.Invoke(foo);
            }
            else
            {
                installItemBindingSource.DataSource = InstallController.InstallModel.InstallItems.FindAll(item => item.Installing);
            }
        }

        private void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of InstallItems rebinds the grid; all other property names are
            // ignored.
            if (e.PropertyName == "InstallItems")
            {
                InvokeGridViewAddRows();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The installation starts as soon as the control loads, after the base Load handling
            // has run.
            InstallController.Install();
        }

        private delegate void InstallModelResult(int percent, string message);

        private void InvokeInstallModelResult(int percent, string message)
        {
            if (this.InvokeRequired)
            {
                InstallModelResult foo = new InstallModelResult(InvokeInstallModelResult);
                this.Invoke(foo, new object[] { percent, message });
            }
            else
            {
                // ProgressBar.Value throws ArgumentOutOfRangeException if percent falls outside
                // the bar's Minimum..Maximum range.
                progressPercent.Value = percent;
                labMessage.Text = message;
            }
        }

        private void InstallModel_ReportInstallProgress(object sender, EsCloudInstallEventArgs e)
        {
            InvokeInstallModelResult(e.Percent, e.Message);
        }

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            // Hides the panel at every step except Install.
            this.Visible = InstallController.InstallModel.CurrentStep == InstallStep.Install;
        }

        #region IDisposable 成员

        public InstallProcessPanel(InstallController installController)
        {
            InitializeComponent();
            this.InstallController = installController;
            // These subscriptions keep this panel referenced by the model until
            // IDisposable.Dispose removes them.
            this.InstallController.InstallModel.PropertyChanged += InstallModel_PropertyChanged;
            this.InstallController.InstallModel.ReportInstallProgress += InstallModel_ReportInstallProgress;
            // The initial binding uses the same Installing filter as InvokeGridViewAddRows.
            installItemBindingSource.DataSource = this.InstallController.InstallModel.InstallItems.FindAll(item => item.Installing);
        }

        /// <summary>
        /// Runs only when called through an IDisposable reference; it removes the handlers and
        /// nothing else.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (!_disposed)
            {
                this.InstallController.InstallModel.PropertyChanged -= InstallModel_PropertyChanged;
                this.InstallController.InstallModel.ReportInstallProgress -= InstallModel_ReportInstallProgress;

                _disposed = true;
            }
        }

        #endregion
    }
}
