/*
 * Checks that a finished metrics session reaches the host and port stored in PlayerPrefs over TCP.
 * A loopback listener on a port the OS picks acts as the server, and its port goes into the prefs
 * before MetricsManager is created and run for a frame. After the send, the test reads a
 * length-prefixed header block, writes 32 zero bytes back, then reads the file block. The header
 * must end with the dated path, and the file must equal the session's own serialization.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class MetricsTests : SceneTest
{
	/// <summary>
	/// Each block is a 4-byte length, decoded by BitConverter in the machine's byte order, followed
	/// by that many bytes; ReadExactly blocks until every byte arrives and throws if the stream
	/// ends first.
	/// </summary>
	private static byte[] ReadBlock(NetworkStream stream)
	{
		byte[] length = new byte[4];
		stream.ReadExactly(length, 0, 4);
		byte[] block = new byte[BitConverter.ToInt32(length, 0)];
		stream.ReadExactly(block, 0, block.Length);
		return block;
	}

	[Fact]
	public void SessionIsSentToTheServerSetInThePreferences()
	{
		// Port 0 lets the OS choose a free port, which is read back from LocalEndpoint for the
		// prefs.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		PlayerPrefs.SetString("MetricsServerIP", "127.0.0.1");
		PlayerPrefs.SetInt("MetricsServerPort", ((IPEndPoint)listener.LocalEndpoint).Port);
		MetricsManager manager = new GameObject("Metrics").AddComponent<MetricsManager>();
		RunFrames(1);

		MetricsSession session = new MetricsSession();
		session.AddEvent(new LapFinishedMetrics(1, 62.5f, 2, 30.25f));
		session.AddEvent(new CoinAcquiredMetrics(0, 10.0f, new Vector3(1, 2, 3)));
		session.FinishSession();
		MetricsSessionSender.SendSessionToServer(session);

		// The timeout makes AcceptTcpClient throw after 20 s if nothing connects.
		listener.Server.ReceiveTimeout = 20000;
		using (TcpClient client = listener.AcceptTcpClient())
		{
			NetworkStream stream = client.GetStream();
			string header = Encoding.UTF8.GetString(ReadBlock(stream));
			stream.Write(new byte[32], 0, 32);
			byte[] file = ReadBlock(stream);

			DateTime start = session.StartTime;
			// The year is padded to four digits and the other fields to two, so a session started
			// at 9:05:03 by user 42 ends in metrics_42_090503.bin.
			string expectedPath = string.Format("{0:0000}/{1:00}/{2:00}/metrics_{3}_{4:00}{5:00}{6:00}.bin", start.Year,
				start.Month, start.Day, session.UserId, start.Hour, start.Minute, start.Second);
			Assert.EndsWith("File:" + expectedPath, header);

			// The game never reads a session back (MetricsSession.Deserialize asserts so): the file is the session's
			// own serialization, events included.
			byte[] expected;
			Assert.True(new BinarySerializer().SaveToMemory(session, out expected));
			Assert.Equal(expected, file);
		}
		listener.Stop();
	}
}
