/*
 * Loads a stats-gathering setup from a text file: the first line is the car name, and each later
 * line that is not empty and does not start with # becomes a VariableOptions holding a name
 * followed by comma-separated float values. Outside the editor the file is opened next to the
 * executing assembly; in the editor it is loaded as a TextAsset from Resources by its name without
 * extension. Any exception is logged and makes ReadFromFile return false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class StatsGatheringInfo
{
	public const string DefaultFilename = "stats.txt";
	
	public string car = "Beetle";
	public VariableOptions[] variables = null;
	
	public class VariableOptions 
	{
		public string name = string.Empty;
		public float[] values = null;
		
		public VariableOptions()
		{
		}
		
		/// <summary>
		/// Splits on commas, takes the first token as the name and parses the rest with the
		/// invariant culture; mass,1.5,2 gives name mass and values [1.5, 2]. A token that fails to
		/// parse leaves 0 in its slot, and a line with no comma gives an empty values array.
		/// </summary>
		public bool AnalyzeLine(string line)
		{
			bool result = true;
			
			string[] strValues = line.Split(new char[]{','});
			this.name = strValues[0];
			
			this.values = new float[strValues.Length - 1];
			for (int i = 1; i < strValues.Length; i++) {
				bool valid = float.TryParse(strValues[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out values[i-1]);
				result = result || valid;
			}
			
			return result;
		}
	}// ~class VariableOptions
	
	public StatsGatheringInfo()
	{
	}
	
	public bool ReadFromFile(string filename)
	{
		bool hasLoadedAny = true;
		
		FileStream fileStream = null;
		StreamReader reader = null;
		try {
			if (!Application.isEditor) {
				// Not in the editor; look for the file in the directory as the executable:
				string locationOfAssembly = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string configFilepath = Path.Combine(locationOfAssembly, filename);
				fileStream = new FileStream(configFilepath, FileMode.Open);
				reader = new StreamReader(fileStream);
			}
			else {
				// In the editor, pull from the Resources folder:
				string nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
				TextAsset asset = Resources.Load(nameWithoutExtension) as TextAsset;
				if (asset != null) {
					// Use a memory stream to convert from asset bytes to a C# string:
					MemoryStream memoryStream = new MemoryStream(asset.bytes);
					reader = new StreamReader(memoryStream);
				}
			}
			
			this.car = reader.ReadLine();
			
			List<VariableOptions> variableOptions = new List<VariableOptions>();
			while (!reader.EndOfStream) {
				string line = reader.ReadLine();
				if (line.Length == 0 || line[0] == '#') {
					// Skip comment or empty lines
					continue;
				}
				
				VariableOptions option = new VariableOptions();
				hasLoadedAny = option.AnalyzeLine(line) || hasLoadedAny;
				variableOptions.Add(option);
			}
			this.variables = variableOptions.ToArray();
		} catch (System.Exception ex) {
			hasLoadedAny = false;
			Debug.LogError("Error loading stats gathering setup info from file " 
				+ filename + ": " + ex.ToString());
		} finally {
			// Closing the reader also closes the stream under it, so the file stream is closed
			// directly only when no reader was created.
			if (reader != null) {
				reader.Close();
			} else if (fileStream != null) {
				fileStream.Close();
			}
		}// ~try/catch/finally
		
		return hasLoadedAny;
	}// ~ReadFromFile()
}
