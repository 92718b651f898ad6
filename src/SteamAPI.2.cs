/*
 * Callback signatures for Steam events: a SteamAPI notification, cloud storage results,
 * subscribed-file enumeration, published file details, and finished user-generated-content
 * downloads with their bytes and length.
 */
using System;
using UnityEngine;

public delegate void SteamAPIDelegate( SteamAPI steamAPI );
public delegate void SteamCloudStorageDelegate( bool success, UInt64 fileId );
public delegate void SteamEnumerateSubscribedFilesDelegate( bool success, int numFiles, int totalFiles, UInt64 [] fileIds );
public delegate void SteamGetFileDetailsDelegate( bool success, UInt64 publishedFileId, UInt64 ugcFileHandle, UInt64 ugcPreviewFileHandle, string filename, UInt32 timeCreated, UInt32 timeUpdated, int fileSize );
public delegate void SteamUGCFileDownloadedDelegate( bool success, UInt64 ugcFileId, string filename, byte[] fileContents, int length);
