/*
 * Reads the machine's BIOS manufacturer, family and product name from the HKLM registry into a
 * ModelInfo.
 */
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    public class ModelInfo
    {
        public string SystemManufacturer { get; set; }
        public string SystemFamily { get; set; }
        public string SystemProductName { get; set; }

        /// <summary>
        /// Builds a new instance on every access, so each read queries the registry again.
        /// </summary>
        internal static ModelInfo CurrentModelInfo
        {
            get
            {
                return CreateModelInfo();
            }
        }

        private static ModelInfo CreateModelInfo()
        {
            ModelInfo myModelInfo = new ModelInfo();
            string modelKey = @"HARDWARE\DESCRIPTION\System\BIOS";
            var keyValue = new object();
            // A value that can't be read leaves its property null; the remaining values are still
            // tried.
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("SystemManufacturer", out keyValue, modelKey))
                myModelInfo.SystemManufacturer = keyValue.ToString();
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("SystemFamily", out keyValue, modelKey))
                myModelInfo.SystemFamily = keyValue.ToString();
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("SystemProductName", out keyValue, modelKey))
                myModelInfo.SystemProductName = keyValue.ToString();
            return myModelInfo;
        }
    }
}
