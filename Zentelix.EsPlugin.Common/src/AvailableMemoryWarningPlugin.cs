/*
 * Gives the memory warning base the Windows Memory\Available MBytes counter plus per-process
 * private bytes, rescaled so process values are in megabytes like the counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    public class AvailableMemoryWarningPlugin : PerformCounterWarningWithProcessDataPluginBase
    {
        protected override PerformanceCounter CreatePerformanceCounter()
        {
            return new PerformanceCounter("Memory", "Available MBytes");
        }

        protected override IEnumerable<NameValueTuple> GetProcessValues()
        {
            var listPerformDatas = Win32_ProcessHelper.GetProcessValues("PrivateBytes");
            var listNewPerformDatas = listPerformDatas as NameValueTuple[] ?? listPerformDatas.ToArray();
            foreach (var item in listNewPerformDatas)
            {
                // Dividing twice by 1024 turns bytes into megabytes, e.g. 268435456 becomes 256;
                // each item is changed in place.
                item.Value = item.Value / 1024 / 1024;
            }
            return listNewPerformDatas;
        }
    }
}
