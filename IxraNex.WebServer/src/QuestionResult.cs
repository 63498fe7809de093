/*
 * GetQuestionResult uses PostResponseData to read the task id from its POST reply, and
 * QuestionResult to poll state, progress and the list of questions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxraNex.WebServer
{
    /// <summary>
    /// 问题的返回实体类。
    /// {"status":200,"message":"Successful operation","data":{"task_id":"...","state":1,"progress":100,"step":null,"questions":["问题1","问题2"]}}
    /// </summary>
    public class QuestionResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public QuestionData data { get; set; }

        public class QuestionData
        {
            public string task_id { get; set; }
            public int state { get; set; }
            public int progress { get; set; }
            public object step { get; set; }
            public List<string> questions { get; set; }
        }

        /// <summary>
        /// The PascalCase names still bind because Newtonsoft matches JSON keys case-insensitively
        /// when no attribute is given.
        /// </summary>
        public class PostResponseData
        {
            public int Status { get; set; }
            public string Message { get; set; }
            public TaskData Data { get; set; }
        }

        public class TaskData
        {
            /// <summary>
            /// Needed because the key task_id is not a case variant of TaskId.
            /// </summary>
            [JsonProperty("task_id")]
            public string TaskId { get; set; }
        }

    }
}
