// Stand-in for the SmartLocalization plug-in: a small working replacement with the members the game calls.
// Languages and texts come from the game's resources: Localization/languages.json lists the languages,
// Localization/<code>.json holds the texts of one language by key.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        const string Folder = "Localization/";
        static LanguageManager instance;

        List<SmartCultureInfo> languages;
        Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>Told after every change of the loaded language.</summary>
        public ChangeLanguageEventHandler OnChangeLanguage;

        /// <summary>The manager, with the first listed language loaded.</summary>
        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LanguageManager();
                    instance.Load(instance.languages[0]);
                }
                return instance;
            }
        }

        LanguageManager()
        {
            languages = JsonSerializer.Deserialize<List<LanguageEntry>>(Resources.Load<TextAsset>(Folder + "languages").text)
                .Select(l => new SmartCultureInfo(l.languageCode, l.englishName, l.nativeName, false)).ToList();
        }

        sealed class LanguageEntry
        {
            public string languageCode { get; set; }
            public string englishName { get; set; }
            public string nativeName { get; set; }
        }

        /// <summary>The manager is not a scene object, so it outlives every scene anyway.</summary>
        public static void SetDontDestroyOnLoad()
        {
        }

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        public string LoadedLanguage { get { return CurrentlyLoadedCulture.languageCode; } }

        public List<SmartCultureInfo> GetSupportedLanguages() { return new List<SmartCultureInfo>(languages); }

        /// <summary>The supported language of the current culture, or null when it is not supported.</summary>
        public SmartCultureInfo GetSupportedSystemLanguage()
        {
            string code = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            return languages.FirstOrDefault(l => l.languageCode == code);
        }

        /// <summary>The text of the key in the loaded language; a missing key gives null and an error in the log.</summary>
        public string GetTextValue(string key)
        {
            if (texts.TryGetValue(key, out string text)) return text;
            Debug.LogError("LanguageManager: no text for the key '" + key + "' in " + LoadedLanguage);
            return null;
        }

        public void ChangeLanguage(SmartCultureInfo culture) { ChangeLanguage(culture.languageCode); }

        public void ChangeLanguage(string languageCode)
        {
            SmartCultureInfo culture = languages.FirstOrDefault(l => l.languageCode == languageCode);
            if (culture == null)
            {
                Debug.LogError("LanguageManager: the language '" + languageCode + "' is not supported");
                return;
            }
            Load(culture);
            OnChangeLanguage?.Invoke(this);
        }

        void Load(SmartCultureInfo culture)
        {
            texts = JsonSerializer.Deserialize<Dictionary<string, string>>(Resources.Load<TextAsset>(Folder + culture.languageCode).text);
            CurrentlyLoadedCulture = culture;
        }
    }
}
