using UnityEngine;
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.IO;
using System.Text;

/// <summary>
/// This class is responsible of saving a metrics session to disk and sending
/// it to the metrics server to be stored. 
/// </summary>
public class MetricsSessionSender
{
    private MetricsSession session;

    /// <summary>
    /// Constructor takes the session that should be sent to the server.
    /// </summary>
    public MetricsSessionSender(MetricsSession session)
    {
        this.session = session;
    }
    
    #region Send To Server Methods

    public static string HostServerName = "203.0.113.10";
    public static int HostServerPort = 2013;

    public static void SendSessionToServer(MetricsSession session)
    {
        MetricsSessionSender sender = new MetricsSessionSender(session);

        BackgroundWorker worker = new BackgroundWorker();
        worker.DoWork += new DoWorkEventHandler(sender.WorkerDoWork);
        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sender.WorkerFinished);

        // Saving and sending run on a worker thread so the game loop is not blocked by disk or
        // network.
        worker.RunWorkerAsync(sender);
    }

    // Releases the session reference once it has been handled.
    public void TidyUp()
    {
        session = null;
    }

    public string SaveToDisk()
    {
        string serializationFilename = GeneratePathFilename();
        try
        {
            string dir = Path.GetDirectoryName(serializationFilename);
            // A failure here is only logged; the save below then proceeds and may fail itself.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error creating directory to save metrics: " + ex.ToString());
        }
        // Save the session to disk so that the sending can be retried later on
        // if it failed.
        BinarySerializer serializer = new BinarySerializer();
        serializer.SaveToFile(session, serializationFilename);
        return serializationFilename;
    }

    private string GeneratePathFilename()
    {
        string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        string gameDir = Path.Combine(appDataDir, "SuperToyCars");
        string metricsDir = Path.Combine(gameDir, "Metrics");

        DateTime time = session.StartTime;
        // Date folders, so a session started 5 Dec 2011 goes under 2011/12/05.
        string dateDir = string.Format("{0:0000}/{1:00}/{2:00}", time.Year, time.Month, time.Day);
        string path = Path.Combine(metricsDir, dateDir);

        uint userId = session.UserId;
        // A user id of 42 starting at 09:07:03 gives metrics_42_090703.bin; two sessions for one
        // user in the same second share a name.
        string filename = string.Format("metrics_{0}_{1:00}{2:00}{3:00}.bin", userId, time.Hour, time.Minute, time.Second);
        string fullPath = Path.Combine(path, filename);
        return fullPath;
    }

    public void SendToServer(string path)
    {
        byte[] contents = LoadFileContents(path);
        // Nothing is sent when the file could not be read or is empty.
        if (contents != null && contents.Length > 0)
        {
            SendFileContents(path, contents);
        }
    }

    private byte[] LoadFileContents(string path)
    { 
        FileStream stream = null;
        byte[] bytes = null;
        try
        {
            stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream);
            // The cast to int limits files to 2 GB.
            bytes = reader.ReadBytes((int)stream.Length);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error loading file: " + path + "\n" + ex.ToString());
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
            }
        }
		
        return bytes;
    }

    private void SendFileContents(string path, byte[] contents)
    {
        TcpClient client = null;
        try
        {
            client = new TcpClient();
            client.Connect(HostServerName, HostServerPort);

            NetworkStream stream = client.GetStream();
            if (!stream.CanWrite)
            {
                throw new System.Exception("The connection doesn't allow for a writer network stream!");
            }

            // We use a string as a handshake to let the server know which file
            // the data is for, and sending ourselves the length too as a way of
            // ensuring proper failure. For binary encoding we use a 4 byte little
            // endian format.

            // First, we generate the relative path that we'll transmit.
            string relativePath = GetRelativePath(path);

            // Now encode the header block into a byte array.
            byte[] headerBuffer = System.Text.Encoding.UTF8.GetBytes("Hi. SuperToyCars. File:" + relativePath);
            // This buffer contains the encoded length of it, and we send it.
            byte[] encodedLength = System.BitConverter.GetBytes(headerBuffer.Length);
            // The length prefix is four bytes in the machine's byte order from BitConverter.
            stream.Write(encodedLength, 0, 4);

            // Send the actual buffer
            stream.Write(headerBuffer, 0, headerBuffer.Length);

            // Reading the header will be done synchronously, as we need to get something
            // from the server telling us if it's got any issues reading the handshake.
            byte[] response = new byte[64];
            // The reply is read before the body is sent, so the send waits on the server's answer.
            stream.Read(response, 0, 32);
            // Copies the length of the binary blob and send it as a buffer

            encodedLength = System.BitConverter.GetBytes(contents.Length);
            // Same 4-byte length prefix as the header, then the raw file bytes.
            stream.Write(encodedLength, 0, encodedLength.Length);

            // Stream the entire file to the server.
            stream.Write(contents, 0, contents.Length);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error sending file to metrics server: " + ex.ToString());
        }
        finally
        { 
            if (client != null)
            {
                // Closing the client in finally releases the socket whether or not sending
                // succeeded.
                client.Close();
            }
        }
    }

    /// <summary>
    /// This is a bit of a hack. We use this function to calculate how much of the prefix we should
    /// strip off to send to the server. We want to chop off everything up to and including the
    /// 4th directory separator counted from the end of the path.
    /// 
    /// Example:
    /// /home/user/Application Data/Game/Metrics/2011/12/05/metrics_file.bin
    /// will map to: 
    /// 2011/12/05/metrics_file.bin
    /// </summary>
    private string GetRelativePath(string path)
    {
        int numSeparators = 0;
        int pos = 0;
        // Scans from the end; with fewer than four separators pos stays 0 and the whole path is
        // kept.
        for (int i = path.Length - 1; i >= 0; i--)
        {
            if (path[i] == Path.DirectorySeparatorChar || path[i] == Path.AltDirectorySeparatorChar)
            {
                numSeparators++;
                if (numSeparators == 4)
                {
                    pos = i;
                    break;
                }
            }
        }
        if (pos != 0)
        {
            pos++; // We want to index the character after the separtor, not on top of it.
        }
        string result = path.Substring(pos);
        // Separators are normalised so the server always sees one kind.
        result = result.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        return result;
    }

    #endregion
    #region Worker Methods

    public void WorkerDoWork(System.Object sender, DoWorkEventArgs args)
    {
        // Get the BackgroundWorker that raised this event.
        BackgroundWorker worker = sender as BackgroundWorker;
        // The sender comes in as the worker argument, so this works on whichever instance was
        // passed, not necessarily this one.
        MetricsSessionSender s = args.Argument as MetricsSessionSender;
        if (s != null)
        {
            string path = s.SaveToDisk();
            s.SendToServer(path);
            // The session reference is dropped after sending, so this sender cannot save or send
            // again.
            s.TidyUp();
        }
    }

    public void WorkerFinished(System.Object sender, RunWorkerCompletedEventArgs args)
    {

    }

    #endregion
}
