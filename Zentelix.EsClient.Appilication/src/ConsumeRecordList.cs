using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// A wrapper so the record list can be XML-serialized as one document.
    /// </summary>
    public class ConsumeRecordList
    {
        public ConsumeRecordList()
        {
            ConsumeRecords = new List<ConsumeRecord>();
        }

        public List<ConsumeRecord> ConsumeRecords { get; set; }
    }
}
