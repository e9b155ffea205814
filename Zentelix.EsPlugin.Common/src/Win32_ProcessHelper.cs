/*
 * Queries WMI formatted per-process performance data and returns one name/value pair per process
 * for the requested property, leaving out Idle and _Total. The searcher is created once and kept
 * in a static field, and each call runs the query again through Get.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Zentelix.EsPlugin.Common
{
    public static class Win32_ProcessHelper
    {
        private static ManagementObjectSearcher Win32ProcessSearcher;
        public static IEnumerable<NameValueTuple> GetProcessValues(string propertyName)
        {
            var result = new List<NameValueTuple>();
            if (Win32ProcessSearcher == null)
                Win32ProcessSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PerfFormattedData_PerfProc_Process ");
            foreach (var obj in Win32ProcessSearcher.Get())
            {
                try
                {
                    var managementObject = (ManagementObject)obj;
                    // If a process's row fails because the property is missing, null or not
                    // parseable as a double, the empty catch drops that process and the others are
                    // unaffected.
                    string name = managementObject["Name"].ToString();
                    // Both names are compared case-insensitively, so IDLE and Idle are treated
                    // alike.
                    if (string.Equals(name, "IDLE", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "_Total", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var value = new NameValueTuple
                    {
                        Name = name,
                        Value = double.Parse(managementObject[propertyName].ToString())
                    };
                    result.Add(value);
                }
                catch
                {

                }
            }
            return result;
        }
    }
    [System.Diagnostics.DebuggerDisplay("{Name}-{Value}")]
    public class NameValueTuple
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
