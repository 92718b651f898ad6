/*
 * Wraps Steam cloud file storage and Workshop items through the native SteamWrapper library. Cloud
 * reads happen at once and need the order OpenFileRead, then ReadFile, then CloseFileRead; a write
 * sends a whole byte array in one call. Workshop publishing, updating, subscription listing,
 * detail queries and downloads only start a request. Native code later calls a static handler,
 * which finds the live instance through SteamSDK.Instance.API and raises the matching event.
 * Listing subscribed files pages itself, using totalSubscribedFiles to count what has arrived and
 * to ask for the next page.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

public class SteamCloudStorage
{
	/// <summary>
	/// Each event passes on the success flag and values its handler received, except
	/// UGCFileDownloadedEvent, which gets a flag computed from the read.
	/// </summary>
	public event SteamCloudStorageDelegate FilePublishedEvent;
	public event SteamCloudStorageDelegate PublishedFileUpdatedEvent;
	public event SteamEnumerateSubscribedFilesDelegate EnumerateSubscribedFilesFinishedEvent;
	public event SteamGetFileDetailsDelegate GetPublishedFileDetailsFinishedEvent;
	public event SteamUGCFileDownloadedDelegate UGCFileDownloadedEvent;

	public SteamCloudStorage(SteamAPI api)
	{
		this.api = api;
	}

	public bool Init()
	{
		bool success = Steam_InitCloudStorage();
		
		return success;
	}

	public void ShutDown()
	{
		Steam_ShutDownCloudStorage();
	}

	public bool OpenFileRead(string filename)
	{
		return Steam_OpenFileRead(filename);
	}

	/// <summary>
	/// Reads the file opened by OpenFileRead and copies the bytes out of the native buffer into a
	/// new managed array. Size starts at -1 and only a positive size leads to a copy, so an empty
	/// file and a failed read both return null.
	/// </summary>
	public byte[] ReadFile()
	{
		int size = -1;
		IntPtr buffer = Steam_ReadFile(ref size);
		if (size > 0)
		{
			byte[] fileContents = new byte[size];
			Marshal.Copy(buffer, fileContents, 0, size);
			return fileContents;
		}
		return null;
	}

	public void CloseFileRead()
	{
		Steam_CloseFileRead();
	}

	/// <summary>
	/// The whole array is sent with its Length as the size; a null array throws before the native
	/// call is made.
	/// </summary>
	public bool WriteFile(string filename, byte[] fileContents)
	{
		return Steam_WriteFile(filename, fileContents, fileContents.Length);
	}

	/// <summary>
	/// Both checks always run, and cloud storage counts as enabled only when the account and the
	/// app both allow it.
	/// </summary>
	public bool IsCloudEnabled()
	{
		bool enabledForUser = Steam_IsCloudEnabledForAccount();
		bool enabledForApp = Steam_IsCloudEnabledForApp();
		return enabledForUser && enabledForApp;
	}

	/// <summary>
	/// tags.Length gives the native side the tag count, so tags must not be null; an empty array
	/// sends zero tags. The outcome arrives later through FilePublishedEvent.
	/// </summary>
	public bool PublishFileToWorkshop(uint appId, string filename, string previewFilename, string title, string description, string[] tags)
	{
		return Steam_PublishWorkshopFile(appId, filename, previewFilename, title, description, 
			tags, tags.Length, filePublishedCallback);
	}

	/// <summary>
	/// Same shape as publishing but keyed by the existing fileId, with the outcome reported through
	/// PublishedFileUpdatedEvent.
	/// </summary>
	public bool UpdatePublishedWorkshopFile(ulong fileId, string filename, string previewFilename, 
		string title, string description, string[] tags)
	{
		return Steam_UpdatePublishedWorkshopFile(fileId, filename, previewFilename, title, description,
			tags, tags.Length, publishedFileUpdatedCallback);
	}

	public bool GetUserSubscribedFiles()
	{
		return GetUserSubscribedFiles(0);
	}

	/// <summary>
	/// Resets the running count to startIndex, so a call with 0 starts a fresh listing.
	/// OnEnumerateUserSubscribedFiles calls back into this with the count so far to fetch the next
	/// page.
	/// </summary>
	public bool GetUserSubscribedFiles(uint startIndex)
	{
		totalSubscribedFiles = (int)startIndex;
		return Steam_GetUserSubscribedFiles(startIndex, enumerateUserSubscribedFilesCallback);
	}

	public bool GetPublishedFileDetails(ulong fileId)
	{
		return Steam_GetPublishedFileDetails(fileId, publishedFileDetailsCallback);
	}

	/// <summary>
	/// Only starts the download; the bytes are read in OnUGCFileDownloaded once the native side
	/// reports the file.
	/// </summary>
	public bool DownloadUGCFile(ulong ugcFileId)
	{
		return Steam_DownloadUGCFile(ugcFileId, downloadedFileCallback);
	}

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_InitCloudStorage();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern void Steam_ShutDownCloudStorage();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_OpenFileRead([MarshalAs(UnmanagedType.LPStr)] string filename);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr Steam_ReadFile(ref int bytesRead);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern void Steam_CloseFileRead();
	
	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_WriteFile([MarshalAs(UnmanagedType.LPStr)] string filename, byte[] buffer, int size);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_IsCloudEnabledForAccount();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_IsCloudEnabledForApp();
	
	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_PublishWorkshopFile(uint appId, 
		[MarshalAs(UnmanagedType.LPStr)] string filename, 
		[MarshalAs(UnmanagedType.LPStr)] string previewFile,
		[MarshalAs(UnmanagedType.LPStr)] string title, 
		[MarshalAs(UnmanagedType.LPStr)] string description, 
		string[] listTags, int numTags, FilePublishedCallback callback); 

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_UpdatePublishedWorkshopFile(ulong fileId, 
		[MarshalAs(UnmanagedType.LPStr)] string filename, 
		[MarshalAs(UnmanagedType.LPStr)] string previewFile,
		[MarshalAs(UnmanagedType.LPStr)] string title, 
		[MarshalAs(UnmanagedType.LPStr)] string description, 
		string[] listTags, int numTags, FilePublishedCallback callback) ;

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_GetUserSubscribedFiles(uint startIndex, EnumerateUserSubscribedFilesCallback callback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_GetPublishedFileDetails(ulong fileId, GetPublishedFileDetailsCallback callback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_DownloadUGCFile(ulong ugcFileId, DownloadedFileCallback callback);

	/// <summary>
	/// Returns a count that OnUGCFileDownloaded compares against the size it asked for.
	/// </summary>
	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern int Steam_ReadDownloadedUGCFile(ulong ugcFileId, int size, byte[] fileContents);

	/// <summary>
	/// Native code can only call a static function, so this and the other static handlers forward
	/// to the instance reached through SteamSDK.Instance.API.
	/// </summary>
	public static void OnFilePublishedStatic(bool success, ulong fileId)
	{
		SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
		instance.OnFilePublished(success, fileId);
	}

	public static void OnPublishedFileUpdatedStatic(bool success, ulong fileId)
	{
		SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
		instance.OnPublishedFileUpdated(success, fileId);
	}

	/// <summary>
	/// The pointer refers to numResults 64-bit ids. Marshal.Copy has no ulong overload, so they are
	/// copied as long and then cast; the unchecked cast keeps the bits, so ids above long.MaxValue
	/// come back unchanged. With numResults 0 both arrays are empty.
	/// </summary>
	public static void OnEnumerateUserSubscribedFilesStatic(bool success, int numResults, int totalResults, IntPtr publishedFileIds)
	{
		SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
		ulong[] managedIds = new ulong[numResults];
		
		long[] unmanagedIds = new long[numResults];
		Marshal.Copy(publishedFileIds, unmanagedIds, 0, numResults);
		
		for (int i = 0; i < numResults; ++i)
		{
			managedIds[i] = (ulong)unmanagedIds[i];
		}

		instance.OnEnumerateUserSubscribedFiles(success, numResults, totalResults, managedIds);
	}

	private static void OnPublishedFileDetailsStatic(bool success,
		ulong publishedFileId,
		ulong ugcFileHandle,
		ulong ugcPreviewFileHandle,
		string filename,
		uint timeCreated,
		uint timeUpdated,
		int fileSize)
	{
		SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
		instance.OnPublishedFileDetails(success, publishedFileId,
			ugcFileHandle, ugcPreviewFileHandle, filename, timeCreated, timeUpdated, fileSize);
	}

	private static void OnUGCFileDownloadedStatic(bool success, ulong ugcFileId, string filename, int fileSize)
	{
		SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
		instance.OnUGCFileDownloaded(success, ugcFileId, filename, fileSize);
	}

	private void OnFilePublished(bool success, ulong fileId)
	{
		Logger.Log(LogChannels.Steam, "File published to Steam Workshop. Success = " + success + ", Id = " + fileId);
		if (FilePublishedEvent != null)
		{
			FilePublishedEvent(success, fileId);
		}
	}

	private void OnPublishedFileUpdated(bool success, ulong fileId)
	{
		Logger.Log(LogChannels.Steam, "Updated published Steam Workshop file. Success = " + success + ", Id = " + fileId);
		if (PublishedFileUpdatedEvent != null)
		{
			PublishedFileUpdatedEvent(success, fileId);
		}
	}

	/// <summary>
	/// Each successful page adds numResults to the count. Example: with 120 subscribed files in
	/// pages of 50, the handler asks again from 50 and then from 100, and the page of 20 brings the
	/// count to 120 and stops there. A page with zero results also stops the paging. The event
	/// fires for every page, after the next request has started, so subscribers receive partial
	/// lists. A failed page adds nothing and requests nothing more.
	/// </summary>
	private void OnEnumerateUserSubscribedFiles(bool success, int numResults, int totalResults, ulong[] publishedFileIds)
	{
		if (success)
		{
			totalSubscribedFiles += numResults;
			if (totalResults > totalSubscribedFiles && numResults > 0)
			{
				Logger.Log(LogChannels.Steam, "Subscribed to a total of " + totalResults + " files, only received " +
					totalSubscribedFiles + " so far");
				GetUserSubscribedFiles((uint)totalSubscribedFiles);
			}
		}
		if (EnumerateSubscribedFilesFinishedEvent != null)
		{
			EnumerateSubscribedFilesFinishedEvent(success, numResults, totalResults, publishedFileIds);
		}
	}

	private void OnPublishedFileDetails(bool success, 
		ulong publishedFileId,
		ulong ugcFileHandle,
		ulong ugcPreviewFileHandle,
		string filename, 
		uint timeCreated, 
		uint timeUpdated,
		int fileSize)
	{
		Logger.Log(LogChannels.Steam, "Received published file details for file " + filename + ". Success = " + success);
		if (GetPublishedFileDetailsFinishedEvent != null)
		{
			GetPublishedFileDetailsFinishedEvent(success, publishedFileId, ugcFileHandle, ugcPreviewFileHandle,
				filename, timeCreated, timeUpdated, fileSize);
		}
	}

	/// <summary>
	/// The event reports requestedSizeOk, not the native success flag: it is true only when the
	/// read returned exactly fileSize bytes. Example: a fileSize of 2048 and a read of 2000 raise
	/// the event with false, the 2048-byte array and actualSize 2000. On failure or a size of 0,
	/// the array is null and actualSize is -1.
	/// </summary>
	private void OnUGCFileDownloaded(bool success, ulong ugcFileId, string filename, int fileSize)
	{
		Logger.Log(LogChannels.Steam, "File downloaded from Steam Workshop. Success = " + success + ", Id = " + ugcFileId);
		bool requestedSizeOk = false;
		byte[] fileContents = null;
		int actualSize = -1;
		if (success && fileSize > 0)
		{
			fileContents = new byte[fileSize];
			actualSize = Steam_ReadDownloadedUGCFile(ugcFileId, fileSize, fileContents);
			requestedSizeOk = (actualSize == fileSize);
		}
		if (UGCFileDownloadedEvent != null)
		{
			UGCFileDownloadedEvent(requestedSizeOk, ugcFileId, filename, fileContents, actualSize);
		}
	}

	/// <summary>
	/// Each delegate type mirrors the native callback it is passed as, with StdCall to match the
	/// caller.
	/// </summary>
	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	private delegate void DownloadedFileCallback(bool success, ulong fileId, string filename, int fileSize);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	private delegate void EnumerateUserSubscribedFilesCallback(bool success, int numResults, int totalResults, IntPtr publishedFileIds);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	private delegate void FilePublishedCallback(bool success, ulong fileId);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	private delegate void GetPublishedFileDetailsCallback(bool success, 
		ulong publishedFileId, 
		ulong ugcFileHandle,
		ulong ugcPreviewFileHandle,
		string filename, 
		uint timeCreated, 
		uint timeUpdated,
		int fileSize);

	private SteamAPI api;

	/// <summary>
	/// Static so the delegates stay reachable while the native side holds their pointers. Publish
	/// and update share one delegate type but use separate handlers, so their events stay apart.
	/// </summary>
	private static readonly FilePublishedCallback filePublishedCallback = OnFilePublishedStatic;
	private static readonly FilePublishedCallback publishedFileUpdatedCallback = OnPublishedFileUpdatedStatic;
	private static readonly EnumerateUserSubscribedFilesCallback enumerateUserSubscribedFilesCallback = OnEnumerateUserSubscribedFilesStatic;
	private static readonly GetPublishedFileDetailsCallback publishedFileDetailsCallback = OnPublishedFileDetailsStatic;
	private static readonly DownloadedFileCallback downloadedFileCallback = OnUGCFileDownloadedStatic;

	/// <summary>
	/// Number of subscribed file ids received so far in the current listing; reset by
	/// GetUserSubscribedFiles.
	/// </summary>
	private int totalSubscribedFiles;
}
