/*
 * Defines the JSON models for video translation: quota blocks, subtitle and speaker parameters,
 * full task data, and record lists. ResultPara<T> wraps replies in the status/message/data
 * envelope. NotifyModel supplies change notification. TranslateRecord sends its bindable setters
 * through NotifyModel.Set, so an event fires only when a value actually changes, while its other
 * properties stay plain. TranslateLangInfo also derives from NotifyModel, but none of its
 * properties raise events.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IxraNex.WebServer.Model
{
    /// <summary>
    /// Quota reply grouping five separate blocks; any block the JSON omits stays null.
    /// </summary>
    public class TranslationEquityData
    {
        public MergeEquity merge_equity { get; set; }
        public TranslationEquity translation_equity { get; set; }
        public CopyWritingTranslationEquity copy_writing_translation_equity { get; set; }
        public CopyWritingSpeechEquity copy_writing_speech_equity { get; set; }
        public MergeAudioEquity merge_audio_equity { get; set; }
    }

    /// <summary>
    /// MergeEquity and TranslationEquity have the same four integer fields but remain separate
    /// types.
    /// </summary>
    public class MergeEquity
    {
        public int limit { get; set; }
        public int used { get; set; }
        public int price { get; set; }
        public int limit_duration { get; set; }
    }

    public class TranslationEquity
    {
        public int limit { get; set; }
        public int used { get; set; }
        public int price { get; set; }
        public int limit_duration { get; set; }
    }

    public class CopyWritingTranslationEquity
    {
        public int limit { get; set; }
        public int used { get; set; }
    }

    /// <summary>
    /// Adds free_sample_audio_quantity to the limit/used pair.
    /// </summary>
    public class CopyWritingSpeechEquity
    {
        public int limit { get; set; }
        public int used { get; set; }
        public int free_sample_audio_quantity { get; set; }
    }

    public class MergeAudioEquity
    {
        public int limit { get; set; }
        public int used { get; set; }
        public int price { get; set; }
    }

    /// <summary>
    /// One subtitle segment. Its string fields default to "", so a newly built segment serializes
    /// empty strings rather than null.
    /// </summary>
    public class SubtitleDataPara
    {
        public int start { get; set; }
        public int end { get; set; }
        public int volume { get; set; }
        public double rate { get; set; }
        public string text { get; set; } = "";
        public string speaker { get; set; } = "";
        public string voice { get; set; } = "";
        public string language_local_code { get; set; } = "";
        public string uuid { get; set; } = "";
    }

    /// <summary>
    /// Subtitle style settings; font is a double rather than a string.
    /// </summary>
    public class SubtitleStylePara
    {
        public double alignment { get; set; }
        public string backcolor { get; set; }
        public bool enable_bg { get; set; }
        public bool enable_stroke { get; set; }
        public double font { get; set; }
        public bool font_bold { get; set; }
        public string font_color { get; set; }
        public bool font_italic { get; set; }
        public double font_size { get; set; }
        public bool font_underline { get; set; }
        public double letter_spacing { get; set; }
        public string stroke_color { get; set; }
        public double stroke_width { get; set; }
        public double vertical_position { get; set; }
    }

    /// <summary>
    /// Complete task state. version is nullable, so it stays null when the JSON gives no value.
    /// Original and translated subtitles are kept as separate lists of SubtitleDataPara.
    /// </summary>
    public class VideoTranslateData
    {
        public int? version { get; set; }
        public string task_id { get; set; }
        public string uniqid { get; set; }
        public string output_uniqid { get; set; }
        public int speaker_identification { get; set; }
        public int subtitle_changed { get; set; }
        public int subtitle_type { get; set; }
        public int audio_type {get;set;}
        public int state { get; set; }
        public int progress { get; set; }
        public string origin_lang { get; set; }

        public List<SubtitleDataPara> origin_subtitles { get; set; }
        public string translation_lang { get; set; }

        public List<SubtitleDataPara> translation_subtitles { get; set; }

        public List<SpeakerPara> speakers { get; set; }
        public SubtitleStylePara subtitle_styles { get; set; }
        public string voice { get; set; }
        public double speech_rate { get; set; }
        public double volume { get; set; }
        public string title { get; set; }
        public string sample_audio_url { get; set; }
        public string audio_url { get; set; }
        public string bgm_url { get; set; }
        public string output_vod_url { get; set; }
        public string vod_url { get; set; }
        public double duration { get; set; }
        public int step { get; set; }
        public string mp_task_id { get; set; }
    }

    /// <summary>
    /// Same envelope shape as SpeechResult&lt;T&gt; in the text-to-speech models.
    /// </summary>
    public class ResultPara<T>
    {
        public int status { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// step is typed object, so Newtonsoft fills it with whatever token arrives (number, string or
    /// nested object), and callers must check its runtime type.
    /// </summary>
    public class TranslateResultData
    {
        public string task_id { get; set; }
        public int state { get; set; }
        public int progress { get; set; }
        public string result { get; set; }
        public object step { get; set; }
    }

    /// <summary>
    /// ToString returns Title, so a list that displays items through ToString shows the title. Code
    /// and Title raise no change events despite the base class.
    /// </summary>
    public class TranslateLangInfo : NotifyModel
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// speaker, voice, language_local_code and title default to "" rather than null.
    /// </summary>
    public class SpeakerPara
    {
        public string speaker { get; set; } = "";
        public string voice { get; set; } = "";
        public string language_local_code { get; set; } = "";
        public string title { get; set; } = "";
        public int volume { get; set; }
    }

    public class TranslateRecordProgressPara
    {
        public int total_count { get; set; }
        public List<TranslateResultData> items { get; set; }
    }

    /// <summary>
    /// Base for bindable models: one event plus helpers that subclasses call from their setters.
    /// </summary>
    public class NotifyModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发属性更改
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        public virtual void RaisePropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // 触发属性更改
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 触发属性更改（可指示是否广播）
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        /// <param name="broadcast">是否广播</param>
        public virtual void RaisePropertyChanged<T>(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null,
            T oldValue = default(T), T newValue = default(T), bool broadcast = false)
        {
            // Rejects a null or empty name with ArgumentException before raising, so a nameless
            // change cannot go through this overload.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("This method cannot be called with an empty string",
                    nameof(propertyName));
            }

            // 触发属性更改
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// 设置字段值（新值与旧值相同则不更新，新值与旧值不相同则更新，并触发属性更改）
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="propertyName">属性名称</param>
        /// <param name="field">字段名称</param>
        /// <param name="newValue">属性值</param>
        /// <returns>是否更新字段值</returns>
        protected bool Set<T>(string propertyName, ref T field, T newValue = default(T))
        {
            // Default equality for T decides the outcome, which for strings and ints is value
            // equality. Example: with Progress at 40, assigning 40 returns false and raises
            // nothing; assigning 55 stores 55, raises "Progress" and returns true.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            // The old value is saved before the overwrite so it can be passed to the generic
            // overload.
            T fieldOldValue = field;
            field = newValue;
            // Raises after the field already holds the new value, so handlers that read the
            // property see 55, not 40.
            this.RaisePropertyChanged(propertyName, fieldOldValue, field);
            return true;
        }
    }

    /// <summary>
    /// Translation record. Version, Title, Step, Progress, State and IsSelected go through Set and
    /// notify only on change; the other properties are plain auto-properties.
    /// </summary>
    public class TranslateRecord: NotifyModel
    {
        private int version;
        [JsonProperty("version")]
        public int Version 
        {
            get => version;
            set
            {
                // nameof keeps the event name in step with the property if it is renamed.
                Set(nameof(Version), ref version, value);
            }
        }
        public int speaker_identification { get; set; }

        private int step;
        public int type { get; set; }
        [JsonProperty("task_id")]
        public string TaskId { get; set; }
        /// <summary>
        /// Starts as "", so Title reads empty rather than null until assigned.
        /// </summary>
        private string title="";
        [JsonProperty("title")]
        public string Title 
        {
            get => title;
            set
            {
                Set(nameof(Title), ref title, value); 
            }
        }
        [JsonProperty("step")]
        public int Step
        {
            get => step;
            set { Set(nameof(Step), ref step, value); }
        }
        private int progress;
        [JsonProperty("progress")]
        public int Progress 
        {
            get => progress;
            set
            {
                Set(nameof(Progress), ref progress, value); 
            }
        }
        private int state;
        [JsonProperty("state")]
        public int State 
        {
            get => state;
            set
            {
                Set(nameof(State), ref state, value);
            }
        }
        [JsonProperty("cover_url")]
        public string CoverUrl { get; set; }
        [JsonProperty("uniqid")]
        public string Uniqid { get; set; }
        [JsonProperty("duration")]
        public int Duration { get; set; }
        /// <summary>
        /// Size and CreatedAt are long, unlike the int times in the other models.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("created_at")]
        public long CreatedAt { get; set; }
        private bool isSelected;
        /// <summary>
        /// Selection state for the UI only; JsonIgnore keeps it out of both requests and responses.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                Set(nameof(IsSelected), ref isSelected, value);
            }
        }
    }

    /// <summary>
    /// One page of records, with the overall count in total_count.
    /// </summary>
    public class TranslateRecordDataPara
    {
        public int total_count { get; set; }
        public List<TranslateRecord> items { get; set; }
    }
}
