/*
 * Issue tree node as deserialized from the GetIssueTree reply; Child nests further nodes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    public class IssueTree
    {
        public string Id { get; set; }

        public string Text { get; set; }

        public string Type { get; set; }

        public IEnumerable<IssueTree> Child { get; set; }
    }
}
