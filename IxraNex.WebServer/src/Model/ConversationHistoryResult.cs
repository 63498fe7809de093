/*
 * Describes a conversation history reply: a status envelope whose data lists the messages of one
 * task, each with its prompt, answer, state and cited pages.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{
	public class ConversationHistoryResult
	{
		public int status { get; set; }
		public string message { get; set; }
		public AllMessagesData data { get; set; }
	}

	public class AllMessagesData
	{
		public string task_id { get; set; }
		public int total { get; set; }
		public List<MessageItemData> messages { get; set; }
	}

	public class MessageItemData
	{
		public string message_id { get; set; }
		public string prompt { get; set; }
		public ItemDataAnswer answer { get; set; }
		public int state { get; set; }
		public string error { get; set; }
		public int created_at { get; set; }
	}

	public class ItemDataAnswer
    {
		public string text { get; set; }
		/// <summary>
		/// The attribute binds the JSON key sources to a property whose C# name differs.
		/// </summary>
		[JsonProperty("sources")]
		public ItemDataSource[] ItemSources { get; set; }
	}

	public class ItemDataSource
	{
		public int page { get; set; }
		public string text { get; set; }
	}
}
