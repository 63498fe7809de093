/*
 * Models a paged speech-to-text list response as a status code, a message and a data page of task
 * items with paging numbers. Each item is a plain property bag except url, title, updated_at and
 * PogressVisibility, which raise PropertyChanged so bound views refresh. The url, title and
 * updated_at properties raise the event only when the value actually changes, while
 * PogressVisibility raises it on every set. Setting title also fills lastTitle while lastTitle is
 * null or empty, so lastTitle keeps the first non-empty title it received.
 */
using System.ComponentModel;

namespace IxraNex.WebServer.Model
{
    //语音转文本结果
    public class AudioToTextResult
    {
        public int status { get; set; }

        public string message { get; set; }

        public AudioToTextData data { get; set; }

        //列表Item模型
        public class AudioToTextItem : INotifyPropertyChanged
        {
            /// <summary>
            /// These backing fields let the setters compare old and new values and raise
            /// PropertyChanged.
            /// </summary>
            private string _url;
            private string _title;
            private int _updated_at;
            private bool pogressVisibility;

            public int id { get; set; }

            public string task_id { get; set; }

            public int source_type { get; set; }

            public string url {
                get => _url;
                set
                {
                    // String inequality compares contents, so assigning an equal string raises no
                    // event.
                    if (_url != value)
                    {
                        _url = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(url)));
                    }
                }
            }

            public string polish_text { get; set; }

            public string paragraph { get; set; }

            public string summary { get; set; }

            public string result { get; set; }

            public string lastTitle { get; set; }

            public string title
            {
                get => _title;
                set
                {
                    if(_title != value)
                    {
                        _title = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(title)));
                        // This runs after the event has fired, so a handler reading lastTitle on
                        // the first change still sees it empty. For example, setting title to "A"
                        // and then "B" leaves lastTitle as "A", and assigning an empty title later
                        // leaves it as "A" too.
                        if (string.IsNullOrEmpty(lastTitle))
                        {
                            lastTitle = value;
                        }
                    }
                }
            }

            public string cover { get; set; }

            public int duration { get; set; }

            /// <summary>
            /// 内容
            /// </summary>
            public string content { get; set; }

            /// <summary>
            /// 原声语言
            /// </summary>
            public string source_language { get; set; }

            /// <summary>
            /// 翻译语言,以选项形式给出,以逗号分隔开,如 "en,zh"。
            /// </summary>
            public string translation_languages { get; set; }

            /// <summary>
            /// 状态
            /// </summary>
            public int state { get; set; }

            /// <summary>
            /// 进度
            /// </summary>
            public int progress { get; set; }

            /// <summary>
            /// 当state为2时，将会存在此字段，标记当前问题
            /// </summary>
            public string error { get; set; }

            /// <summary>
            /// 	重试次数
            /// </summary>
            public int retry_times { get; set; }

            /// <summary>
            /// 创建时间
            /// </summary>
            public int created_at { get; set; }

            /// <summary>
            /// 	更新时间
            /// </summary>
            public int updated_at { 
                get => _updated_at;
                set
                {
                    // Same-value assignments are skipped, which avoids redundant refreshes when a
                    // polled item is reapplied unchanged.
                    if(_updated_at != value)
                    {
                        _updated_at = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(updated_at)));
                    }
                } 
            }

            public bool PogressVisibility {
                get => pogressVisibility;
                set
                {
                    // Unlike the other notifying setters, this one has no equality check, so every
                    // assignment raises PropertyChanged even when the value is the same.
                    pogressVisibility = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PogressVisibility)));
                }
            }

            /// <summary>
            /// When no handler is attached the event is null, and the null-conditional Invoke calls
            /// in the setters then do nothing.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
        }

        //列表Data模型
        public class AudioToTextData
        {
            /// <summary>
            /// Fills from the response as received. Nothing here checks items against count, page
            /// or per_page.
            /// </summary>
            public System.Collections.Generic.List<AudioToTextItem> items { get; set; }
            public int count { get; set; }
            public int page { get; set; }
            public int per_page { get; set; }
        }
    }
}
