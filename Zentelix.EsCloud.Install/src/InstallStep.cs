namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装步骤
    /// </summary>
    public enum InstallStep
    {
        /// <summary>
        /// Starts at 1 so that the model's initial value (0) differs from Introduce and the first
        /// SetSetp(Introduce) raises CurrentStep changed, which shows the first panel.
        /// </summary>
        Introduce = 1,
        SelectInstallPath,
        SelectComponent,
        SelectProduct,
        ProxyServerConfiguration,
        Install,
        ShowResult,
        Warning
    }
}
