/*
 * Collects the machine name, the current Windows account name and the names of that account's
 * groups. Each group SID is translated to an NTAccount name such as DOMAIN\Group, and any failure
 * returns null instead of a partial object.
 */
using System;
using System.Linq;
using System.Security.Principal;

namespace Zentelix.EsPlugin.Common
{
    public class DomainInfo
    {
        internal static DomainInfo CurrentDomainInfo
        {
            // Builds a new snapshot on every read; nothing is cached.
            get { return CreateCurrentDomainInfo(); }
        }
        private static DomainInfo CreateCurrentDomainInfo()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                Type domaniType = typeof(NTAccount);
                // If even one group SID cannot be translated, Translate throws and the catch
                // returns null for the whole object, so callers such as MachineInfo must accept a
                // null DomainInfo.
                var result = new DomainInfo
                {
                    MachineName = Environment.MachineName,
                    UserName = identity.Name,
                    Groups = identity.Groups != null ? identity.Groups.Select(gr=>gr.Translate(domaniType).Value).ToArray():new string[0]
                };
                return result;
            }
            catch (Exception)
            {
                return null;
            }
           
        }
        /// <summary>
        /// 电脑名
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户组名
        /// </summary>
        public string[] Groups { get; set; }
        
    }
}
