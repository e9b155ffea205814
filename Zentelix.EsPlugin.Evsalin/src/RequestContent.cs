/*
 * Body of the single-tree request; the plugin reads only IssueTreeId from it.
 */
namespace Zentelix.EsPlugin.Evsalin
{
    public class RequestContent
    {
        public string AccountSetId { get; set; }

        public string IssueTreeId { get; set; }
    }
}
