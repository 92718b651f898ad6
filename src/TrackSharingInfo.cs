/*
 * Holds what a track needs for online sharing: name, description, tags, a shared flag and a
 * published file id. Those fields are written and read through the project's serializer
 * interfaces. The thumbnail is kept apart from them, as a PNG file beside the track file with the
 * same path and a .png extension. It is read into a texture created at 640 by 360 and saved by
 * encoding that texture.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This parent class encapsulates the info we need in order to share tracks on-line.
/// </summary>
public class TrackSharingInfo : ISerializable {
    public const int ThumbnailWidth = 640;
    public const int ThumbnailHeight = 360;
    private const int FileChunkSize = 4096;
    
    
    public string name = string.Empty;
    public string description = string.Empty;

    public string[] tags; 
    public Texture2D trackThumbnail = null;
    /// <summary>
    /// Set to true only after image bytes were read and loaded into the texture.
    /// </summary>
    internal bool thumbnailValid = false;
    
    public bool shared = false;
   
    public ulong steamFileId = 0;

    /// <summary>
    /// Initialize an empty thumbnail
    /// </summary>
    public void CreateThumbnailTexture() {
        // Only creates the texture when none exists, so a reload reuses the same texture.
        if (trackThumbnail == null) {
            trackThumbnail = new Texture2D(ThumbnailWidth, ThumbnailHeight);
        }
    }

    /// <summary>
    /// Loads a track thumbnail from disk.
    /// </summary>
    /// <param name="trackFilename">Path of the track file; its extension is changed to PNG to load the thumbnail</param>
    public void LoadTrackThumbnail(string trackFilename) {
        string thumbnailFile = Path.ChangeExtension(trackFilename, ".png");
        CreateThumbnailTexture();
        
        FileStream fileStream = null;
        // This local byte array hides the texture field, so the field is reached below through
        // this.
        byte[] trackThumbnail = null;
        try {
            fileStream = new FileStream(thumbnailFile, FileMode.Open, FileAccess.Read);
            
            var buffer = new List<byte>(FileChunkSize);
            
            byte[] fileChunk = new byte[FileChunkSize];
            int bytesRead = FileChunkSize;
            
            // Reads 4096-byte chunks until a read comes back short. A 10000-byte file reads 4096,
            // 4096 and 1808. A file of exactly 8192 bytes needs one more read, which returns 0 and
            // ends the loop.
            while (bytesRead == FileChunkSize) {
                bytesRead = fileStream.Read(fileChunk, 0, FileChunkSize);
                // A partial chunk copies only the bytes just read, so bytes left over from the
                // previous chunk are not appended.
                if (bytesRead == FileChunkSize) {
                    buffer.AddRange(fileChunk);
                } else {
                    for (int i = 0; i < bytesRead; ++i) {
                        buffer.Add(fileChunk[i]); 
                    }
                }
            }
            
            Debug.Log("Track thumbnail successfully loaded from " + thumbnailFile);
            trackThumbnail = buffer.ToArray(); 
        } catch (Exception e) {
            // Any failure, such as a missing file, leaves the byte array null, which leads to the
            // black fill below.
            Debug.LogWarning("Error loading thumbnail image (" + thumbnailFile + ") for track: " + e.ToString());
        }
        
        if (fileStream != null) {
            fileStream.Close();
        }
        
        if (trackThumbnail != null && trackThumbnail.Length > 0) {
            this.trackThumbnail.LoadImage(trackThumbnail);
            thumbnailValid = true;
        } else {
            // since there isn't any thumbnail file associated with this one we'll initialize it to black
            Color[] blackPixels = new Color[ThumbnailWidth * ThumbnailHeight];
            // 640 times 360 gives 230400 pixels, all set to black.
            for (int i = 0; i < blackPixels.Length; ++i) {
                blackPixels[i] = Color.black;
            }
            this.trackThumbnail.SetPixels(blackPixels);
        }
    }
    
    public void SaveTrackThumbnail(string trackFilename) {
        const bool asynch = true;
        string thumbnailPath = Path.ChangeExtension(trackFilename, ".png");
        // Encodes whatever the texture holds now and passes the bytes to SaveSystem for the .png
        // path beside the track.
        byte[] thumbnail = trackThumbnail.EncodeToPNG();
        SaveSystem.Save(thumbnailPath, thumbnail, true, asynch, OnThumbnailSaved);
    }

    #region ISerializable implementation
    /// <summary>
    /// The thumbnail is not part of this data; only the text fields, flag, id and tags are written.
    /// </summary>
    public virtual void Serialize(IBasicSerializer serializer, string attribName) {
        serializer.StartObject(attribName);
        
        serializer.Serialize("name", name);
        serializer.Serialize("description", description);
        serializer.Serialize("shared", shared);
        SerializerHelper.Serialize(serializer, "steamFileId", steamFileId);
        SerializerHelper.Serialize(serializer, "tags", tags);
        
        serializer.EndObject(attribName);        
    }
    
    public virtual bool Deserialize(IBasicDeserializer deserializer) {
        // Each read is tried even after an earlier one fails, and the result is false if any field
        // failed.
        bool result = true;
        result &= deserializer.Deserialize("name", ref name);
        result &= deserializer.Deserialize("description", ref description);
        result &= deserializer.Deserialize("shared", ref shared);
        result &= DeserializerHelper.Deserialize(deserializer, "steamFileId", ref steamFileId);
        result &= DeserializerHelper.Deserialize(deserializer, "tags", out tags);
        return result;
    }
    #endregion

    #region event handlers
    public void OnThumbnailSaved(SaveSystem.SaveJob job, SaveResult result) {
    }
    
    #endregion
}
