using System.ComponentModel;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装项
    /// </summary>
    public class InstallItem : INotifyPropertyChanged
    {
        private string _name;
        private string _displayName;
        private string _description;
        private bool _installing;
        private bool _installed;
        private bool _installFailed;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 安装项名称(EsClient/Squid)
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { if (_name == value) return; _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { if (_displayName == value) return; _displayName = value; OnPropertyChanged("DisplayName"); }
        }

        /// <summary>
        /// 说明
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { if (_description == value) return; _description = value; OnPropertyChanged("Description"); }
        }

        /// <summary>
        /// 是否选择安装
        /// </summary>
        public bool Installing
        {
            get { return _installing; }
            set { if (_installing == value) return; _installing = value; OnPropertyChanged("Installing"); }
        }

        /// <summary>
        /// 是否已安装成功
        /// </summary>
        public bool Installed
        {
            get { return _installed; }
            set { if (_installed == value) return; _installed = value; OnPropertyChanged("Installed"); }
        }

        /// <summary>
        /// 是否安装失败
        /// </summary>
        public bool InstallFailed
        {
            get { return _installFailed; }
            set { if (_installFailed == value) return; _installFailed = value; OnPropertyChanged("InstallFailed"); }
        }
    }
}
