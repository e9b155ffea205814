using System;
using Microsoft.Win32;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Reads and writes values under HKLM; without a sub key, the client's own key.
    /// </summary>
    public static class RegistryReadWriteHelper
    {
        private const string EsClientKey = @"SOFTWARE\Zentelix\EsClient";

        public static bool TryReadHKLMCurrentValue(string name, out object value, string subKey = null)
        {
            value = null;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.IsNullOrEmpty(subKey) ? EsClientKey : subKey))
                {
                    if (key != null)
                        value = key.GetValue(name);
                }
            }
            catch (Exception ex)
            {
                FileLog.LogException("RegistryReadWriteHelper", "Read " + name, ex);
            }
            return value != null;
        }

        public static void WriteHKLMCurrentValue(string name, object value, string subKey = null)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(string.IsNullOrEmpty(subKey) ? EsClientKey : subKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
