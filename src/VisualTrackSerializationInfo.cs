/*
 * Records a track's editable scenery so it can be saved and rebuilt: the background path plus the
 * path, world position, yaw and scale of each EditorObject found under the visual, checkpoint and
 * pick-up roots. BuildInfo fills the list from the live scene, and Serialize writes it as a count
 * followed by keys "objects[0]", "objects[1]" and so on. Deserialize reads it back, and
 * RebuildTrack then instantiates prefabs looked up in EditorObjectsDataBase. The list is null
 * until BuildInfo or Deserialize runs, so Serialize needs one of them first and RebuildTrack
 * returns false without them.
 */
using UnityEngine;
using System.Collections.Generic;


public class VisualTrackSerializationInfo : ISerializable
{
    /// <summary>
    /// One placed object; it is built from a live EditorObject on save and from the deserializer on
    /// load.
    /// </summary>
    public class VisualObjectInfo : ISerializable
    {
        #region members
        public string path = string.Empty;
        public Vector3 pos = new Vector3(0, 0, 0);
        /// <summary>
        /// Only the Y euler angle in degrees is kept, so on rebuild the X and Z rotation come from
        /// the prefab.
        /// </summary>
        public float orientation;
        public float scale = 1.0f;
        #endregion


        #region construction
        public VisualObjectInfo()
        {
            // nothing to do
        }

        public VisualObjectInfo( EditorObject obj )
        {
            path = obj.Path;
            pos = obj.transform.position;
            orientation = obj.transform.eulerAngles.y;
            scale = obj.Scale;
        }
        #endregion


        // ISerializable
        public virtual void Serialize(IBasicSerializer serializer, string attribName)
        {
            serializer.StartObject(attribName);
            
            serializer.Serialize("path", path);
            serializer.Serialize("pos", pos);
            serializer.Serialize("orientation", orientation);
            serializer.Serialize("scale", scale);

            serializer.EndObject(attribName);
        }

        /// <summary>
        /// The deserializer call sits left of &amp;&amp; so every field is still attempted after an
        /// earlier one fails, while any single failure makes the result false.
        /// </summary>
        public virtual bool Deserialize(IBasicDeserializer deserializer)
        {
            bool succeeded = true;

            succeeded = deserializer.Deserialize("path", ref path) && succeeded;
            succeeded = deserializer.Deserialize("pos", ref pos) && succeeded;
            succeeded = deserializer.Deserialize("orientation", ref orientation) && succeeded;
            succeeded = deserializer.Deserialize("scale", ref scale) && succeeded;

            return succeeded;
        }
    };


    #region members
    /// <summary>
    /// Stays null until BuildInfo or Deserialize creates it.
    /// </summary>
    public List<VisualObjectInfo> objects;
    public string backgroundPath = string.Empty;
    #endregion


    #region methods
    public VisualTrackSerializationInfo()
    {
        // nothing to do
    }

    // calling this function we will build a serializable structure with all the necessary data
    public bool BuildInfo( TrackEditorLogic logic, 
                           Transform visualRoot, Transform checkpointsRoot, Transform pickUpsRoot, Transform backgroundRoot )
    {
        // create everything we need
        objects = new List<VisualObjectInfo>();

        // Only the first EditorBackground under the root is used; if there is none, backgroundPath
        // keeps its current value.
        EditorBackground editorBackground = backgroundRoot.GetComponentInChildren<EditorBackground>();
        if (editorBackground != null)
        {
            backgroundPath = editorBackground.path;
        }

        // List order is visual objects, then checkpoints, then pick-ups; pick-up children without
        // an EditorObject are skipped without a warning.
        AddEditorObjsUnderRoot(visualRoot, objects, true);
        AddEditorObjsUnderRoot(checkpointsRoot, objects, true);
        AddEditorObjsUnderRoot(pickUpsRoot, objects, false);
    
        return true;
    }

    public bool RebuildTrack(EditorObjectsDataBase objectsDB, Transform visualRoot, Transform checkpointsRoot,
                             Transform pickUpsRoot, Transform backgroundRoot)
    {
        if (objects == null)
            return false;

        bool succeeded = true;
        // An unknown or missing background is skipped and does not make the rebuild fail.
        EditorObjectsDataBase.BackgroundInfo bgInfo = objectsDB.FindBackground(backgroundPath);
        if (bgInfo != null)
        {
            GameObject bgObj = Resources.Load(bgInfo.path) as GameObject;
            TrackEditorLogic.SwapBackgrounds(bgObj, backgroundRoot);
        }

        for (int i = 0; i < objects.Count; i++)
        {
            VisualObjectInfo objInfo = objects[i];
            EditorObjectsDataBase.EditorGameObjectInfo objPrefab = objectsDB.FindObject(objInfo.path);
            // An unknown prefab path marks the rebuild as failed, but the loop continues so the
            // remaining objects are still created.
            if (objPrefab == null)
            {
                succeeded = false;
            }
            else
            {
                // new object
                GameObject go = GameObject.Instantiate(objPrefab.prefab) as GameObject;
                // Parenting happens before position is set, and position is in world space, so the
                // saved world placement holds whatever the parent's transform is.
                SetParent(go, visualRoot, checkpointsRoot, pickUpsRoot);
                go.transform.position = objInfo.pos;

                Vector3 angles = go.transform.eulerAngles;
                // Keeps the prefab's own X and Z tilt and replaces only the yaw.
                go.transform.eulerAngles = new Vector3(angles.x, objInfo.orientation, angles.z);

                EditorObject script = go.GetComponent<EditorObject>(); 
                if (script)
                {
                    // Path is taken from the database entry that matched, and scale is restored
                    // from the saved value.
                    script.Path = objPrefab.path;
                    script.Scale = objInfo.scale;
                }            
            }
        }
     
        return succeeded;
    }
    #endregion

    /// <summary>
    /// Only direct children of the root are scanned; objects nested deeper are not saved.
    /// </summary>
    void AddEditorObjsUnderRoot(Transform root, List<VisualObjectInfo> listObjects, bool showWarning)
    {
        Transform child;
        EditorObject editorObject;
        VisualObjectInfo objinfo;
        int count = root.childCount;
        for (int i = 0; i < count; i++)
        {
            child = root.GetChild(i);
            editorObject = child.GetComponent<EditorObject>();
            if (editorObject == null)
            {
                if (showWarning)
                    Debug.LogWarning("Warning! Object " + child.name + " doesn't have an EditorObject component!");
            }            
            else
            {
                objinfo = new VisualObjectInfo(editorObject);
                objects.Add(objinfo);
            }            
        }
    }


    /// <summary>
    /// Chooses the parent from the object's EditorObject type; an object without that component is
    /// treated as StaticObject and goes under visualRoot.
    /// </summary>
    void SetParent(GameObject newObj, Transform visualRoot, Transform checkpointRoot, Transform pickUpRoot)
    {
        EditorObject op = newObj.GetComponent<EditorObject>();
        EditorObjectType type = EditorObjectType.StaticObject;

        if (op != null)
        {
            type = op.type;
        }
        else
        {
            Debug.LogWarning("Error! Editor objects need have an EditorObject component");
        }
        
        switch (type)
        {
            case EditorObjectType.Checkpoint:
                newObj.transform.parent = checkpointRoot;
                break;
            case EditorObjectType.PickUp:
                newObj.transform.parent = pickUpRoot;
                break;
            case EditorObjectType.TrackNode:
                // In this branch no parent is assigned, so the new object stays at the scene root.
                DebugUtils.Assert(false, "Track nodes should be serialized somewhere else!");
                break;
            default:
                newObj.transform.parent = visualRoot;
                break;        
        }
    }

    
    #region ISerializable implementation
    public virtual void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("backgroundPath", backgroundPath);
        // The count is written before the entries so Deserialize knows how many indexed keys to
        // read, for example 3 objects give objects[0] through objects[2].
        serializer.Serialize("objects.Count", objects.Count);
        for( int i=0; i<objects.Count; i++ )
        {
            string fn = "objects[" + i.ToString() + "]";
            serializer.Serialize(fn, objects[i]);
        }

        serializer.EndObject(attribName);     
    }

    public virtual bool Deserialize(IBasicDeserializer deserializer)
    {
        bool succeeded           = true;
        int count                = 0;

        succeeded = deserializer.Deserialize("backgroundPath", ref backgroundPath) && succeeded;
        succeeded = deserializer.Deserialize("objects.Count", ref count) && succeeded;

        // count starts at 0, so the list is sized from whatever value was read into it.
        objects = new List<VisualObjectInfo>(count);
        for( int i=0; i<count; i++ )
        {
            string fn = "objects[" + i.ToString() + "]";
            VisualObjectInfo newObj = new VisualObjectInfo();
            // Each entry is appended even if its read failed, so the list always holds exactly
            // count items.
            succeeded = deserializer.Deserialize(fn, newObj) && succeeded;
            objects.Add(newObj);
        }

        return succeeded;
    }
    #endregion
}
