/*
 * Maps one server's IP address and role names to and from XML, as a server element holding
 * serverIP and a serverRoles list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("server")]
    public class Server
    {
        public Server()
        {
            // Starts with an empty list so callers can add roles without a null check.
            ServerRoles = new List<string>();
        }
        [XmlElement("serverIP")]
        public string ServerIP { get; set; }
        [XmlArray("serverRoles")]
        [XmlArrayItem("serverRole", typeof(string))]
        public List<string> ServerRoles { get; set; }
    }
}
