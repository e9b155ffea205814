/*
 * Gathers a fixed list of indicator definitions into one JSON report and returns it as the
 * plugin's result. Execute creates a new ReportData and runs InitializeReportsData first, which
 * copies parent settings into the child definitions of Multiple entries and attaches the shared
 * IssueDatas list to the report. Only after that does it run GetIssueDatas, which asks the
 * indicator-value service for a current value per entry and, for Multiple entries, a period
 * series. The IssueDatas objects live as long as the plugin instance and are refilled on each run,
 * while ReportData is replaced every time. Failures are logged through the base class, not thrown
 * to the host.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// Plugin that fills and serializes the indicator report. It gets RecordException and
    /// RecordInformation from LogServiceBase, and it supplies the log name through the LogFileName
    /// override. The two private steps share state through the ReportData property and the
    /// IssueDatas field, so they are only meaningful when called in order from Execute.
    /// </summary>
    public class OMPCloudUploadDataYFPlugin : LogServiceBase, IPlugin
    {
        /// <summary>
        /// Replaced at the start of every Execute and also used as that run's lock object.
        /// InitializeReportsData attaches the definitions to it and GetIssueDatas reads them back
        /// from it, so GetIssueDatas depends on the earlier step having succeeded in the same run.
        /// </summary>
        private ReportData ReportData { get; set; }

        /// <summary>
        /// One shared set of indicator definitions per plugin instance. Each run clears and then
        /// writes values into these same objects, so an entry whose fetch fails carries no value
        /// from an earlier run. Every Multiple entry needs a non-null MultipleData with both children
        /// set. Otherwise InitializeReportsData throws and the whole run returns a failed result.
        /// </summary>
        private readonly IEnumerable<IssueData> IssueDatas = new[]
        {
            //生产
            new IssueData
            {
                // Of the fields set here, only IssueID, KpiCycle and DisplayMode (plus the
                // StartDate and EndDate carried by IssueData itself) steer the queries in this
                // class. IssueName also appears in the error log. The remaining fields are not
                // read by this file's code and reach the output only through serialization. Some
                // entries list default(ReportType), which is simply the enum's zero value.
                IssueID ="C78519B0-01F5-4368-9B9A-9FCB14418FD5",
                IssueCode="DailyOutput",
                IssueName = "当日产量",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Produces
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None
            },
             new IssueData
            {
                IssueID = "44EDC18A-B17B-406F-B756-299E74D61DD6",
                IssueCode="DaliyOutputValue",
                IssueName = "当日产值",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                    default(ReportType)
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },
             new IssueData
            {
                IssueID = "C9EF1585-3D3E-4E7E-AAC6-EA9F4658C46D",
                IssueCode="DailyProductionRate",
                IssueName = "当日生产良率",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Produces,
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat =true,
                UnitFormat = false,
                Precision = 2,
                Unit =  Unit.None
            },
             new IssueData
            {
                IssueID = "AAEE0E14-19A5-4B6C-8110-9490A42E0A9B",
                IssueCode="MaterialConsumption",
                IssueName = "材料超耗",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Produces
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None
            },
             new IssueData
            {
                IssueID = "5BD59B29-E8D0-47A5-B279-22AF29928BA4",
                IssueCode="MaterialConsumptionRate",
                IssueName = "材料超耗率",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Produces
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat =true,
                UnitFormat = false,
                Precision = 2,
                Unit = Unit.None
            },
            //销售
            new IssueData
            {
                IssueID = "C612E05A-C342-4AFB-B3D9-4A8AD17A90BB",
                IssueCode="ReceiveTheMonthlyAmount",
                IssueName = "当月接单额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Sales,
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },
             new IssueData
            {
                IssueID = "8C0219C9-7B0D-41F1-BB6D-41761B8D457F",
                IssueCode="MonthlyShipments",
                IssueName = "当月出货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Sales
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "7E255196-1833-48A0-8C63-885021E4C1E2",
                IssueCode="MonthlyReturnAmount",
                IssueName = "当月退货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                  default(ReportType)
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "87BF3846-84FB-4C8A-B9FD-3AC3557B76ED",
                IssueCode="DailyOrderApprovalRate",
                IssueName = "当日订单准交率",
                DisplayMode =DisplayMode.Multiple,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Sales
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit  = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                     {
                        PercentFormat =true
                     },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat=true
                    }
                }
            },
                 new IssueData
            {
                IssueID = "36FFE982-ECCE-40F5-821B-7CE5411BF744",
                IssueCode="MeonthlyAverageDeliveryTime",
                IssueName = "当月订单平均交期",
                DisplayMode =DisplayMode.Multiple,
                ReportTypes = new[]
                {
                     ReportType.Boss,
                     ReportType.Sales
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit  = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                     {
                     },
                    ValuesIssueData = new IssueData
                    {
                    }
                }
            },
                 new IssueData
            {
                IssueID ="",
                IssueCode="MeonthlyReturnInformation",
                IssueName = "当月退货信息",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                    ReportType.Boss,
                   ReportType.Sales
                },
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 2,
                Unit =  Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        IssueID = "48A36723-E312-4B87-80D2-1DB364D74827",
                        KpiCycle = KpiCycles.Month,
                        PercentFormat =true,
                        Precision =2
                    },
                    ValuesIssueData = new IssueData
                    {
                        IssueID = "7E255196-1833-48A0-8C63-885021E4C1E2",
                        KpiCycle = KpiCycles.Month,
                        UnitFormat=true,
                        Unit=Unit.Thousand
                    }
                }
            },
              //生产
               new IssueData
            {
                IssueID ="AEFAFD19-A529-4355-A1A1-C010207DDA1A",
                IssueCode="DaliyOrdersStartPunctuallyRate",
                IssueName = "当日工单准时开工率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                    ReportType.Boss,
                    ReportType.Produces
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit =  Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat =true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat=true
                    }
                }
            },
            new IssueData
            {
                IssueID = "084B2EB9-6539-4E50-8D4E-FC30236798F3",
                IssueCode="DaliyOrdersCompletedPunctuallyRate",
                IssueName = "当日工单准时完工率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                    ReportType.Boss,
                    ReportType.Produces
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit =  Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat =true
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat=true
                    }
                }
            },
               new IssueData
            {
                IssueID = "53A9155E-2E72-4895-8BFB-D987DE994164",
                IssueCode="DaliyPurchaseApprovedRate",
                IssueName = "当日采购进货准交率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                   default(ReportType)
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 0,
                Unit =  Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat =true,
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat=true,
                    }
                }
            },
              new IssueData
            {
                IssueID ="3A1A06C9-8415-4C10-93DB-6ED4786F0DF4",
                IssueCode="CumulativeOrderUndeliveredAmount",
                IssueName = "累计接单未出货额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Sales
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 2,
                Unit = Unit.TenThousand
            },
               new IssueData
            {
                IssueID = "80CE94F9-382A-430D-9FF2-1B4F17919294",
                IssueCode="UrgentWorkListRate",
                IssueName = "工单急单率",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                   ReportType.Produces
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = true,
                UnitFormat = false,
                Precision = 1,
                Unit =  Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                        PercentFormat =true,
                    },
                    ValuesIssueData = new IssueData
                    {
                        PercentFormat=true,
                    }
                }
            },
            new IssueData
            {
                IssueID = "5BD59B29-E8D0-47A5-B279-22AF29928BA4",
                IssueCode="NumberOfStandardPartsLackedOfMaterial",
                IssueName = "标准件缺料笔数",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                  ReportType.Produces
                },
                KpiCycle = KpiCycles.Day,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {
                       
                    },
                    ValuesIssueData = new IssueData
                    {
                    }
                }

            },
             new IssueData
            {
                IssueID = "14D32F36-B944-44AC-922A-C4C5DB213B26",
                IssueCode="ProductManufacturingCycle",
                IssueName = "产品制造周期",
                DisplayMode = DisplayMode.Multiple,
                ReportTypes = new[]
                {
                   ReportType.Produces
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = false,
                PercentFormat = false,
                UnitFormat = false,
                Precision = 0,
                Unit = Unit.None,
                MultipleData = new MultipleData
                {
                    RateIssueData = new IssueData
                    {

                    },
                    ValuesIssueData = new IssueData
                    {
                    }
                }
            },
              //财务
               new IssueData
            {
                IssueID ="0C3775A8-ADC7-4B73-9AC2-A1729514E7FC",
                IssueCode="ReceivableAmountBeginPeriod",
                IssueName = "应收期初金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes =new[]
                {
                  ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID ="3ED0CDAA-75D8-46CC-B2E1-656628887B8C",
                IssueCode="ReceivableIncreasedThePeriod",
                IssueName = "应收本期增加",
                DisplayMode = DisplayMode.Single,
                ReportTypes =new[]
                {
                  ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
               new IssueData
            {
                IssueID = "3F38F28A-A3B3-465B-A215-26F2D7892EC3",
                IssueCode="ReceivablesForTheCurrentPeriod",
                IssueName = "应收本期回款",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new []
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "3B924377-1F45-4B65-9420-9F71974BE8E6",
                IssueCode="ReceivableAmountEndPeriod",
                IssueName = "应收期末金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "9B0EB548-D7C5-4E9F-B3A9-1EE79FB255B2",
                IssueCode="PayableAmountBeginPeriod",
                IssueName = "应付期初金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
               new IssueData
            {
                IssueID = "23008D30-5369-4B9D-B9EC-491962EE71A4",
                IssueCode="PayableIncreasedThePeriod",
                IssueName = "应付本期增加",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "3ABB0E55-26B2-4AAF-83E9-E3706DA5C849",
                IssueCode="PayableForTheCurrentPeriod",
                IssueName = "应付本期付款",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
               new IssueData
            {
                IssueID = "73882A07-CA01-4BF6-9FBC-F46E247A659E",
                IssueCode="PayableAmountEndPeriod",
                IssueName = "应付期末金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new[]
                {
                   ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
                 new IssueData
            {
                IssueID = "5416BB2D-85C9-4BC0-82A0-357B9D6469A4",
                IssueCode="InitialInventoryAmount",
                IssueName = "月初存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new []
                {
                  ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
              new IssueData
            {
                IssueID = "B7368F3E-D0DB-49C5-82CC-7635EB80E193",
                IssueCode="InventoryAmountIncurredThePeriod",
                IssueName = "本期发生存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new []
                {
                  ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat = false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
                new IssueData
            {
                IssueID = "231AF430-4B81-4D25-9760-29CEE045B899",
                IssueCode="CurrentInventoryAmount",
                IssueName = "当前存货金额",
                DisplayMode = DisplayMode.Single,
                ReportTypes = new []
                {
                  ReportType.Finance
                },
                KpiCycle = KpiCycles.Month,
                ThousandFormat = true,
                PercentFormat =false,
                UnitFormat = true,
                Precision = 0,
                Unit = Unit.TenThousand
            },
        };

        /// <summary>
        /// The only source of indicator values in this class. Both the single current-value query
        /// and the history query go through it, and it is created once per plugin instance.
        /// </summary>
        private readonly IGetIndicatorValueService _getIndicatorValueService;

        /// <summary>
        /// Field initializers run before this body, so IssueDatas is already built when the service
        /// is created. No arguments are taken, and the concrete GetIndicatorValueService is fixed
        /// here, not supplied by the host.
        /// </summary>
        public OMPCloudUploadDataYFPlugin()
        {
            _getIndicatorValueService = new GetIndicatorValueService();
        }

        /// <summary>
        /// Overrides the base class's log name with a constant, so every instance of this plugin
        /// reports under the same name.
        /// </summary>
        public override string LogFileName
        {
            get
            {
                // Returned as is on every call; it does not depend on any state of the instance.
                return "DataCollection_OMPCloudUploadDataYF";
            }
        }

        public PluginExecuteContext PluginExecuteContext
        {
            get;
            set;
        }

        /// <summary>
        /// Runs one full collection pass. The order is timer, lock, preparation, fetch,
        /// serialization and a timing log entry. The result is true with JSON content only when
        /// preparation succeeded and serialization did not throw. Every other outcome returns false
        /// with an empty string, and nothing is rethrown to the caller.
        /// </summary>
        public PluginExecuteResult Execute()
        {


            // The timer starts before the lock is taken, so the logged time also covers any wait
            // for the lock, not just the work inside it.
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            // Every path through the try and its catch assigns this before it is returned, so the
            // caller gets a result object, not null, as long as the logging in the catch itself
            // succeeds.
            PluginExecuteResult result = null;

            // A new ReportData is created on every run and used as the lock object. The
            // definitions in IssueDatas are reused across runs, so they are not made fresh here.
            lock (ReportData = new ReportData())
            {
                try
                {
                    // Fetching only starts after every definition has been prepared. If
                    // preparation fails, no indicator is queried and the result carries an empty
                    // string.
                    if (InitializeReportsData())
                    {
                        // Does not throw for a failing indicator. It writes fetched values into
                        // the same objects that ReportData.IssueDatas points at, which are the
                        // ones serialized next.
                        GetIssueDatas();

                        // The full report is serialized, including every definition's formatting
                        // flags. Lazily built point and value sequences are enumerated here, not
                        // at the time they were fetched.
                        var content = JsonConvert.SerializeObject(this.ReportData);
                        // True is returned even when some indicators failed inside GetIssueDatas.
                        // Those entries are still serialized, just without the values that a
                        // successful fetch would have written.
                        result = new PluginExecuteResult(true, content);
                    }
                    else
                    {
                        // Reached when InitializeReportsData returned false. GetIssueDatas was
                        // never called in that case, so no indicator was queried in this run.
                        result = new PluginExecuteResult(false, string.Empty);
                    }


                }
                catch (Exception ex)
                {
                    // Exceptions from indicator fetches are caught inside GetIssueDatas, so this
                    // handler only sees failures outside those fetches, such as serialization.
                    this.RecordException($"执行插件失败", ex);
                    // The catch sets the same failed result as a failed preparation, so the caller
                    // cannot tell the two cases apart by the result alone; only the log
                    // distinguishes them.
                    result = new PluginExecuteResult(false, string.Empty);
                }
            }
            watch.Stop();

            // TotalSeconds is a fractional double, so a run of one and a half seconds is logged as
            // 1.5. This entry is written on both success and failure.
            RecordInformation($"OMPCloudUploadDataYFPlugin execute time: {watch.Elapsed.TotalSeconds}");

            return result;

        }

        #region private

        /// <summary>
        /// 初始化报表基础数据
        /// </summary>        
        private bool InitializeReportsData()
        {
            // Starts as true, and only the catch below sets it to false. A preparation step that
            // finishes without throwing therefore always reports success.
            var result = true;

            // A throw on any entry stops the loop there. Entries handled before it keep their
            // changes, and the assignment to ReportData.IssueDatas at the end is skipped.
            try
            {
                // Prepares each definition before any value is fetched. Entries with
                // DisplayMode.Single pass through unchanged.
                foreach (var item in IssueDatas)
                {
                    item.KpiCycle = item.KpiCycle;

                    if (item.DisplayMode == DisplayMode.Multiple)
                    {
                        // Children are filled from the parent only when the parent has an IssueID.
                        // An entry with an empty IssueID keeps the IssueID, KpiCycle and format
                        // settings written on its own children. Each of its children can then
                        // point at a different indicator, such as a rate from one source and a
                        // history series from another.
                        if (!string.IsNullOrEmpty(item.IssueID))
                        {
                            // Both children are filled from the parent first. The start-date
                            // handler then runs on the values copied here.
                            item.MultipleData.RateIssueData.ClonePropertyValueWithParent(item);
                            item.MultipleData.ValuesIssueData.ClonePropertyValueWithParent(item);
                        }

                        // This runs for every Multiple entry, including those whose children were
                        // not filled from the parent. The history query later uses the dates it
                        // leaves on ValuesIssueData.
                        item.MultipleData.ValuesIssueData.ValuesIssueDataStartDateSpecialHandler();
                    }
                }

                // The report holds the same objects as IssueDatas, not copies. Values written
                // during the fetch are the ones that get serialized.
                ReportData.IssueDatas = IssueDatas;
            }
            catch (Exception ex)
            {
                // After this, ReportData.IssueDatas stays unset for this run. Execute does not
                // call GetIssueDatas when false is returned, so that property is never read in
                // this state. The next run repeats the preparation on all entries.
                RecordException("初始化报表对象失败", ex);
                result = false;
            }

            // Execute uses this value alone to decide whether to fetch. False means nothing will
            // be queried or serialized in this run.
            return result;

        }

        /// <summary>
        /// 获取指标数据
        /// </summary>
        private void GetIssueDatas()
        {
            // Each indicator is fetched under its own try. One failing query is logged with its
            // ID, name, mode, cycle and date range, and the remaining indicators are still
            // fetched.
            foreach (var item in this.ReportData.IssueDatas)
            {
                // The try wraps one entry at a time, so an exception leaves only that entry
                // without values and the loop moves on to the next definition.
                try
                {
                    item.ClearValues();
                    // There is no default branch. An entry with any other DisplayMode is cleared
                    // and then left with no fetched values, and no error is logged for it.
                    switch (item.DisplayMode)
                    {
                        // A Single entry gets only a current value, queried with its own IssueID,
                        // StartDate and KpiCycle.
                        case DisplayMode.Single:

                            // The value is stored on the entry itself, queried with its own
                            // IssueID, StartDate and KpiCycle. The cycle is sent as its integer in
                            // text form, so a member whose underlying value is 2 is sent as "2".
                            item.ActualTargetValue = GetRealTimeActualTargetValue(item);

                            // A Single entry never touches MultipleData, so its MultipleData can
                            // stay null without causing an error here.
                            break;
                        // A Multiple entry gets the current value from RateIssueData and the
                        // period series from ValuesIssueData. The series is stored on the parent's
                        // MultipleData. Both branches issue the same two calls. Whether the
                        // children's IDs and cycle came from the parent depends only on the step
                        // in InitializeReportsData.
                        case DisplayMode.Multiple:
                            if (string.IsNullOrEmpty(item.IssueID))
                            {
                                // If this call throws, the history fetch below is skipped for this
                                // entry, and the entry keeps an empty series.
                                item.MultipleData.RateIssueData.ActualTargetValue = GetRealTimeActualTargetValue(item.MultipleData.RateIssueData);
                                // The parent is passed to receive the series on its MultipleData,
                                // while the child supplies the IssueID, StartDate, EndDate and
                                // KpiCycle used for the query. For this branch those values are
                                // the ones written directly on the child in the definition list.
                                GetHistoryTargetValue(item, item.MultipleData.ValuesIssueData);
                            }
                            else
                            {
                                // Here the child's ID, cycle and formatting were copied from the
                                // parent during preparation, so the current value comes from the
                                // same indicator as the parent's own definition.
                                item.MultipleData.RateIssueData.ActualTargetValue = GetRealTimeActualTargetValue(item.MultipleData.RateIssueData);
                                GetHistoryTargetValue(item, item.MultipleData.ValuesIssueData);
                            }
                            // For a Multiple entry, the parent's own ActualTargetValue is not set
                            // here. The current value lives only on RateIssueData.
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The message uses the parent's fields, not the child that was queried. For an
                    // entry whose own IssueID is empty, the logged ID and date range are the
                    // parent's, not those of the child that was actually sent to the service.
                    // KpiCycle is logged by its enum name, while the query sent its integer.
                    var description = $"获取指标数据发生错误：{Environment.NewLine}指标ID：{item.IssueID}{Environment.NewLine}指标名称：{item.IssueName}{Environment.NewLine}显示方式：{item.DisplayMode.ToString()}{Environment.NewLine}考核周期：{item.KpiCycle.ToString()}{Environment.NewLine}时间范围：{item.StartDate} - {item.EndDate}";
                    RecordException(description, ex);
                }
            }
        }

        /// <summary>
        /// 获取当日数据
        /// </summary>
        private decimal GetRealTimeActualTargetValue(IssueData issueData)
        {
            // The cycle is sent as the enum's integer value in text form, not as its name. The
            // remote plugin receives the cycle in the same text form and passes it through
            // unchanged.
            return _getIndicatorValueService.GetRealTimeActualTargetValue(issueData.IssueID, issueData.StartDate, ((int)issueData.KpiCycle).ToString());
        }

        /// <summary>
        /// 获取历史数据
        /// </summary>
        private void GetHistoryTargetValue(IssueData issueData, IssueData valuesIssueData)
        {
            // The response is expected to be a JSON array. If it is some other token, the cast
            // throws and the caller logs the failure for this indicator.
            var data = (JArray)_getIndicatorValueService.GetHistoryDataToJToken(valuesIssueData.IssueID, valuesIssueData.StartDate, valuesIssueData.EndDate, ((int)valuesIssueData.KpiCycle).ToString());
            // Only the first element's "result" is read. If the array is empty, First throws.
            var result = data.Take(1).First()["result"];
            // The first two rows of "result" are skipped, and every later row is one period. For
            // example, a "result" of 14 rows yields 12 points.
            var result1 = result.Skip(2).ToArray();

            // If there are no period rows, PointData and ValueData stay empty.
            if (result1.Length > 0)
            {
                // In each row, the first value is taken as the period label and the second as the
                // value. These Select calls are deferred, so a row with fewer than two values
                // throws later, during serialization in Execute, not here.
                issueData.MultipleData.PointData = result1.Select(o => o.Values<string>().ToArray()[0]);
                // Both sequences are built from the same rows, so item i of PointData pairs with
                // item i of ValueData. Values stay strings as the service sent them and are not
                // parsed to numbers. For example, a row with the values "A", "12.5" and "x" gives
                // the point "A" and the value "12.5", and the third value is ignored.
                issueData.MultipleData.ValueData = result1.Select(o => o.Values<string>().ToArray()[1]);
            }
        }

        #endregion
    }



}
