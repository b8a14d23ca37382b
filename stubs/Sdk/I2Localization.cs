// Stand-in for the I2 Localization plug-in (I2.Loc): a plain stand-in written from its callers in
// src/. The current language and its code are kept in PlayerPrefs, so a choice survives a
// restart; no language source ships, so a term translates to itself.
namespace I2.Loc
{
    using UnityEngine;

    public static class LocalizationManager
    {
        private const string LanguageKey = "Localization_Language";
        private const string LanguageCodeKey = "Localization_LanguageCode";

        public static string CurrentLanguage
        {
            get { return PlayerPrefs.GetString(LanguageKey, "English"); }
        }

        public static string CurrentLanguageCode
        {
            get { return PlayerPrefs.GetString(LanguageCodeKey, "en"); }
        }

        /// <summary>
        /// Makes the language current. _rememberLanguage writes PlayerPrefs out at once; without
        /// _force, choosing the current language again changes nothing.
        /// </summary>
        public static void SetLanguageAndCode(string _language, string _languageCode, bool _rememberLanguage = true, bool _force = false)
        {
            if (!_force && _language == CurrentLanguage && _languageCode == CurrentLanguageCode)
                return;

            PlayerPrefs.SetString(LanguageKey, _language);
            PlayerPrefs.SetString(LanguageCodeKey, _languageCode);
            if (_rememberLanguage)
                PlayerPrefs.Save();
            Debug.Log("Localization: language set to " + _language + " (" + _languageCode + ")");
        }

        public static string GetTermTranslation(string _term)
        {
            return _term;
        }
    }
}
