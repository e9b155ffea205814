/*
 * Rewrites stored formula and function text in every company database listed by a master database.
 * Execute runs DoUpdate, which first builds a connection string from the text returned by a COM
 * counter object, then reads the company database names from DSCMB.MB003, and for each name swaps
 * the Initial Catalog value and runs three parameterized UPDATE statements on that database. Each
 * lookup step logs its failure through ExceptionLog and returns false, so a later step runs only
 * when the earlier one succeeded. A failure inside one company database is logged and the loop
 * continues with the next name.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Zentelix.EsPlugin.Evsalin
{
    public class ITMTAUpdatePlugin : IPlugin
    {
        #region Field
        private static readonly string LogFileName = "ITMTAUpdatePlugin";
        #endregion

        #region Property
        public PluginExecuteContext PluginExecuteContext { get; set; }
        #endregion

        #region Public Method
        /// <summary>
        /// Runs the whole update synchronously; the result is built from false and an empty string
        /// whatever the update did, because DoUpdate logs its own errors instead of returning them.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            DoUpdate();
            return new PluginExecuteResult(false, string.Empty);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// If either the connection string or the company list cannot be obtained, no database is
        /// touched. Trim strips surrounding whitespace from each name before it is spliced into the
        /// connection string.
        /// </summary>
        private void DoUpdate()
        {
            string connStr = "";
            if (TryGetConnectionStr(out connStr))
            {
                List<string> companyDBs = new List<string>();
                if (TryGetCompanyDB(connStr, out companyDBs))
                {
                    foreach (string companyDB in companyDBs)
                    {
                        UpdateITMTA(companyDB.Trim(), connStr);
                    }
                }
            }
        }


        private void UpdateITMTA(string companyDB, string connStr)
        {
            try
            {
                // Lookbehind and lookahead keep the delimiters out of the match, so only the
                // catalog name is replaced; e.g. "Initial Catalog=MASTER;Data Source=S;" with
                // companyDB "C01" becomes "Initial Catalog=C01;Data Source=S;". The match needs a
                // trailing ';', which the string built in TryGetConnectionStr supplies.
                Regex RE = new Regex(@"(?<=Initial Catalog=).*?(?=;)", RegexOptions.IgnoreCase);
                connStr = RE.Replace(connStr, companyDB);
                // A single slot reused to hold each UPDATE statement in turn.
                var sqlTextArray = new string[]{string.Empty};

                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    //工单准时开工率 TE016
                    string sqlText1 =
                        "TFL(\"S_OnTimeStartMOCount\",\"\",\"\",\"\",\"\")/TFL(\"S_MOPlanStartCount\",\"\",\"\",\"\",\"\",\"\")";

                    // Targets ITMTE rows whose TE005 contains the label. The formula goes in as
                    // the @TE016 parameter, so its embedded double quotes need no SQL escaping.
                    sqlTextArray[0] = string.Format(@"UPDATE ITMTE SET TE016=@TE016,TE018='S_TimeOutStartMODetail' WHERE TE005 LIKE '%工单准时开工率%'");
                    SqlCommand command1 = new SqlCommand(sqlTextArray[0], connection);
                    command1.Parameters.Add(new SqlParameter("@TE016", sqlText1));
                    command1.ExecuteNonQuery();
                    WriteLog(" 工单准时开工率  执行成功");

                    //产品制造周期 TE016
                    string sqlText2 =
"TFL(\"S_CompMoDays\",\"\",\"\",\"\")";
                    // Same pattern for rows with a different label; only TE016 is changed here.
                    sqlTextArray[0] = string.Format(@"UPDATE ITMTE SET TE016= @TE016  WHERE TE005 LIKE '%产品制造周期%'");
                    SqlCommand command2 = new SqlCommand(sqlTextArray[0], connection);
                    command2.Parameters.Add(new SqlParameter("@TE016", sqlText2));
                    command2.ExecuteNonQuery();
                    WriteLog("产品制造周期  执行成功");


                    //函数S_OnTimeStartMOCount
                    string sqlText3 = @"declare @ParDateB VARCHAR(8) 
declare @ParDateE VARCHAR(8) 
SET @ParDateB = CONVERT(VARCHAR(8) , $checkdate_start )  
SET @ParDateE = CONVERT(VARCHAR(8) , $checkdate_end )
SELECT COUNT(*) AS COUNTS1
FROM
(
  SELECT DATEDIFF ( DAY , MOCTA.TA009 , MOCTA.TA012 ) AS SubDays   
  FROM $$MOCTA  AS MOCTA
  WHERE MOCTA.TA013 ='Y'
  AND (MOCTA.TA011 <>'1' AND MOCTA.TA012<=MOCTA.TA009 )
  AND  MOCTA.TA009 BETWEEN @ParDateB AND @ParDateE
 AND  {@Org1} 
 AND  {@Org2} 
 AND  {@Con1}
) AS Tempa WHERE {@Con2}";
                    // Stores the whole query template in TA009 of the ITMTA row keyed
                    // S_OnTimeStartMOCount. Because it is a parameter value, the $ and {@...}
                    // placeholders are written unchanged as text.
                    sqlTextArray[0] = @"UPDATE ITMTA SET TA009 = @TA009 WHERE TA001 = 'S_OnTimeStartMOCount'";
                    SqlCommand command3 = new SqlCommand(sqlTextArray[0], connection);
                    command3.Parameters.Add(new SqlParameter("@TA009", sqlText3));
                    command3.ExecuteNonQuery();
                    WriteLog(" 函数S_OnTimeStartMOCount  执行成功");

                    connection.Close();
                }
                // DebugLog carries [Conditional("DEBUG")], so this call exists only when DEBUG is
                // defined; the WriteLog call below runs in every build.
                DebugLog("Update " + companyDB + ".ITMTA Success ");

                WriteLog(@"插件执行完成，" + companyDB + "相关数据已修复！");

            }
            catch (Exception ex)
            {
                // Catches failures from opening the connection and from any of the three updates.
                // Statements that ran before the failure stay applied, since they are not wrapped
                // in a transaction.
                ExceptionLog("Connect To EvsaLin Counter Error: ", ex);
            }
        }

        /// <summary>
        /// Appends one timestamped line to a text file in a Logs folder under the application base
        /// directory. The file name uses the "yyyyMMdd-HHmm" pattern, so messages from the same
        /// minute share a file and each new minute starts a new one.
        /// </summary>
        private void WriteLog(string text) 
        {
            string rootPath = AppDomain.CurrentDomain.BaseDirectory;

            rootPath = Path.Combine(rootPath, @"Logs\");

            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);

            string logPath = Path.Combine(rootPath, string.Format("{0}-{1}.txt", DateTime.Now.ToString("yyyyMMdd-HHmm"), "EscClientPluginsYF"));
            // AppendText creates the file when it is missing. The using block disposes the writer
            // even if WriteLine throws.
            using (StreamWriter sw = File.AppendText(logPath))
            {
                sw.WriteLine(string.Format("{0}：{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), text));
                sw.Close();
            }
        }

        /// <summary>
        /// Reads MB003 from every DSCMB row into the out list. An empty result counts as failure
        /// and is logged with a blank Exception. The catch assigns an empty list because an out
        /// parameter must be set on every return path.
        /// </summary>
        private bool TryGetCompanyDB(string connStr, out List<string> companyDBs)
        {
            try
            {
                companyDBs = new List<string>();
                string sqlText = string.Empty;
                DataTable dtTest = new DataTable();

                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();

                    sqlText = string.Format(@"select MB003 from DSCMB");

                    SqlCommand command = new SqlCommand(sqlText, connection);
                    // Load drains the reader into memory, so the rows stay usable after the
                    // connection closes.
                    dtTest.Load(command.ExecuteReader());
                    connection.Close();
                }

                if (dtTest != null && dtTest.Rows.Count > 0)
                {
                    for (int i = 0; i < dtTest.Rows.Count; i++)
                    {
                        // A NULL cell comes back as DBNull, whose ToString gives an empty string,
                        // so such a row still adds an entry.
                        companyDBs.Add(dtTest.Rows[i][0].ToString());
                    }
                }

                if (!(companyDBs.Count > 0))
                {
                    ExceptionLog("companyDB is Empty: ", new Exception());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                companyDBs = new List<string>();
                ExceptionLog("Connect To EvsaLin Counter Error: ", ex);
                return false;
            }

        }

        /// <summary>
        /// Creates a COM object from a CLSID and asks it for "ResultConnectString". Four key values
        /// are then extracted from the returned text and reassembled. Errors from creating the
        /// object happen before the try and are not caught here.
        /// </summary>
        private bool TryGetConnectionStr(out string connStr)
        {
            CounterS.Class1 counter = (CounterS.Class1)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00A91E05-752B-11D2-A762-0080C86DC5CF")));

            try
            {
                {
                    object obj = counter.GetCounter("ResultConnectString", new object[] { "select MB003 from DSCMB", "MB003" }, new object[] { "MB003" });
                    // Each call returns the text between the key and the next ';'; e.g. "Data
                    // Source=S1;User ID=u;" gives Server "S1". A missing key yields an empty
                    // string.
                    string Password = Substring(obj.ToString(), "Password=", ";");
                    string UserID = Substring(obj.ToString(), "User ID=", ";");
                    string DBname = Substring(obj.ToString(), "Initial Catalog=", ";");
                    string Server = Substring(obj.ToString(), "Data Source=", ";");

                    // The rebuilt string always ends with ';', which the Initial Catalog regex in
                    // UpdateITMTA relies on to find its end.
                    connStr = string.Format("Password={0};Persist Security Info=True;User ID={1};Initial Catalog={2};Data Source={3};", Password, UserID, DBname, Server);

                    if (string.IsNullOrWhiteSpace(connStr))
                    {
                        ExceptionLog("ConnectionStr is Empty: ", new Exception());
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                connStr = "";
                ExceptionLog("Connect To EvsaLin Counter Error: ", ex);
                return false;
            }
            finally
            {
                counter = null;
            }
        }


        /// <summary>
        /// The lazy match stops at the first end delimiter after start, and Singleline lets it span
        /// line breaks. Match.Value is an empty string when nothing matches.
        /// </summary>
        public static string Substring(string text, string start, string end)
        {
            Regex reg = new Regex("(?<=(" + start + "))[.\\s\\S]*?(?=(" + end + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            return reg.Match(text).Value;
        }
        #endregion

        #region Private static Method
        /// <summary>
        /// Writes through FileLog under the fixed LogFileName, which is separate from the file
        /// WriteLog uses.
        /// </summary>
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        [Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }
        #endregion

    }
}
