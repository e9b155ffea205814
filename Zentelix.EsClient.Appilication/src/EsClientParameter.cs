namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 参数
    /// </summary>
    static class EsClientParameter
    {
        /// <summary>
        /// 数据上传保存天数
        /// </summary>
        public static readonly int DataFilesUploadDays = 5;

        /// <summary>
        /// 数据清理天数
        /// </summary>
        public static readonly int DataFilesCleanDays = 6;

        /// <summary>
        /// 日志上传保存天数
        /// </summary>
        public static readonly int LogsUploadDays = 2;

        /// <summary>
        /// 日志清理天数
        /// </summary>
        public static readonly int LogsCleanDays = 3;
    }
}
