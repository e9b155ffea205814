namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The answer of IEsClientERPVersionCheckService.CheckE10PatchVersion (a contract without an
    /// implementation in this program).
    /// </summary>
    public class VersionCheckResponse : EsResult
    {
    }
}
