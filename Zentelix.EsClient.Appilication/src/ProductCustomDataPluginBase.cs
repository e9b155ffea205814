using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Product-specific subclasses supply the data, and Execute stores one ProductCustomData entry
    /// per current product in the shared dispatch container.
    /// </summary>
    public abstract class ProductCustomDataPluginBase
        : Zentelix.Common.ServiceComponent, IPlugin, IProductCustomDataService
    {
        const string LogFileName = "ProductCustomDataPlugin";

        public PluginExecuteContext PluginExecuteContext { get; set; }


        public abstract FTPAccount GetErpPatchFTPAccount();

        public abstract string GetProductVersion();

        public abstract List<AccountSet> GetProductAccountSets();

        public abstract string GetExtendData();


		public abstract string GetProgramVersion();

        private IPluginDispatchServiceContainer _pluginServiceContainer;
        private IPluginDispatchServiceContainer PluginServiceContainer
        {
            get
            {
                // Resolved lazily and cached. While the lookup returns null it is retried on each
                // access, and the data is not stored.
                return _pluginServiceContainer ??
                    (_pluginServiceContainer = (IPluginDispatchServiceContainer)ResourceServiceProvider.GetService(typeof(IPluginDispatchServiceContainer), null));
            }
        }

        protected string ProductCode { get; set; }

        protected string ProgramVersion { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                foreach (var product in PluginExecuteContext.CurrentProducts)
                {
                    // Set before the abstract getters run, so a subclass can read ProductCode to
                    // know which product is being queried. ExceptionLog also uses it to pick its
                    // log file.
                    ProductCode = product.ProductCode;

                    var productCustomData = new ProductCustomData
                    {
                        ProductVersion = GetProductVersion(),
                        ProductAccountSets = GetProductAccountSets(),
                        ErpPatchFTPAccount = GetErpPatchFTPAccount(),
                        ExtendData = GetExtendData(),
						ProgramVersion=GetProgramVersion()
                    };

                    if (PluginServiceContainer != null)
                    {
                        // Replaces an existing entry, so each product keeps only its most recent
                        // data.
                        if (PluginServiceContainer.ProductCustomData.ContainsKey(ProductCode))
                            PluginServiceContainer.ProductCustomData[ProductCode] = productCustomData;
                        else
                            PluginServiceContainer.ProductCustomData.Add(ProductCode, productCustomData);
                    }
                }

            }
            catch (Exception ex)
            {
                // One exception stops processing of the remaining products in this run.
                ExceptionLog("GetERPCustomData Failed", ex);
            }

            return new PluginExecuteResult(false, "");
        }

        #region Base Method

        protected void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException("ProductCustomDataPlugin_" + ProductCode, content, ex);
        }

        #endregion
    }
}
