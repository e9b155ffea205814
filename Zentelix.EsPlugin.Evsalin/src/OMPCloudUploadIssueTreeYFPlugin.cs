/*
 * Answers a remote request for one issue tree. It fetches the tree named by IssueTreeId from the
 * ITM service and converts it recursively into PluginIssueTree nodes, which are returned as JSON.
 * The KPI cycles come from a second lookup on the first node in the tree that has a non-blank Id,
 * and are copied onto every node. Each call runs under one instance lock, and any failure is
 * logged and returned as an unsuccessful result.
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

namespace Zentelix.EsPlugin.Evsalin
{
    public class OMPCloudUploadIssueTreeYFPlugin : LogServiceBase, IRemotePlugin
    {
        /// <summary>
        /// Reads the config file on every access, so an address change applies to the next call.
        /// </summary>
        private string ITMServiceHost
        {
            get { return _configService.GetITMServiceHost(); }
        }

        IConfigService _configService = null;
        IWebRequestService _webRequestService = null;
        Object _lockobject = new Object();

        public OMPCloudUploadIssueTreeYFPlugin()
        {
            _configService = new ConfigService();
            _webRequestService = new WebRequestService();
        }

        public override string LogFileName { get { return "DataCollection_OMPCloudUploadIssueTreeYF"; } }

        public PluginExecuteContext PluginExecuteContext
        {
            get;
            set;
        }

        public PluginExecuteResult Execute()
        {
            return new PluginExecuteResult(false, string.Empty);
        }

        /// <summary>
        /// The lock wraps the try block, so concurrent calls on one instance run one at a time,
        /// including their service calls.
        /// </summary>
        public PluginExecuteResult ExecuteByRemote(Zentelix.EsClient.Appilication.DispatchMessage message)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            PluginExecuteResult result = null;

            lock (_lockobject)
            {
                try
                {
                    // The body must be JSON with IssueTreeId; a null or malformed body lands in
                    // the catch block.
                    RequestContent requestContent = JsonConvert.DeserializeObject<RequestContent>(message.body.content);

                    string goalAchieveUrl = ITMServiceHost;
                    goalAchieveUrl = goalAchieveUrl.EndsWith("/") ? goalAchieveUrl : goalAchieveUrl + "/";

                    string getIssueTreeUrl = goalAchieveUrl + "GetIssueTree/" + requestContent.IssueTreeId;
                    string response = _webRequestService.Post(getIssueTreeUrl, string.Empty);
                    IEnumerable<IssueTree> issueTrees = JsonConvert.DeserializeObject<IEnumerable<IssueTree>>(response);

                    // issueTrees.First() requires a non-empty reply; the same first tree is used
                    // for the KPI lookup and the conversion.
                    string kpiCycles = GetKpiCycles(goalAchieveUrl, issueTrees.First());

                    PluginIssueTree pluginIssueTree = new PluginIssueTree();
                    Solution(pluginIssueTree, issueTrees.First(), kpiCycles);

                    result = new PluginExecuteResult(true, JsonConvert.SerializeObject(pluginIssueTree));
                }
                catch (Exception ex)
                {
                    RecordException("执行插件失败", ex);
                    result = new PluginExecuteResult(false, string.Empty);
                }
            }

            stopwatch.Stop();
            RecordInformation("OMPCloudUploadIssueTreeYFPlugin execute time: " + stopwatch.Elapsed.TotalSeconds);
            return result;
        }

        /// <summary>
        /// Converts the tree recursively. Unlike the list plugin, the Id is copied unchanged, with
        /// no lowercasing or Guid fallback, and Parent links are not set.
        /// </summary>
        void Solution(PluginIssueTree pluginIssueTree, IssueTree issueTree, string kpiCycles)
        {
            pluginIssueTree.Key = issueTree.Id;

            pluginIssueTree.Title = issueTree.Text;
            pluginIssueTree.Type = issueTree.Type;
            pluginIssueTree.kpiCycles = kpiCycles;
            // Child must be non-null for Count to run.
            if (issueTree.Child.Count() > 0)
            {
                ICollection<PluginIssueTree> children = new Collection<PluginIssueTree>();
                foreach (IssueTree item in issueTree.Child)
                {
                    PluginIssueTree pluginIssueTreeChild = new PluginIssueTree();
                    Solution(pluginIssueTreeChild, item, kpiCycles);
                    children.Add(pluginIssueTreeChild);
                }
                pluginIssueTree.Children = children;
                pluginIssueTree.IsLeaf = pluginIssueTree.Children.Count() == 0;
            }
            else
            {
                pluginIssueTree.IsLeaf = true;
            }
        }

        /// <summary>
        /// Finds the first non-blank Id by depth-first search and returns the KpiCycles of the
        /// first record GetIssueTreeByIssueId gives for it. Example: a root with blank Id whose
        /// children are A (blank Id, child X with Id "x1") and B (Id "b1") gives "x1". Once found,
        /// the guard at the top stops the rest of the search.
        /// </summary>
        string GetKpiCycles(string host, IssueTree issueTree)
        {
            string issueId = string.Empty;
            // The delegate is declared before it is assigned so that the lambda can call itself
            // recursively.
            Action<IssueTree> FindTheFirstIssue = null;
            FindTheFirstIssue = (as_) =>
            {
                if (!string.IsNullOrWhiteSpace(issueId)) return;
                if (!string.IsNullOrWhiteSpace(as_.Id))
                {
                    issueId = as_.Id;
                }
                else
                {
                    foreach (IssueTree item in as_.Child)
                    {
                        FindTheFirstIssue.Invoke(item);
                    }
                }
            };

            FindTheFirstIssue.Invoke(issueTree);

            // If no node has an Id, issueId stays empty and the request goes to the bare service
            // path.
            var tokens = _webRequestService.PostToJToken(host + "GetIssueTreeByIssueId/" + issueId, string.Empty);
            string issueTreeListJson = JsonConvert.SerializeObject(tokens[0]);
            IssueTreeInformation issueTreeInformation = JsonConvert.DeserializeObject<IEnumerable<IssueTreeInformation>>(issueTreeListJson).FirstOrDefault();
            return issueTreeInformation.KpiCycles;
        }
    }
}
