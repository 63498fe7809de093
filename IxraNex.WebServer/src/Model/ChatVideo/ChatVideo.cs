/*
 * Defines JSON models for chatting about a converted video: the list of converted items,
 * conversation creation and status, and message history. CreateChatVideoResult and
 * GetConversationDataResult inherit status and message from ApiResponse, while the other replies
 * declare those fields directly. ChatVideoItem is the only bindable type, and only its title
 * raises a change.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IxraNex.WebServer.Model.ChatVideo
{

    public class AllConvertedResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public AllData data { get; set; }
    }

    public class AllData
    {
        public int total_count { get; set; }
        public List<ChatVideoItem> items { get; set; }
    }

    /// <summary>
    /// List row. title notifies only when it changes and seeds lastTitle the first time it becomes
    /// non-empty, as in ItemHistoryData. Example: setting "Lecture" and then "Lecture 2" leaves
    /// lastTitle as "Lecture".
    /// </summary>
    public class ChatVideoItem : INotifyPropertyChanged
    {
        private string _title;

        public string uniqid { get; set; }
        public int availability { get; set; }
        public string lastTitle { get; set; }
        public string title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("title"));
                    if (string.IsNullOrEmpty(lastTitle))
                    {
                        lastTitle = value;
                    }
                }
            }
        }
        public string conversation_id { get; set; }
        /// <summary>
        /// created_at is a string here, not an integer as in the other models.
        /// </summary>
        public string created_at { get; set; }
        public string vod_url { get; set; }
        public List<Meta_list> meta_list { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Per-language details for one item: summary, polished text, SRT content, and a list of
    /// question strings.
    /// </summary>
    public class Meta_list
    {
        public string languages { get; set; }
        public string content_summary { get; set; }
        public string polishing_text { get; set; }
        public string content_srt { get; set; }
        public List<string> questions { get; set; }
    }

    public class ApiResponse
    {
        public int status { get; set; }
        public string message { get; set; }
    }

    public class CreateChatVideoResult : ApiResponse
    {
        public ConversationData data { get; set; }
    }

    public class ConversationData
    {
        public string conversation_id { get; set; }
        public string title { get; set; }
        public string language { get; set; }
    }

    public class GetConversationDataResult : ApiResponse
    {
        public GetConversationData data { get; set; }
    }

    public class GetConversationData
    {
        public string conversation_id { get; set; }
        public int task_type { get; set; }
        public int state { get; set; }
        public int progress { get; set; }
        public string polishing_text { get; set; }
        public string content_text { get; set; }
        public string content_srt { get; set; }
        /// <summary>
        /// result is typed object, so its runtime type depends on the JSON token received.
        /// </summary>
        public object result { get; set; }
    }

    public class DialogueResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public Data data { get; set; }
    }

    /// <summary>
    /// Holds a single ChatItem in item, not a list, alongside total_count.
    /// </summary>
    public class Data
    {
        public int total_count { get; set; }
        public ChatItem item { get; set; }
    }

    public class ChatItem
    {
        public string conversation_id { get; set; }
        public List<string> languages { get; set; }
        public List<Message> messages { get; set; }
    }

    public class Message
    {
        public string message_id { get; set; }
        public string task_id { get; set; }
        public string prompt { get; set; }
        public Answer answer { get; set; }
        public int state { get; set; }
        public string error { get; set; }
        public int created_at { get; set; }
    }

    public class Answer
    {
        public string text { get; set; }
        /// <summary>
        /// An array rather than a List; null when the answer has no sources field.
        /// </summary>
        public Source[] sources { get; set; }
    }

    public class Source
    {
        public int page { get; set; }
        public string text { get; set; }
    }
}
