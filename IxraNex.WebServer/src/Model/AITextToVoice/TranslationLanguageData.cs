/*
 * Holds a settable list of LanguageItem entries, which stays null until assigned.
 */
using System.Collections.Generic;

namespace IxraNex.WebServer.Model.AITextToVoice
{
    public class TranslationLanguageData
    {
        public List<LanguageItem> language_list { get; set; }
    }
}
