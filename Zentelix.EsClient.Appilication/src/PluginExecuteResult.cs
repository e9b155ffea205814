namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// What a plugin run returns: whether its data goes to the cloud, and the data.
    /// </summary>
    public class PluginExecuteResult
    {
        public PluginExecuteResult(bool needUpload)
            : this(needUpload, null)
        {
        }

        public PluginExecuteResult(bool needUpload, string dataContent)
        {
            NeedUpload = needUpload;
            DataContent = dataContent;
        }

        public bool NeedUpload { get; private set; }

        public string DataContent { get; private set; }
    }
}
