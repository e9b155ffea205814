using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;

// The plugins share the process-wide provider and the config folder beside bin.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
    internal static class Env
    {
        /// <summary>Writes config/eSClient.cfg with the given products (code, install path).</summary>
        public static void SetProducts(params string[] codeAndPath)
        {
            var config = new EsClientConfig();
            for (int i = 0; i < codeAndPath.Length; i += 2)
                config.CurrentProducts.Add(new CurrentProduct { ProductCode = codeAndPath[i], ErpInstallPath = codeAndPath[i + 1] });
            EsClientConfigUtils.SaveEsClientConfig(config);
        }

        public static PluginExecuteContext Context(params string[] productCodes)
        {
            var products = new Collection<Product>();
            foreach (var code in productCodes)
                products.Add(new Product { ProductCode = code, ServerRoles = new Collection<string>() });
            return new PluginExecuteContext(new PluginConfig(), products, Environment.MachineName);
        }

        public static string NewDir(string name)
        {
            string dir = Path.Combine(PathUtils.RootPath, "work", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void Register<T>(T service)
        {
            ResourceServiceProvider.Default.AddService(typeof(T), service);
        }

        public static void Sql(SqlServerStub.TdsServer server, string db, string sql, params object[] args)
        {
            using (var conn = new SqlConnection("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=" + db + ";User ID=sa;Password=x;Pooling=false"))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Test double of the dispatch container: only its shared product data.</summary>
    internal sealed class TestContainer : IPluginDispatchServiceContainer
    {
        public Dictionary<string, object> ProductCustomData { get; set; } = new Dictionary<string, object>();
        public bool IsStarted { get { return false; } }
        public void Start() { }
        public void Stop() { }
        public void Restart() { }
        public void Restart(string typekey) { }
        public void PrepareDataFiles() { }
    }

    /// <summary>Test double of the DB config service: the databases a test lists.</summary>
    internal sealed class TestDBConfig : IDBConfigService
    {
        public Dictionary<string, List<DBConnectionInfo>> Dic = new Dictionary<string, List<DBConnectionInfo>>();
        public Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic() { return Dic; }
        public List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode) { return Dic[productCode]; }
        public void Reload() { }
    }
}
