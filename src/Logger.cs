using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// Logger class with different levels for logging: verbose, info, warning & errors
// Optionally, you can tag all the logs you produce so they are grouped together
// All logs calls are redirected to Unity logging system
// Define a minimum level for logging, so verbose logs can be removed from standard build version of the software
public static class Logger {

    // Log level of the current build
    public static int MinimumLogLevel = (int)LogLevel.Verbose;

    // Channel used when logging without specify any channel
    public const int DefaultLogChannel = -1;

    // In case we are logging to disk, flush streamer this time
    public const double MaxTimeBetweenFlushes = 5.0;

    // Used to log to disk
    private static StreamWriter logStream;
    // Time from our last flush to the disk
    private static DateTime lastFlushTime;
    // To log when we started the game
    private static DateTime startTime;

    // List of tags for channels
    private static List<string> channels;

    /// <summary>
    /// Runs once, before the first use. If the file cannot be opened, file logging stays off for
    /// the whole session while console logging still works.
    /// </summary>
    static Logger() {
        logStream = null;
        channels = new List<string>();
        startTime = DateTime.Now;

        // Try opening a StreamWriter with a path for logging in our local application data folder. If we don't get access or it can't be found just log to Unity's console
        try {
            // Get the path of the local application data folder
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Store a subfolder in the local application data folder to organise our logging, should be created by the installer
            string subPath = Path.Combine(appData, "SuperToyCars");
            // Compose the name of the log file
            string logFile = Path.Combine(subPath, "logs.txt");

            // Open the log file and introduce a line
            logStream = new StreamWriter(logFile);
            // A StreamWriter on a path overwrites the file, so each session replaces the previous
            // log. If the folder is missing, the constructor throws and the catch below turns file
            // logging off.
            logStream.WriteLine("Log for game. " + DateTime.Now.ToString());

            // Starts the flush clock. The first flush happens on the first log call made at least
            // 5 seconds later, or on the first error.
            lastFlushTime = DateTime.Now;

            // Write out any buffered lines when the application quits
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (logStream != null) { logStream.Flush(); } };

        } catch (Exception) {
            // Something went wrong, we can't login in disk, log this message to the console
            if (logStream != null) {
                // Only reached when the failure came after the stream was opened, i.e. while
                // writing the header line.
                logStream.Close();
            }

            logStream = null;
            Debug.LogWarning("Error opening logs file!");
        }
    }

    /// Calls the appropriate log method depending on the log level given
    public static void Log(LogLevel level, int channel, string message) {
        // Forwards to the per-level method, which applies MinimumLogLevel itself.
        switch (level) {
            case LogLevel.Verbose:
                LogVerbose(channel, message);
                break;

            case LogLevel.Info:
                Log(channel, message);
                break;

            case LogLevel.Warning:
                LogWarning(channel, message);
                break;

            case LogLevel.Error:
                LogError(channel, message);
                break;

            default:
                // An unknown level logs nothing. Without DEBUG, the assert is removed as well.
                DebugUtils.Assert(false, "Unknown log level: " + level);
                break;
        }
    }

    /// Logs a message with Verbose log level. This log will only appear in development builds
    public static void LogVerbose(string message) {
        LogVerbose(DefaultLogChannel, message);
    }

    /// Logs a message with Verbose log level. This log will only appear in development builds, specify a log channel to group your logs
    public static void LogVerbose(int channel, string message) {
        // Levels are compared as integers, which assumes LogLevel values rise with severity. A
        // call is dropped when MinimumLogLevel is above its level.
        if (MinimumLogLevel > (int)LogLevel.Verbose) { // Do nothing
            return;
        }

        string channelName = ChannelName(channel);
        // Produces output such as "[Name] (V) text". Unregistered channels get no prefix.
        string verboseMessage = channelName + "(V) " + message;

        Debug.Log(verboseMessage);

        if (logStream != null) {
            // File lines start with the time elapsed since startup, e.g. "00:01:05.2500000 - ".
            verboseMessage = (DateTime.Now - startTime).ToString() + " - " + verboseMessage;
            logStream.WriteLine(verboseMessage);
            FlushIfNecessary();
        }
    }

    /// Standard log with Info level, appears in all builds. Use this to log things that are useful for the final user
    public static void Log(string message) {
        Log(DefaultLogChannel, message);
    }

    /// Standard log with Info level, appears in all builds. Use this to log things that are useful for the final user. Specify a log channel to group your logs
    public static void Log(int channel, string message) {
        if (MinimumLogLevel > (int)LogLevel.Info) { // Do nothing
            return;
        }

        string channelName = ChannelName(channel);
        // Info lines carry no level marker, unlike the other levels.
        string infoMessage = channelName + message;

        Debug.Log(infoMessage);

        if (logStream != null) {
            infoMessage = (DateTime.Now - startTime).ToString() + " - " + infoMessage;
            logStream.WriteLine(infoMessage);
            FlushIfNecessary();
        }
    }

    /// Logs a warning message
    public static void LogWarning(string message) {
        LogWarning(DefaultLogChannel, message);
    }

    /// Logs a warning message. Specify a log channel to group your logs
    public static void LogWarning(int channel, string message) {
        if (MinimumLogLevel > (int)LogLevel.Warning) { // Do nothing
            return;
        }

        string channelName   = ChannelName(channel);
        string warningMessage = channelName + message;

        Debug.LogWarning(warningMessage);

        if (logStream != null) {
            TimeSpan t = (DateTime.Now - startTime);
            // The console line has no marker; only the file line adds "(Warning) ".
            string finalMessage = t.ToString() + " - " + channelName + "(Warning) " + message;
            logStream.WriteLine(finalMessage);
            FlushIfNecessary();
        }
    }

    /// Logs an error message
    public static void LogError(string message) {
        LogError(DefaultLogChannel, message);
    }

    /// Logs an error message. Specify a log channel to group your logs
    public static void LogError(int channel, string message) {
        if (MinimumLogLevel > (int)LogLevel.Error) { // Do nothing
            return;
        }

        string channelName = ChannelName(channel);
        string errorMessage = channelName + message;

        Debug.LogError(errorMessage);
        if (logStream != null) {
            TimeSpan t = (DateTime.Now - startTime);
            // As with warnings, only the file line adds "(Error) ".
            string finalMessage = t.ToString() + " - " + channelName + "(Error) " + message;
            logStream.WriteLine(finalMessage);
            logStream.Flush();
            lastFlushTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Flushes at most once every 5 seconds, and only when a log call arrives. Otherwise, buffered lines
    /// reach the disk only when a later call passes that mark, an error is logged, or the application quits.
    /// </summary>
    private static void FlushIfNecessary() {
        DateTime lastLogTime = DateTime.Now;
        TimeSpan timeSpan = (lastLogTime - lastFlushTime);
        if (timeSpan.TotalSeconds >= MaxTimeBetweenFlushes) { // Seconds have passed since our last flush, let's do it!
            logStream.Flush();
            lastFlushTime = lastLogTime;
        }
    }

    // Registers a log channel name and returns the index associated, in case it already exists it returns the index
    public static int RegisterLogChannel(string name) {
        // Linear search by name. Registering the same name again returns its first index. Indices
        // start at 0 and never change, because nothing removes a channel.
        for (int i = 0; i < channels.Count; ++i) {
            if (channels[i] == name) {
                return i;
            }
        }

        int index = channels.Count;
        channels.Add(name);
        return index;
    }

    // Returns the tag corresponding to the given tag index
    private static string ChannelName(int index) {
        // DefaultLogChannel (-1) and any unknown index give an empty prefix instead of throwing.
        if (index >= 0 && index < channels.Count) {
            return "[" + channels[index] + "] ";
        }
        return string.Empty;
    }
}
