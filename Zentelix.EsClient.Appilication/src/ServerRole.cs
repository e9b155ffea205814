/*
 * Defines the server role names as string constants and gives checks that tell whether a
 * collection of role names grants a particular role. Each check returns true when the collection
 * holds the wildcard role or the specific role, written either exactly as the upper-case constant
 * or as its lower-case form. Matching is exact string equality, so mixed-case entries such as
 * "ApServer" do not match. AllRoles lists the concrete roles without the wildcard.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zentelix.EsClient.Appilication
{
    public static class ServerRole
    {
        /// <summary>
        /// Wildcard role: its presence makes every Contain check below return true.
        /// </summary>
        public const string All = "ALL";
        public const string APServer = "APSERVER";
        public const string ProxyServer = "PROXYSERVER";
        public const string DBServer = "DBSERVER";
        public const string WebServer = "WEBSERVER";
        public const string LicenseServer = "LICENSESERVER";
        public const string DeployServer = "DEPLOYSERVER";
        public const string ReportServer = "REPORTSERVER";
        public const string GuardServer = "GUARDSERVER";
        public const string CrmServer = "CRMSERVER";

        /// <summary>
        /// Example: a collection holding "apserver" or "all" returns true, while one holding only
        /// "ApServer" returns false. A null collection throws NullReferenceException on the first
        /// Contains call.
        /// </summary>
        public static bool ContainAPServer(Collection<string> serverRoles)
        {
            // The wildcard is tested first, so a collection that grants every role needs no
            // specific entry.
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.APServer) || serverRoles.Contains(APServer.ToLower());
        }

        public static bool ContainProxyServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.ProxyServer) || serverRoles.Contains(ProxyServer.ToLower());
        }

        public static bool ContainReportServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.ReportServer) || serverRoles.Contains(ReportServer.ToLower());
        }

        public static bool ContainDBServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.DBServer) || serverRoles.Contains(DBServer.ToLower());
        }

        public static bool ContainDeployServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.DeployServer) || serverRoles.Contains(DeployServer.ToLower());
        }

        public static bool ContainWebServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.WebServer) || serverRoles.Contains(WebServer.ToLower());
        }

        public static bool ContainLicenseServer(Collection<string> serverRoles)
        {
            return serverRoles.Contains(ServerRole.All) || serverRoles.Contains(ServerRole.All.ToLower()) || serverRoles.Contains(ServerRole.LicenseServer) || serverRoles.Contains(LicenseServer.ToLower());
        }

        /// <summary>
        /// Holds the nine concrete roles; All is not among them.
        /// </summary>
        public static Collection<string> AllRoles = new Collection<string> { APServer, ProxyServer, DBServer, WebServer, ReportServer, LicenseServer, DeployServer, CrmServer, GuardServer };
    }
}
