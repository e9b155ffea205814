using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// JSON and XML serialization of the client's files and messages.
    /// </summary>
    public static class SerializationUtils
    {
        public static string JsonSerialization(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string XmlSerialize(object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T XmlDeserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T XmlDeserialize<T>(Stream stream)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// Throws when the file is missing.
        /// </summary>
        public static T XmlDeserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return XmlDeserialize<T>(stream);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
