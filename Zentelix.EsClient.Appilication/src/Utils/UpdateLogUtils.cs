using System;

namespace Zentelix.EsClient.Appilication.Utils
{
    /// <summary>
    /// The log of failed program updates (Logs\yyyyMMdd\UpdateError.log).
    /// </summary>
    public static class UpdateLogUtils
    {
        private const string LogFileName = "UpdateError";

        public static void WriteErrorLog(string oldVersion, string newVersion, Exception ex, bool isRollbackFail)
        {
            FileLog.LogException(LogFileName,
                string.Format("Update from {0} to {1} failed. Rollback failed: {2}", oldVersion, newVersion, isRollbackFail), ex);
        }
    }
}
