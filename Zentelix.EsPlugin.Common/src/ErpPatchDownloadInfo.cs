/*
 * XML-serializable description of one ERP patch download queue entry, with each property written
 * as a same-named element. Ids, times, paths and status are plain strings, so the serializer does
 * no number or date parsing on them.
 */
using System;
using System.Xml.Serialization;

namespace Zentelix.EsPlugin.Common
{
    [XmlType("ErpPatchDownloadInfo")]
    public class ErpPatchDownloadInfo
    {
        [XmlElement("QueueId")]
        public String QueueId { set; get; }
        [XmlElement("ProductCode")]
        public String ProductCode { set; get; }
        [XmlElement("ProductVersion")]
        public String ProductVersion { set; get; }
        [XmlElement("ProgramCode")]
        public String ProgramCode { set; get; }
        [XmlElement("PlanUpdateTime")]
        public String PlanUpdateTime { set; get; }
        /// <summary>
        /// This is the only typed field: XmlSerializer reads it as xsd boolean text such as true,
        /// false, 1 or 0, and any other text makes deserialization fail.
        /// </summary>
        [XmlElement("IsAutoInstall")]
        public Boolean IsAutoInstall { set; get; }
        [XmlElement("DownloadPath")]
        public String DownloadPath { set; get; }
        [XmlElement("UpdateStatus")]
        public String UpdateStatus { set; get; }
        [XmlElement("SourceUrl")]
        public String SourceUrl { set; get; }
        [XmlElement("RequestTime")]
        public String RequestTime { set; get; }
        [XmlElement("DownloadTime")]
        public String DownloadTime { set; get; }

    }
}
