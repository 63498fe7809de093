using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{
    //多语言
    public class TranslationResult
    {
        public int status { get; set; }

        public string message { get; set; }

        /// <summary>
        /// Null when the reply carries no data object.
        /// </summary>
        public TranslationResultData data { get; set; }

        //语言模型
        public class TranslationResultData
        {
            /// <summary>
            /// 指定翻译后的语言，如果没有这个参数，那么就会去DB里面继续查出这个，再进行返回。
            /// </summary>
            public string language { get; set; }
            /// <summary>
            /// 转写后的自然段落
            /// </summary>
            public string content { get; set; }
            /// <summary>
            /// 摘要内容
            /// </summary>
            public string summary { get; set; }
            /// <summary>
            /// 双语转写后的自然段落
            /// </summary>
            public string bilingual_content { get; set; }
            /// <summary>
            /// 双语摘要内容
            /// </summary>
            public string bilingual_summary { get; set; }
            /// <summary>
            /// 状态
            /// </summary>
            public int state { get; set; }
            /// <summary>
            /// 摘要进度
            /// </summary>
            public int progress { get; set; }
            /// <summary>
            /// 相关问题
            /// </summary>
            public List<string> questions { get; set; }
        }
    }

}
