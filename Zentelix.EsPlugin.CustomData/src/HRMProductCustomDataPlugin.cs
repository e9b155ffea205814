/*
 * Reports the installed version from one of two sources, chosen by ProductCode. For "HR" it reads
 * the encrypted connection string in appSettings.config, decrypts its password with DESHelper and
 * takes the first row of HRVersionInfo. For any other code it scans ver_Patch.txt in the install
 * directory. GetProductVersion formats the found value into a label, while GetProgramVersion
 * returns it raw. Both log any exception and return whatever result held at that point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zentelix.EsClient.Appilication;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Zentelix.EsPlugin.CustomData
{
    public class HRMProductCustomDataPlugin : ProductCustomDataPluginBase
    {
        #region Fields
        const string LogFileName = "HRMProductCustomDataPlugin";
        #endregion
        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <returns></returns>
        public override string GetProductVersion()
        {
            string result = "";
            string installpath = string.Empty;
            try
            {
                PathUtils.TryGetErpInstallPath(base.ProductCode, out installpath);

                if (base.ProductCode == "HR")
                {
                    string versionPath = System.IO.Path.Combine(installpath, "Dcms.HR.ProductVersion.dll");
                    XmlDocument xmlConfig = new XmlDocument();
                    string configpath = System.IO.Path.Combine(installpath, "appSettings.config");
                    xmlConfig.Load(configpath);
                    string connString = string.Empty;
                    // This finds <add key='CurrentDbSource'> under the appSettings root. When the
                    // node is absent, connString stays empty, so conn.Open throws and the outer
                    // catch logs the error.
                    XmlNode node1 = xmlConfig.SelectSingleNode("appSettings/add[@key='CurrentDbSource']");
                    if (node1 != null)
                    {
                        connString = node1.Attributes["value"].Value;
                        // Only the Password part is decrypted; a password that is not valid
                        // DESHelper hex is kept as written.
                        connString = DESHelper.DecryptConnStr(connString);
                    }

                    // 查询sql语句
                    string sSql = string.Empty;
                    DataTable dtPatchInfo = new DataTable();
                    using (SqlConnection conn = new SqlConnection(connString))
                    {
                        conn.Open();
                        if (base.ProductCode == "HR")
                        {//HR
                            sSql = string.Format(@"select  hrversion, HRProductVersion from HRVersionInfo");
                        }
                        
                        SqlCommand cmd = new SqlCommand(sSql, conn);
                        // All rows are loaded, but only the first row is used below.
                        dtPatchInfo.Load(cmd.ExecuteReader());
                        conn.Close();
                    }
                    string year = string.Empty;
                    string ver = string.Empty;
                    if (dtPatchInfo != null && dtPatchInfo.Rows.Count > 0)
                    {
                        year = dtPatchInfo.Rows[0]["hrversion"].ToString();
                        ver = dtPatchInfo.Rows[0]["HRProductVersion"].ToString();
                        // For example, hrversion "2020.10.3" with HRProductVersion "V5" gives
                        // "V5_2020.10". An hrversion with no dot throws IndexOutOfRangeException,
                        // which the outer catch logs, and the result stays empty.
                        result = string.Format("{0}_{1}.{2}", ver, year.Split('.')[0], year.Split('.')[1]);
                    }

                    
                }
                else
                {
                    //ES
                    string versionPath = System.IO.Path.Combine(installpath, "ver_Patch.txt");
                    try
                    {
                        // FileNotFoundException and DirectoryNotFoundException derive from
                        // IOException, so a missing ver_Patch.txt is swallowed without logging and
                        // the result stays empty.
                        StreamReader file = File.OpenText(versionPath);
                        String lineStr = null;
                        while ((lineStr = file.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(lineStr))
                            {
                                // The split is on single spaces, so a run of spaces yields empty
                                // tokens; the module and the version must sit at exactly positions
                                // 1 and 2.
                                string[] s =lineStr.Split(new char[] { ' ' });
                                if (s.Length > 2)
                                {
                                    //读取模块信息
                                    string module = lineStr.Split(new char[] { ' ' })[1];
                                    // A version with no dot throws IndexOutOfRangeException, which
                                    // this inner catch does not handle. The outer catch logs it,
                                    // and the method returns the value set by an earlier line.
                                    string ver = lineStr.Split(new char[] { ' ' })[2];
                                    // Each qualifying line overwrites result, so the last one
                                    // wins; a last line "x LT 2021.03.02" yields
                                    // "ESS_Circulation_2021.03".
                                    if (module == "LT")
                                        module = "Circulation";
                                    //读取年月版序号
                                    result = string.Format("{0}_{1}_{2}.{3}"
                                                    , "ESS"
                                                    , module
                                                    , ver.Split('.')[0]
                                                    , ver.Split('.')[1]);
                                }

                            }
                        }
                        file.Dispose();
                    }
                    catch (IOException)
                    { }

                }
            }
            catch (Exception ex)
            {
                ExceptionLog(LogFileName, ex);
            }
            return result;
        }



        /// <summary>
        /// This uses the same lookup as GetProductVersion but returns the value raw: hrversion for
        /// "HR", otherwise the third token of the last qualifying ver_Patch.txt line.
        /// </summary>
        public override string GetProgramVersion()
        {
            string result = "";
            string installpath = string.Empty;
            try
            {
                PathUtils.TryGetErpInstallPath(base.ProductCode, out installpath);

                if (base.ProductCode == "HR")
                {
                    string versionPath = System.IO.Path.Combine(installpath, "Dcms.HR.ProductVersion.dll");
                    XmlDocument xmlConfig = new XmlDocument();
                    string configpath = System.IO.Path.Combine(installpath, "appSettings.config");
                    xmlConfig.Load(configpath);
                    string connString = string.Empty;
                    XmlNode node1 = xmlConfig.SelectSingleNode("appSettings/add[@key='CurrentDbSource']");
                    if (node1 != null)
                    {
                        connString = node1.Attributes["value"].Value;
                        connString = DESHelper.DecryptConnStr(connString);
                    }

                    // 查询sql语句
                    string sSql = string.Empty;
                    DataTable dtPatchInfo = new DataTable();
                    using (SqlConnection conn = new SqlConnection(connString))
                    {
                        conn.Open();
                        if (base.ProductCode == "HR")
                        {//HR
                            sSql = string.Format(@"select  hrversion, HRProductVersion from HRVersionInfo");
                        }
                        SqlCommand cmd = new SqlCommand(sSql, conn);
                        dtPatchInfo.Load(cmd.ExecuteReader());
                        conn.Close();
                    }
                    string year = string.Empty;
                    string ver = string.Empty;
                    if (dtPatchInfo != null && dtPatchInfo.Rows.Count > 0)
                    {
                        year = dtPatchInfo.Rows[0]["hrversion"].ToString();
                        ver = dtPatchInfo.Rows[0]["HRProductVersion"].ToString();
                        // hrversion is returned whole here, so unlike GetProductVersion no dot is
                        // required.
                        result = year;

                    }


                }
                else
                {
                    //ES
                    string versionPath = System.IO.Path.Combine(installpath, "ver_Patch.txt");
                    try
                    {
                        StreamReader file = File.OpenText(versionPath);
                        String lineStr = null;
                        while ((lineStr = file.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(lineStr))
                            {
                                string[] s =lineStr.Split(new char[] { ' ' });
                                if (s.Length > 2)
                                {
                                    //读取模块信息
                                    string module = lineStr.Split(new char[] { ' ' })[1];
                                    // ver is used whole, so a missing dot does not throw; the last
                                    // qualifying line still wins.
                                    string ver = lineStr.Split(new char[] { ' ' })[2];
                                    if (module == "LT")
                                        module = "Circulation";
                                    //读取年月版序号
                                    result = ver;
                                }
                            }
                        }
                        file.Dispose();
                    }
                    catch (IOException)
                    { }

                }
            }
            catch (Exception ex)
            {
                ExceptionLog(LogFileName, ex);
            }
            return result;
        }

        /// <summary>
        /// Each call builds a new account with fixed credentials.
        /// </summary>
        public override FTPAccount GetErpPatchFTPAccount()
        {
            return new FTPAccount
            {
                FTPUser = "hrmpatch@patches.example",
                FTPPassword = "<FTP_PASSWORD>"
            };
        }

        public override List<AccountSet> GetProductAccountSets()
        {
            var list = new List<AccountSet>();
            return list;
        }

        public override string GetExtendData()
        {
            return "";
        }


        /// <summary>
        /// A private static method with these parameters hides the base logger for unqualified
        /// calls in this class. It writes through FileLog under LogFileName, and the catch blocks
        /// here also pass LogFileName as the content.
        /// </summary>
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }
    }
}
