namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// The reply envelope of the cloud calls made by this tool; a code of "0" marks success.
    /// </summary>
    public class ResponseBase
    {
        public string code { get; set; }

        public string errMsg { get; set; }
    }
}
