using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Singleton that manages the downloading of all the user subscribed files from Steam
/// </summary>
public class UGCFilesUpdater {
    /// <summary>
    /// Small struct to hold the published ID and the state that we're in regarding that file.
    /// </summary>
    public struct PairIdState {
        public ulong fileId;
        public UpdateState state;
        
        public PairIdState(ulong id) {
            fileId = id;
            state = UpdateState.Pending;
        }
    }
    /// <summary>
    /// States regarding the updating process that we can go through
    /// </summary>
    public enum UpdateState {
        /// <summary>
        /// Count is not a state a file is given; it only marks how many states there are.
        /// </summary>
        Pending, Updated, Error, Count
    }
    
    /// <summary>
    /// Flag to protect against forcing another updating before the current is over
    /// </summary>
    private bool startedUpdatingFiles = false; 
    /// <summary>
    /// The update process is only finished when we've gotten the details of all the subscribed files and have downloaded all the ugc files pending
    /// </summary>
    private bool finishedUpdatingFiles = false;
    /// <summary>
    /// List of the subscribed files whose details we're waiting for
    /// </summary>
    private List<PairIdState> subscribedFilesPending = new List<PairIdState>();
    /// <summary>
    /// List of the ugc files to download next
    /// </summary>
    private List<ulong> ugcFilesPending = new List<ulong>();
    
    
    #region Properties
    public static UGCFilesUpdater Instance {
        get { return instance; }
    }
    
    public bool FinishedUpdatingFiles {
        get { return finishedUpdatingFiles; }
    }
    #endregion

    #region Public methods
    private UGCFilesUpdater() {
    }
    
    public void StartUpdatingUGCFiles() {
        StartUpdatingUGCFiles(false);
    }
    
    /// <summary>
    /// A running update is ignored unless forceStart is set; a forced start clears both pending
    /// lists and begins again.
    /// </summary>
    public void StartUpdatingUGCFiles(bool forceStart) {
        if (startedUpdatingFiles && !finishedUpdatingFiles && !forceStart) {
            // return already if an update process is happening
            return;
        }
        startedUpdatingFiles = true;
        finishedUpdatingFiles = false;
        subscribedFilesPending.Clear();
        ugcFilesPending.Clear();
        // With no Steam user the run ends at once as finished, with no files.
        if (SteamSDK.Instance == null || SteamSDK.Instance.API == null || SteamSDK.Instance.API.SteamId == 0) {
            // return already if the SteamSDK is not valid
            finishedUpdatingFiles = true;
            Debug.LogWarning("Can't update the UGC files because Steam connection is not valid");
            return;
        }
        
        SteamCloudStorage storageInstance = SteamSDK.Instance.API.CloudStorage;
        storageInstance.EnumerateSubscribedFilesFinishedEvent -= OnEnumerateSubscribedFiles;
        storageInstance.GetPublishedFileDetailsFinishedEvent -= OnGetFileDetailsFinished;
        storageInstance.UGCFileDownloadedEvent -= OnUGCFileDownloaded;
        storageInstance.EnumerateSubscribedFilesFinishedEvent += OnEnumerateSubscribedFiles;
        storageInstance.GetPublishedFileDetailsFinishedEvent += OnGetFileDetailsFinished;
        storageInstance.UGCFileDownloadedEvent += OnUGCFileDownloaded;
        bool ok = storageInstance.GetUserSubscribedFiles();
        if (!ok) {
            // send a debug message about the problem
            finishedUpdatingFiles = true;
            Debug.LogWarning("There was an error trying to get the user subscribed files from Steam Workshop!");
        }
    }
    
    /// <summary>
    /// Writes only the first length bytes of contents. It returns false on any error, including a
    /// path that leaves the tracks folder, and the stream is closed in every case.
    /// </summary>
    private bool WriteUGCFileToDisk(string filename, byte[] contents, int length) {
        bool result = true;
        string fileFullPath = GetFilePath(filename);
        FileStream fileOut = null;
        try {
            // The filename comes from Steam, so a name with ".." or a rooted path could point
            // outside the folder; such a file is refused.
            if (!IsInsideDirectory(fileFullPath, GetUGCTracksDir())) {
                throw new IOException("The file path lies outside the tracks directory");
            }
            fileOut = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write);
            fileOut.Write(contents, 0, length);
        } catch (Exception ex) {
            result = false;
            string msg = string.Format("Error writing UGC file [{0}] to disk.\r\nError: {1}", fileFullPath, ex.ToString());
            Debug.LogWarning(msg);
        }
        if (fileOut != null) {
            fileOut.Close();
        }
        return result;
    }
    
    public static string GetFilePath(string filename) {
        string baseDir = GetUGCTracksDir();
        string filePath = Path.Combine(baseDir, filename);
        return filePath;
    }

    /// <summary>
    /// Tries to create the downloaded tracks folder if it is not there. A failure is only logged, and
    /// the path is returned anyway.
    /// </summary>
    public static string GetUGCTracksDir() {
        string dirName = Path.Combine(GameConstants.SaveDirectory, "DownloadedTracks");
        
        // check that the directory exists
        try {
            if (!Directory.Exists(dirName)) {
                Directory.CreateDirectory(dirName);
            }
        } catch (Exception ex1) {
            Debug.LogWarning("Error creating the directory where the tracks are to be serialized: " + dirName);
            Debug.Log(ex1.ToString());
        }

        return dirName;
    }
    #endregion
    
    #region Private helpers
    private static bool IsInsideDirectory(string path, string baseDir) {
        string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        // The trailing separator keeps a sibling like "Tracks2" from matching the base "Tracks".
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString())) {
            fullBase += Path.DirectorySeparatorChar;
        }
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }
    
    /// <summary>
    /// PairIdState is a struct, so the entry is copied, changed and stored back; changing it in
    /// place would change only the copy.
    /// </summary>
    private void MarkPublishedFile(ulong fileId, UpdateState state) {
        for (int i = 0; i < subscribedFilesPending.Count; ++i) {
            if (subscribedFilesPending[i].fileId == fileId) {
                PairIdState updated = subscribedFilesPending[i];
                updated.state = state;
                subscribedFilesPending[i] = updated;
                break;
            }
        }
    }
    
    /// <summary>
    /// Finished only when no download is queued and no subscribed file is still waiting for its
    /// details.
    /// </summary>
    private bool AllPendingFilesProcessed() {
        bool processed = (ugcFilesPending.Count == 0);
        for (int i = 0; processed && i < subscribedFilesPending.Count; ++i) {
            processed = subscribedFilesPending[i].state != UpdateState.Pending;
        }
        return processed;
    }
    
    private bool NeedToDownloadLatestVersion(string filename, uint timeCreated, uint timeUpdated, int fileSize) {
        string fullPath = GetFilePath(filename);
        bool needToDownload = !File.Exists(fullPath);
        if (!needToDownload) {
            FileInfo info = new FileInfo(fullPath);
            // Downloads again when the size differs or when the local file was not written after
            // Steam's last update, both times in Unix seconds.
            needToDownload = (info.Length != fileSize) || (GetTimeSteamFormat(info.LastWriteTimeUtc) <= timeUpdated);
        }
        return needToDownload;
    }
    
    /// <summary>
    /// Seconds since 1970-01-01, as Steam times use.
    /// </summary>
    private uint GetTimeSteamFormat(DateTime time) {
        DateTime steamTime = new DateTime(1970, 1, 1, 0, 0, 0);
        TimeSpan diff = time - steamTime;
        uint totalSecondsRes = (uint)(long)diff.TotalSeconds;
        return totalSecondsRes;
    }
    #endregion
    
    #region event handlers
    private void OnEnumerateSubscribedFiles(bool success, int numFiles, int totalFiles, ulong[] fileIds) {
        if (success) {
            Debug.Log("Total files subscribed = " + totalFiles + ", just received ids for " + numFiles + " files");
            SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
            // Only numFiles ids are read from this callback, which may be fewer than totalFiles.
            for (int i = 0; i < numFiles; ++i) {
                subscribedFilesPending.Add(new PairIdState(fileIds[i]));
                instance.GetPublishedFileDetails(fileIds[i]);
            }
            finishedUpdatingFiles = AllPendingFilesProcessed();
        } else {
            finishedUpdatingFiles = true;
            // send a debug message about the problem
            Debug.LogWarning("There was an error trying to get the user subscribed files from Steam Workshop!");
        }
    }
    
    private void OnGetFileDetailsFinished(bool success, ulong publishedFileId, ulong ugcFileHandle, ulong ugcPreviewFileHandle,
                                        string filename, uint timeCreated, uint timeUpdated, int fileSize) {
        
        if (success) {
            Debug.Log("Details for file " + publishedFileId + " received. Filename = " + filename);
            
            SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
            MarkPublishedFile(publishedFileId, UpdateState.Updated);
            
            if (NeedToDownloadLatestVersion(filename, timeCreated, timeUpdated, fileSize)) {
                // Both handles are queued, but only the preview is requested now; the download
                // handler asks for the others one at a time.
                ugcFilesPending.Add(ugcFileHandle); 
                ugcFilesPending.Add(ugcPreviewFileHandle);    
                instance.DownloadUGCFile(ugcPreviewFileHandle);
            } else { 
                // version already up to date
                string msg = string.Format("File [{0}] already exists in the local directory and is up to date", filename);
                Debug.Log(msg);
            }
            
        } else {
            // send a message about the error
            Debug.LogWarning("There was an error trying to get the details of a published file in Steam Workshop!");
            MarkPublishedFile(publishedFileId, UpdateState.Error);
        }
        // check if all the pending files have been processed and mark that we're finished if that's the case
        finishedUpdatingFiles = AllPendingFilesProcessed();
    }
    
    /// <summary>
    /// The file is written and its handle removed even when success is false, so a failed download
    /// cannot stall the queue.
    /// </summary>
    private void OnUGCFileDownloaded(bool success, ulong ugcFileId, string filename, byte[] fileContents, int length) {
        WriteUGCFileToDisk(filename, fileContents, length);
        ugcFilesPending.Remove(ugcFileId);
        finishedUpdatingFiles = AllPendingFilesProcessed();
        string msg = string.Format("Finished downloading file [{0}] {1}. Only {2} files pending", 
                                    filename, (success ? "successfully" : "with errors"), ugcFilesPending.Count);
        Debug.Log(msg);
        // Downloads are requested one at a time, always the head of the queue.
        if (!finishedUpdatingFiles && ugcFilesPending.Count > 0) {
            SteamCloudStorage instance = SteamSDK.Instance.API.CloudStorage;
            instance.DownloadUGCFile(ugcFilesPending[0]);
        }
    }
    #endregion
    
    private static UGCFilesUpdater instance = new UGCFilesUpdater();
}
