using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/** @class TextManager
 *  @brief Adds support for multiple languages
 *
 *  This class reads in text from a tab seperated value that is placed in resources/Script.
 *  We recommmend that you save a file as a TSV per scene.
 *
 *  The first line of the text file is the TABLE HEADER
 *
 *  DO NOT EDIT THE TABLE HEADER
 *
 *  The first row starting from row 1 is the TABLE HEADER
 *  The first column from column 1-n will represent the LANGUAGE KEY
 *  The first column row 1 will be the table key.
 */
public class TextManager
{
	
	public struct SubtitleInfo
	{
		private string text;
		private string character;
	}
	
	private static Notify notify = new Notify(typeof(TextManager).Name);
	
	public static Language forceUseLanguage = Language.UNRECOGNIZED;
	private static TextManager instance;


	private List<Language> mLanguagesToLoad = new List<Language>();
	
	/** A 2D dictionary.
	 *	First key - language enum for which dictionary of keys to use.
	 * 	Second key - string key for which will return the localized text
	*/
	private SortedDictionary<Language, SortedDictionary<string, string> > mDictionary = null;
	private SortedDictionary<Language, SortedDictionary<string, SubtitleInfo > > mSubtitles = null;
	
	private Language mCurrentLanguage;

	static private bool mShouldShowChinese = false;

    private Dictionary<string, object> languageNameStrings = null;

	public static TextManager Instance
	{
		get
		{
			if(instance == null)
            {
				instance = new TextManager();
				instance.mLanguagesToLoad.Add(Language.ENGLISH_NTSC);
				instance.mLanguagesToLoad.Add(Language.FRENCH_NTSC);
				instance.mLanguagesToLoad.Add(Language.ITALIAN);
				instance.mLanguagesToLoad.Add(Language.GERMAN);
				instance.mLanguagesToLoad.Add(Language.SPANISH_NTSC);

                if (mShouldShowChinese)
                {
				    instance.mLanguagesToLoad.Add(Language.CHINESE_SIMPLE);
				    instance.mLanguagesToLoad.Add(Language.CHINESE_TRADITIONAL);
                }
				instance.mLanguagesToLoad.Add(Language.JAPANESE);
				instance.mLanguagesToLoad.Add(Language.KOREAN);
				instance.mLanguagesToLoad.Add(Language.RUSSIAN);
				instance.mLanguagesToLoad.Add(Language.PORTUGUESE_BRAZILIAN);
			}
			
			return instance;
		}
	}
	
	private TextManager()
	{
		// make sure that the current language is set to be the same as what was set before
		if(!stringToLanguage(PlayerPrefs.GetString("CurrentLanguage"), ref mCurrentLanguage))
			mCurrentLanguage = CurrentLanguage;
	}

	public bool IsDoubleByte()
	{
		return mCurrentLanguage == Language.CHINESE_SIMPLE || mCurrentLanguage == Language.CHINESE_TRADITIONAL ||  mCurrentLanguage == Language.KOREAN ||  mCurrentLanguage == Language.JAPANESE;
	}

    /** 
	* function to get a string from the given key, no UI name
	* 
    * NEW getStringExt frontend that uses GCS as our string data source
	* @param key   The key to the string. The key must be unique.
	* @param language   The language used on the text.
	*/
	public string getStringExt(string key, Language language )
	{
		//Allows us to create abstraction columns in the GCS data. It changes the key before pushing it to GCS to pull the matching localized string.
		string tempKeyToPull = ABTestManager.GetStringStatic(key, key, key);

		string str = null;
		if( GCSManager.Instance != null )
		{
			str = GCSManager.Instance.GetLocalizedString(tempKeyToPull, languageToString(language));
		}

		if(str != null)
		{
			str = str.Replace("{n}", "\n");
		}
		return str;
	}
	
	/** 
	* function to get a string from the given key, no UI name
	* 
	* @param key   The key to the string. The key must be unique.
	*/
	public string getStringExt(string key)
	{
		return getStringExt(key, CurrentLanguage);
	}

	/** 
	 * function to get the string with UI Name Key lookup
	 * 
	 * @param uiname   The name of the reference panel in UI Designer. This is valid so long as ui is involved.
	 * @param key   The key to the string. The key must be unique.
	 */
    public string getString( string uiname, string key)
	{
		return getString( uiname, key, mCurrentLanguage );
	}
	

	
	/** 
	 * function to get a string from the given reference key and in localization language
	 * 
	 * @param uiname   The name of the reference panel in UI Designer. This is valid so long as ui is involved.
	 * @param key   The key to the string. The key must be unique.
	 * 
	 * @param language   The language used on the text.
	 */
	public string getString( string uiname, string key, Language language )
	{
		string str = null;
		
		if (string.IsNullOrEmpty(uiname) == false)
		{
			str = getStringExt(uiname + ":" + key);
		}
		
		if (string.IsNullOrEmpty(str) == true)
		{
			str = getStringExt(key);
		}
		
		if (string.IsNullOrEmpty(str) == true)
		{
			str = key + "*S*";
		}
		
		return str;
	}


    /**
	 * function to get the string with UI Name Key lookup along with parameters
	 * 
	 * This function accepts formatted strings. ie paramater "Hello, {0}" can transform the text during runtime.
	 * @param uiname   The name of the reference panel in UI Designer. This is valid so long as ui is involved.
	 * @param key   The key to the string. The key must be unique.
	 */
	public string getStringWithParams( string uiname, string key, params object[] paramList )
	{
		string str = key;
        try
        {
		    str = string.Format(getString(uiname, key, mCurrentLanguage), paramList);
        }
        catch (System.FormatException e)
        {
            notify.Error(e.ToString());
        }
				
		return str;
	}


	/** 
	 * function to return the current language
	 * 
	 */
	public Language CurrentLanguage {
        get
        {
		    if(forceUseLanguage == Language.UNRECOGNIZED)
            {
			    Language savedLanguage = Language.UNRECOGNIZED;
			    if(stringToLanguage(PlayerPrefs.GetString("CurrentLanguage"), ref savedLanguage))
			    {
				    mCurrentLanguage = savedLanguage;
				    return mCurrentLanguage;
			    }
                else
                {
				    Language language = SystemManager.Instance.GetDeviceLanguage();
                    if (mShouldShowChinese == false)
                    {
					    if(language == Language.CHINESE_SIMPLE || language == Language.CHINESE_TRADITIONAL )
						    language = Language.ENGLISH_NTSC;	// ENGLISH_NTSC
                    }
                    mCurrentLanguage = language;
                    return language;
                }
            }
            
			    return forceUseLanguage;
	    }
        set
        {
            mCurrentLanguage = value;
			
			SaveLanguageSelection();
        }
    }

    public Language[] SupportedLanguages { get { return mLanguagesToLoad.ToArray(); } }



    public void SaveLanguageSelection()
    {
        PlayerPrefs.SetString("CurrentLanguage", languageToString(mCurrentLanguage));
    }


	/** 
	 * function to clear all loaded strings
	 */
	public void clearAll()
	{
		mDictionary.Clear();
	}



	/** 
	 * function to get a string from the given key
	 * 
	 * @param key   The key to the string. The key must be unique.
	 * 
	 * @param language   The language used on the text. 
	 */
	public string getString(string name, Language language)
	{
		if(mDictionary == null) {
			notify.Error("Localization dictionary doesn't exist");
			return name;
		}
		
		string str = string.Empty;
		if (name.Length > 0)
		{
			SortedDictionary<string, string> stringDict = new SortedDictionary<string, string>();
			if (mDictionary.TryGetValue(language, out stringDict) == true)
			{
				if (stringDict.TryGetValue(name, out str) == false)
				{
					str = name + "*S*";
				}
			}
			else
			{
				str = name + "*L*";
			}
		}
		return str;
	}
	
	/** 
	 * function to get a string from the given key in global language
	 * 
	 * @param name   The key to the string. The key must be unique.
	 */
	public string getString(string name)
	{
		return getString(name, mCurrentLanguage);
	}
	
	public string getStringWithParams(string name, params object[] paramList )
	{
		return string.Format(getString(name, mCurrentLanguage), paramList);
	}
	
	public bool stringExists(string name, Language language)
	{
		if (name.Length > 0)
		{
			SortedDictionary<string, string> stringDict = new SortedDictionary<string, string>();
			string str = null;
			if(mDictionary.TryGetValue(language, out stringDict) == true
				&& stringDict.TryGetValue(name, out str) == true) {
				return true;
			}
		}
		return false;
	}
	
	public bool stringExists(string name)
	{
		return stringExists(name, mCurrentLanguage);
	}
	
	/** 
	 * function to transform string to Language enum
	 * 
	 * @param languageString   Input language from string. Can be any case.
	 * @param language   Output of Language enum after it has processed the string.
	 * 
	 * @returns Whether it could transform the string into a Language enumerator. 
	 */
	public bool stringToLanguage(string languageString, ref Language language)
	{
		bool success = true;
		languageString = languageString.ToLower();
		
		if(languageString.Equals("text_string")) {
			language = Language.ENGLISH_NTSC;
		} else if(languageString.Equals("dialogue")) {
			language = Language.ENGLISH_NTSC;
		} else if(languageString.Equals("english_ntsc") || languageString.Equals("english")) {
			language = Language.ENGLISH_NTSC;
		} else if (languageString.Equals("english_pal")) {
			language = Language.ENGLISH_PAL;
		} else if(languageString.Equals("french_ntsc") || languageString.Equals("french")) {
			language = Language.FRENCH_NTSC;
		} else if(languageString.Equals("french_pal")) {
			language = Language.FRENCH_PAL;
		} else if(languageString.Equals("italian")) {
			language = Language.ITALIAN;
		} else if(languageString.Equals("german")) {
			language = Language.GERMAN;
		} else if(languageString.Equals("spanish_ntsc") || languageString.Equals("spanish")) {
			language = Language.SPANISH_NTSC;
		} else if(languageString.Equals("spanish_pal") || languageString.Equals("castilianspanish") || languageString.Equals("spanishlatinamerica")) {
			language = Language.CASTILIANSPANISH;
		} else if(languageString.Equals("american")) {
			language = Language.AMERICAN;
		} else if(languageString.Equals("japanese")) {
			language = Language.JAPANESE;
		} else if(languageString.Equals("korean")) {
			language = Language.KOREAN;
		} else if(languageString.Equals("chinesesimple") || languageString.Equals("chinese - simplified")) {
			language = Language.CHINESE_SIMPLE;
		} else if(languageString.Equals("chinesetraditional") || languageString.Equals("chinese - traditional")) {
			language = Language.CHINESE_TRADITIONAL;
		} else if(languageString.Equals("russian")) {
			language = Language.RUSSIAN;
		} else if(languageString.Equals("dutch")) {
			language = Language.DUTCH;
		} else if(languageString.Equals("czech")) {
			language = Language.CZECH;
		} else if(languageString.Equals("polish")) {
			language = Language.POLISH;
		} else if(languageString.Equals("brazilianportuguese") || languageString.Equals("portuguese_brazilian")) {
			language = Language.PORTUGUESE_BRAZILIAN;
		} else {
			language = Language.UNRECOGNIZED;
			success = false;
		}
		return success;
	}
	
	
	

	/** 
	 * function to check whether a list contains the given language
	 * 
	 * @param languageList   The list to search.
	 * @param language   The language to look for.
	 * @returns Whether the language is in the list.
	 */
	public bool containsLanguage(List<Language> languageList, Language language)
	{
		bool contains = false;
		foreach(Language l in languageList)
		{
			if(l == language)
			{
				contains = true;
				break;
			}
		}
			
		return contains;
	}
	

    public string GetLanguageNameString(Language language)
    {
        if( languageNameStrings == null)
        {
			TextAsset assetData = (TextAsset)Resources.Load ("Fonts/LanguageNames");
			languageNameStrings = Json.Deserialize( assetData.text ) 
				as Dictionary< string, object >;
			
			languageNameStrings = (Dictionary<string, object>)languageNameStrings[ "LanguageNames" ];

        }

		string name = DMUtils.GetValueFromDict< string >( languageNameStrings, 
			GetLanguageCode(language), "??" );

		if( name == "??" )
		{
			notify.Warning( "Language name not found for " + 
				GetLanguageCode(language) + " language = " + language.ToString() );
		}

		return name;
    }

    /** 
	 * function to transform Language enum to string
	 * 
	 * @param language 
	 * @returns The string representation that matches with the corresponding row in Localization.
	 */
	public string languageToString(Language language)
	{
		string outputString;
		switch(language)
		{
			case (Language.ENGLISH_NTSC):
			{
				outputString = "ENGLISH_NTSC";
				break;
			}
			case (Language.ENGLISH_PAL):
			{
				outputString = "ENGLISH_PAL";
				break;
			}
			case (Language.FRENCH_NTSC):
			{
				outputString = "FRENCH_NTSC";
				break;
			}
			case (Language.FRENCH_PAL):
			{
				outputString = "FRENCH_PAL";
				break;
			}
			case (Language.ITALIAN):
			{
				outputString = "ITALIAN";
				break;
			}
			case (Language.GERMAN):
			{
				outputString = "GERMAN";
				break;
			}
			case (Language.SPANISH_NTSC):
			{
				outputString = "SPANISH_NTSC";
				break;
			}
			case (Language.CASTILIANSPANISH):
			{
				outputString = "CASTILIANSPANISH";
				break;
			}
			case (Language.AMERICAN):
			{
				outputString = "AMERICAN";
				break;
			}
			case (Language.JAPANESE):
			{
				outputString = "JAPANESE";
				break;
			}
			case (Language.KOREAN):
			{
				outputString = "KOREAN";
				break;
			}
			case (Language.CHINESE_SIMPLE):
			{
				outputString = "CHINESE - SIMPLIFIED";
				break;
			}
			case (Language.CHINESE_TRADITIONAL):
			{
				outputString = "CHINESE - TRADITIONAL";
				break;
			}
			case (Language.RUSSIAN):
			{
				outputString = "RUSSIAN";
				break;
			}
			case (Language.DUTCH):
			{
				outputString = "DUTCH";
				break;
			}
			case (Language.CZECH):
			{
				outputString = "CZECH";
				break;
			}
			case (Language.POLISH):
			{
				outputString = "POLISH";
				break;
			}
			case (Language.PORTUGUESE_BRAZILIAN):
			{
				outputString = "PORTUGUESE_BRAZILIAN";
				break;
			}
			default:
			{
				outputString = "UNKNOWN LANGUAGE";
				break;
			}
		}
		return outputString;
	}
	
	/** 
	 * function to read in text from a tab seperated value
	 * on success, the dictionary is popluated with strings
	 * 
	 * @param filename   The name of the TSV located in resources/Script, without the .tsv extension.
	 * @param languagesToLoad   A list of languages to load.
	 */
    public void loadScriptFromTSV(string filename, List<Language> languagesToLoad)
	{ 	


		mLanguagesToLoad = languagesToLoad;
        
        TextAsset scriptText = Resources.Load("Script/" + filename) as TextAsset; 
		
		string fileData = scriptText.text;
		
		int columnCount = 0;
		SortedDictionary<int, Language> keyRowMap = new SortedDictionary<int, Language>();
		
		//Read in first row, which is the header.
		string headerRow = string.Empty;
		char[] newLine = {'\n', '\r'};
		
		int startIndex = 0;
		int length = fileData.IndexOfAny(newLine);
		headerRow = fileData.Substring(startIndex, length);
		
		//fixed encoding issue with Mac. Trailing bytes required changing the substring start to 3 for mac.
		if (headerRow.Contains ("\u000E»¿")) {
			headerRow = headerRow.Substring (3);
		}
		
		char [] splitTab = {'\t'};
		
		string[] languages = headerRow.Split(splitTab);
		for(int i=1; i<languages.Length; i++) {
			Language language = Language.UNRECOGNIZED;
			if(stringToLanguage(languages[i], ref language))
			{
				keyRowMap[i - 1] = language;
			}
            else
            {
                notify.Warning(String.Format("Language is not recognized in column {0}", i));
            }
		}
		
		//index stores where to look in the string array for a phrase. it's not 0 b/c column 0 will contain the KEY
		columnCount = languages.Length;

		mDictionary = new SortedDictionary< Language, SortedDictionary<string, string> >();
		SortedDictionary<string, string> tempDict;
		foreach(Language mappedLanguage in keyRowMap.Values) {
			tempDict = new SortedDictionary<string, string>();
			mDictionary.Add(mappedLanguage, tempDict);
		}

		string rest = fileData.Substring( length );
		
		//stringarray holds the cells of every row in order, each row padded to columnCount cells
		List<string> cells = new List<string>();
		foreach(string row in rest.Split(newLine, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] rowCells = row.Split(splitTab);
			for(int c = 0; c < columnCount; c++)
				cells.Add(c < rowCells.Length ? rowCells[c] : string.Empty);
		}
		string [] stringArray = cells.ToArray();
		
		//set trim characters to="\t\n\r"
		char [] trimChars = {'\t', '\n', '\r'};
		
		string key="ERROR";
		
		int arrayLength = stringArray.Length;
		
		//for-loop depends on the fact that every row has the same number of columns.
		int currentColumn = columnCount;
		string phrase = string.Empty;
		for(int i = 0; i<arrayLength; i++)
        {
			if(currentColumn == columnCount)
            {
				key = stringArray[i];
				currentColumn = 1;
			} 
			else
            {
				phrase = stringArray[i];
				phrase = phrase.TrimStart(trimChars);
				
				if(phrase.Length != 0 && keyRowMap.ContainsKey(currentColumn - 1))
                {

                    if (mLanguagesToLoad.Count == 0 || containsLanguage(mLanguagesToLoad, keyRowMap[currentColumn - 1]))
                    {
                        mDictionary[keyRowMap[currentColumn - 1]][key] = phrase;
                    }
				}
				currentColumn++;
			}
		}

        if (mLanguagesToLoad.Count == 1)
        {
            mCurrentLanguage = mLanguagesToLoad[0];
        }

	}
	
	/** 
	 * function to get a Language Code of the currently loaded language
	 * 
	 */
	static public string GetLanguageCode()
	{
		return GetLanguageCode (Instance.CurrentLanguage);
	}


	
	/** 
	 * function to get a Language Code of a given enum
	 * 
	 * @param language   The Language to be input. 
	 */
	static public string GetLanguageCode(Language lan)
	{
		switch (lan)
		{
		case Language.ENGLISH_NTSC:
		case Language.ENGLISH_PAL:
        case Language.AMERICAN:
			return "en";
        case Language.CHINESE_SIMPLE:
			return "ch-CN";
        case Language.CHINESE_TRADITIONAL:
			return "ch-TW";
        case Language.RUSSIAN:
			return "ru";
		case Language.FRENCH_NTSC:
		case Language.FRENCH_PAL:
			return "fr";
		case Language.GERMAN:
			return "de";
		case Language.PORTUGUESE_BRAZILIAN:
			return "pt_BR";
		case Language.SPANISH_NTSC:
			return "es_LA";
		case Language.KOREAN:
			return "ko";
		case Language.JAPANESE:
			return "ja";
		case Language.ITALIAN:
			return "it";
		case Language.DUTCH:
			return "nl";
		}
        return "ge";
	}

    public static bool ShouldShowChinese { get { return mShouldShowChinese; } }
}
