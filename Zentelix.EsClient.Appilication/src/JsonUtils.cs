/*
 * Converts objects to and from JSON with Newtonsoft.Json, using camelCase property names and the
 * date format yyyy-MM-dd HH:mm:ss. The typed readers build a JsonSerializer with the same settings
 * and cast its result. They return null instead of throwing when the value is not of the requested
 * type.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zentelix.EsClient.Appilication
{
    public class JsonUtils
    {
        /// <summary>
        /// 序列化一个对象 为json
        /// </summary>
        public static string SerializeObject(object o)
        {
            // The output is indented, with camelCase keys, so a property UserName is written as
            // "userName". DateTime values use the fixed format rather than ISO 8601.
            string json = JsonConvert.SerializeObject(o, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),  //this ensures the serializer uses camelCasing for keys
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            });
            return json;
        }

        /// <summary>
        /// 反序列化 为对象
        /// </summary>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
            serializer.DateFormatString = "yyyy-MM-dd HH:mm:ss";

            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));

            // The as cast gives null when the JSON is the literal null, instead of throwing.
            T t = o as T;

            return t;
        }

        /// <summary>
        /// 反序列化 为列表
        /// </summary>
        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
            serializer.DateFormatString = "yyyy-MM-dd HH:mm:ss";
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));

            // As with the single-object reader, a JSON null gives a null list rather than an empty
            // one.
            List<T> list = o as List<T>;

            return list;
        }

        /// <summary>
        /// 反序列化 匿名类型
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            // Only the template's type is used; its property values are not read, so new { Id = 0
            // } works just to describe the shape.
            T t = JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);

            return t;
        }
    }
}
