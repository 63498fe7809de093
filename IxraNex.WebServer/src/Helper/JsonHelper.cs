using Newtonsoft.Json;

namespace IxraNex.WebServer.Helper
{
    /// <summary>
    /// JSON序列化反序列化辅助类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 将JSON反序列化为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">json字符串</param>
        /// <returns>对象实体</returns>
        public static T DeserializeObject<T>(string json)
        {
            // A null or empty string gives default(T) instead of throwing; malformed JSON throws
            // JsonException.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 对象转JSON
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>JSON格式的字符串</returns>
        public static string SerializeObject(object obj)
        {
            // Uses Json.NET default settings, so null members are written as null.
            return JsonConvert.SerializeObject(obj);
        }
    }
}
