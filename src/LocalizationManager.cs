using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using UnityEngine;
using System.Globalization;

//This class should read the correct file from disk and manage it's strings

public class LocalizationManager
{
    #region Fields

    /// <summary>
    /// Project-relative asset path under Resources. The file is tab-separated: the first row holds the
    /// language names, column 0 holds the ids.
    /// </summary>
    public const string LocalizationDir = "Assets/Resources/Localization";
    public const string LocalizationFilename = "strings";
    public const string LocalizationFileExt = ".txt";

    private Language language = Language.Invalid;

    private static LocalizationManager instance = new LocalizationManager();

    private Dictionary<string, string> localizedStrs = new Dictionary<string, string>();

    #endregion

    #region Properties

    public static LocalizationManager Instance { get { return instance; } }

    public Language Language { get { return language; } }

    /// <summary>
    /// A missing token returns the token itself, so untranslated text still shows something
    /// readable.
    /// </summary>
    public string this[string token]
    {
        get
        {
            string result;
            bool isInDictionary = localizedStrs.TryGetValue(token, out result);
            
            if (!isInDictionary)
                result = token;

            return result;
        }
    }

    #endregion

    #region Methods

    private LocalizationManager()
    {
    }

    public void Init(Language language)
    {
        this.language = language;

        // If the file fails to load, it is retried as English. The stored language is kept,
        // though, so column selection still uses the requested language.
        bool allok = LoadStrings(language);
        if (!allok)
        {
            //Just in case the strings file is invalid, fall back to something that we trust that would work...
            LoadStrings(Language.English);
        }
    }

    public static string GetLanguageAppendix(Language language)
    {
        switch (language)
        {
            case Language.English:
                return "en";
            case Language.Spanish:
                return "sp";
            default:
                DebugUtils.Assert(false, "Unknown language!?: " + language);
                return "en"; 
        }
    }

	private bool LoadStrings(Language language)
	{
		bool allOk = true;

		// Cleared before reading, so a failed load leaves the dictionary empty or partly filled.
		localizedStrs.Clear();

		StreamReader reader = null;
		string filename = string.Empty;
		try
		{
			filename = LocalizationDir.Substring("Assets/Resources/".Length) + "/" + LocalizationFilename;

			TextAsset asset = (TextAsset)Resources.Load(filename, typeof(TextAsset));
			reader = new StreamReader(new MemoryStream(asset.bytes));

			AnalyzeLocalizationFile(reader);
		}
		catch (Exception e)
		{
			allOk = false;
			Debug.Log("Error loading localized file for language " + language + ": " + filename);
			Debug.LogWarning(e);
		}
		finally
		{
			if (reader != null)
				reader.Close();
		}
		
		return allOk;
	}

	private void AnalyzeLocalizationFile(StreamReader reader)
	{
		string line = reader.ReadLine();

		//find the index of the language we need to parse
		int index = GetLanguageIndex(language, line);
		DebugUtils.Assert(index > 0, "The index is not valid. Index 0 is reserved for the identifier and negative indexes are not allowed!");
		// Column 0 holds the ids, so the index is clamped to at least 1.
		index = Math.Max(1, index); //make sure it doesn't go out of bounds

		//Read all strings in that column
		while (!reader.EndOfStream)
		{
			line = reader.ReadLine();

			string idTag;
			string stringValue;
			GetStrValue(line, index, out idTag, out stringValue);

			if (!string.IsNullOrEmpty(idTag))
			{
				DebugUtils.Assert(!localizedStrs.ContainsKey(idTag), "Error! This key string is repeated! The second value will overwrite the first one");
				// Duplicate ids assert in debug builds. The later row wins.
				if (!localizedStrs.ContainsKey(idTag))
				{
					localizedStrs.Add(idTag, stringValue);
				}
				else
				{
					localizedStrs[idTag] = stringValue;
				}
			}
		}
	}

    /// <summary>
    /// Matching against the language enum name ignores case. An unknown language falls back to
    /// column 1.
    /// </summary>
    private int GetLanguageIndex(Language language, string firstLine)
    {
        string[] array = firstLine.Split('\t');

        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].ToLower() == language.ToString().ToLower())
            {
                return i;
            }
        }

		//Not found? Send English back
        return 1;
    }

    private void GetStrValue(string line, int index, out string idStr, out string valueStr)
    {
        string[] array = line.Split('\t');
        // Split always returns at least one element, so this branch does not run. An empty line
        // yields an empty id and is skipped by the caller.
        if (array.Length <= 0)
        {
            idStr = string.Empty;
            valueStr = string.Empty;
            return;
        }

		idStr = array[0];
		// A row with fewer columns than the chosen index maps the id to an empty string.
		if (index < array.Length)
		{
			valueStr = array[index];
		}
		else
		{
			valueStr = string.Empty;
		}
    }

    public static Language FindOutLanguage()
    {
        Language language;

		//Find out the language! (I bet this is platform dependent...)
		CultureInfo ci = CultureInfo.CurrentCulture.IsNeutralCulture ? CultureInfo.CurrentCulture : CultureInfo.CurrentCulture.Parent;
        // Compares the English display name of the neutral culture, so regional variants match
        // their language. Anything else falls back to English.
        if (ci.EnglishName.ToLower() == "english")
        {
            language = Language.English;
		}
		else if (ci.EnglishName.ToLower() == "spanish")
		{
			language = Language.Spanish;
		}
		else if (ci.EnglishName.ToLower() == "japanese")
		{
			language = Language.Japanese;
		}
        else
        {
        	language = Language.English;
        }
        return language;
    }

    #endregion
}
