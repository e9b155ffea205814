namespace Zentelix.EsCloud.Install {
    /// <summary>
    ///   一個強類型的資源類別，用於查詢當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動產生的，originated from StronglyTypedResourceBuilder
    // 類別 via a tool like ResGen 或 Visual Studio.
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (使用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zentelix.EsCloud.Install.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
        ///   所有資源查閱執行緒都進行覆寫。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string APServer {
            get {
                return ResourceManager.GetString("APServer", resourceCulture);
            }
        }
        
        internal static string CleanDirectory {
            get {
                return ResourceManager.GetString("CleanDirectory", resourceCulture);
            }
        }
        
        internal static string CleanFailed1 {
            get {
                return ResourceManager.GetString("CleanFailed1", resourceCulture);
            }
        }
        
        internal static string CleanFailed2 {
            get {
                return ResourceManager.GetString("CleanFailed2", resourceCulture);
            }
        }
        
        internal static string CleanFile {
            get {
                return ResourceManager.GetString("CleanFile", resourceCulture);
            }
        }
        
        internal static string CopyDirectory {
            get {
                return ResourceManager.GetString("CopyDirectory", resourceCulture);
            }
        }
        
        internal static string CopyFailed1 {
            get {
                return ResourceManager.GetString("CopyFailed1", resourceCulture);
            }
        }
        
        internal static string CopyFile {
            get {
                return ResourceManager.GetString("CopyFile", resourceCulture);
            }
        }
        
        internal static string DBServer {
            get {
                return ResourceManager.GetString("DBServer", resourceCulture);
            }
        }
        
        internal static string EsclientDescription {
            get {
                return ResourceManager.GetString("EsclientDescription", resourceCulture);
            }
        }
        
        internal static string GetInstallPathException {
            get {
                return ResourceManager.GetString("GetInstallPathException", resourceCulture);
            }
        }
        
        internal static string GetInstallPathFailed {
            get {
                return ResourceManager.GetString("GetInstallPathFailed", resourceCulture);
            }
        }
        
        internal static string GetRegistValueFailed {
            get {
                return ResourceManager.GetString("GetRegistValueFailed", resourceCulture);
            }
        }
        
        internal static string InstalledAlready {
            get {
                return ResourceManager.GetString("InstalledAlready", resourceCulture);
            }
        }
        
        internal static string InstallService {
            get {
                return ResourceManager.GetString("InstallService", resourceCulture);
            }
        }
        
        internal static string InstallStepBeginClean {
            get {
                return ResourceManager.GetString("InstallStepBeginClean", resourceCulture);
            }
        }
        
        internal static string InstallStepBeginCopy {
            get {
                return ResourceManager.GetString("InstallStepBeginCopy", resourceCulture);
            }
        }
        
        internal static string InstallStepBeginValid {
            get {
                return ResourceManager.GetString("InstallStepBeginValid", resourceCulture);
            }
        }
        
        internal static string InstallStepDetect {
            get {
                return ResourceManager.GetString("InstallStepDetect", resourceCulture);
            }
        }
        
        internal static string InstallStepEndClean {
            get {
                return ResourceManager.GetString("InstallStepEndClean", resourceCulture);
            }
        }
        
        internal static string InstallStepEndCopy {
            get {
                return ResourceManager.GetString("InstallStepEndCopy", resourceCulture);
            }
        }
        
        internal static string InstallStepEndValid {
            get {
                return ResourceManager.GetString("InstallStepEndValid", resourceCulture);
            }
        }
        
        internal static string InstallStepFinish {
            get {
                return ResourceManager.GetString("InstallStepFinish", resourceCulture);
            }
        }
        
        internal static string InstallStepInit {
            get {
                return ResourceManager.GetString("InstallStepInit", resourceCulture);
            }
        }
        
        internal static string InstallStepInstall {
            get {
                return ResourceManager.GetString("InstallStepInstall", resourceCulture);
            }
        }
        
        internal static string InstallStepStart {
            get {
                return ResourceManager.GetString("InstallStepStart", resourceCulture);
            }
        }
        
        internal static string InstallStepStop {
            get {
                return ResourceManager.GetString("InstallStepStop", resourceCulture);
            }
        }
        
        internal static string InstallStepUnistall {
            get {
                return ResourceManager.GetString("InstallStepUnistall", resourceCulture);
            }
        }
        
        internal static string SaveConfigMsg {
            get {
                return ResourceManager.GetString("SaveConfigMsg", resourceCulture);
            }
        }
        
        internal static string SetRegistValueFailed {
            get {
                return ResourceManager.GetString("SetRegistValueFailed", resourceCulture);
            }
        }
        
        internal static string SquidDescription {
            get {
                return ResourceManager.GetString("SquidDescription", resourceCulture);
            }
        }
        
        internal static string StartServiceFailed {
            get {
                return ResourceManager.GetString("StartServiceFailed", resourceCulture);
            }
        }
        
        internal static string StopServiceFailed {
            get {
                return ResourceManager.GetString("StopServiceFailed", resourceCulture);
            }
        }
        
        internal static string UninstallService {
            get {
                return ResourceManager.GetString("UninstallService", resourceCulture);
            }
        }
        
        internal static string ValidFile {
            get {
                return ResourceManager.GetString("ValidFile", resourceCulture);
            }
        }
        
        internal static string ValidFileFailed1 {
            get {
                return ResourceManager.GetString("ValidFileFailed1", resourceCulture);
            }
        }
        
        internal static string ValidFileFailed2 {
            get {
                return ResourceManager.GetString("ValidFileFailed2", resourceCulture);
            }
        }
        
        internal static string ValidFileFailed3 {
            get {
                return ResourceManager.GetString("ValidFileFailed3", resourceCulture);
            }
        }
        
        internal static string ValidFileFailed4 {
            get {
                return ResourceManager.GetString("ValidFileFailed4", resourceCulture);
            }
        }
        
        internal static string WFDesc {
            get {
                return ResourceManager.GetString("WFDesc", resourceCulture);
            }
        }
    }
}
