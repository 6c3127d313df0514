using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DalveVan.UI.Common.Helpers
{
    /// <summary>
    /// JSON 序列化（DataContractJsonSerializer）
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// 将JSON文本转换为对象
        /// </summary>
        public static T FromJson<T>(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        /// <summary>
        /// 将对象转换为JSON文本
        /// </summary>
        public static string ToJson<T>(T value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
