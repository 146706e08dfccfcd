/*
 * Holds the current language and its key-to-text dictionary, loaded from the matching text asset
 * in a LocalizationConfig, and translates keys through the static T. Initialize creates the single
 * Instance and loads the operating system's language. ReadRecord and SetLanguage later reload the
 * text and raise OnLanguageChanged for listeners. T looks up the lowercased key, then applies
 * wildcards, hash replacements and Arabic shaping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class iLoc : RecordWriter
{
	
	public static iLoc Instance = null;
	
	public enum Language
	{
		English,
		French,
		Italian,
		German,
		Spanish,
		Chinese,
		Japanese,
		Arabic,
		Portuguese,
		Russian,
		Turkish
	}
	
	// Declaring a Delegate
	public delegate void LanguageChangedHandler(Language newLanguage);
	
	// Declaring an Event 
	public static event LanguageChangedHandler OnLanguageChanged;
	
	// Raise LanguageChanged Event
	public static void RaiseLanguageChanged(Language newLanguage) {
		// Check For Null Before Calling
		if (OnLanguageChanged != null) {
			OnLanguageChanged(newLanguage);
		}
	}
	
	// Asset containing all of the text files
	LocalizationConfig config = null;
	public iLoc(LocalizationConfig config)
	{
		this.config = config;
	}
	
	/// <summary>
	/// LoadDictionary stores keys lowercased, matching the lowercasing done by LocalizationKey.
	/// </summary>
	Dictionary<string, string> _locDict = null;

	public Language CurLanguage
	{
		get { return _curLanguage;}
	}
	
	private Language _curLanguage;
	
	/// <summary>
	/// Until this runs, T returns the uppercased key untranslated.
	/// </summary>
	public static void Initialize(LocalizationConfig config)
	{
		Instance = new iLoc(config);
		
		// Set to the OS language
		Instance.LoadLanguageAssets(GetFromSystem());
	}
	
	#region RecordWriter implementation
	
	public void WriteRecord(MainRecord mainRecord)
	{
		LocalizationRecord r = new LocalizationRecord();
		
		r.language      = _curLanguage.ToString();

		mainRecord.localization = r;       
		
	}
	
	public void ReadRecord(MainRecord mainRecord)
	{ 
		LocalizationRecord r = mainRecord.localization;; 
		
		if (r == null) return; 
		
		string language = RecordUtils.GetValueOrDefault(r.language, _curLanguage.ToString());
		try
		{
			// A saved name that does not parse as a Language falls back to English.
			_curLanguage = (Language) Enum.Parse(typeof(Language), language);
		}
		catch (ArgumentException)
		{ 
			_curLanguage = Language.English;
		}
		
	
		// Reloading raises OnLanguageChanged, so subscribed labels refresh after a save is read.
		_SetLanguage(_curLanguage);

	}
	
	#endregion
	
	private void _SetLanguage(Language language) {
		LoadLanguageAssets(language);
		
		iLoc.RaiseLanguageChanged(language);
	}
	
	public void SetLanguage(Language language) {
		_SetLanguage(language);
		// Unlike ReadRecord, a change made through this method also calls PersistentData.SetDirty.
		PhotoFinish.Storage.PersistentData.SetDirty(false);
	}

	
	void LoadLanguageAssets(Language language)
	{
		// The current language is set before loading, and any value outside the listed cases loads
		// the English text.
		_curLanguage = language;
		
		switch (language)
		{
			case Language.English:
				_locDict = LoadDictionary(config.TextEnglish);
				break;
			case Language.French:
				_locDict = LoadDictionary(config.TextFrench);
				break;
			case Language.Italian:
				_locDict = LoadDictionary(config.TextItalian);
				break;
			case Language.German:
				_locDict = LoadDictionary(config.TextGerman);
				break;
			case Language.Spanish:
				_locDict = LoadDictionary(config.TextSpanish);
				break;
			case Language.Chinese:
				_locDict = LoadDictionary(config.TextChinese);
				break;
			case Language.Japanese:
				_locDict = LoadDictionary(config.TextJapanese);
				break;
			case Language.Arabic:
				_locDict = LoadDictionary(config.TextArabic);
				break;
			case Language.Portuguese:
				_locDict = LoadDictionary(config.TextPortuguese);
				break;
			case Language.Russian:
				_locDict = LoadDictionary(config.TextRussian);
				break;
			case Language.Turkish:
				_locDict = LoadDictionary(config.TextTurkish);
				break;
			default:
				_locDict = LoadDictionary(config.TextEnglish);
				break;		
		}
		
		// The font swap is checked after the new dictionary is in place, and is skipped when no
		// FontManager exists.
		if( FontManager.Instance != null) FontManager.Instance.CheckForLocalizedTextFieldSwap();
	}
	
	/// <summary>
	/// Any unlisted system language, including English, resolves to English; all three Chinese
	/// variants share one Chinese text.
	/// </summary>
	static Language GetFromSystem()
	{
		switch (Application.systemLanguage)
		{
			case SystemLanguage.French:
				return Language.French;
			case SystemLanguage.Italian:
				return Language.Italian;
			case SystemLanguage.German:
				return Language.German;
			case SystemLanguage.Spanish:
				return Language.Spanish;
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified:
			case SystemLanguage.ChineseTraditional:
				return Language.Chinese;
			case SystemLanguage.Japanese:
				return Language.Japanese;
			case SystemLanguage.Arabic:
				return Language.Arabic;
			case SystemLanguage.Turkish:
				return Language.Turkish;
			case SystemLanguage.Russian:
				return Language.Russian;
			case SystemLanguage.Portuguese:
				return Language.Portuguese;
			default:
				return Language.English;
			
		}
	}
	
	Dictionary<string, string> LoadDictionary(TextAsset textDatabase)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		
		// Each line is split on '=', with the lowercased first part as the key and the second part
		// as the value, so title=A=B stores only A. Lines without '=' are skipped, and a repeated
		// key keeps its first value.
		string[] rows = textDatabase.text.Split('\n');
		foreach(string row in rows)
		{
			string[] columns = row.Split('=');
			if(columns.Length > 1)
			{
				string key = columns[0].ToLower();
				string value = columns[1];
				
				if(!dictionary.ContainsKey(key))
					dictionary[key] = value;
				else
					Logger.Error("ERROR! KEY " + key + " ALREADY EXISTS IN LOCALIZED DICTIONARY.");
			}		
		}
		
		return dictionary;		
	}
	
	public static LocalizedString T(LocalizationKey key, iLocHash hash = null) {
		
		string translation = null;
		
		if (Instance != null) {
			// The LocalizationKey converts implicitly to its lowercased string here, so lookups
			// ignore the case of the key.
			if (Instance._locDict.ContainsKey (key)) {
				// Grab the string at the specific key
				translation = Instance._locDict [key];
			} else {
				// A missing key is logged, reported as a no_loc analytics event and returned
				// uppercased, e.g. Race_Won shows as RACE_WON.
				Logger.Warning ("Missing localization: '" + key + "'");
				
				// Send an analytics event to keep track of the missing localization
				TTAnalyticsManager.Instance.TrackCustomEvent (TTAMEventType.Info, 
					"no_loc",
					key);

				// If we're missing the localization, just return out the localization string key
				translation = key.ToString().ToUpper();
			}
			
			// Check whether we need to replace any wildcards
			translation = ReplaceWildcards (translation);
			
			// Perform any necessary hash replacements
			if (hash != null && hash.Table != null) {    
				// Each hash entry is replaced by plain text substitution, so {score} in the text
				// becomes whatever value was paired with it.
				foreach (KeyValuePair<string, string> entry in hash.Table) {
					translation = translation.Replace (entry.Key, entry.Value);
				}
			}
			
			// If it still contains '{' or '}', then we've got an incorrect parameter
			if (translation.Contains ("{") || translation.Contains ("}")) {
				// Braces left after all replacements, such as an unmet {userhorse} or an unknown
				// hash key, are logged but still returned.
				Logger.Error (translation + " has an unlocalized parameter!");
			}

			// Last thing to do is check if it's Arabic
			if (Instance.CurLanguage == Language.Arabic) {
				translation = ArabicSupport.ArabicFixer.Fix(translation); 
			}

		} else {
			// Without an Instance, no wildcard, hash or Arabic handling is applied.
			translation = key.ToString().ToUpper ();
		}
		
		return new LocalizedString(translation);
	}
	
	// Wildcard functions
	private static string ReplaceWildcards(string orig) {
		string updated = orig;
		
		// "{nl}" == New Line
		if (updated.Contains("{nl}")) {
			updated = updated.Replace("{nl}", "\n");
		}
		
		// "{userhorse}" == The user's active horse's name
		if (updated.Contains("{userhorse}")) {
			// Make sure the UserDataManager instance and we retrieved valid horse data
			if (UserDataManager.Instance != null && UserHorseManager.GetActiveHorse() !=  null) {
				// {userhorse} is replaced only when an active horse exists; otherwise it stays and
				// triggers the brace error in T.
				updated = updated.Replace("{userhorse}", UserHorseManager.GetActiveHorse().name);
			}
		}
		
		return updated;
	}
}
