using System;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartMonitor;

namespace SmartMonitor.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void EveryPluginClassIsInTheShippedList()
        {
            Env.Init();
            var definition = SerializationUtils.XmlDeserializeFromFile<PluginDefinition>(Path.Combine(Env.Config, "pluginDefinition.list"));
            var registered = definition.PluginConfigs.Select(x => Type.GetType(x.AssemblyQualifiedName)).Where(t => t?.Assembly == typeof(CacheHelper).Assembly);
            var plugins = typeof(CacheHelper).Assembly.GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t));
            Assert.Equal(plugins.Select(t => t.FullName).OrderBy(n => n), registered.Select(t => t.FullName).OrderBy(n => n));
        }
    }
}
