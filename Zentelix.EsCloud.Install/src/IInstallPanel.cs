using System;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装步骤面板
    /// </summary>
    public interface IInstallPanel : IDisposable
    {
        /// <summary>
        /// 与当前panel对应的InstallController对象
        /// </summary>
        InstallController InstallController { get; set; }

        /// <summary>
        /// 根据当前步骤设置panel是否可见
        /// </summary>
        void SetVisible();
    }
}
