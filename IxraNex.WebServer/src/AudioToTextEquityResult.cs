/*
 * Envelope of the equity response, with status, message and the quota nested under data.equity,
 * which is the path GetAudioToTextEquity reads.
 */
namespace IxraNex.WebServer
{
    public class AudioToTextEquityResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public AudioToTextEquityData data { get; set; }
    }
    public class AudioToTextEquityData
    {
        public AudioToTextEquity equity { get; set; }
    }
}
