/*
 * Holds a task-creation reply with a task id and an estimated_time; prohibited_words can arrive
 * both at the top level and inside data.
 */
using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{
    public class CreateSpeechModel
    {
        public int status { get; set; }
        public string message { get; set; }
        public SpeechData data { get; set; }
        public List<string> prohibited_words { get; set; }
    }
    public class SpeechData
    {
        public string task_id { get; set; }
        public int estimated_time { get; set; }
        public List<string> prohibited_words { get; set; }
    }
}
