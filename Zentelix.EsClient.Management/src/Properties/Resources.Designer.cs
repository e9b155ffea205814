using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Zentelix.EsClient.Management.Properties
{
    /// <summary>
    /// The strings of Resources.resx; the two status images are PNG files embedded beside it.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Zentelix.EsClient.Management.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap success_16
        {
            get { return LoadImage("success_16.png"); }
        }

        internal static Bitmap fail_16
        {
            get { return LoadImage("fail_16.png"); }
        }

        private static Bitmap LoadImage(string fileName)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Zentelix.EsClient.Management.Properties." + fileName))
            using (var image = new Bitmap(stream))
            {
                return new Bitmap(image);
            }
        }

        internal static string AddDBConnection
        {
            get { return ResourceManager.GetString("AddDBConnection", resourceCulture); }
        }

        internal static string PleaseSelectRemoveProductDB
        {
            get { return ResourceManager.GetString("PleaseSelectRemoveProductDB", resourceCulture); }
        }

        internal static string Remind
        {
            get { return ResourceManager.GetString("Remind", resourceCulture); }
        }

        internal static string RemoveDBConnection
        {
            get { return ResourceManager.GetString("RemoveDBConnection", resourceCulture); }
        }

        internal static string RemoveProductDBTip1
        {
            get { return ResourceManager.GetString("RemoveProductDBTip1", resourceCulture); }
        }

        internal static string RemoveProductDBTip2
        {
            get { return ResourceManager.GetString("RemoveProductDBTip2", resourceCulture); }
        }

        internal static string RemoveSuccess
        {
            get { return ResourceManager.GetString("RemoveSuccess", resourceCulture); }
        }

        internal static string Save
        {
            get { return ResourceManager.GetString("Save", resourceCulture); }
        }

        internal static string SaveNotSelectedDBConnection
        {
            get { return ResourceManager.GetString("SaveNotSelectedDBConnection", resourceCulture); }
        }

        internal static string SaveSuccess
        {
            get { return ResourceManager.GetString("SaveSuccess", resourceCulture); }
        }

        internal static string TMCProtocol
        {
            get { return ResourceManager.GetString("TMCProtocol", resourceCulture); }
        }

        internal static string Warning
        {
            get { return ResourceManager.GetString("Warning", resourceCulture); }
        }

        internal static string addreError
        {
            get { return ResourceManager.GetString("addreError", resourceCulture); }
        }

        internal static string error
        {
            get { return ResourceManager.GetString("error", resourceCulture); }
        }

        internal static string getAuthorizationCodeError
        {
            get { return ResourceManager.GetString("getAuthorizationCodeError", resourceCulture); }
        }

        internal static string getLocalIpError
        {
            get { return ResourceManager.GetString("getLocalIpError", resourceCulture); }
        }

        internal static string inputUserAccount_PWD
        {
            get { return ResourceManager.GetString("inputUserAccount_PWD", resourceCulture); }
        }

        internal static string join
        {
            get { return ResourceManager.GetString("join", resourceCulture); }
        }

        internal static string lanFail
        {
            get { return ResourceManager.GetString("lanFail", resourceCulture); }
        }

        internal static string lochost
        {
            get { return ResourceManager.GetString("lochost", resourceCulture); }
        }

        internal static string locproduceInfo
        {
            get { return ResourceManager.GetString("locproduceInfo", resourceCulture); }
        }

        internal static string loginFail
        {
            get { return ResourceManager.GetString("loginFail", resourceCulture); }
        }

        internal static string run
        {
            get { return ResourceManager.GetString("run", resourceCulture); }
        }

        internal static string servercom
        {
            get { return ResourceManager.GetString("servercom", resourceCulture); }
        }

        internal static string startServer
        {
            get { return ResourceManager.GetString("startServer", resourceCulture); }
        }

        internal static string startup
        {
            get { return ResourceManager.GetString("startup", resourceCulture); }
        }

        internal static string stopServen
        {
            get { return ResourceManager.GetString("stopServen", resourceCulture); }
        }

        internal static string userProtocol
        {
            get { return ResourceManager.GetString("userProtocol", resourceCulture); }
        }

        internal static string RemoveDBNotFound
        {
            get { return ResourceManager.GetString("RemoveDBNotFound", resourceCulture); }
        }

        internal static string DuplicateServerNameProduct
        {
            get { return ResourceManager.GetString("DuplicateServerNameProduct", resourceCulture); }
        }

        internal static string SaveDBConnectSettingError
        {
            get { return ResourceManager.GetString("SaveDBConnectSettingError", resourceCulture); }
        }
    }
}
