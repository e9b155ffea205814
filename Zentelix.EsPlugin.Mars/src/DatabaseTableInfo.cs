namespace Zentelix.EsPlugin.Mars
{
    /// <summary>
    /// Space figures for one table; the KB values are kept as strings as given, so they must be
    /// parsed before any sum.
    /// </summary>
    public class DatabaseTableInfo
    {
        public string TableName { get; set; }
        /// <summary>
        /// Number of rows existing in the table or indexed view.
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// Total amount of reserved space by the table or indexed view.
        /// </summary>
        public string ReservedKB { set; get; }
        /// <summary>
        /// Total amount of space used by the table or indexed view.
        /// </summary>
        public string DataSizeKB { get; set; }

        /// <summary>
        /// Total amount of space used by indexes.
        /// </summary>
        public string IndexSizeKB { get; set; }
        /// <summary>
        /// Total amount of unused space.
        /// </summary>
        public string UnusedKB { get; set; }
    }
}
