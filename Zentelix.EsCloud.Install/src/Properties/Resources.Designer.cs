namespace Zentelix.EsCloud.Install.Properties {
    /// <summary>
    ///   強類型資源類別 (Resources.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zentelix.EsCloud.Install.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap Image_Logo_Small {
            get {
                object obj = ResourceManager.GetObject("Image_Logo_Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        internal static string ErrorMessage {
            get {
                return ResourceManager.GetString("ErrorMessage", resourceCulture);
            }
        }

        internal static string ErrorText {
            get {
                return ResourceManager.GetString("ErrorText", resourceCulture);
            }
        }

        internal static string EsClient {
            get {
                return ResourceManager.GetString("EsClient", resourceCulture);
            }
        }

        internal static string EsClientDescription {
            get {
                return ResourceManager.GetString("EsClientDescription", resourceCulture);
            }
        }

        internal static string EsCloudProxy {
            get {
                return ResourceManager.GetString("EsCloudProxy", resourceCulture);
            }
        }

        internal static string EsCloudProxyDescription {
            get {
                return ResourceManager.GetString("EsCloudProxyDescription", resourceCulture);
            }
        }

        internal static string ExceptionMessage {
            get {
                return ResourceManager.GetString("ExceptionMessage", resourceCulture);
            }
        }

        internal static string ExceptionStackTrace {
            get {
                return ResourceManager.GetString("ExceptionStackTrace", resourceCulture);
            }
        }

        internal static string ExceptionType {
            get {
                return ResourceManager.GetString("ExceptionType", resourceCulture);
            }
        }

        internal static string ExceptionUnhandle {
            get {
                return ResourceManager.GetString("ExceptionUnhandle", resourceCulture);
            }
        }

        internal static string InstallCancle {
            get {
                return ResourceManager.GetString("InstallCancle", resourceCulture);
            }
        }

        internal static string InstallError {
            get {
                return ResourceManager.GetString("InstallError", resourceCulture);
            }
        }

        internal static string InstallFailed {
            get {
                return ResourceManager.GetString("InstallFailed", resourceCulture);
            }
        }

        internal static string InstallSuccess {
            get {
                return ResourceManager.GetString("InstallSuccess", resourceCulture);
            }
        }

        internal static string Installing {
            get {
                return ResourceManager.GetString("Installing", resourceCulture);
            }
        }

        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        internal static string ProductPathCheckedError {
            get {
                return ResourceManager.GetString("ProductPathCheckedError", resourceCulture);
            }
        }

        internal static string ProductPathNoSetting {
            get {
                return ResourceManager.GetString("ProductPathNoSetting", resourceCulture);
            }
        }

        internal static string ProductServerRoleNoSetting {
            get {
                return ResourceManager.GetString("ProductServerRoleNoSetting", resourceCulture);
            }
        }

        internal static string RunAsAdministrator {
            get {
                return ResourceManager.GetString("RunAsAdministrator", resourceCulture);
            }
        }

        internal static string SelectErpInstallPatch {
            get {
                return ResourceManager.GetString("SelectErpInstallPatch", resourceCulture);
            }
        }

        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
