// Stand-in for I2 Localization's I2.Loc.LocalizationManager, LanguageSourceData and GoogleTranslation (a library; not the real I2 code).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    // Terms come from <EngineLoop.DataFolder>/terms.json: {"English": {"Term/Name": "Text", ...}, "Spanish": {...}}; the chosen
    // language is kept on the device, in the PlayerPrefs ("I2 Language"), as I2 keeps it.
    public static class LocalizationManager
    {
        public static List<LanguageSourceData> Sources = new List<LanguageSourceData> { new LanguageSourceData() };

        static Dictionary<string, Dictionary<string, string>> terms;
        static string termsPath;
        static readonly Dictionary<string, string> codes = new Dictionary<string, string>
        {
            { "English", "en" }, { "Spanish", "es" }, { "French", "fr" }, { "German", "de" },
            { "Portuguese", "pt" }, { "Russian", "ru" }, { "Italian", "it" },
        };

        static Dictionary<string, Dictionary<string, string>> Terms
        {
            get
            {
                string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, "terms.json");
                if (terms == null || path != termsPath)
                {
                    termsPath = path;
                    terms = path != null && File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                        : new Dictionary<string, Dictionary<string, string>> { { "English", new Dictionary<string, string>() } };
                }
                return terms;
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                string saved = PlayerPrefs.GetString("I2 Language");
                return Terms.ContainsKey(saved) ? saved : Terms.ContainsKey("English") ? "English" : GetAllLanguages()[0];
            }
            set
            {
                PlayerPrefs.SetString("I2 Language", value);
                Localize.LocalizeAll();
            }
        }

        public static string CurrentLanguageCode =>
            codes.TryGetValue(CurrentLanguage, out var code) ? code : CurrentLanguage.Substring(0, 2).ToLowerInvariant();

        public static List<string> GetAllLanguages() => new List<string>(Terms.Keys);

        public static bool HasLanguage(string language) => Terms.ContainsKey(language);

        // The term's text in the current (or the given) language, else in the first language (I2's fallback); else the term itself.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            if (Term == null) return string.Empty;
            if (Terms.TryGetValue(overrideLanguage ?? CurrentLanguage, out var table) && table.TryGetValue(Term, out var text)) return text;
            return Terms[GetAllLanguages()[0]].TryGetValue(Term, out text) ? text : Term;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null) =>
            GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);

        // Every term under "Category/", in any language.
        public static List<string> GetTermsList(string Category)
        {
            var list = new List<string>();
            foreach (var table in Terms.Values)
                foreach (var term in table.Keys)
                    if (term.StartsWith(Category + "/") && !list.Contains(term)) list.Add(term);
            return list;
        }
    }

    // The terms are read from data/; importing from Google Sheets does nothing here.
    public class LanguageSourceData
    {
        public void Import_Google(bool ForceUpdate, bool justCheck) { }
        public void Import_Google_FromCache() { }
    }

    // No web service here: the callback comes on the next frame with the text unchanged and no error.
    public static class GoogleTranslation
    {
        public delegate void fnOnTranslated(string Translation, string Error);

        public static void Translate(string text, string LanguageCodeFrom, string LanguageCodeTo, fnOnTranslated OnTranslationReady) =>
            EngineLoop.NextFrame(() => OnTranslationReady(text, null));
    }
}
