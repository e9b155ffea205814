/*
 * Records one index's fragmentation for a table, listed in DatabaseInfo.Indexes.
 */
namespace Zentelix.EsPlugin.Mars
{
    public class DataTableIndexInfo
    {
        public string TableName { get; set; }
        public string IndexName { get; set; }
        public double Fragmentation { get; set; }
    }
}
