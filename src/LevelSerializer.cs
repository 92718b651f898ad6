/*
 * Saves and loads track files. LevelSerializer works with either an editor logic or a track
 * builder. Loading reads a binary file into a TrackSerializationInfo and then rebuilds the scene
 * from it. Saving builds that info from the editor, serializes it to memory, writes a thumbnail
 * and hands the buffer to SaveSystem, with the result reported later through a delegate.
 * LogicTrackSerializationInfo records the position and width of each node around the ring that
 * starts at the finish line. On load it resizes, relinks and renames the existing nodes to match.
 * TrackSerializationInfo bundles share info, logic track and visual track under fixed attribute
 * names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class LevelSerializer
{
    /// <summary>
    /// Only one of these two is set, by whichever constructor ran. LoadFromFile picks its branch on
    /// trackEditorLogic, and saving reads trackEditorLogic.
    /// </summary>
    private TrackEditorLogic trackEditorLogic = null;
    private TrackBuilder trackBuilder = null;

    /// <summary>
    /// Replaced with a fresh object on every load and every save.
    /// </summary>
    private TrackSerializationInfo trackInfo = null;

    /// <summary>
    /// Holds the caller's callback until SaveSystem reports back, then is cleared. A second save
    /// started before that overwrites it.
    /// </summary>
    private SaveTrackFileDelegate finishedSavingDelegate = null;

    public LevelSerializer(TrackEditorLogic logic)
    {
        trackEditorLogic = logic;
    }

    public LevelSerializer(TrackBuilder builder)
    {
        trackBuilder = builder;
    }

    #region deserialize
    /// <summary>
    /// Rebuilding runs only after deserializing succeeds. In the editor branch the thumbnail path
    /// is always built with GetFilePath, even when isDownloaded is true.
    /// </summary>
    public bool LoadFromFile(string filename, bool isDownloaded)
    {
        bool success = DeserializeInfoFromFile(filename, isDownloaded);
        if (success)
        {
            if (trackEditorLogic != null)
            {
                success = trackInfo.BuildSceneFromInfo(trackEditorLogic);
                string path = GetFilePath(filename);
                trackEditorLogic.ShareInfo.LoadTrackThumbnail(path);
            }
            else
            {
                success = trackInfo.BuildSceneFromInfo(trackBuilder);
            }
        }
        return success;
    }

    /// <summary>
    /// Downloaded tracks are resolved through UGCFilesUpdater; local ones come from the tracks
    /// directory with a .track extension.
    /// </summary>
    private bool DeserializeInfoFromFile(string filename, bool isDownloaded)
    {
        string path;
        if (!isDownloaded)
        {
            path = GetFilePath(filename);
        }
        else
        {                        
            path = UGCFilesUpdater.GetFilePath(filename);
        }

        Debug.Log("Loading track from file " + path);

        trackInfo = new TrackSerializationInfo();

        bool success = BinaryDeserializer.LoadFromFile(trackInfo, path);

        return success;
    }
    #endregion

    #region serialize

    /// <summary>
    /// Both steps use &amp;&amp;, so serializing is skipped if building fails. On failure the
    /// delegate is called at once with false. On success the method returns true before the file is
    /// written, and the real outcome arrives through OnTrackSavingFinished.
    /// </summary>
    public bool SaveToFile(string filename, SaveTrackFileDelegate finishedSavingDelegate)
    {
        byte[] buffer = null;
        bool success = BuildInternalSerializationInfo() && SerializeInfoToMemory(out buffer);
        if (success)
        {
            this.finishedSavingDelegate = finishedSavingDelegate;

            string path = GetFilePath(filename);
            // The thumbnail is written before the track buffer is handed to SaveSystem.
            trackEditorLogic.ShareInfo.SaveTrackThumbnail(path);

            SaveSystem.Save(path, buffer, true, true, OnTrackSavingFinished);
        }
        else
        {
            if (finishedSavingDelegate != null)
                finishedSavingDelegate(false);
        }
        return success;
    }

    private bool BuildInternalSerializationInfo()
    {
        trackInfo = new TrackSerializationInfo();

        bool success = trackInfo.BuildInfo(trackEditorLogic);

        return success;
    }

    /// <summary>
    /// Writes straight to disk through BinarySerializer, unlike SaveToFile, which goes through
    /// SaveSystem.
    /// </summary>
    private bool SerializeInfoToFile(string filename)
    {
        string path = GetFilePath(filename);

        Debug.Log("Saving track to file " + path);

        BinarySerializer serializer = new BinarySerializer();
        bool success = serializer.SaveToFile(trackInfo, path);

        return success;
    }

    private bool SerializeInfoToMemory(out byte[] buffer)
    {
        BinarySerializer serializer = new BinarySerializer();
        bool success = serializer.SaveToMemory(trackInfo, out buffer);

        return success;
    }

    #endregion

    #region utils

    /// <summary>
    /// "Kitchen1.track" becomes "Kitchen1.png".
    /// </summary>
    public static string ThumbnailFilename(string filename)
    {
        string thumbFile = Path.ChangeExtension(filename, ".png");
        return thumbFile;
    }

    /// <summary>
    /// Creates the save directory when it is missing. Any failure is only logged, and the path is
    /// returned either way.
    /// </summary>
    public static string GetTracksDir()
    {
        string path = GameConstants.SaveDirectory;
        try
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error creating the directory where the tracks are to be serialized: " + path);
            Debug.Log(e.ToString());
        }
        return path;
    }

    /// <summary>
    /// "myTrack" becomes "myTrack.track" inside the tracks directory. A name that already ends in
    /// .track is left as it is.
    /// </summary>
    public static string GetFilePath(string filename)
    {
        string tracksPath = GetTracksDir();
        if (!filename.EndsWith(".track"))
        {
            filename += ".track";
        }
        string filePath = Path.Combine(tracksPath, filename);
        return filePath;
    }
    #endregion

    /// <summary>
    /// Only SaveResult.Ok counts as success. The delegate is cleared after the call so it fires
    /// once per save.
    /// </summary>
    public void OnTrackSavingFinished(SaveSystem.SaveJob job, SaveResult result)
    {
        if (this.finishedSavingDelegate != null)
        {
            this.finishedSavingDelegate(result == SaveResult.Ok);
            this.finishedSavingDelegate = null;
        }
    }
}

public class LogicTrackSerializationInfo : ISerializable
{
    public List<NodeInfo> nodes;

    public LogicTrackSerializationInfo()
    {
        
    }

    #region serialize
    /// <summary>
    /// Walks next links from the finish line. It stops on returning to the finish line, on a node
    /// with no next, or when the counter passes 1000. For a ring A(finish), B, C: it adds A, B and
    /// C, count reaches 2, and the walk stops back at A. That gives three nodes and success.
    /// </summary>
    public bool BuildInfo(Track track)
    {
        nodes = new List<NodeInfo>();

        int count = 0;
        TrackNode curNode = track.finishLine;
        do
        {
            NodeInfo nodeInfo = new NodeInfo(curNode);
            nodes.Add(nodeInfo);
            curNode = curNode.next;
            
        } while (curNode != track.finishLine && curNode.next != null && count++ < 1000);

        // Success needs fewer than 1000 steps and a non-null next link on the node where the walk
        // stopped. A dead end therefore fails.
        bool success = count < 1000 && curNode.next != null;
        DebugUtils.Assert(success, "Error!!! There must be an infinite loop or some dead end in the track!");

        return success;
    }
    #endregion

    #region deserialize

    /// <summary>
    /// Saved data with fewer than three nodes is rejected before any scene node is touched.
    /// </summary>
    public bool RebuildTrack(Track track)
    {
        if (this.nodes == null || this.nodes.Count < 3)
            return false;

        List<TrackNode> listNodes = PrepareListNodes(track);

        DebugUtils.Assert(listNodes.Count == nodes.Count,
            "Error adapting the list of nodes?!");

        for (int i = 0; i < nodes.Count; i++)
        {
            NodeInfo nodeInfo = nodes[i];
            TrackNode node = listNodes[i];
            //set width
            node.width = nodeInfo.width;
            //set transform (position, rotation)
            node.transform.position = nodeInfo.pos;
        }

        // This second pass runs only after every node has its saved position and width.
        for (int i = 0; i < listNodes.Count; i++)
        {
            listNodes[i].CalculateTransform();
        }

        return true;
    }

    /// <summary>
    /// Collects the current ring from the finish line, stopping at a null, a repeated node or the
    /// finish line again. It then clones or destroys nodes until the count matches the saved data.
    /// For example, with 5 saved nodes and 3 in the scene, two copies of the first node are added
    /// under the track.
    /// </summary>
    private List<TrackNode> PrepareListNodes(Track track)
    {
        List<TrackNode> listNodes = new List<TrackNode>(nodes.Count);
        //build list of current nodes
        TrackNode curNode = track.finishLine;
        do
        {
            int index = listNodes.IndexOf(curNode);
            if (index < 0 && curNode != null)
            {
                listNodes.Add(curNode);
                curNode = curNode.next;
            }
            else
            {
                break;
            }
        } while (curNode != track.finishLine);

        //adapt its size
        if (listNodes.Count < nodes.Count)
        {
            //need more nodes
            for (int i = listNodes.Count; i < nodes.Count; i++)
            {
                // New nodes are cloned from the first collected node, the finish line.
                GameObject go = listNodes[0].gameObject;
                GameObject newNodeObj = GameObject.Instantiate(go) as GameObject;
                newNodeObj.transform.parent = track.transform;
                TrackNode newNode = newNodeObj.GetComponent<TrackNode>();
                listNodes.Add(newNode);
            }
        }
        else if (listNodes.Count > nodes.Count)
        {
            //need to delete some nodes
            for (int i = listNodes.Count - 1; i >= nodes.Count; i--)
            {
                // Nodes are removed from the end, so the finish line at index 0 is kept.
                GameObject.Destroy(listNodes[i].gameObject as UnityEngine.Object);
                listNodes.RemoveAt(i);
            }
        }

        //rename nodes and adapt links
        for (int i = 0; i < listNodes.Count; i++)
        {
            // The modulo closes the ring: the last node links back to index 0.
            int nextIndex = (i + 1) % listNodes.Count;

            TrackNode node = listNodes[i];
            TrackNode nextNode = listNodes[nextIndex];

            node.next = nextNode;
            nextNode.prev = node;

            // Pads to two digits: 7 gives TrackNode07, while 123 gives TrackNode123.
            string newName = string.Format("TrackNode{0:00}", i);
            node.name = newName;
        }

        return listNodes;
    }
    #endregion
    
    #region ISerializable interface
    /// <summary>
    /// Writes the count first, then each node under "nodes[i]". Deserialize reads the same keys, so
    /// the names must stay in step.
    /// </summary>
    public virtual void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("nodes.Count", nodes.Count);
        for (int i = 0; i < nodes.Count; i++)
        {
            string objName = "nodes[" + i.ToString() + "]";
            serializer.Serialize(objName, nodes[i]);
        }

        serializer.EndObject(attribName);
    }

    /// <summary>
    /// A stored count of 0 leaves nodes empty, and RebuildTrack then rejects it.
    /// </summary>
    public virtual bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = true;

        int count = 0;
        success = deserializer.Deserialize("nodes.Count", ref count) && success;

        nodes = new List<NodeInfo>();
        for (int i = 0; i < count; i++)
        {
            string objName = "nodes[" + i.ToString() + "]";
            NodeInfo nodeInfo = new NodeInfo();
            success = deserializer.Deserialize(objName, nodeInfo) && success;
            nodes.Add(nodeInfo);
        }
        return true;
    }
    #endregion

    /// <summary>
    /// Only world position and width are stored for each node.
    /// </summary>
    public class NodeInfo : ISerializable
    {
        public Vector3 pos;
        public float width;

        public NodeInfo()
        {
            pos = new Vector3(0, 0, 0);
            width = 0.0f;
        }

        public NodeInfo(TrackNode node)
        {
            pos = node.transform.position;
            width = node.width;
        }

        #region ISerializable interface
        public virtual void Serialize(IBasicSerializer serializer, string attribName)
        {
            serializer.StartObject(attribName);
            serializer.Serialize("pos", pos);
            serializer.Serialize("width", width);

            serializer.EndObject(attribName);
        }

        /// <summary>
        /// Each call sits before "&amp;&amp; allOk", so width is still read even if pos fails.
        /// </summary>
        public virtual bool Deserialize(IBasicDeserializer deserializer)
        {
            bool allOk = true;

            allOk = deserializer.Deserialize("pos", ref pos) && allOk;
            allOk = deserializer.Deserialize("width", ref width) && allOk;

            return allOk;
        }
        #endregion
    }
}



/// <summary>
/// ==============================================================================================
/// TrackSerializationInfo
/// ==============================================================================================
/// </summary>
public class TrackSerializationInfo : ISerializable
{
    /// <summary>
    /// BuildInfo takes the editor's ShareInfo reference as it is, and BuildSceneFromInfo assigns
    /// this object back to the editor.
    /// </summary>
    public TrackSharingInfo shareInfo = new TrackSharingInfo();

    public LogicTrackSerializationInfo logicTrackInfo = new LogicTrackSerializationInfo();
    public VisualTrackSerializationInfo visualTrackInfo = new VisualTrackSerializationInfo();

    public TrackSerializationInfo()
    {

    }

    #region serialize
    /// <summary>
    /// The visual track is still built when the logic track fails, because the call comes before
    /// "&amp;&amp; success".
    /// </summary>
    public bool BuildInfo(TrackEditorLogic logic)
    {
        shareInfo = logic.ShareInfo;

        bool success = logicTrackInfo.BuildInfo(logic.LogicTrack);
        success = visualTrackInfo.BuildInfo(logic, logic.visualTrackRoot, logic.checkpointsRoot, logic.pickUpManager.transform, logic.backgroundRoot) && success;

        return success;
    }
    #endregion

    #region deserialize
    public bool BuildSceneFromInfo(TrackEditorLogic logic)
    {
        logic.ShareInfo = shareInfo;

        bool success = logicTrackInfo.RebuildTrack(logic.LogicTrack);
        success = visualTrackInfo.RebuildTrack(logic.ObjectsDB, logic.visualTrackRoot, logic.checkpointsRoot, logic.pickUpManager.transform, logic.backgroundRoot) && success;

        return success;
    }

    /// <summary>
    /// The builder path leaves share info untouched and passes pickUpManager itself rather than its
    /// transform.
    /// </summary>
    public bool BuildSceneFromInfo(TrackBuilder builder)
    {
        bool success = logicTrackInfo.RebuildTrack(builder.logicTrack);

        success = visualTrackInfo.RebuildTrack(builder.ObjectsDB, builder.visualTrackRoot, builder.checkpointsRoot, builder.pickUpManager, builder.backgroundRoot) && success;

        return success;
    }
    #endregion

    #region ISerializable interface
    /// <summary>
    /// Writes ShareInfo, LogicTrack, then VisualTrack. Deserialize reads the same three names.
    /// </summary>
    public virtual void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("ShareInfo", shareInfo);
        serializer.Serialize("LogicTrack", logicTrackInfo);
        serializer.Serialize("VisualTrack", visualTrackInfo);

        serializer.EndObject(attribName);
    }

    /// <summary>
    /// Logic and visual info are recreated before reading, while the existing shareInfo object is
    /// passed in to receive its data.
    /// </summary>
    public virtual bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = true;

        logicTrackInfo = new LogicTrackSerializationInfo();
        visualTrackInfo = new VisualTrackSerializationInfo();

        success = deserializer.Deserialize("ShareInfo", shareInfo) && success;
        success = deserializer.Deserialize("LogicTrack", logicTrackInfo) && success;
        success = deserializer.Deserialize("VisualTrack", visualTrackInfo) && success;
        return success;
    }
    #endregion
}
