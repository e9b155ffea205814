/*
 * Answers a remote request with the ITM issue tree list wrapped in a single "Default" account set.
 * If the message body names an issue, the root whose key matches that issue's tree key is expanded
 * with its full subtree, and Path is set to the chain of keys from root to the matched node.
 * Solution converts nodes recursively and records the match in _targetLeaf, and
 * FindIndicatorFullPath then walks Parent links back up. _pluginData and _targetLeaf are shared
 * fields rebuilt under one lock on each call, and the result is the serialized _pluginData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin
{
    public class OMPCloudUploadIssueTreeListYFPlugin : LogServiceBase, IRemotePlugin
    {
        /// <summary>
        /// Each access reads the config file again, so an edited address applies to the next call
        /// and an empty one throws on every call.
        /// </summary>
        private string ITMServiceHost
        {
            get { return _configService.GetITMServiceHost(); }
        }

        IConfigService _configService = null;
        IWebRequestService _webRequestService = null;

        public OMPCloudUploadIssueTreeListYFPlugin()
        {
            _configService = new ConfigService();
            _webRequestService = new WebRequestService();
        }

        /// <summary>
        /// Sends this plugin's log entries to a named log.
        /// </summary>
        public override string LogFileName { get { return "DataCollection_OMPCloudUploadIssueTreeListYF"; } }

        private readonly object _syncRoot = new object();
        IssueTreeListData _pluginData = null;
        /// <summary>
        /// Set by Solution when a node's key equals the target id; it is cleared at the start of
        /// every call.
        /// </summary>
        PluginIssueTree _targetLeaf = null;

        #region IRemotePlugin 成员

        public PluginExecuteContext PluginExecuteContext
        {
            get;
            set;
        }

        /// <summary>
        /// The plain Execute entry point always reports failure with empty content; all work is
        /// done in ExecuteByRemote.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            return new PluginExecuteResult(false, string.Empty);
        }

        public PluginExecuteResult ExecuteByRemote(Zentelix.EsClient.Appilication.DispatchMessage message)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            PluginExecuteResult result = null;

            try
            {
                // Calls are serialized on one shared lock object; each call gets a fresh
                // IssueTreeListData and a cleared target leaf.
                lock (_syncRoot)
                {
                    _pluginData = new IssueTreeListData();
                    _targetLeaf = null;
                    IList<IssueTreeListItem> issueTreeListItems = new List<IssueTreeListItem>();
                    // Every result has exactly one account set item, with the fixed id and name
                    // "Default".
                    IssueTreeListItem issueTreeListItem = new IssueTreeListItem() { AccountSetId = "Default", AccountSetName = "Default" };
                    issueTreeListItems.Add(issueTreeListItem);
                    _pluginData.Data = issueTreeListItems;

                    string goalAchieveUrl = ITMServiceHost;
                    // Makes sure the base ends with a slash, so the service names below can be
                    // appended directly.
                    goalAchieveUrl = goalAchieveUrl.EndsWith("/") ? goalAchieveUrl : goalAchieveUrl + "/";

                    string getIssueTreeListUrl = goalAchieveUrl + "GetIssueTreeList";
                    // The reply is cast to JArray, and its first element holds the root list. It
                    // is serialized again so it can be read into typed nodes, then sorted by
                    // Title.
                    JArray tokens = (JArray)_webRequestService.PostToJToken(getIssueTreeListUrl, string.Empty);
                    string issueTreeListJson = JsonConvert.SerializeObject(tokens[0]);
                    issueTreeListItem.IssueTreeList = JsonConvert.DeserializeObject<IEnumerable<PluginIssueTree>>(issueTreeListJson).OrderBy(as_ => as_.Title).ToList();

                    // With an empty body, only the sorted root list is returned, with no children
                    // and an empty Path.
                    if (!string.IsNullOrEmpty(message.body.content))
                    {
                        RequestBody requestBody = JsonConvert.DeserializeObject<RequestBody>(message.body.content);

                        if (!string.IsNullOrEmpty(requestBody.IssueTreeDid))
                        {
                            string kpiCycles = string.Empty;
                            string targetId = string.Empty;

                            getIssueTreeListUrl = goalAchieveUrl + "GetIssueTreeByIssueId/" + requestBody.IssueTreeDid;
                            tokens = (JArray)_webRequestService.PostToJToken(getIssueTreeListUrl, string.Empty);
                            issueTreeListJson = JsonConvert.SerializeObject(tokens[0]);
                            // The first record of the lookup gives the tree key to expand and the
                            // KPI cycles copied onto every node of that tree.
                            IssueTreeInformation issueTreeInformation = JsonConvert.DeserializeObject<IEnumerable<IssueTreeInformation>>(issueTreeListJson).FirstOrDefault();

                            targetId = issueTreeInformation?.Key;
                            kpiCycles = issueTreeInformation?.KpiCycles;

                            foreach (PluginIssueTree root in issueTreeListItem.IssueTreeList)
                            {
                                // Each root is marked as a branch with Type "0", so Selectable is
                                // false for all roots.
                                root.IsLeaf = false;
                                root.Type = "0";

                                // Only a root whose key equals the looked-up tree key is expanded,
                                // and that takes one more GetIssueTree call.
                                if (requestBody != null && !string.IsNullOrEmpty(targetId) && targetId == root.Key)
                                {
                                    getIssueTreeListUrl = goalAchieveUrl + "GetIssueTree/" + targetId;
                                    issueTreeListJson = _webRequestService.Post(getIssueTreeListUrl, string.Empty);
                                    IEnumerable<IssueTree> issueTrees = JsonConvert.DeserializeObject<IEnumerable<IssueTree>>(issueTreeListJson);
                                    IssueTree issueTree = issueTrees != null ? issueTrees.First() : null;
                                    // Each top-level child of the fetched tree becomes a node
                                    // under the root, linked back through Parent so the path walk
                                    // can reach the root.
                                    foreach (IssueTree item in issueTree?.Child)
                                    {
                                        PluginIssueTree pluginIssueTree = new PluginIssueTree();
                                        Solution(item, pluginIssueTree, kpiCycles, targetId);
                                        pluginIssueTree.Parent = root;
                                        root.Children.Add(pluginIssueTree);
                                    }
                                }
                            }

                            // Path is set only when some converted node's key matched targetId;
                            // otherwise it stays empty.
                            if (_targetLeaf != null)
                                FindIndicatorFullPath(issueTreeListItem, _targetLeaf, string.Empty);
                        }
                    }

                    // Parent is ignored by the serializer, so the two-way links do not make the
                    // output recursive.
                    result = new PluginExecuteResult(true, JsonConvert.SerializeObject(_pluginData));
                }
            }
            catch (Exception ex)
            {
                // Any failure in the call is logged and turned into an unsuccessful result with
                // empty content; the run time is logged either way.
                RecordException("执行插件失败", ex);
                result = new PluginExecuteResult(false, string.Empty);
            }

            stopwatch.Stop();
            RecordInformation("OMPCloudUploadIssueTreeListYFPlugin execute time: " + stopwatch.Elapsed.TotalSeconds);
            return result;
        }
        #endregion

        /// <summary>
        /// Copies one node and its subtree into PluginIssueTree form. The key is the lowercased Id,
        /// or a new Guid when Id is empty, and every node gets the same kpiCycles. Children are
        /// converted before this node's own key is compared with targetId. The comparison is exact
        /// and case-sensitive, so "AB12" as an Id becomes "ab12" and matches only a targetId of
        /// "ab12".
        /// </summary>
        void Solution(IssueTree issueTree, PluginIssueTree pluginIssueTree, string kpiCycles, string targetId)
        {
            pluginIssueTree.Key = string.IsNullOrEmpty(issueTree.Id)? Guid.NewGuid().ToString(): issueTree.Id.ToLower();

            pluginIssueTree.Title = issueTree.Text;
            pluginIssueTree.Type = issueTree.Type;
            pluginIssueTree.kpiCycles = kpiCycles;
            // Child must be non-null here, because Count is called on it directly.
            if (issueTree.Child.Count() > 0)
            {
                ICollection<PluginIssueTree> children = new Collection<PluginIssueTree>();
                foreach (IssueTree item in issueTree.Child)
                {
                    PluginIssueTree pluginIssueTreeChild = new PluginIssueTree();
                    Solution(item, pluginIssueTreeChild, kpiCycles, targetId);
                    pluginIssueTreeChild.Parent = pluginIssueTree;
                    children.Add(pluginIssueTreeChild);
                }
                pluginIssueTree.Children = children;
                // This branch runs only when Child has items, so IsLeaf comes out false.
                pluginIssueTree.IsLeaf = pluginIssueTree.Children.Count() == 0;
            }
            else
            {
                pluginIssueTree.IsLeaf = true;
            }

            // A later match overwrites an earlier one, so the last matching node in traversal
            // order becomes _targetLeaf.
            if (pluginIssueTree.Key == targetId)
                _targetLeaf = pluginIssueTree;
        }

        /// <summary>
        /// Builds the path by putting each ancestor's key in front while walking up Parent links,
        /// and stops at a node with no parent. Example: root "r", child "c", leaf "l" gives "l",
        /// then "c/l", then "r/c/l", which splits to ["r","c","l"].
        /// </summary>
        void FindIndicatorFullPath(IssueTreeListItem issueTree, PluginIssueTree targetLeaf, string path)
        {
            path = string.IsNullOrEmpty(path) ? targetLeaf.Key : targetLeaf.Key + "/" + path;
            if (targetLeaf.Parent != null)
                FindIndicatorFullPath(issueTree, targetLeaf.Parent, path);
            else
                issueTree.Path = path.Split('/');
        }
    }

    /// <summary>
    /// Body of the remote message; an empty IssueTreeDid skips the expansion.
    /// </summary>
    public class RequestBody
    {
        public string IssueTreeDid { get; set; }
    }

    /// <summary>
    /// One record from GetIssueTreeByIssueId: the tree key, its title and its KPI cycles.
    /// </summary>
    public class IssueTreeInformation
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string KpiCycles { get; set; }
    }

    /// <summary>
    /// Top-level result; Data starts empty and is replaced with the single "Default" item.
    /// </summary>
    public class IssueTreeListData
    {
        public IssueTreeListData()
        {
            Data = Enumerable.Empty<IssueTreeListItem>();
        }

        public IEnumerable<IssueTreeListItem> Data { get; set; }
    }

    /// <summary>
    /// Path defaults to an empty sequence, so it serializes as [] when no node matched.
    /// </summary>
    public class IssueTreeListItem
    {
        public IssueTreeListItem()
        {
            IssueTreeList = Enumerable.Empty<PluginIssueTree>();
            Path = Enumerable.Empty<string>();
        }

        public string AccountSetId { get; set; }

        public string AccountSetName { get; set; }

        public IEnumerable<PluginIssueTree> IssueTreeList { get; set; }

        public IEnumerable<string> Path { get; set; }
    }

    /// <summary>
    /// Node sent to the caller. The constructor gives every node an empty Children collection,
    /// which roots read from the list reply rely on when children are added.
    /// </summary>
    public class PluginIssueTree
    {
        public PluginIssueTree()
        {
            Children = new Collection<PluginIssueTree>();
        }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Type is not serialized; it is read only through Selectable.
        /// </summary>
        [JsonIgnore]
        public string Type { get; set; }

        [JsonProperty("kpiCycles")]
        public string kpiCycles { get; set; }

        [JsonIgnore]
        public PluginIssueTree Parent { get; set; }

        [JsonProperty("children")]
        public ICollection<PluginIssueTree> Children { get; set; }

        [JsonProperty("isLeaf")]
        public bool IsLeaf { get; set; }

        /// <summary>
        /// True only for nodes whose Type is "2"; it is computed on read and serialized as
        /// "selectable".
        /// </summary>
        [JsonProperty("selectable")]
        public bool Selectable
        {
            get
            {
                return Type == "2";
            }            
        }
    }
}
