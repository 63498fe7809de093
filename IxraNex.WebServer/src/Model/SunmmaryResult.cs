/*
 * Models a response for one task as a status code, a message and a single data record. The record
 * carries the task fields that AudioToTextItem also has, as plain properties with no change
 * notification and no lastTitle or visibility flag. It adds truncation_at and a nested translation
 * block that lists languages together with a selected language and type.
 */
using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{ 
    //摘要结果
    public class SunmmaryResult
    {
        public int status { get; set; }

        public string message { get; set; }

        public SunmmaryResultData data { get; set; }

        //语言模型
        public class SunmmaryResultTranslation
        {
            /// <summary>
            /// Nothing in this class ties selected_language to an entry in languages, because each
            /// field is filled independently.
            /// </summary>
            public List<string> languages { get; set; }
            public string selected_language { get; set; }
            public int selected_type { get; set; }
        }

        //数据模型
        public class SunmmaryResultData
        {
            public int id { get; set; }
            public string task_id { get; set; }
            public int source_type { get; set; }
            public string title { get; set; }
            public string cover { get; set; }
            public int duration { get; set; }
            public string content { get; set; }
            public string source_language { get; set; }
            public string translation_languages { get; set; }
            public int state { get; set; }
            public int progress { get; set; }
            public string error { get; set; }
            public int retry_times { get; set; }
            public int created_at { get; set; }
            public int updated_at { get; set; }
            /// <summary>
            /// Word limit of each speaker's paragraph, as sent when the task was created.
            /// </summary>
            public int truncation_at { get; set; }
            public string url { get; set; }
            public string polish_text { get; set; }
            public string paragraph { get; set; }
            public string summary { get; set; }
            public string result { get; set; }
            /// <summary>
            /// When the response omits translation, this property keeps its default of null, so
            /// callers must check it before reading languages.
            /// </summary>
            public SunmmaryResultTranslation translation { get; set; }

        }
    }
}
