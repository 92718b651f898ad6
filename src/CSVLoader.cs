/*
 * Loads a text asset from Unity's Resources folder and reads it line by line. Each line is split
 * into tokens on commas or semicolons; double quotes shield separators and are dropped from the
 * token. Callers open a file, call AnalyzeNextLine until EndOfFile, read typed tokens from the
 * current line, then Close.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class CSVLoader 
{
	private StreamReader reader = null;
	private string nextLine = string.Empty;
	private List<string> nextLineTokens = new List<string>();

	public string NextLine 
	{
		get { return nextLine; }
	}
	public List<string> NextLineTokens 
	{
		get { return nextLineTokens; }
	}
	public int NumNextLineTokens 
	{
		get { return nextLineTokens.Count; }
	}

	/// <summary>
	/// If the asset is missing, textAsset is null, so reading its bytes throws and the catch
	/// returns false. A reader left open by an earlier call is closed first.
	/// </summary>
	public bool Open(string filename)
	{
		if (reader != null)
		{
			Close();
		}
		
		try
		{
			TextAsset textAsset = (TextAsset)Resources.Load(filename,typeof(TextAsset));
			MemoryStream stream = new MemoryStream(textAsset.bytes);
			reader = new StreamReader(stream);

			return true;
		}
		catch(Exception e)
		{
			Debug.LogWarning("Error loading csv: " + e);

			return false;
		}
	}
	public void Close()
	{
		if (reader != null)
		{
			reader.Close();
		}
		reader = null;

		nextLine = string.Empty;
		nextLineTokens.Clear();
	}
	public bool EndOfFile()
	{
		return reader.EndOfStream;
	}
	public void AnalyzeNextLine()
	{
		nextLine = reader.ReadLine();
		nextLineTokens.Clear();

	    // The outer loop's increment steps over the separator that ended each token. So "a;;b"
	    // gives "a", "" and "b", a trailing separator adds no empty token, and an empty line gives
	    // none.
	    for (int i = 0; i < nextLine.Length; ++i)
		{
			string tok = string.Empty;
			bool commaOpened = false;
			
			while (i < nextLine.Length && !IsSeparator(nextLine[i], commaOpened))
			{
				if (nextLine[i] == '"')
				{
					commaOpened = !commaOpened;
				}
				else 
				{
					tok += nextLine[i];
				}
				++i;
			}
			
			nextLineTokens.Add(tok);
		}
	}
	public bool IsSeparator(char c, bool commaOpened)
	{
		if (commaOpened)
		{
			return false;
		}
		return c == ',' || c == ';';
	}
	public string GetToken(int i)
	{
		return nextLineTokens[i];
	}
	
	public int GetTokenAsInt(int i)
	{
		int val = 0;
		int.TryParse(nextLineTokens[i], out val);
		return val;
	}
	
	public float GetTokenAsFloat(int i)
	{
		float val = -1;
		// InvariantCulture makes '.' the decimal point whatever the device locale is.
		float.TryParse(nextLineTokens[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val);
		return val;
	}
}
