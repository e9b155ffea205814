/*
 * Holds the installer's shared state for its panels and raises PropertyChanged so bound views
 * refresh when the step, path, flags or item set change. Each install item is keyed to its
 * installer. Adding or removing that pair attaches or detaches the model's handlers, so installer
 * progress is logged and re-raised as ReportInstallProgress, and item property changes surface as
 * an InstallItems change. OnInstallItemCheck lets subscribers block moving on by flagging the
 * shared check arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zentelix.EsCloud.Install
{
	/// <summary>
	/// 安装数据模型
	/// </summary>
	public sealed class InstallModel : INotifyPropertyChanged
	{
	    private readonly BindingList<InstallCheckItem> _checkResult = new BindingList<InstallCheckItem>();
	    public event EventHandler<EsCloudInstallItemCheckArgs> InstallItemCheck;

	    public event EventHandler<EsCloudInstallEventArgs> ReportInstallProgress;
        /// <summary>
        /// Writes percent and message to the file log before checking for subscribers, so progress
        /// is logged even when no view listens. The handler is copied to a local first, so an
        /// unsubscription between the null check and the call cannot leave it null.
        /// </summary>
        private void OnReportInstallProgress(EsCloudInstallEventArgs e)
        {   
            var handle = ReportInstallProgress;
            FileLog.Log(string.Format("{0}:{1}",e.Percent,e.Message));
            if (handle != null) handle(this, e);
        }

        private readonly Dictionary<InstallItem, EsCloudInstallerBase> _installer = new Dictionary<InstallItem, EsCloudInstallerBase>();

        /// <summary>
        /// Adding an item that is already present replaces its installer. The old installer's
        /// progress handler is detached first so it stops forwarding events, then the new installer
        /// is attached.
        /// </summary>
        public void AddInstallItem(InstallItem installItem, EsCloudInstallerBase installer)
        {
            if (_installer.ContainsKey(installItem))
            {
                _installer[installItem].ReportProgress -= InstallModel_ReportProgress;
            }
            _installer[installItem] = installer;

            _installer[installItem].ReportProgress += InstallModel_ReportProgress;
            installItem.PropertyChanged += installItem_PropertyChanged;
            OnPropertyChanged("InstallItems");
        }

        void installItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("InstallItems");
        }

        /// <summary>
        /// Forwards every progress report from any registered installer, whatever the sender,
        /// through the model's single ReportInstallProgress path.
        /// </summary>
        void InstallModel_ReportProgress(object sender, EsCloudInstallEventArgs e)
        {
            OnReportInstallProgress(e);
        }

	    public void RemoveInstallItem(InstallItem installItem)
        {
            if (_installer.ContainsKey(installItem))
            {
                _installer[installItem].ReportProgress -= InstallModel_ReportProgress;
                _installer.Remove(installItem);
                installItem.PropertyChanged -= installItem_PropertyChanged;
                OnPropertyChanged("InstallItems");
            }
        }


        /// <summary>
        /// Uses the indexer, so an item not added through AddInstallItem throws
        /// KeyNotFoundException.
        /// </summary>
        public EsCloudInstallerBase GetInstaller(InstallItem installItem)
        {
            return _installer[installItem];
        }

        private bool _hasError;

        private void OnPropertyChanged(string propertyName)
        {
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                // Each setter in this class returns early on an equal value, so PropertyChanged
                // fires only on a real change.
                if (_hasError == value) return;
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private InstallStep _currentStep;

        public BindingList<InstallCheckItem> CheckResult
        {
            get { return _checkResult; }
        }

        private bool _processing;

        public bool Processing
        {
            get { return _processing; }
            set
            {
                if (_processing == value) return;
                _processing = value;
                OnPropertyChanged("Processing");
            }
        }

        /// <summary>
        /// Builds a new list from the dictionary keys on each read, so callers get a snapshot and
        /// changing it neither adds nor removes items.
        /// </summary>
        public List<InstallItem> InstallItems { get {return _installer.Keys.ToList();} }

        private bool _targetPathDetected;
        public bool TargetPathDetected
        {
            get { return _targetPathDetected; }
            set
            {
                if (_targetPathDetected == value) return;
                _targetPathDetected = value;
                OnPropertyChanged("TargetPathDetected");
            }
        }

        private string _targetPath;

		public string TargetPath
		{
			get { return _targetPath; }
			set
			{
				// string.Equals treats two nulls as equal, so setting null when the path is
				// already null raises nothing.
				if (string.Equals(value, _targetPath)) return;
				_targetPath = value;
				OnPropertyChanged("TargetPath");
			}
		}
        
        public List<InstallProduct> InstallProducts { get; set; }

        public InstallSettingCenter InstallSettingCenter { get; set; }
        public Boolean IsConnectSuccess { get; set; }
        public List<InstallDBConnectSetting> InstallDBConnectSetting { get; set; }


        public UserLgoinData UserLgoinData { get; set; }

		public InstallStep CurrentStep
		{
			get { return _currentStep; }
			set
			{
				if (_currentStep == value) return;
				_currentStep = value;
				OnPropertyChanged("CurrentStep");
			}
		}

        /// <summary>
        /// 触发安装项检查事件
        /// </summary>
        /// <returns>检查没有错误返回true</returns>
        public bool OnInstallItemCheck()
        {
            // One argument object is shared by all subscribers, so any handler can set HasError
            // and Message, and with several handlers the last value written wins.
            var evtargs = new EsCloudInstallItemCheckArgs();
            var handle = InstallItemCheck;
            if (handle != null)
            {
                handle(this, evtargs);
                // On error, a modal error box shows the handlers' message and false is returned.
                // With no subscribers the check passes.
                if (evtargs.HasError)
                {
                    System.Windows.Forms.MessageBox.Show(evtargs.Message, Properties.Resources.InstallError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }
	}
}
