/*
 * Keeps two machine-wide codes in HKEY_LOCAL_MACHINE through RegistryReadWriteHelper: a local code
 * that is created on first read and then reused, and a running code that callers store and read
 * back. Every method catches its own exceptions, logs them with FileLog, and returns a string
 * instead of throwing.
 */
using System;
using Zentelix.EsClient.Mars;
using Microsoft.Win32;

namespace Zentelix.EsClient.Appilication
{
    public static class EsClientRegisterCodeUtils
    {
        /// <summary>
        /// 讀取本地機碼
        /// </summary>
        /// <returns></returns>
        public static string ReadLocalRegisterCode()
        {
            // Returned empty when the read throws before a value is found; the catch only logs and
            // falls through to the return.
            string RegisterCode = "";
            try
            {
                object value;
                //也有机器无权限,限制HKEY_LOCAL_MACHINE注册表项下写权限,，后续针对不同的方法进行优化传空值
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("LocalRegisterCode", out value, ""))
                {

                    RegisterCode = value.ToString();
                }
                else
                {
                    //本地機碼不存在要寫入本地機碼
                    RegisterCode = Guid.NewGuid().ToString().Replace("-", "");
                    // A fresh code is a GUID written as 32 hex digits without hyphens, stored
                    // under the same value name; if this write throws, the new code is still
                    // returned, so the next call generates a different one.
                    RegistryReadWriteHelper.WriteHKLMCurrentValue("LocalRegisterCode", RegisterCode, "");
                }

            }
            catch (Exception ex)
            {
                //记录日志文件
                ExceptionLog("讀取LocalRegisterCode資料失敗", ex);
            }
            return RegisterCode;
        }

        /// <summary>
        /// 讀取執行中機碼
        /// </summary>
        /// <returns></returns>
        public static string ReadNowRegisterCode()
        {
            string RegisterCode = "";
            try
            {
                object value;
                // An absent value and a failure both give an empty string; unlike the local code,
                // nothing is created here.
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("NowRegisterCode", out value, ""))
                {
                    RegisterCode = value.ToString();
                }
            }
            catch (Exception ex)
            {
                //记录日志文件
                ExceptionLog("讀取NowRegisterCode資料失敗", ex);
            }
            return RegisterCode;
        }


        /// <summary>
        /// 儲存執行中機碼
        /// </summary>
        /// <returns></returns>
        public static string SaveNowRegisterCode(string RegisterCode)
        {
            try
            {
                RegistryReadWriteHelper.WriteHKLMCurrentValue("NowRegisterCode", RegisterCode, "");
            }
            catch (Exception ex)
            {
                //记录日志文件
                ExceptionLog("儲存NowRegisterCode資料失敗", ex);
            }
            // The input is returned whether or not the registry write succeeded.
            return RegisterCode;
        }
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException("EsClientRegisterCodeUtils", content, ex);
        }
    }
}
