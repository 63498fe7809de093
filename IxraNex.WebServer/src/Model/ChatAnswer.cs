/*
 * Holds the final answer that AiTextSummaryQAQ builds from the stream event whose e is "1": the
 * answer text with its cited sources, token usage and ids. Property names follow the JSON keys and
 * must stay as they are.
 */
namespace IxraNex.WebServer.Model
{
    public class ChatAnswer
    {
		public Answer answer { get; set; }
		public string text { get; set; }
		public Chat_Usage chat_usage { get; set; }
		public string conversation_id { get; set; }
		public Embedding_Usage embedding_usage { get; set; }
		public string prompt { get; set; }
		public int state { get; set; }
		public string task_id { get; set; }
	}

	public class Answer
	{
		/// <summary>
		/// Stays null when the JSON carries no sources.
		/// </summary>
		public Source[] sources { get; set; }
		public string text { get; set; }
	}

	public class Source
	{
		public long _ { get; set; }
		public int citation_index { get; set; }
		public string hash { get; set; }
		public int page { get; set; }
		public float similarity { get; set; }
		public string text { get; set; }
		public string title { get; set; }
		public int type { get; set; }
		public string uri { get; set; }
	}

	public class Chat_Usage
	{
		public int completion_tokens { get; set; }
		public int prompt_tokens { get; set; }
		public int total_tokens { get; set; }
	}

	public class Embedding_Usage
	{
		public float cost { get; set; }
		public float price { get; set; }
		public int prompt_tokens { get; set; }
		public int total_tokens { get; set; }
	}

}
