namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Extends EsResult with the license, proxy and consent values.
    /// </summary>
    public class TestConnectionResult : EsResult
    {
        public string CustomerID { get; set; }

        public string EsAccount { get; set; }

        public string ServiceCode { get; set; }

        public string RegisterCode { get; set; }

        public string ProxyAddress { get; set; }

        public bool AgreeToUxImproving { get; set; }

        public bool AgreeToE10Examination { get; set; }

        public bool AgreeToTMS { get; set; }
    }
}
