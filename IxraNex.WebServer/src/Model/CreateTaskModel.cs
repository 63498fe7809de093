/*
 * Parses create replies; both creating methods check status, but only CreateAudioToTextTask reads
 * data.task_id.
 */
namespace IxraNex.WebServer.Model
{
    public class CreateTaskModel
    {
        public int status { get; set; }
        public CreateTaskData data { get; set; }
        public class CreateTaskData
        {
            public string task_id { get; set; }
        }
    }
}
