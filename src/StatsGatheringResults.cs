/*
 * Builds one row for every combination of the tuning values in a StatsGatheringInfo, applies the
 * current row to a Car, stores three acceleration timings for it and finally writes every row to a
 * CSV file. Callers apply values, then report results with SetResultsForCurrentIndex, which moves
 * to the next row, until Finished is true. Rows never measured keep -1 results.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;


public class StatsGatheringResults {
	public struct Row {
		public float[] values;
		public float[] results;
		
		internal void WriteToFile(StreamWriter writer)
		{
			string sinLine = string.Empty;
			// write each variable
			for (int i = 0; i < values.Length; ++i) {
				// Invariant culture keeps '.' as the decimal mark so it cannot clash with the
				// comma separator; every field, including the last, is followed by a comma, like
				// the header.
				string s = string.Format(CultureInfo.InvariantCulture, "{0:0.000}," , values[i]);
				sinLine += s;
			}
			// write each result
			for (int i = 0; i < results.Length; ++i) {
				string s = string.Format(CultureInfo.InvariantCulture, "{0:0.000}," , results[i]);
				sinLine += s;
			}
			
			// Write a single line with the results
			writer.WriteLine(sinLine);
		}
	}
	
	string[] variableNames;
	string[] resultNames;
	Row[] rows;
	int index;
	string carName = string.Empty;

	public StatsGatheringResults(StatsGatheringInfo info)
	{
		carName = info.car;
		variableNames = new string[info.variables.Length];
		for (int i = 0; i < variableNames.Length; ++i) {
			variableNames[i] = info.variables[i].name;
		}
	
		// SetResultsForCurrentIndex rejects any results array whose length differs from these
		// three names.
		resultNames = new string[3];
		resultNames[0] = "0-100 Kmh";
		resultNames[1] = "0-150 Kmh";
		resultNames[2] = "0-200 Kmh";
		
		// Generate all the rows
		GenerateRows(info);
	}
	
	public float[] CurrentVariableValues {
		get {
			if (index < 0 || index >= rows.Length) {
				return null;
			} else {
				return rows[index].values;
			}
		}
	}
	
	public bool Finished {
		get {
			return index >= rows.Length;
		}
	}
	
	void GenerateRows(StatsGatheringInfo info)
	{
		// Get the total number of rows
		int rowNumber = 1;
		// The row count is the product of the value counts, so a variable with no values gives
		// zero rows and Finished is true at once, while no variables gives one empty row.
		for (int i = 0; i < info.variables.Length; ++i) {
			rowNumber *= info.variables[i].values.Length;
		}
		
		rows = new Row[rowNumber];
		for (int row = 0; row < rowNumber; ++row) {
			Row curRow = new Row();
			curRow.results = new float[resultNames.Length];
			curRow.values = new float[info.variables.Length];
			// initialize the results
			for (int i = 0; i < curRow.results.Length; ++i) {
				curRow.results[i] = -1f;
			}
			
			// Mixed-radix decoding of the row number, with the first variable changing fastest:
			// with value counts 2 and 3, row 4 gives 4 % 2 = 0, then 2 % 3 = 2, so value 0 of the
			// first and value 2 of the second.
			int divider = row;
			for (int value = 0; value < info.variables.Length; ++value) {
				// This local index hides the row cursor field of the same name.
				int index = divider % info.variables[value].values.Length;
				divider /= info.variables[value].values.Length;
				
				curRow.values[value] = info.variables[value].values[index];
			}
			
			rows[row] = curRow;
		}
	}
	
	public void ApplyVariableValues(Car car)
	{
		if (index < 0 || index >= rows.Length) {
			Debug.LogWarning("Index out of bounds when trying to apply stats gathering values!");
			return;
		}
			
		Row curRow = rows[index];
		for (int i = 0; i < variableNames.Length; ++i) {
			ApplyVariableValue(car, variableNames[i], curRow.values[i]);
		}
	}
	
	void ApplyVariableValue(Car car, string varName, float val)
	{
		if (varName == "EngineTorque") {
			car.engine.torqueMultiplier = val;
		} else if (varName == "DragZ") {
			car.dragMultiplier.z = val;
		} else if (varName.StartsWith("GearRatio")) {
			// "GearRatio2" leaves "2", which becomes gear slot 1; a suffix that is not a number
			// makes int.Parse throw.
			string num = varName.Substring(9); // skip the 9 chars of "GearRatio"
			int gearIndex = int.Parse(num);
			// we count that 1-based, but the ratios are 0-based
			gearIndex--;
			
			car.gearbox.gearRatios[gearIndex] = val;

		} else if (varName == "DifferentialRatio") {
			car.gearbox.differentialRatio = val;
		} else {
			Debug.LogWarning("Unknown variable: " + varName);
		}
	}
	
	public void SetResultsForCurrentIndex(float[] results)
	{
		if (index >= rows.Length) {
			Debug.LogWarning("Already finished with all the stats!");
			return;
		}
			
		if (results.Length != rows[index].results.Length) {
			Debug.LogWarning("Number of results is not right! " + results.Length  + 
					" results coming while we were expecting " + rows[index].results.Length);
			return;
		}
			
		for (int i = 0; i < results.Length; ++i) {
			rows[index].results[i] = results[i];
		}
			
		// Advancing is the only way to reach the next row, so ApplyVariableValues must be called
		// again before the next measurement.
		++index;
	}
	
	public void SaveToFile()
	{
		DateTime time = DateTime.Now;
		// The name is precise only to the minute, and FileMode.Create overwrites an existing file,
		// so two saves within the same minute keep only the last.
		string filename = string.Format("Stats_{0}_{1:0000}{2:00}{3:00}_{4:00}{5:00}", 
				carName, time.Year, time.Month, time.Day, time.Hour, time.Minute);
		SaveToFile(filename);
	}
	
	public void SaveToFile(string filename)
	{
		string filepath = GetFilePath(filename);
		Debug.Log("Saving stats to file " + filepath);
		
		// Save everything we have
		FileStream fileStream = null;
		StreamWriter writer = null;
		try {
			fileStream = new FileStream(filepath, FileMode.Create);
			writer = new StreamWriter(fileStream);
			WriteHeader(writer);
			
			for (int i = 0; i < rows.Length; ++i) {
				rows[i].WriteToFile(writer);
			}
		} catch (Exception e) {
			Debug.LogError("Error saving stats to file " + filepath + ": " + e);
		} finally {
			// Close the file
			if (writer != null) {
				writer.Close();
			} else if (fileStream != null) {
				fileStream.Close();
			}
		}
	}
		
	public static string GetFilePath(string filename)
	{
		// Create the directory where statistics are stored
		string directoryPath = Path.Combine(GameConstants.SaveDirectory, "Stats");
		try {
			// A failure here is only logged and the path is still returned, so the later open
			// fails and is logged by SaveToFile.
			if (!Directory.Exists(directoryPath)) {
				Directory.CreateDirectory(directoryPath);
			}
		} catch (Exception e) {
			Debug.Log(e);
			Debug.LogError ("Error creating the directory where the stats are to be stored: " + directoryPath);
		}
			
		// Decide the filename
		if (!filename.EndsWith(".csv")) {
			filename += ".csv";
		}
		
		string filepath = Path.Combine(directoryPath, filename);
		return filepath;
	}
	
	/// <summary>
	/// Columns follow the same order as Row.WriteToFile: variables first, then the three results.
	/// </summary>
	void WriteHeader(StreamWriter writer)
	{
		string line = string.Empty;
		// write each variable
		for (int i = 0; i < variableNames.Length; ++i) {
			line = line + variableNames[i] + ",";
		}
		// write each result header
		for (int i = 0; i < resultNames.Length; ++i) {
			line = line + resultNames[i] + ",";
		}
			
		// Write a single line with the results
		writer.WriteLine(line);
	}
}
