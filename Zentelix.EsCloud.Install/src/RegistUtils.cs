/*
 * Reads and writes values under HKEY_LOCAL_MACHINE subkeys, wrapping failures in
 * EsCloudInstallException with a message naming the key and value.
 */
using System;
using Microsoft.Win32;

namespace Zentelix.EsCloud.Install
{
    public class RegistUtils
    {
        /// <summary>
        /// Returns null when the subkey is missing. When the value is missing, GetValue returns
        /// null and ToString throws, which arrives as EsCloudInstallException. Non-string values
        /// come back through ToString.
        /// </summary>
        public static string GetStringValue(string subKeyName, string optionName)
        {
            try
            {
                var registKey = GetRegistKey(subKeyName, false);
                if (registKey == null)
                {
                    return null;
                }
                return registKey.GetValue(optionName).ToString();
            }
            catch (Exception exception)
            {
                throw new EsCloudInstallException(string.Format(Resource.GetRegistValueFailed, subKeyName, optionName), exception);
            }
        }

        private static RegistryKey GetRegistKey(string subKeyName, bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(subKeyName,writable);
        }

        private static RegistryKey CreateRegistKey(string subKeyName)
        {
            var key = Registry.LocalMachine.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            return key;
        }
        /// <summary>
        /// The subkey is opened writable but never created, so a missing key makes the call on null
        /// throw and the caller gets EsCloudInstallException. Writing under HKEY_LOCAL_MACHINE also
        /// needs administrator rights.
        /// </summary>
        public static void SetValue(string subKeyName, string optionName, object value)
        {
            try
            {
                var registKey = GetRegistKey(subKeyName, true);
                registKey.SetValue(optionName, value);
            }
            catch (Exception exception)
            {
                throw new EsCloudInstallException(string.Format(Resource.SetRegistValueFailed, subKeyName, optionName, value), exception);
            }       
        }
    }
}
