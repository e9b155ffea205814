using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Keys are always strings. Each entry is stored as
    /// &lt;item&gt;&lt;key&gt;&lt;key&gt;k&lt;/key&gt;&lt;/key&gt;&lt;value&gt;serialized
    /// TValue&lt;/value&gt;&lt;/item&gt;.
    /// </summary>
    [XmlRoot("SerializableDictionary")]
    public class SerializableDictionary<TValue> : Dictionary<string, TValue>, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        /// <param name="dictionary"></param>
        public SerializableDictionary(IDictionary<string, TValue> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        /// <param name="comparer"></param>
        public SerializableDictionary(IEqualityComparer<string> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        /// <param name="capacity"></param>
        public SerializableDictionary(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        /// <param name="capacity"></param>
        /// <param name="comparer"></param>
        public SerializableDictionary(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
        {
        }
        #endregion
        #region ISerializable Members

        /// <summary>
        /// Initializes a new instance of the SerializableDictionary class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // Returning null is the expected IXmlSerializable behaviour; the schema is not
            // described.
            return null;
        }

        

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
           
            // An empty element like <x/> has no end tag. Checking before Read stops the code from
            // consuming the next sibling's end tag.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
            {
                return;
            }
            // Loops until the wrapper's end tag. A duplicate key makes Add throw ArgumentException
            // and aborts the read.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = (string)reader.ReadElementString();
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items, so the NodeType test sees either the next <item>
                // or the wrapper's end tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the reader is left after this element, as
            // IXmlSerializable requires.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
             XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Writes no wrapper element, because the caller writes it. Entries follow the
            // Dictionary's enumeration order.
            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                // The key is nested twice, <key><key>k</key></key>. ReadXml expects exactly this
                // shape, so change both together.
                writer.WriteElementString("key", key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
