/*
 * Mirrors the task record that GetConversationDataTask polls for: an envelope with status, message
 * and data, the task fields inside data, and a nested Translation. Property names match the JSON
 * keys, so renaming one breaks deserialization unless a JsonProperty attribute is added.
 */
using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{
    public class AudioToTextInquireResult
    {
        public class AudioToTextInquire
        {
            /// <summary>
            /// GetConversationDataTask reads only data, so status and message are never checked
            /// there.
            /// </summary>
            public int status { get; set; }
            public string message { get; set; }
            public AudioToTextInquireItemData data { get; set; }
        }

        /// <summary>
        /// GetConversationDataTask takes progress from this object for the 33–66 range, and state 1
        /// ends its loop. Members typed object, such as translation_languages and result, are
        /// filled by Newtonsoft with whatever JSON shape arrives, so readers must check the actual
        /// token type.
        /// </summary>
        public class AudioToTextInquireItemData
        {
            /// <summary>
            /// 		任务的ID
            /// </summary>
            public int id { get; set; }
            /// <summary>
            /// 		任务的唯一标识
            /// </summary>
            public string task_id { get; set; }
            /// <summary>
            /// 		源文件类型（0：本地文件；1：URL上传）
            /// </summary>
            public int source_type { get; set; }
            /// <summary>
            /// 		文件名称（本地文件返回文件名，URL上传返回标题）
            /// </summary>
            public string title { get; set; }
            /// <summary>
            /// 		文件封面（URL上传时返回）
            /// </summary>
            public string cover { get; set; }
            /// <summary>
            /// 		音频总时长（单位：秒）
            /// </summary>
            public int duration { get; set; }
            /// <summary>
            /// 		全文内容（单个片段的最大长度建议8192字节，传输内容需要合法的JSON格式化字符串）
            /// </summary>
            public string content { get; set; }
            /// <summary>
            /// 		识别内容的语言（可以识别该语言且能正确输出相应文字）
            /// </summary>
            public string source_language { get; set; }
            /// <summary>
            /// 		翻译语言列表
            /// </summary>
            public object translation_languages { get; set; }
            /// <summary>
            /// 		转换状态（0：排队中；1：转换完成；2：转换中；3：已失败）
            /// </summary>
            public int state { get; set; }
            /// <summary>
            /// 		转换进度（0-100）
            /// </summary>
            public int progress { get; set; }
            /// <summary>
            /// 		错误信息（声音文件识别失败后的错误信息）
            /// </summary>
            public string error { get; set; }
            /// <summary>
            /// 		转换错误次数（转换状态异常后的次数记录）
            /// </summary>
            public int retry_times { get; set; }
            /// <summary>
            /// 		创建任务的时间戳
            /// </summary>
            public int created_at { get; set; }
            /// <summary>
            /// 		声音文件信息最后修改的时间戳（任务状态变更会更新）
            /// </summary>
            public int updated_at { get; set; }
            /// <summary>
            /// 按说话人分段单词数限制
            /// </summary>
            public int truncation_at{get;set;}
            public string url { get; set; }
            public string polish_text { get; set; }
            public string paragraph { get; set; }
            public string summary { get; set; }
            /// <summary>
            /// 转写结果 - 安照说话人（speaker，发言人编号）进行分段的转写结果，若truncation_at设置为0，数据结构返回为JSON格式
            /// </summary>
            public object result { get; set; }
            public Translation translation { get; set; }
        }

        public class Translation
        {
            public List<string> languages{get; set; }
            public string selected_language { get; set; }
            public int selected_type { get; set; }
        }
    }
}
