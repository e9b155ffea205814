/*
 * Resolves a persistent device identifier, the eSID. ReadEsId first takes a value left in the file
 * at PathUtils.EsIdPath, copies it into the registry value eSID and deletes the file. When the
 * file gives no usable value, it reads the registry, and only if that is absent too does it create
 * a new GUID and store it there. Every helper catches and logs its own exceptions through FileLog,
 * so callers get an empty or partial result instead of an exception.
 */
using Zentelix.Mars.Common;
using Zentelix.Mars.Common.Logging;
using Zentelix.Mars.Common.Security.Cryptography;
using System;
using System.Diagnostics;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    public static class EsClientDeviceUtils
    {
        /// <summary>
        /// 读取eSID
        /// </summary>
        /// <returns></returns>
        public static string ReadEsId()
        {
            // Stays empty when nothing succeeds. If an exception hits midway, whatever was already
            // assigned is returned, so a file value can come back even when the registry write
            // fails.
            string eSID = "";

            try
            {
                //3.1.1先确认eSID文件是否存在,存在则读取.
                if (!"".Equals((eSID = GetEsIdFromFile())))
                {
                    // The registry write comes before the delete, so if it throws the file
                    // survives and the next call tries the migration again.
                    RegistryReadWriteHelper.WriteHKLMCurrentValue("eSID", eSID);
                    DeleteEsIdFile();
                }
                else
                {
                    object objValue;
                    //3.1.2如果eSID不存在则读取注册表eSID.
                    if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("eSID", out objValue))
                    {
                        eSID = objValue.ToString();
                    }
                    //3.1.3没有则生产eSID并保存到注册表.
                    else
                    {
                        // Format N gives 32 hex digits with no hyphens.
                        eSID = Guid.NewGuid().ToString("N");
                        RegistryReadWriteHelper.WriteHKLMCurrentValue("eSID", eSID);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("讀取eSID資料失敗", ex);
            }

            return eSID;
        }

        /// <summary>
        /// 从文件申请获取eSid
        /// </summary>
        /// <returns></returns>
        private static string GetEsIdFromFile()
        {
            string eSID = "";
            try
            {
                //【文件】获取eSID
                if (File.Exists(PathUtils.EsIdPath))
                {
                    // Trimming drops trailing newlines and spaces, so a file holding only
                    // whitespace gives an empty string and counts as no ID.
                    string esID = File.ReadAllText(PathUtils.EsIdPath).Trim();
                    DebugLogEx("Create eSID Success: " + esID);
                    if (!string.IsNullOrEmpty(esID))
                        eSID = esID;
                }
            }
            catch (Exception e)
            {
                ExceptionLog("读取eSID失败", e);
            }
            return eSID;
        }

        /// <summary>
        /// 创建esId到文件
        /// </summary>
        /// <returns></returns>
        private static string CreateEsIdFile()
        {
            string eSID = "";
            try
            {
                //【文件】创建/获取eSID
                string esID = Guid.NewGuid().ToString("N");

                File.WriteAllText(PathUtils.EsIdPath, esID);

                DebugLogEx("Create eSID Success: " + esID);

                eSID = esID;
            }
            catch (Exception e)
            {
                ExceptionLog("创建eSID失败", e);
            }
            return eSID;
        }

        /// <summary>
        /// 刪除esId file
        /// </summary>
        private static void DeleteEsIdFile()
        {
            try
            {
                // File.Delete does not throw when the file is already gone, so only errors such as
                // denied access reach the log.
                File.Delete(PathUtils.EsIdPath);
            }
            catch (Exception e)
            {
                ExceptionLog("刪除eSID file失败", e);
            }
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException("EsClientDeviceUtils", content, ex);
        }

        /// <summary>
        /// With Conditional, calls and their argument expressions are removed from builds without
        /// the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLogEx(string message)
        {
            FileLog.LogOperation("EsClientDeviceUtils", message);
        }
    }
}
