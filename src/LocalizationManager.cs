/*
 * Loads per-language string tables from XML text assets under Resources and answers lookups for
 * the language in GlobalStat.language. LoadXML must run before any lookup: the three dictionaries
 * start null and the localization property reads them directly. Russian, Ukrainian and Belarusian
 * use the Russian table. English, German and every other language use their own table, falling
 * back to Russian when that table is empty. Button captions come from fixed parallel arrays
 * instead of XML.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using System.Linq;

public static class LocalizationManager {
    /// <summary>
    /// Parallel arrays: index i in buttonIds selects entry i in each caption array, so all four
    /// must keep the same length of 12 and the same order.
    /// </summary>
    private static string[] buttonIds = new string[] {"watch", "language", "musicOn", "musicOff", "soundOn", "soundOff", "like", "moreGames", "restart", "checkpoint", "fastModeOn", "fastModeOff"};
    private static string[] buttonRussianText = new string[] {"Apple Watch", "Сменить язык", "Включить музыку", "Выключить музыку", "Включить звук", "Выключить звук", "Оценить приложение", "Еще игры", "Начать сначала", "Загрузить чекпоинт", "Включить быстрый режим" , "Выключить быстрый режим"}; 
    private static string[] buttonEnglishText = new string[] {"Apple Watch", "Language", "Music OFF", "Music ON", "Sound OFF", "Sound ON", "Rate this app", "More Games", "Restart", "Checkpoints", "Fast mode ON", "Fast mode OFF"}; 
    private static string[] buttonGermanText = new string[] {"Apple Watch", "Sprache", "Musik Aus", "Musik Ein", "Töne Aus", "Töne Ein", "App bewerten", "Mehr Spiele", "Neustarten", "Checkpoints", "Schneller Modus Ein", "Schneller Modus Aus"}; 

	private static Dictionary<string, string> localizationRU = null;
    private static Dictionary<string, string> localizationDE = null;
	private static Dictionary<string, string> localizationEN = null;

    private static Dictionary<string, string> localization
    {
        get {
            switch (GlobalStat.language) {
                case SystemLanguage.Russian: 
                case SystemLanguage.Ukrainian: 
                case SystemLanguage.Belarusian:
                    return localizationRU;
                case SystemLanguage.English:
                    // An empty table means its asset was not found, so the Russian table is used
                    // instead of returning no strings.
                    return (localizationEN.Count == 0) ? localizationRU : localizationEN;
                case SystemLanguage.German:
                    return (localizationDE.Count == 0) ? localizationRU : localizationDE;
                default:
                    return (localizationEN.Count == 0) ? localizationRU : localizationEN;
            }
        }
    }

    /// <summary>
    /// Maps a two-letter code to a table. Codes other than en, ru and de give false, as does a
    /// table that is not loaded or is empty.
    /// </summary>
    public static bool GotLocalization(string id)
    {
        Dictionary<string, string> dict = null;
        switch (id)
        {
            case "en":
                dict = localizationEN;		
                break;
            case "ru":
                dict = localizationRU;
                break;
            case "de":
                dict = localizationDE;
                break;
        }

        return (dict != null) && (dict.Count > 0);
    }

	public static void LoadXML() {
        TextAsset textAsset = Resources.Load<TextAsset>("Config/" + GameConfigManager.configName + "_localizationRU");
        // A config that has a Russian-suffixed asset uses it. Otherwise the unsuffixed
        // _localization asset is taken as the Russian table.
        localizationRU = ParseLocalization("Config/" + GameConfigManager.configName + (textAsset == null ? "_localization" : "_localizationRU"));
        localizationDE = ParseLocalization("Config/" + GameConfigManager.configName + "_localizationDE");
        localizationEN = ParseLocalization("Config/" + GameConfigManager.configName + "_localizationEN");
	}

    private static Dictionary<string, string> ParseLocalization(string path) {
        XmlDocument localizationDoc = new XmlDocument();
        // A null resolver keeps the parser from fetching external entities or DTDs.
        localizationDoc.XmlResolver = null;
        TextAsset file = Resources.Load<TextAsset>(path);
        Dictionary<string, string> localization = new Dictionary<string, string>();

        // A missing asset yields an empty dictionary, which the localization getter treats as a
        // cue to fall back to Russian.
        if (file != null) {
            localizationDoc.LoadXml(file.text);

            XmlNodeList nodeList = localizationDoc.GetElementsByTagName("string");

            foreach (XmlNode node in nodeList) {
                // Each string element needs an id attribute: a repeated id makes Dictionary.Add
                // throw, and a missing one throws when Value is read.
                localization.Add(node.Attributes.GetNamedItem("id").Value, node.InnerText);
            }
        }

        return localization;
    }

	public static string GetString(string id) {
		// Unknown ids give an empty string rather than an exception.
		if (localization.ContainsKey(id))
			return localization[id];

		return string.Empty;
	}

    public static string GetIdByText(string text)
    {
        // Searches only the Russian table, by exact value, and returns the first matching key.
        // When nothing matches, the default pair's key is null, so null is returned.
        string key = localizationRU.FirstOrDefault(x => x.Value == text).Key;

        return key;
    }

    public static string GetButtonText(string buttonId) {
        // For example, "restart" is index 8, so a German player gets buttonGermanText[8].
        int offset = Array.IndexOf(buttonIds, buttonId);
        if (offset != -1) {
            switch (GlobalStat.language)
            {
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
                case SystemLanguage.Belarusian: return buttonRussianText[offset];
                case SystemLanguage.German: return buttonGermanText[offset];
                default:
                    return buttonEnglishText[offset];
            }
        }
        else {
            // Unknown ids log an error and give an empty caption.
            Debug.LogError("Bad buttonId " + buttonId);
            return string.Empty;
        }
    }

    public static string defaultBusyText
    {
        get {
            switch (GlobalStat.language) {
                case SystemLanguage.Russian: 
                case SystemLanguage.Ukrainian: 
                case SystemLanguage.Belarusian: return "Персонаж занят";

                // German has no text of its own here and gets the English string.
                case SystemLanguage.German: return "Character is busy";
                default: return "Character is busy";
            }
        }
    }
}
