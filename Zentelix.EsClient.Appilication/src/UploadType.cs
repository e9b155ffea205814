namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Member names are used as they are.
    /// </summary>
    public enum UploadType
    {
        I,
        T
    }
}
