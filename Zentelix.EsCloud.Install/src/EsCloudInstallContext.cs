/*
 * Input for one install run: the source folder, a target folder, the install paths of sibling
 * components used to derive the root folder, and config text to write. ForceInstall and
 * InstallToTargetPathDirectly are internal, so only code in this assembly can set them.
 */
namespace Zentelix.EsCloud.Install
{
    public class EsCloudInstallContext
    {
        public string SourcePath { get; set; }
        public string TargetPath { get; set;}        
        public string LicenseCenterInstallPath { get; set; }
        public string ApServerInstallPath { get; set; }
        public string WebServerInstallPath { get; set; }
        public string DeployServerInstallPath { get; set; }
        public string SBEPServerInstallPath { get; set; }
        public string SBEPWechatInstallPath { get; set; }
        public string DocumentServerInstallerPath { get; set; }
        internal bool ForceInstall { get; set; }
        internal bool InstallToTargetPathDirectly { get; set; }
        public string EsClientCofing { get; set; }
        public string EsLicense { get; set; }
        public string DBConfig { get; set; }

    }
}
