/*
 * Copies files over existing ones, resetting attributes to Normal before and after File.Copy with
 * overwrite. Read-only or hidden flags therefore neither block the overwrite nor stay on the copy.
 */
using System;
using System.IO;

namespace Zentelix.EsCloud.Install
{
    public static class FileUtils
    {
        public static void Copy(string sourceFileName, string destFileName)
        {
            //先判斷有沒有存在檔案，有的話要判斷是什麼檔案，排除唯讀檔或系統檔等等
            IssueFileNormal(destFileName);
            if (!File.Exists(destFileName))//要是不存在檔案就做刪除
            {
                File.Delete(destFileName);
            }
            //複製檔案
            File.Copy(sourceFileName, destFileName, true);
            IssueFileNormal(destFileName);
        }
        /// <summary>
        /// Does nothing for a missing file and swallows any error.
        /// </summary>
        public static void IssueFileNormal(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return;
                }
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            catch (Exception ee) { }
        }
    }
}
