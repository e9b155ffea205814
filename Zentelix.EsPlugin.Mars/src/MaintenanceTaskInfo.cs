/*
 * Turns SQL Server maintenance plan package XML into a flat list of task descriptions, one per
 * backup, shrink, update-statistics, defragment-index or reindex executable. Parse calls
 * InnerParse for each XML string and concatenates the results; InnerParse loads the document,
 * binds the DTS and SQLTask prefixes and hands the root element to FillExecutable. FillExecutable
 * takes the plan name from the root and runs one document-wide XPath query per task type, and
 * FillSubExecutable builds an entry from each match. The nested MaintenancePlanExecutable class
 * also holds a parent and child tree that ToMaintenanceTaskInfos flattens, naming each entry by
 * its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zentelix.EsPlugin.Mars
{
    /// <summary>
    /// One maintenance task; the XML parsing path fills only Name, SubPlanName, Type and
    /// SelectedDatabases, leaving the run-state members at their defaults.
    /// </summary>
    public class MaintenanceTaskInfo
    {
        public MaintenanceTaskInfo()
        {
            // Starting with an empty list lets FillSubExecutable add names without a null check,
            // and a task that selects no database ends with an empty list rather than null.
            SelectedDatabases = new List<string>();
        }
        public string Name { get; set; }
        /// <summary>
        /// Maintance為子維護計畫名稱
        /// </summary>
        public string SubPlanName { get; set; }
        /// <summary>
        /// 計畫類型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 是否啟用
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 最近運行時間
        /// </summary>
        public DateTime RecentRunAt { get; set; }
        /// <summary>
        /// 下次運行時間
        /// </summary>
        public DateTime NextRunRunAt { get; set; }
        /// <summary>
        /// 上次運行狀態 0:失败 1:成功
        /// </summary>
        public int RecentRunResult { get; set; }
        /// <summary>
        /// 為true表示正在運行
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// 是否为每天执行
        /// </summary>
        public bool ExecuteEveryday { get; set; }
        /// <summary>
        /// 最近时间是否漏掉执行
        /// </summary>
        public bool LastRunMissed { get; set; }
        /// <summary>
        /// 作用的数据库
        /// </summary>
        public List<string> SelectedDatabases { get; set; }
        /// <summary>
        /// Each XML string is parsed on its own and results keep input order; a string that fails
        /// to load throws from XmlDocument.LoadXml and ends the whole call with no partial result.
        /// </summary>
        public static IEnumerable<MaintenanceTaskInfo> Parse(IEnumerable<string> xmls)
        {
            List<MaintenanceTaskInfo> list = new List<MaintenanceTaskInfo>();
            foreach (var xml in xmls)
            {
                list.AddRange(MaintenancePlanExecutable.InnerParse(xml));
            }
            return list;
        }

        /// <summary>
        /// Node of a plan tree: each instance keeps its own name, type and databases plus links to
        /// its parent and children, which GetSubPlanName and ToMaintenanceTaskInfos walk.
        /// </summary>
        public class MaintenancePlanExecutable
        {
            /// <summary>
            /// Private, so instances are created only inside this class; both lists start empty so
            /// Add and ToMaintenanceTaskInfos work on a fresh node.
            /// </summary>
            private MaintenancePlanExecutable()
            {
                _executables = new List<MaintenancePlanExecutable>();
                this._selectedDatabases = new List<string>();
            }

            private void Add(MaintenancePlanExecutable executable)
            {
                // Setting the back-link is what lets GetSubPlanName climb from any node to the
                // root.
                executable._parent = this;
                _executables.Add(executable);
            }
            private MaintenancePlanExecutable _parent;
            private string _objectName;
            private string _executableType;
            /// <summary>
            /// Children are only appended through Add; the list itself is never replaced.
            /// </summary>
            private readonly List<MaintenancePlanExecutable> _executables;
            
            private List<string> _selectedDatabases { get; set; }

            /// <summary>
            /// 子任務
            /// </summary>
            internal IEnumerable<MaintenanceTaskInfo> ToMaintenanceTaskInfos()
            {
                // The entry shares this node's _selectedDatabases list rather than a copy, so
                // later changes to the node's list show in the entry.
                MaintenanceTaskInfo info = new MaintenanceTaskInfo()
                {
                    Name = this._objectName,
                    SubPlanName = GetSubPlanName(),
                    Type = this._executableType,
                    SelectedDatabases = this._selectedDatabases
                };
                List<MaintenanceTaskInfo> list = new List<MaintenanceTaskInfo>();
                // Nodes selecting no database are left out, but their children are still visited
                // below, so pure grouping nodes contribute only their descendants.
                if (info.SelectedDatabases != null && info.SelectedDatabases.Count > 0)
                {
                    list.Add(info);
                }
                // Depth-first pre-order: a node's entry comes before its children's, and children
                // keep the order in which they were added.
                foreach (var e in _executables)
                {
                    list.AddRange(e.ToMaintenanceTaskInfos());
                }
                return list;

            }

            /// <summary>
            /// 獲取自己的父級名稱串
            /// </summary>
            /// <returns></returns>
            private string GetSubPlanName()
            {
                // Starts at the parent, so a node's own name is not part of its sub-plan name.
                MaintenancePlanExecutable cur = this._parent ;
                string ret = "";
                while (cur!= null )
                {
                    // Prepending builds the path root-first with a trailing dot: parent Sub under
                    // root Plan gives Sub. and then Plan.Sub., trimmed below to Plan.Sub.
                    ret = cur._objectName + "." + ret;
                    cur = cur._parent;
                }
                // A root node gets an empty string; otherwise the single trailing dot is dropped.
                return string.IsNullOrEmpty(ret) ? ret : ret.Remove(ret.Length - 1, 1);
            }
            /// <summary>
            /// 解析維護計畫XML，取得其中的備份、收縮、更新統計資料、整理索引、重建索引任務
            /// </summary>
            /// <param name="xml"></param>
            /// <returns></returns>
            public static List<MaintenanceTaskInfo> InnerParse(string xml)
            {
                List<MaintenanceTaskInfo> list = new List<MaintenanceTaskInfo>();
                XmlDocument doc = new XmlDocument();
                // Malformed input makes LoadXml throw an XmlException, which is not caught here.
                doc.LoadXml(xml);
                XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
                // XPath matches by namespace URI, not by prefix, so these URIs must equal the ones
                // declared in the package for any query below to find nodes.
                mgr.AddNamespace("DTS", @"www.microsoft.com/SqlServer/Dts");
                mgr.AddNamespace("SQLTask", @"www.microsoft.com/sqlserver/dts/tasks/sqltask");
                // Only the document element is passed; FillExecutable reads the plan name from it
                // and searches the whole document.
                FillExecutable(doc.DocumentElement, list, mgr);
                return list;
            }

            /// <summary>
            /// 解析最顶层结点，解析备份--收缩数据库--更新统计数据--整理索引--重建索引
            /// </summary>
            private static void FillExecutable(XmlNode node, List<MaintenanceTaskInfo> taskInfo, XmlNamespaceManager mgr)
            {
                #region 解析第一层结点

                if (node == null)
                {
                    return;
                }
                // Stays empty when neither form is present, which yields sub-plan names that start
                // with a dot.
                string objectName = "";
                // The name may be a DTS:ObjectName attribute or a child DTS:Property element named
                // ObjectName; the attribute is tried first. The attribute indexer matches the
                // literal qualified name, so it relies on the document using the DTS prefix.
                if (node.Attributes != null && node.Attributes["DTS:ObjectName"] != null)
                {
                    objectName = node.Attributes["DTS:ObjectName"].InnerText;
                }
                else if (node.Attributes != null)
                {
                    var tempNode = node.SelectSingleNode("DTS:Property[@DTS:Name='ObjectName']", mgr);
                    if (tempNode != null)
                    {
                        objectName = tempNode.InnerText;
                    }
                }
                //解析第一层结点類型為DbMaintenanceBackupTask的結點
                XmlNodeList backUpNode = node.SelectNodes("//DTS:Executable[contains(@DTS:ExecutableType,'DbMaintenanceBackupTask')]", mgr);
                // The query above starts with //, so it searches the whole document rather than
                // just below node, and contains() accepts any ExecutableType that has the task
                // name as a substring.
                if(backUpNode!= null)
                     FillSubExecutable(backUpNode, taskInfo, mgr,objectName);
                //解析第一层结点類型為DbMaintenanceShrinkTask的結點
                XmlNodeList shinkNode = node.SelectNodes("//DTS:Executable[contains(@DTS:ExecutableType,'DbMaintenanceShrinkTask')]", mgr);
                // Running the five queries in turn orders the list by task type first, then by
                // document order, so shrink tasks follow all backup tasks.
                if(shinkNode != null)
                    FillSubExecutable(shinkNode, taskInfo, mgr,objectName);
                //解析第一层结点類型為DbMaintenanceUpdateStatisticsTask的結點
                XmlNodeList updatedStatisticsTaskNode = node.SelectNodes("//DTS:Executable[contains(@DTS:ExecutableType,'DbMaintenanceUpdateStatisticsTask')]", mgr);
                if(updatedStatisticsTaskNode != null)
                    FillSubExecutable(updatedStatisticsTaskNode, taskInfo, mgr,objectName);
                //解析第一层结点類型為DbMaintenanceDefragmentIndexTask的結點
                XmlNodeList defaxmentTaskNode = node.SelectNodes("//DTS:Executable[contains(@DTS:ExecutableType,'DbMaintenanceDefragmentIndexTask')]", mgr);
                if(defaxmentTaskNode != null)
                    FillSubExecutable(defaxmentTaskNode, taskInfo, mgr,objectName);
                //解析第一层结点類型為DbMaintenanceReindexTask的結點
                XmlNodeList reIndexTaskNode = node.SelectNodes("//DTS:Executable[contains(@DTS:ExecutableType,'DbMaintenanceReindexTask')]", mgr);
                if(reIndexTaskNode != null)
                    FillSubExecutable(reIndexTaskNode, taskInfo, mgr,objectName);
                #endregion
            }

            /// <summary>
            /// 解析備份結點，沒有子節點的結點都是需要執行的任務,planName為當前維護計畫名稱
            /// </summary>
            private static void FillSubExecutable(XmlNodeList subNodes, List<MaintenanceTaskInfo> taskInfo, XmlNamespaceManager mgr, string planName)
            {
                // Every matched node becomes exactly one entry even when it selects no databases,
                // unlike ToMaintenanceTaskInfos, which drops such nodes.
                foreach (XmlNode sub in subNodes)
                {
                    MaintenanceTaskInfo mti = new MaintenanceTaskInfo();

                    #region 解析結點的父級結點

                    XmlNode parentNode = sub.SelectSingleNode("..", mgr);
                    // When the direct parent is itself an executable carrying DTS:ExecutableType,
                    // its name is read from its DTS:Property child and appended to the plan name
                    // after a dot.
                    if (parentNode != null && parentNode.Attributes["DTS:ExecutableType"]!= null)
                    {
                        //parentNode就是<DTS:Executable>
                        XmlNode objectNameNode = parentNode.SelectSingleNode("DTS:Property[@DTS:Name='ObjectName']", mgr);
                        if (objectNameNode != null)
                        {
                            mti.SubPlanName = planName + "." + objectNameNode.InnerText;
                        }
                    }
                    else
                    {
                        // Otherwise the task sits inside an element without DTS:ExecutableType, so
                        // the grandparent is tried and its DTS:ObjectName attribute is used: plan
                        // Plan and subplan Subplan_1 give Plan.Subplan_1. If neither ancestor
                        // qualifies, SubPlanName stays null.
                        parentNode = sub.SelectSingleNode("../..", mgr);
                        if (parentNode != null && parentNode.Attributes["DTS:ExecutableType"]!= null)
                        {
                            mti.SubPlanName = planName + "." + parentNode.Attributes["DTS:ObjectName"].InnerText;
                        }
                    }

                    #endregion

                    // Names are read the same two ways as the plan name in FillExecutable.
                    if (sub.Attributes != null && sub.Attributes["DTS:ObjectName"] != null)
                    {
                        mti.Name = sub.Attributes["DTS:ObjectName"].InnerText;
                    }
                    else if (sub.Attributes != null)
                    {
                        var tempNode = sub.SelectSingleNode("DTS:Property[@DTS:Name='ObjectName']", mgr);
                        if (tempNode != null)
                        {
                            mti.Name = tempNode.InnerText;
                        }
                    }
                    if (sub.Attributes != null && sub.Attributes["DTS:ExecutableType"] != null)
                    {
                        // Holds the full ExecutableType text, of which the task name matched by
                        // the query is only a substring.
                        mti.Type = sub.Attributes["DTS:ExecutableType"].InnerText;
                    }
                    // Each SelectedDatabases element under the task's SqlTaskData adds its
                    // DatabaseName attribute; elements without that attribute are skipped, and
                    // with none the list stays empty.
                    XmlNodeList selectedDatabasesNode = sub.SelectNodes("DTS:ObjectData/SQLTask:SqlTaskData/SQLTask:SelectedDatabases", mgr);
                    foreach (XmlNode nodeTemp in selectedDatabasesNode)
                    {
                        if (nodeTemp.Attributes != null && nodeTemp.Attributes["SQLTask:DatabaseName"] != null)
                        {
                            mti.SelectedDatabases.Add(nodeTemp.Attributes["SQLTask:DatabaseName"].InnerText);
                        }
                    }
                    taskInfo.Add(mti);
                }
            }
        }
    }
}
