/*
 * Reads performance counter definitions from an XML resource embedded in the assembly, samples
 * each counter on the local machine and returns the readings as a JSON PerformCounterSummary. Each
 * definition's CounterInformation string is split on backslashes into category, counter, an
 * optional instance and an optional Y flag. That shape decides whether the definition produces one
 * value, one value per matching process, one per network interface, or an empty placeholder.
 * Sampling sleeps 200 ms per counter instance, so run time grows with the number of definitions
 * and matching instances.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Zentelix.EsClient.Appilication;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Globalization;
namespace Zentelix.EsPlugin.Common
{
    public class PerformCounterSummaryPlugin:IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        public PluginExecuteResult Execute()
        {
            var performanceSummary = new PerformCounterSummary(){
                PerformCounters=ReadPerformCounter()};
            // Always reports success; a counter that fails to read shows up as the value -2 rather
            // than as a failed result.
            return new PluginExecuteResult(true,SerializationUtils.JsonSerialization(performanceSummary));
        }
        private Collection<PerformCounter> ReadPerformCounter()
        {
            var perfCounters = new Collection<PerformCounter>();           
            var executingAssembly=Assembly.GetExecutingAssembly();
            // The resource name is built from this class's namespace, so the XML file must be
            // embedded as Zentelix.EsPlugin.Common.PerformanceCounterList.xml; a missing resource
            // gives a null stream.
            var pawerShellStream = executingAssembly.GetManifestResourceStream(typeof(PerformCounterSummaryPlugin).Namespace + ".PerformanceCounterList.xml");
            var setting=SerializationUtils.XmlDeserialize<PerformCounterList>(pawerShellStream);
            foreach (PerformCounterServiceDefinition perfCounterServiceDefinition in setting.PerformCounterServiceDefinitions)
            {
                // Example: "Process\% Processor Time\w3wp\Y" gives category Process, counter %
                // Processor Time, instance filter w3wp and the multi-instance flag. A string with
                // no backslash makes sp[1] throw and aborts the whole read.
                string[] sp = perfCounterServiceDefinition.CounterInformation.Split('\\');
                string categoryName = sp[0];
                string counterName = sp[1];
                string instanceName = "";
                bool multiTerminalServiceType = false;
                if (sp.Length > 2)
                {
                    instanceName = sp[2];
                }
                if (sp.Length > 3)
                {
                    multiTerminalServiceType = sp[3] == "Y";
                }                
                // Enumerates instances of the Process category, not of categoryName, and keeps
                // every instance whose name contains the filter, so w3wp also matches w3wp#1. Each
                // match becomes its own entry, named after the instance.
                if (multiTerminalServiceType)
                {
                    var category = new PerformanceCounterCategory("Process");
                    string[] instanceNames = category.GetInstanceNames();
                    foreach (string instancename in instanceNames)
                    {
                        if (instancename.Contains(instanceName))
                        {
                            perfCounters.Add(new PerformCounter
                            {
                                Source = counterName,
                                Name = instancename,
                                value = GetPerfCount(categoryName, counterName, instancename).ToString()
                            });
                        }
                    }
                }
                else if (categoryName == "Network Interface")
                {
                    // Every network interface instance is read; the configured instance name is
                    // not used as a filter here.
                    var category = new PerformanceCounterCategory("Network Interface");
                    var instanceNames = category.GetInstanceNames();
                    foreach (string instancename in instanceNames)
                    {
                        perfCounters.Add(new PerformCounter
                        {
                            Source = counterName,
                            Name = instancename,
                            value = GetPerfCount(categoryName, counterName, instancename).ToString()
                        });
                    }
                }
                else if (categoryName.Contains("ServiceModelService"))
                {
                    // Categories containing ServiceModelService are not sampled; an entry with
                    // empty Name and value is added so the counter still appears in the output.
                    perfCounters.Add(new PerformCounter
                    {
                        Source = counterName,
                        Name = "",
                        value = ""
                    });

                }
                else
                {
                    string perfCountValue;
                    // An empty instance name selects the overload that takes no instance.
                    if (instanceName == "")
                    {
                        perfCountValue = GetPerfCount(categoryName, counterName).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        perfCountValue = GetPerfCount(categoryName, counterName, instanceName).ToString(CultureInfo.InvariantCulture);
                    }
                    perfCounters.Add(new PerformCounter
                    {
                        Source = counterName,
                        Name = "",
                        value = perfCountValue
                    });
                }
            }          
            return perfCounters;
        }
        /// <summary>
        /// Rate counters return 0 on their first NextValue call, so the first call only primes the
        /// counter and the second, taken 200 ms later, is the value reported. Any exception, such
        /// as an unknown category, counter or instance, yields -2.
        /// </summary>
        private float GetPerfCount(string categoryName, string counterName, string instance)
        {
            var pc = new PerformanceCounter
            {
                CategoryName = categoryName,
                CounterName = counterName,
                InstanceName = instance,
                MachineName = ".",
                ReadOnly = true
            };
            try
            {

                pc.NextValue();
                Thread.Sleep(200);
                if (pc != null)
                {
                    return pc.NextValue();
                }
            }
            catch (Exception)
            {
                return -2;
            }          
            return -1;
            
        }
        /// <summary>
        /// Same two-sample read as the overload above, for counters that have no instance name.
        /// </summary>
        private float GetPerfCount(string categoryName, string counterName)
        {
            var pc = new PerformanceCounter
            {
                CategoryName = categoryName,
                CounterName = counterName
            };
            try
            {

                pc.NextValue();
                Thread.Sleep(200);
                if (pc != null)
                {
                    return pc.NextValue();
                }
            }
            catch (Exception)
            {
                return -2;
            }
            return -1;
        }
    }
    /// <summary>
    /// JSON payload of the summary plugin; the constructor makes sure a new instance starts with an
    /// empty, non-null collection.
    /// </summary>
    public class PerformCounterSummary
    {
        public PerformCounterSummary()
        {
            PerformCounters = new Collection<PerformCounter>();
        }
        public Collection<PerformCounter> PerformCounters { get; set; }
    }
    public struct PerformCounter
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string value { get; set; }
    }
    [System.Xml.Serialization.XmlType("PerformCounterList")]
    public class PerformCounterList
    {
        public PerformCounterList()
        {
            PerformCounterServiceDefinitions = new Collection<PerformCounterServiceDefinition>();
        }
        [System.Xml.Serialization.XmlArray("PerformCounterServiceDefinitions")]
        public Collection<PerformCounterServiceDefinition> PerformCounterServiceDefinitions { get; set; }
    }
    /// <summary>
    /// One entry of the embedded XML list; only CounterInformation is used when sampling.
    /// </summary>
    public class PerformCounterServiceDefinition
    {
        public string ApplyScope { get; set; }
        public string Description { get; set; }
        public string CounterInformation { get; set; }
    }
}
