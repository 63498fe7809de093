/*
 * Holds the audio-to-text quota read from the equity endpoint, where DataMember names map price,
 * limit and used from the JSON keys, next to two duration values.
 */
using System.Runtime.Serialization;

namespace IxraNex.WebServer
{
    public class AudioToTextEquity
    {
        /// <summary>
        /// "price": 2,
        /// </summary>
        [DataMember(Name = "price")]
        public int Price { get; set; }
        [DataMember(Name = "limit")]
        public int Limit { get; set; }
        [DataMember(Name = "used")]
        public int Used { get; set; }
        public int limit_duration { get; set; }
        /// <summary>
        /// 获取的base时长
        /// </summary>
        public int base_duration { get; set; }
    }
}
