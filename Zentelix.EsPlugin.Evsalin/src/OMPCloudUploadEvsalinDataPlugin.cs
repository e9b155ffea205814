/*
 * Builds a JSON report of indicator values by posting JSON bodies to a web service whose base
 * address is read from an XML config file. Execute replaces ReportData. InitializeReportsData
 * creates the config file if absent, sets its path, prepares the fixed IssueDatas list and
 * attaches it. Only then does GetIssueDatas fetch values, so the path is set before ConfigDocument
 * first loads. Single entries get one value from the Execute service, and Multiple entries get a
 * rate value plus a series from ExecuteWithHistory. One indicator's failure is logged without
 * stopping the rest, and a failed initialization returns an unsuccessful, empty result.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    ///     OMP->OMPCloud->易飞的数据上传
    /// </summary>
    public class OMPCloudUploadEvsalinDataPlugin : IPlugin
    {
        /// <summary>
        /// Name of the log that RecordException passes to FileLog.LogException, so every exception
        /// from this plugin lands in the same log; RecordInformation does not use it.
        /// </summary>
        private readonly string LogFileName = "OMPCloudUploadEvsalinData";

        /// <summary>
        ///     配置文件对象变量(用户调用一次，避免重复加载)
        /// </summary>
        private XmlDocument _configDocument = null;

        /// <summary>
        /// Cache behind EvsalinApiHost. An empty value means the address has not been read yet, or
        /// was read as empty.
        /// </summary>
        private string _evsalinApiHost = string.Empty;

        /// <summary>
        /// Fixed indicator definitions shared by every run of Execute on this instance.
        /// InitializeReportsData attaches these same objects to ReportData.IssueDatas, and
        /// GetIssueDatas writes values into them, so values and cloned settings from one run are
        /// still on them when the next run starts. GetIssueDatas does not filter by ReportTypes, so
        /// entries marked ReportType.None are still requested and serialized. Every Multiple entry
        /// here sets MultipleData, which InitializeReportsData and GetIssueDatas dereference
        /// without a null check.
        /// </summary>
        public readonly IEnumerable<IssueData> IssueDatas = new[]
        {
            #region Single

            #region 当日产量

            //Boss
            //生产
            new IssueData
            {
                // IssueID is sent to the service as issueTreeDid. In a Multiple entry, a non-empty
                // IssueID makes InitializeReportsData pass the parent to the rate and values
                // sub-indicators. An empty one, as in the monthly return entry, leaves the
                // sub-indicators with only the IssueID, KpiCycle and format values written into
                // them here.
                IssueID = "C78519B0-01F5-4368-9B9A-9FCB14418FD5",
                IssueCode = "DailyOutput",
                IssueName = "当日产量",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None
            },

            #endregion

            #region 当日产值

            //Boss不显示
            //生产不显示
            new IssueData
            {
                IssueID = "44EDC18A-B17B-406F-B756-299E74D61DD6",
                IssueCode = "DaliyOutputValue",
                IssueName = "当日产值",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.None },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },

            #endregion

            #region 当日生产良率

            //Boss
            //生产
            new IssueData
            {
                IssueID = "C9EF1585-3D3E-4E7E-AAC6-EA9F4658C46D",
                IssueCode = "DailyProductionRate",
                IssueName = "当日生产良率",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 2,
                Unit = Unit.None
            },

            #endregion

            #region 材料超耗

            //Boss
            //生产
            new IssueData
            {
                IssueID = "AAEE0E14-19A5-4B6C-8110-9490A42E0A9B",
                IssueCode = "MaterialConsumption",
                IssueName = "材料超耗",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None
            },

            #endregion

            #region 材料超耗率

            //Boss
            //生产
            new IssueData
            {
                IssueID = "5BD59B29-E8D0-47A5-B279-22AF29928BA4",
                IssueCode = "MaterialConsumptionRate",
                IssueName = "材料超耗率",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 2,
                Unit = Unit.None
            },

            #endregion

            #region 当月接单额

            //Boss
            //销售
            new IssueData
            {
                IssueID = "C612E05A-C342-4AFB-B3D9-4A8AD17A90BB",
                IssueCode = "ReceiveTheMonthlyAmount",
                IssueName = "当月接单额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Sales },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },

            #endregion

            #region 当月出货额

            //Boss
            //销售
            new IssueData
            {
                IssueID = "8C0219C9-7B0D-41F1-BB6D-41761B8D457F",
                IssueCode = "MonthlyShipments",
                IssueName = "当月出货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Boss, ReportType.Sales },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },

            #endregion

            #region 当月退货额

            //Boss不显示
            //销售不显示
            new IssueData
            {
                IssueID = "7E255196-1833-48A0-8C63-885021E4C1E2",
                IssueCode = "MonthlyReturnAmount",
                IssueName = "当月退货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.None },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },

            #endregion

            #endregion

            #region Multiple

            #region 当日订单准交率

            //Boss
            //销售
            new IssueData
            {
                IssueID = "87BF3846-84FB-4C8A-B9FD-3AC3557B76ED",
                IssueCode = "DailyOrderApprovalRate",
                IssueName = "当日订单准交率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Boss, ReportType.Sales },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat = true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat = true
                    }
                }
            },

            #endregion

            #region 当月订单平均交期

            //Boss
            //销售
            new IssueData
            {
                IssueID = "36FFE982-ECCE-40F5-821B-7CE5411BF744",
                IssueCode = "MeonthlyAverageDeliveryTime",
                IssueName = "当月订单平均交期",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Boss, ReportType.Sales },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData(),
                    ValuesIssueData = new IssueData()
                }
            },

            #endregion

            #region 当月退货信息

            //Boss
            //销售
            new IssueData
            {
                IssueID = "",
                IssueCode = "MeonthlyReturnInformation",
                IssueName = "当月退货信息",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Boss, ReportType.Sales },
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 2,
                Unit = Unit.None,
                MultipleData = new MultipleData //Multiple组数据额外特殊独立参数
                {
                    /* 这个指标比较特殊，它的比率与指标的指标ID在解决方案中是填写的的固定的IssueID。
                     * 而指标的值的指标ID则是在指标中定义的变量，在其它指标也在使用。所以在这里将
                     * RateIssueData指标内的IssueID重新指定为指标的值的IssueID
                     */
                    RateIssueData = new IssueData
                    {
                        IssueID = "48A36723-E312-4B87-80D2-1DB364D74827",
                        KpiCycle = KpiCycles.Month,
                        PercentFormat = true,
                        Precision = 2
                    },
                    /* 这个指标比较特殊，它的指标的固定IssueID没有被用过，所以直接在这
                     * 里指定值的指标IssueID
                     */
                    ValuesIssueData = new IssueData
                    {
                        IssueID = "7E255196-1833-48A0-8C63-885021E4C1E2",
                        KpiCycle = KpiCycles.Month,
                        UnitFormat = true,
                        Unit = Unit.Thousand
                    }
                }
            },

            #endregion

            #region 当日工单准时开工率

            //Boss
            //生产
            new IssueData
            {
                IssueID = "AEFAFD19-A529-4355-A1A1-C010207DDA1A",
                IssueCode = "DaliyOrdersStartPunctuallyRate",
                IssueName = "当日工单准时开工率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat = true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat = true
                    }
                }
            },

            #endregion

            #region 当日工单准时完工率

            //Boss
            //生产
            new IssueData
            {
                IssueID = "084B2EB9-6539-4E50-8D4E-FC30236798F3",
                IssueCode = "DaliyOrdersCompletedPunctuallyRate",
                IssueName = "当日工单准时完工率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Boss, ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat = true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat = true
                    }
                }
            },

            #endregion

            #region 当日采购进货准交率

            //Boss不显示
            //生产不显示
            new IssueData
            {
                IssueID = "53A9155E-2E72-4895-8BFB-D987DE994164",
                IssueCode = "DaliyPurchaseApprovedRate",
                IssueName = "当日采购进货准交率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.None },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat = true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat = true
                    }
                }
            },

            #endregion

            #endregion

            #region 销售

            #region 累计接单未出货额

            //销售
            new IssueData
            {
                IssueID = "3A1A06C9-8415-4C10-93DB-6ED4786F0DF4",
                IssueCode = "CumulativeOrderUndeliveredAmount",
                IssueName = "累计接单未出货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Sales },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },

            #endregion

            #endregion

            #region 生产

            #region 工单急单率

            new IssueData
            {
                IssueID = "80CE94F9-382A-430D-9FF2-1B4F17919294",
                IssueCode = "UrgentWorkListRate",
                IssueName = "工单急单率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Produces },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 1,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat = true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat = true
                    }
                }
            },

            #endregion

            #region 标准件缺料笔数

            //生产
            new IssueData
            {
                IssueID = "5BD59B29-E8D0-47A5-B279-22AF29928BA4",
                IssueCode = "NumberOfStandardPartsLackedOfMaterial",
                IssueName = "标准件缺料笔数",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Produces },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData(),
                    ValuesIssueData = new IssueData()
                }
            },

            #endregion

            #region 产品制造周期

            //生产
            new IssueData
            {
                IssueID = "14D32F36-B944-44AC-922A-C4C5DB213B26",
                IssueCode = "ProductManufacturingCycle",
                IssueName = "产品制造周期",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[] { ReportType.Produces },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData(),
                    ValuesIssueData = new IssueData()
                }
            },

            #endregion

            #endregion

            #region 财务

            #region 应收应付

            //应收期初金额
            new IssueData
            {
                IssueID = "0C3775A8-ADC7-4B73-9AC2-A1729514E7FC",
                IssueCode = "ReceivableAmountBeginPeriod",
                IssueName = "应收期初金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应收本期增加
            new IssueData
            {
                IssueID = "3ED0CDAA-75D8-46CC-B2E1-656628887B8C",
                IssueCode = "ReceivableIncreasedThePeriod",
                IssueName = "应收本期增加",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应收本期回款
            new IssueData
            {
                IssueID = "3F38F28A-A3B3-465B-A215-26F2D7892EC3",
                IssueCode = "ReceivablesForTheCurrentPeriod",
                IssueName = "应收本期回款",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应收期末金额
            new IssueData
            {
                IssueID = "3B924377-1F45-4B65-9420-9F71974BE8E6",
                IssueCode = "ReceivableAmountEndPeriod",
                IssueName = "应收期末金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应付期初金额
            new IssueData
            {
                IssueID = "9B0EB548-D7C5-4E9F-B3A9-1EE79FB255B2",
                IssueCode = "PayableAmountBeginPeriod",
                IssueName = "应付期初金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应付本期增加
            new IssueData
            {
                IssueID = "23008D30-5369-4B9D-B9EC-491962EE71A4",
                IssueCode = "PayableIncreasedThePeriod",
                IssueName = "应付本期增加",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应付本期付款
            new IssueData
            {
                IssueID = "3ABB0E55-26B2-4AAF-83E9-E3706DA5C849",
                IssueCode = "PayableForTheCurrentPeriod",
                IssueName = "应付本期付款",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //应付期末金额
            new IssueData
            {
                IssueID = "73882A07-CA01-4BF6-9FBC-F46E247A659E",
                IssueCode = "PayableAmountEndPeriod",
                IssueName = "应付期末金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            #endregion

            #region 存货金额

            //月初存货金额
            new IssueData
            {
                IssueID = "5416BB2D-85C9-4BC0-82A0-357B9D6469A4",
                IssueCode = "InitialInventoryAmount",
                IssueName = "月初存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //本期发生存货金额
            new IssueData
            {
                IssueID = "B7368F3E-D0DB-49C5-82CC-7635EB80E193",
                IssueCode = "InventoryAmountIncurredThePeriod",
                IssueName = "本期发生存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },

            //当前存货金额
            new IssueData
            {
                IssueID = "231AF430-4B81-4D25-9760-29CEE045B899",
                IssueCode = "CurrentInventoryAmount",
                IssueName = "当前存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[] { ReportType.Finance },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            }

            #endregion

            #endregion
        };

        #region Private Properties

        /// <summary>
        ///     OMPCloud配置文件地址
        /// </summary>
        private string OmpcloudCfgPath { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        ///     获取配置文件对象变量
        /// </summary>
        public XmlDocument ConfigDocument
        {
            // Loaded once per plugin instance. Later edits to the file, or a later change to
            // OmpcloudCfgPath, are not seen until a new instance is created.
            get
            {
                // OmpcloudCfgPath must already be set when this first runs. In Execute that holds
                // because InitializeReportsData sets it, and the first read happens later through
                // GetUrl.
                if (_configDocument == null)
                {
                    // The document is stored in the field before Load. If Load throws, the field
                    // still holds the empty document, so a later access returns it without loading
                    // again.
                    _configDocument = new XmlDocument();
                    // XmlDocument.Load throws if the file is missing or is not well-formed XML.
                    // Here that happens during the first request, inside the per-indicator try in
                    // GetIssueDatas.
                    _configDocument.Load(OmpcloudCfgPath);
                }

                // Later calls return the cached document without touching the file.
                return _configDocument;
            }
        }

        /// <summary>
        ///     易飞契约服务地址(例：http://localhost/EFWebService/)
        /// </summary>
        public string EvsalinApiHost
        {
            // Read on every request through GetUrl, which reads it twice per URL.
            get
            {
                // The address is cached only once it is non-empty. An empty element is read again
                // on each access. If the EVSALIN/webserviceaddress node is missing, SelectSingleNode
                // returns null and InnerText throws.
                if (string.IsNullOrEmpty(_evsalinApiHost)) _evsalinApiHost = ConfigDocument.DocumentElement.SelectSingleNode("//EVSALIN/webserviceaddress").InnerText;
                // Once non-empty, this value stays for the life of the instance, even if the
                // config file changes.
                return _evsalinApiHost;
            }
        }

        /// <summary>
        ///     对象数据
        /// </summary>
        public ReportData ReportData { get; set; }

        /// <summary>
        ///     插件上下文
        /// </summary>
        public PluginExecuteContext PluginExecuteContext { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     插件执行业务逻辑方法
        /// </summary>
        public PluginExecuteResult Execute()
        {
            // A new ReportData is created on every run before initialization, so the report built
            // here starts from that new object.
            lock (ReportData = new ReportData())
            {
                // Initialization must come first. It sets OmpcloudCfgPath, which ConfigDocument
                // needs, and ReportData.IssueDatas, which GetIssueDatas enumerates.
                if (InitializeReportsData())
                {
                    // Per-indicator errors are logged inside GetIssueDatas and not rethrown, so
                    // execution always continues to serialization.
                    GetIssueDatas();

                    // Serializes the whole ReportData, including indicators whose fetch failed.
                    // Those keep the values they held when the exception was raised.
                    var serializeReportData = JsonConvert.SerializeObject(ReportData);
                    // Success is reported even when some indicators failed. Those failures appear
                    // only in the log.
                    return new PluginExecuteResult(true, serializeReportData);
                }
                
                //这里的返回结果中的内容其实是没有意义的
                return new PluginExecuteResult(false, string.Empty);
            }
        }

        #endregion

        #region Private Vauale

        /// <summary>
        ///     初始化指标列表及值
        /// </summary>
        private bool InitializeReportsData()
        {
            // Becomes false only when the try block below throws. Exceptions from GenerateConfig
            // are raised before that try and propagate out of Execute.
            var result = true;

            // The file name is appended with a backslash separator, so the path takes the form of
            // a Windows path under PathUtils.ConfigPath.
            OmpcloudCfgPath = PathUtils.ConfigPath + "\\ompcloud.cfg";

            //生成ompcloud.cfg配置文件(如果配置文件不存在)
            GenerateConfig(OmpcloudCfgPath);

            //生成ReportData.IssueDatas 指标列表
            try
            {
                // Runs on every Execute over the same shared IssueDatas objects, so the cloning
                // below is repeated on objects that already went through it in earlier runs.
                foreach (var issueData in IssueDatas)
                {
                    //根据指标IssueData.KpiCycle指标更新会话参数
                    issueData.KpiCycle = issueData.KpiCycle;

                    // Single entries need no preparation. Only Multiple entries have
                    // sub-indicators whose settings must be in place before GetIssueDatas requests
                    // them.
                    if (issueData.DisplayMode == DisplayMode.Multiple)
                    {
                        /* 有了MultipleData.RateIssueData指标(比率)克隆出来的指标引用
                            * 包括引用了RateIssueData指标的ValuesIssueData指标
                            */
                        //Multiple组的的数据由主比率指标克隆而来并覆盖克隆出的指标属性

                        if (!string.IsNullOrEmpty(issueData.IssueID))
                        {
                            // The rate sub-indicator is what GetIssueDatas later sends to the
                            // real-time service, so it needs its IssueID, dates and cycle in place
                            // by then.
                            var cloneIssueData = issueData.MultipleData.RateIssueData;
                            // Given the parent entry. For the Multiple entries with an IssueID,
                            // the sub-indicators here set only PercentFormat, so anything else a
                            // request needs must come from this call.
                            cloneIssueData.ClonePropertyValueWithParent(issueData);

                            // The values sub-indicator is sent to the history service. Its
                            // IssueID, StartDate, EndDate and KpiCycle become the request fields
                            // there.
                            var cloneValuesIssueData = issueData.MultipleData.ValuesIssueData;
                            // Called in the same way as the rate sub-indicator, with the same
                            // parent.
                            cloneValuesIssueData.ClonePropertyValueWithParent(issueData);
                        }

                        //处理数值指标开始日期的特殊情况
                        issueData.MultipleData.ValuesIssueData.ValuesIssueDataStartDateSpecialHandler();
                    }
                }

                //将指标列表赋值到报表数据对象中，来完成初始化报表数据对象
                ReportData.IssueDatas = IssueDatas;
            }
            catch (Exception exception)
            {
                // Logged to the OMPCloudUploadEvsalinData file named by LogFileName.
                RecordException("初始化报表对象失败", exception);
                // Execute then returns an unsuccessful result with empty content and does not call
                // GetIssueDatas.
                result = false;
            }

            // True when the config path is set and ReportData.IssueDatas holds the prepared list.
            return result;
        }

        /// <summary>
        ///     获取所有指标的数据
        /// </summary>
        private void GetIssueDatas()
        {
            // The try sits inside the loop, so one indicator that throws (bad JSON shape, network
            // error, parse failure) is logged and the loop moves on to the next.
            foreach (var issueData in ReportData.IssueDatas)
                try
                {
                    // Called before any request. If a request then throws, the indicator keeps
                    // whatever state this call left, and that state is serialized.
                    issueData.ClearValues();
                    // Only Single and Multiple are handled. Any other DisplayMode value falls
                    // through with no request made.
                    switch (issueData.DisplayMode)
                    {
                        // One real-time request whose decimal result is stored on the entry
                        // itself.
                        case DisplayMode.Single:
                            //获取单指标的内容
                            issueData.ActualTargetValue = GetRealTimeActualTargetValue(issueData);
                            // Single entries make exactly one HTTP request per run.
                            break;
                        // Both branches below make the same two requests. The IssueID check
                        // matters only in InitializeReportsData, where it decides whether the
                        // sub-indicators were given the parent. Results go into the sub-indicator
                        // for the rate and into the parent's MultipleData for the series.
                        case DisplayMode.Multiple:
                            //判断Multiple组的IssueID是否为空
                            if (string.IsNullOrEmpty(issueData.IssueID))
                            {
                                //从第一个比率指标开始获取自己内部的内容(RateIssueData)
                                issueData.MultipleData.RateIssueData.ActualTargetValue = GetRealTimeActualTargetValue(issueData.MultipleData.RateIssueData);

                                //获取Multiple组的历史数值(ValuesIssueData)
                                GetHistoryTargetValue(issueData, issueData.MultipleData.ValuesIssueData);
                            }
                            else
                            {
                                //从第一个比率指标开始获取自己内部的内容(RateIssueData)
                                issueData.MultipleData.RateIssueData.ActualTargetValue = GetRealTimeActualTargetValue(issueData.MultipleData.RateIssueData);

                                //获取Multiple组的历史数值(ValuesIssueData)
                                GetHistoryTargetValue(issueData, issueData.MultipleData.ValuesIssueData);
                            }

                            // Multiple entries make two HTTP requests per run, one to each
                            // service.
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Collects the identifying fields of the failing indicator, including its date
                    // range, so a log entry can be matched to a request. These are the parent's
                    // fields even when a sub-indicator's request failed.
                    var content = "获取指标数据发生错误：" + Environment.NewLine +
                                  "指标ID：" + issueData.IssueID + Environment.NewLine +
                                  "指标名称：" + issueData.IssueName + Environment.NewLine +
                                  "显示方式：" + issueData.DisplayMode + Environment.NewLine +
                                  "考核周期：" + issueData.KpiCycle + Environment.NewLine +
                                  "时间范围：" + issueData.StartDate + " - " + issueData.EndDate;
                    // Logged only. The exception is not rethrown, so the next indicator is still
                    // processed.
                    RecordException(content, exception);
                }
        }

        /// <summary>
        ///     获取当前指标的实际目标值
        /// </summary>
        private decimal GetRealTimeActualTargetValue(IssueData issueData)
        {
            /*
             * JArray
             * [
             *  {
             *      "result":[
             *      ["data",[]], 
             *      ["data",["C612E05A-C342-4AFB-B3D9-4A8AD17A90BB","1500000.00","0.00"]], 
             *      ["list",["指标ID","指标实际值","指标目标值"]], 
             *      ["list",[]], 
             *      ["total_count",1]]
             *  }
             * ]
             */
            var arrayResults = (JArray)GetRealTimeHttpRequestHandler(issueData.IssueID
                , issueData.StartDate
                , ((int)issueData.KpiCycle).ToString());
            // The cast above throws InvalidCastException if the response's top level is not a JSON
            // array, and First throws if the array is empty. Either is caught per indicator in
            // GetIssueDatas.
            var firstResult = arrayResults.Take(1).First();
            // Indexing by key requires the first element to be an object. A missing result key
            // gives null, and the Skip call below then throws.
            var resultData = firstResult["result"];

            // Takes only the entry at index 2 of result and enumerates its children as strings.
            // The chain is lazy, so conversion errors surface when Count or FirstOrDefault runs.
            var valueResult = resultData.Skip(2).Take(1).Values<string>();
            //JToken.Values<T>/JToken.Values<T,U>
            //Documentation:https://www.newtonsoft.com/json/help/html/ValuesTMethod.htm

            var actualTargetValue = new decimal(0);
            // When result has two or fewer entries, or that entry has no children, the value stays
            // 0 instead of raising an error.
            if (valueResult.Count() > 0)
            {
                // Only the first string of the entry is used. Any further strings in it are
                // ignored.
                var actualTargetValueString = valueResult.FirstOrDefault();
                // An empty or null string also leaves 0. A non-numeric string makes
                // Convert.ToDecimal throw FormatException.
                if (!string.IsNullOrEmpty(actualTargetValueString))
                    actualTargetValue = Convert.ToDecimal(actualTargetValueString
                        , CultureInfo.InvariantCulture);
            }

            // Invariant culture means a string such as "1500000.00" parses to 1500000.00 on any
            // machine. Under a culture that uses a comma as decimal separator, it would otherwise
            // be read differently.
            return actualTargetValue;
        }

        /// <summary>
        ///     处理Multiple组的历史数值
        /// </summary>
        private void GetHistoryTargetValue(IssueData issueData, IssueData valuesIssueData)
        {
            /* 事例JSON结果集
             * JArray
             * [
             *  {
             *      "result":[
             *      ["data",[]], 
             *      ["data",["2016-11-01","1611010003","3021988.00"]],
             *      ["data",["2016-11-01","1611010010","0.00"]],
             *      ["data",["2016-11-02","1611020005","2600772.00"]],
             *      ["data",["2016-11-02","1611020018","0.00"]],
             *      ["data",["2016-11-03","1611030001","2108449.00"]],
             *      ["data",["2016-11-03","1611030002","162.00"]],
             *      ["list",["时间轴","事件描述","指标实际值"]],
             *      ["list",[]],
             *      ["total_count",14]]
             *  }
             * ]
             */
            var arrayResults = (JArray)GetHistoryHttpRequestHandler(valuesIssueData.IssueID
                , valuesIssueData.StartDate
                , valuesIssueData.EndDate
                , ((int)valuesIssueData.KpiCycle).ToString());
            // Same shape checks as the real-time call. A non-array response or an empty array
            // throws and is caught in GetIssueDatas.
            var firstResult = arrayResults.Take(1).First();
            // The request uses the values sub-indicator's ID, dates and cycle, but the results go
            // into the parent's MultipleData, not into valuesIssueData.
            var resultData = firstResult["result"];

            // Every entry from index 2 onward is treated as a data point, not just one entry as in
            // the real-time case.
            var dataResults = resultData.Skip(2).ToArray();

            // If no entries come back, PointData and ValueData stay empty.
            if (dataResults.Length > 0)
            {
                // The selections are materialized here, so the indexing into each entry runs
                // inside the per-indicator try block. Index 0 is the time axis and index 1 is the
                // value.
                issueData.MultipleData.PointData = dataResults.Select(p => p.Values<string>().ToArray()[0]).ToArray();
                // Both arrays come from the same entries in the same order, so PointData[i] and
                // ValueData[i] always belong together and have equal lengths. An entry with fewer
                // than two strings throws IndexOutOfRangeException, and then neither array is
                // assigned.
                issueData.MultipleData.ValueData = dataResults.Select(p => p.Values<string>().ToArray()[1]).ToArray();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     (基础Use)从实时契约服务获取数据
        /// </summary>
        private JToken GetRealTimeHttpRequestHandler(string issueTreeDid, string date, string kpiCycle)
        {
            // The base address comes from the config file on first use. An empty address still
            // produces a URL, and the request then fails when it is created.
            var url = GetUrl("Execute");
            // Serialized with the JsonProperty names issueTreeDid, currentDate and kpiCycle. The
            // caller passes StartDate as currentDate and the KpiCycle enum's integer value as a
            // decimal string.
            var requestParameter = new RealTimeRequestParameter
            {
                IssueTreeDid = issueTreeDid,
                CurrentDate = date,
                KpiCycle = kpiCycle
            };
            // The resulting JSON string is the whole request body.
            var data = JsonConvert.SerializeObject(requestParameter);

            // Returns the parsed response. The caller casts it to JArray.
            return HttpPostRequestHandler(url, data);
        }

        /// <summary>
        ///     (Mutliple.DataValues Use)从历史契约服务获取数据
        /// </summary>
        private JToken GetHistoryHttpRequestHandler(string issueTreeDid, string startDate, string endDate, string kpiCycle)
        {
            // Same base address as the real-time call, with a different service name appended.
            var url = GetUrl("ExecuteWithHistory");
            // ContrastMark is fixed at "0", which by the property's own comment means no
            // comparison with the same period of last year or last month.
            var requestParameter = new HistoryRequestParameter
            {
                IssueTreeDid = issueTreeDid,
                StartDate = startDate,
                EndDate = endDate,
                KpiCycle = kpiCycle,
                ContrastMark = "0"
            };
            // Produces a JSON object with issueTreeDid, kpiCycle, startDate, endDate and
            // contrastMark.
            var data = JsonConvert.SerializeObject(requestParameter);

            // Returns the parsed response. The caller casts it to JArray.
            return HttpPostRequestHandler(url, data);
        }

        /// <summary>
        ///     拼接易飞契约服务地址
        /// </summary>
        private string GetUrl(string serviceName)
        {
            // Adds a slash only when the address lacks one. A host "h/svc" and a host "h/svc/"
            // both give "h/svc/Execute", never a double slash.
            return EvsalinApiHost + (EvsalinApiHost.EndsWith("/") ? string.Empty : "/") + serviceName;
        }

        /// <summary>
        ///     POST请求服务处理方法
        /// </summary>
        private JToken HttpPostRequestHandler(string url, string content)
        {
            // A new request is created per call. No content type or timeout is set here, so the
            // request uses the WebRequest defaults.
            var request = WebRequest.CreateHttp(url);
            // Both services are called with POST and a JSON body.
            request.Method = "POST";
            // The body is encoded as UTF-8, and the response is decoded the same way below.
            var bytes = Encoding.UTF8.GetBytes(content);
            // The body is written fully before GetResponse is called.
            using (var stream = request.GetRequestStream())
            {
                // The whole byte array is written in one call.
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }

            // GetResponse throws WebException for a failed connection or an error status. That
            // surfaces through the callers to the per-indicator catch.
            using (var webResponse = request.GetResponse())
            {
                // Response and stream are disposed before the method returns, including when
                // parsing throws.
                using (var resStream = webResponse.GetResponseStream())
                {
                    // Reads the body as UTF-8, regardless of any charset the response declares.
                    using (var reader = new StreamReader(resStream, Encoding.UTF8))
                    {
                        // DeserializeObject without a target type returns a JToken such as JObject
                        // or JArray. The cast only changes the static type, and the callers check
                        // the shape by casting to JArray.
                        return (JToken)JsonConvert.DeserializeObject(reader.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        ///     生成ompcloud.cfg这个文件
        /// </summary>
        private void GenerateConfig(string configPath)
        {
            // Called before the try in InitializeReportsData, so anything thrown here propagates
            // out of Execute instead of being logged.
            try
            {
                // An existing file is never overwritten, so a configured address survives every
                // later run.
                if (!File.Exists(configPath))
                {
                    // The webserviceaddress element is written empty. Until someone fills it in,
                    // EvsalinApiHost reads an empty string and every request fails. The element
                    // path must stay EVSALIN/webserviceaddress to match the XPath in
                    // EvsalinApiHost. The E10 section is not read in this file.
                    var t = "<ompcloudConfig>" + "\r\n"
                            + "	<E10>" + "\r\n"
                            + "		<username></username>" + "\r\n"
                            + "		<password></password>" + "\r\n"
                            + "		<language>CHS</language>" + "\r\n"
                            + "	</E10>" + "\r\n"
                            + "	<EVSALIN>" + "\r\n"
                            + "		<webserviceaddress></webserviceaddress>" + "\r\n"
                            + "	</EVSALIN>" + "\r\n"
                            + "</ompcloudConfig>";
                    // Encoding.UTF8 writes a byte order mark, which XmlDocument.Load accepts. The
                    // directory must already exist, or this throws.
                    File.WriteAllText(configPath, t, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Rethrows the same exception unchanged, keeping its original stack trace.
                throw;
            }
        }

        #endregion

        #region 日志

        /// <summary>
        ///     记录异常信息
        /// </summary>
        private void RecordException(string content, Exception exception)
        {
            // Every exception log from this plugin goes to the LogFileName log along with the
            // caller's message.
            FileLog.LogException(LogFileName, content, exception);
        }

        /// <summary>
        ///     记录操作信息
        /// </summary>
        private void RecordInformation(string content)
        {
            // Logs through FileLog.LogOperation without passing LogFileName, unlike
            // RecordException.
            FileLog.LogOperation(content);
        }

        #endregion
    }
}
