namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    /// <summary>
    /// 防毒狀態解碼: Windows Security Center AntivirusProduct.productState holds three bytes,
    /// provider (bits 16-23), scanner state (bits 8-15) and signature state (bits 0-7).
    /// </summary>
    public static class Antivirus
    {
        public class Result
        {
            /// <summary>signatures out of date (signature byte 0x10)</summary>
            public bool Outdated { get; set; }

            /// <summary>scanner not off (scanner byte other than 0x00)</summary>
            public bool Enabled { get; set; }

            /// <summary>real-time scanning on (scanner byte bit 0x10)</summary>
            public bool Scanning { get; set; }
        }

        public static Result Decode(int productState)
        {
            int scanner = (productState >> 8) & 0xFF;
            int signature = productState & 0xFF;
            return new Result
            {
                Outdated = (signature & 0x10) != 0,
                Enabled = scanner != 0,
                Scanning = (scanner & 0x10) != 0
            };
        }
    }
}
