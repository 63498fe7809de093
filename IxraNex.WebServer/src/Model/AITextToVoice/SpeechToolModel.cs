/*
 * Defines the JSON shapes exchanged with the text-to-speech service, along with several items that
 * views bind to. Most replies use one envelope: an integer status, a message, and a typed data
 * payload. SpeechResult<T> is the generic form of that envelope. Request data goes the other way
 * through Synthesis, and SynthesisTask copies a Synthesis and adds fixed fields. BackgroundMusic,
 * ItemHistoryData, ContentItem, CharacterItem and VoicesItem implement INotifyPropertyChanged, so
 * their notifying setters tell bound views to refresh, while properties marked JsonIgnore hold
 * in-memory state only.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace IxraNex.WebServer.Model.AITextToVoice
{

    /// <summary>
    /// Request-side description of background music, written by Newtonsoft as "url", "volume" and
    /// "title". Volume here is a plain int with no notification, unlike BackgroundMusic.ItemVolume.
    /// </summary>
    public class BackgroundMusicParams
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("volume")]
        public int Volume { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// Envelope for the music list; if the JSON omits data it stays null, so code that iterates it
    /// needs a null check.
    /// </summary>
    public class BackgroundMusicResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public System.Collections.Generic.List<BackgroundMusic> data { get; set; }
    }

    /// <summary>
    /// Bindable music entry. id, url, oss_uri, duration, ItemVolume and SelectedText raise
    /// PropertyChanged on every set, even when the value is unchanged; title and MusicType raise
    /// nothing under their own names.
    /// </summary>
    public class BackgroundMusic : INotifyPropertyChanged
    {
        /// <summary>
        /// Separates user-uploaded entries, the no-music choice and catalogue entries; MusicType
        /// starts new instances at AvailableMusic.
        /// </summary>
        public enum BackgroundMusicType
        {
            LocalUpload,
            NoMusic,
            AvailableMusic
        }
        private int _id;
        private string _title;
        private string _url;
        /// <summary>
        /// Starts at 50, so an entry created or deserialized without ItemVolume reports 50 rather
        /// than 0.
        /// </summary>
        private int itemVolume=50;
        private int _duration;
        /// <summary>
        /// Backing field of SelectedText, which the title setter also writes.
        /// </summary>
        private string selectedText;
        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // The null check skips raising when nothing has subscribed yet, for example while
                // Newtonsoft is still filling the object.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("id"));
                }
            }
        }
        public string title
        {
            get { 
                return _title;
            } 
            set { 
                // Assigning title also copies the value into SelectedText, so a view bound to
                // SelectedText sees the new title through a SelectedText event; no event is named
                // title. Example: title = "Rain" leaves both _title and selectedText as "Rain".
                _title = value;
                SelectedText = value;
            }
        }
        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("url"));
                }
            }
        }
        /// <summary>
        /// Initialised to an empty string, so reads return "" rather than null until a value
        /// arrives.
        /// </summary>
        private string _oss_uri = "";
        public string oss_uri
        {
            get
            {
                return _oss_uri;
            }
            set
            {
                _oss_uri = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("oss_uri"));
                }
            }
        }
        public int duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("duration"));
                }
            }
        }
        /// <summary>
        /// One event shared by every notifying setter in this class.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public int ItemVolume
        {
            get
            {
                return itemVolume;
            }
            set
            {
                itemVolume = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemVolume"));
                }
            }
        }
        /// <summary>
        /// Plain auto-property, so changing MusicType raises no event and a bound view will not
        /// refresh on its own.
        /// </summary>
        public BackgroundMusicType MusicType { get; set; } = BackgroundMusicType.AvailableMusic;
        /// <summary>
        /// Can differ from title when set directly, but the next title assignment overwrites it.
        /// </summary>
        public string SelectedText { get => selectedText; set {
                selectedText = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedText"));
                }
            } 
        }
    }

    /// <summary>
    /// Reply whose payload carries a single language string in data.language; data is null when the
    /// JSON leaves it out.
    /// </summary>
    public class DetectionResponse
    {
        public int status { get; set; }
        public string message { get; set; }
        public LangData data { get; set; }
    }

    public class LangData
    {
        public string language { get; set; }
    }

    /// <summary>
    /// Quota reply nested two levels deep: status and message, then data.equity with limit, used,
    /// price and limit_word_count as integers.
    /// </summary>
    public class EquityDataResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public EquityData data { get; set; }
    }

    public class EquityData
    {
        public Equity equity { get; set; }
    }

    public class Equity
    {
        public int limit { get; set; }
        public int used { get; set; }
        public int price { get; set; }
        public int limit_word_count { get; set; }
    }

    /// <summary>
    /// Unlike the other replies, this wraps an Answer object and a StatusMessage string instead of
    /// the status/message/data envelope.
    /// </summary>
    public class HelpWriteRequestResult
    {
        public HelpWriteAnswer Answer { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// Nested type, named HelpWriteRequestResult.HelpWriteAnswer from outside. It holds the
        /// returned text and keeps the prompt, completion and total token counts as separate
        /// integers.
        /// </summary>
        public class HelpWriteAnswer
        {
            public string conversation_id { get; set; }
            public int state { get; set; }
            public string task_id { get; set; }
            public string text { get; set; }
            public int usage_completion_tokens { get; set; }
            public int usage_prompt_tokens { get; set; }
            public int usage_total_tokens { get; set; }
        }
    }

    /// <summary>
    /// Paged history reply: data.items holds one page, and total_count, page and per_page place
    /// that page within the whole set.
    /// </summary>
    public class MultiHistoryResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public HistoryData data { get; set; }
    }

    public class HistoryData
    {
        public List<ItemHistoryData> items { get; set; }
        public int total_count { get; set; }
        public int page { get; set; }
        public int per_page { get; set; }
    }

    /// <summary>
    /// History row bound to a list view. title and IsSelected raise an event only when the value
    /// actually changes; every other field is plain.
    /// </summary>
    public class ItemHistoryData : System.ComponentModel.INotifyPropertyChanged
    {
        private string _title; 
        public int id { get; set; }
        public string task_id { get; set; }
        /// <summary>
        /// Not notified; holds the first non-empty title the row received.
        /// </summary>
        public string lastTitle { get; set; }
        public string title
        {
            get => _title;
            set
            {
                // Equality guard: assigning the same string again raises nothing and leaves
                // lastTitle untouched.
                if (_title != value)
                {
                    _title = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("title"));
                    // lastTitle is seeded only while it is still null or empty. Example: a first
                    // title "Draft" sets lastTitle to "Draft", and a later rename to "Final"
                    // raises the event but leaves lastTitle as "Draft". If title is first set to
                    // "", lastTitle stays empty until the next non-empty title.
                    if (string.IsNullOrEmpty(lastTitle))
                    {
                        lastTitle = value;
                    }
                }
            }
        }
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
        public string summary { get; set; }
        public int state { get; set; }
        public int progress { get; set; }
        public string url { get; set; }
        public int duration { get; set; }
        public int word_count { get; set; }
        public int created_at { get; set; }
        public int updated_at { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Multi-speaker result. It inherits the task, file, state and progress fields from
    /// SpeechDataBase and adds the script lines, the characters and a BackgroundMusic entry.
    /// </summary>
    public class SpeechMultipleData : SpeechDataBase
    {
        public List<ContentItem> contents { get; set; }
        public List<CharacterItem> characters { get; set; }
        public BackgroundMusic background_music { get; set; }
        public string language { get; set; }
    }

    /// <summary>
    /// One line of script. character is the speaker name sent as JSON, while MapCharacter is the
    /// matched CharacterItem for the view and is never serialized.
    /// </summary>
    public class ContentItem : INotifyPropertyChanged
    {
        private CharacterItem mapCharacter;
        /// <summary>
        /// JsonIgnore keeps the object reference out of the payload, so only the string in
        /// character travels.
        /// </summary>
        [JsonIgnore]
        public CharacterItem MapCharacter { 
            get=>mapCharacter;
            set
            {
                mapCharacter = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MapCharacter"));
            }
        }
        public string character { get; set; }
        /// <summary>
        /// Wire name is "content"; the setter raises Content on every assignment, including
        /// unchanged values.
        /// </summary>
        [JsonProperty("content")]
        public string Content 
        {
            get=>content;
            set
            {
                content = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
            }
        }
        /// <summary>
        /// These UI flags carry no JsonIgnore, so Newtonsoft also writes MergeIsEnabled and
        /// AddIsEnabled when the item is serialized.
        /// </summary>
        private bool mergeIsEnabled;
        public bool MergeIsEnabled
        { 
            get=>mergeIsEnabled; 
            set
            {
                mergeIsEnabled = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("MergeIsEnabled"));
            }
        }
        private bool addIsEnabled;
        public bool AddIsEnabled 
        { 
            get=>addIsEnabled; 
            set
            {
                addIsEnabled = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("AddIsEnabled"));
            }
        }
        /// <summary>
        /// Backing field for Content, declared below its property; field order has no effect.
        /// </summary>
        private string content;

        /// <summary>
        /// The per-line rate, voice and volume are plain and raise no events, unlike the matching
        /// CharacterItem properties.
        /// </summary>
        public int rate { get; set; }
        public string voice { get; set; }
        public int volume { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Speaker definition used by both Synthesis and SpeechMultipleData. Character, Rate, Voice and
    /// Volume notify on every set.
    /// </summary>
    public class CharacterItem: INotifyPropertyChanged
    {
        private string character;
        private double rate;
        private string voice;
        private int volume;

        /// <summary>
        /// Kept in memory only; JsonIgnore excludes type from both reading and writing.
        /// </summary>
        [JsonIgnore]
        public string type { get; set; }
        /// <summary>
        /// "break" is a C# keyword, so the property is named _break and JsonProperty restores the
        /// wire name.
        /// </summary>
        [JsonProperty("break")]
        public int _break { get; set; }
        [JsonProperty("character")]
        public string Character 
        {
            get=>character;
            set
            {
                character = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Character"));
            }
        }
        public string language { get; set; }
        /// <summary>
        /// Rate is a double here but ContentItem.rate is an int, so a value such as 1.5 keeps its
        /// fraction on a character but not on a line.
        /// </summary>
        [JsonProperty("rate")]
        public double Rate 
        {
            get=>rate;
            set
            {
                rate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rate"));
            }
        }
        public string role { get; set; }
        public string style { get; set; }
        [JsonProperty("voice")]
        public string Voice 
        {
            get=> voice;
            set
            {
                voice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Voice"));
            }
        }
        [JsonProperty("volume")]
        public int Volume {
            get=>volume;
            set
            {
                volume = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Volume"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Carries one story and its index in data.
    /// </summary>
    public class RandomStoryResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public RandomStoryData data { get; set; }
    }

    public class RandomStoryData
    {
        public int index { get; set; }
        public string story { get; set; }
    }

    /// <summary>
    /// Despite the Data suffix this is the envelope; its payload, RandomData, holds an index and a
    /// keyword.
    /// </summary>
    public class RandomWordsData
    {
        public int status { get; set; }
        public string message { get; set; }
        public RandomData data { get; set; }
    }

    public class RandomData
    {
        public int index { get; set; }
        public string keyword { get; set; }
    }

    /// <summary>
    /// Category names arrive as a list of strings in data.categories.
    /// </summary>
    public class SoundCategoriesResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public SoundCategoriesData data { get; set; }
    }

    public class SoundCategoriesData
    {
        public List<string> categories { get; set; }
    }

    /// <summary>
    /// Generic envelope: status, message and a payload of type T, for example
    /// SpeechResult&lt;SpeechSingleData&gt; for a single task.
    /// </summary>
    public class SpeechResult<T>
    {
        public int status { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// Fields shared by the single-speaker and multi-speaker results; prohibited_words stays null
    /// when the JSON leaves it out.
    /// </summary>
    public class SpeechDataBase
    {
        public string task_id { get; set; }
        public string file { get; set; }
        public int duration { get; set; }
        public int state { get; set; }
        public int created_at { get; set; }
        public int progress { get; set; }
        public List<string> prohibited_words { get; set; }
    }

    /// <summary>
    /// Single-speaker result that adds a title, file metadata and the processed and completed
    /// times.
    /// </summary>
    public class SpeechSingleData: SpeechDataBase
    {
        public string title { get; set; }
        public string file_extension { get; set; }
        public int file_size { get; set; }
        public int processed_at { get; set; }
        public int completed_at { get; set; }
    }

    /// <summary>
    /// Request body for a synthesis job. characters and contents are ObservableCollections, which
    /// raise change events when items are added or removed.
    /// </summary>
    public class Synthesis
    {
        public string app_lang { get; set; }
        public ObservableCollection<CharacterItem> characters { get; set; }
        public ObservableCollection<ContentItem> contents { get; set; }
        public BackgroundMusicParams background_music { get; set; }
        public string format { get; set; }
        public string task_id { get; set; }
    }

    /// <summary>
    /// Extends the request with fixed values (synthesis 1, source "windows", version 1) plus a
    /// generated title.
    /// </summary>
    public class SynthesisTask : Synthesis
    {
        public int synthesis { get; set; } = 1;
        public string source { get; set; } = "windows";
        public int version { get; set; } = 1;
        /// <summary>
        /// Copies each Synthesis property by assignment, so characters and contents are the same
        /// collection instances as the argument's, and an edit made through either is seen by both.
        /// A null argument throws NullReferenceException on the first read.
        /// </summary>
        public SynthesisTask(Synthesis synthesis)
        {
            app_lang = synthesis.app_lang;
            characters = synthesis.characters;
            contents = synthesis.contents;
            background_music = synthesis.background_music;
            format = synthesis.format;
            task_id = synthesis.task_id;
            // The title is the local time in the current culture's default format, so its text
            // depends on machine settings.
            title = DateTime.Now.ToString();
        }
        public string title { get; set; }
        /// <summary>
        /// Stays at 0 unless the caller assigns it.
        /// </summary>
        public int truncation_at { get; set; }
    }


    public class TranslationLanguageResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public List<LanguageItem> data { get; set; }
    }

    /// <summary>
    /// JSON "code" fills language_name and "title" fills language_tag. IsAIRecognition has no
    /// mapping attribute, so it is read and written under its own name.
    /// </summary>
    public class LanguageItem
    {
        [JsonProperty("code")]
        public string language_name { get; set; }
        [JsonProperty("title")]
        public string language_tag { get; set; }
        public bool IsAIRecognition { get; set; }
    }

    public class TranslationMultipleLanguagesResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public MultipleLanguageData data { get; set; }
    }

    /// <summary>
    /// Task status with task_id, state and progress, plus language and content as strings.
    /// </summary>
    public class MultipleLanguageData
    {
        public string task_id { get; set; }
        public int state { get; set; }
        public int progress { get; set; }
        public string language { get; set; }
        public string content { get; set; }
    }

    public class VoicesResult
    {
        public int status { get; set; }
        public string message { get; set; }
        public VoicesData data { get; set; }
    }

    /// <summary>
    /// Voice list for the one language named in language.
    /// </summary>
    public class VoicesData
    {
        public List<VoicesItem> items { get; set; }
        public string language { get; set; }
    }

    /// <summary>
    /// Voice entry in a selectable list. favorite is the integer flag from JSON and IsFavorite is a
    /// separate bool; setting one does not update the other.
    /// </summary>
    public class VoicesItem : INotifyPropertyChanged
    {
        private bool itemAuditionIsPlay;
        private bool isFavorite;
        public string voice_tag { get; set; }
        public string gender { get; set; }
        public string voice { get; set; }
        public string url { get; set; }
        public string icon { get; set; }
        public int is_free { get; set; }
        private int _favorite;
        public int favorite
        {
            get => _favorite;
            set
            {
                // Only a real change raises favorite, so reloading the same value does not refresh
                // the view.
                if (_favorite != value)
                {
                    _favorite = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("favorite"));
                }
            }
        }
        public int id { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises IsFavorite on every set, even when the value is unchanged.
        /// </summary>
        public bool IsFavorite { 
            get=>isFavorite;
            set { 
                isFavorite = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFavorite"));
            }
        }
        /// <summary>
        /// Flags whether this voice's preview is playing and notifies on every set.
        /// </summary>
        public bool ItemAuditionIsPlay 
        { 
            get=>itemAuditionIsPlay;
            set
            {
                itemAuditionIsPlay = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ItemAuditionIsPlay"));
                }
            }
        }
    }
}
