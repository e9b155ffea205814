/*
 * Root of the database configuration XML: a dbConnectSettings wrapper element with one
 * dbConnectSetting element per entry.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("dbConfig")]
    public sealed class DBConfig
    {
        public DBConfig()
        {
            // Starts empty, so a config with no entries still gives a non-null collection.
            DBConnectSettings = new Collection<DBConnectSetting>();
        }

        [XmlArray("dbConnectSettings")]
        [XmlArrayItem("dbConnectSetting", typeof(DBConnectSetting))]
        public Collection<DBConnectSetting> DBConnectSettings { get; set; }
    }
}
