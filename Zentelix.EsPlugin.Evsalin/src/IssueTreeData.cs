/*
 * Issue tree JSON grouped by account set. Data starts empty, so callers can enumerate it without a
 * null check.
 */
using System.Collections.Generic;


namespace Zentelix.EsPlugin.Evsalin
{
    public class IssueTreeData
    {
        public IssueTreeData()
        {
            Data = System.Linq.Enumerable.Empty<IssueTreeItem>();
        }

        public IEnumerable<IssueTreeItem> Data { get; set; }
    }

    public class IssueTreeItem
    {
        public string AccountSetId { get; set; }

        public string AccountSetName { get; set; }

        public string IssueTreeJson { get; set; }
    }
}
