/*
 * Holds registration, activation and consent flags as an XML-serializable object. The XmlType and
 * XmlElement attributes fix the element names, so renaming them changes the XML read or written.
 */
using Zentelix.Common;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("customerAgreementState")]
    public class CustomerAgreementState
    {
        [XmlElement("registered")]
        public bool Registered { get; set; }

        [XmlElement("actived")]
        public bool Actived { get; set; }

        [XmlElement("agreeToUxImproving")]

        public bool AgreeToUxImproving { get; set; }
        [XmlElement("agreeToE10Examination")]

        public bool AgreeToE10Examination { get; set; }
        [XmlElement("agreeToTMS")]
        public bool AgreeToTMS { get; set; }
    }
}
