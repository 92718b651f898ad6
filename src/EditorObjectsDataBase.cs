/*
 * Builds a catalog of editor prefabs from the path tables in EditorObjectsList, grouped first by
 * ambient and then by object type, plus a list of background prefabs. FillEditorObjects runs on
 * Awake unless already built. It splits each "Ambient/Type/Name" path, finds or creates the
 * ambient entry, and loads the prefab from Resources under TrackEditor/. The lookup methods then
 * search those lists by index, by exact or case-insensitive name, or by path. Static helpers
 * convert between ObjectType values, display strings and folder names.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditorObjectsDataBase : MonoBehaviour {
    /// <summary>
    /// Values 0 to Count-1 index each ambient's objectsPerType array, and Count is that array's
    /// length. Invalid marks folder names that match no type.
    /// </summary>
    public enum ObjectType { Invalid=-1, Large = 0, Medium, Movable, GameSpecific, Count };

    /// <summary>
    /// Set once FillEditorObjects finishes. Checking it keeps a second call from adding every
    /// object and background again.
    /// </summary>
    private bool databaseBuilt = false;

    //all available ambients
    private List<AmbientObjects> ambientObjects = new List<AmbientObjects>();
    //all available backgrounds
    private List<BackgroundInfo> backgrounds = new List<BackgroundInfo>();

    public EditorObjectsDataBase()
    {

    }

    public bool DatabaseBuilt { get { return databaseBuilt; } }

    /// <summary>
    /// Builds the catalog when the component wakes, unless some caller has already run
    /// FillEditorObjects.
    /// </summary>
    void Awake()
    {
        if (!databaseBuilt)
        {
            FillEditorObjects();
        }
    }

    // Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Each object path must split into exactly three parts on '/'. Other paths are logged and
    /// skipped. For example, "Street/Medium/Cone" gives ambient Street, type Medium (index 1) and
    /// name Cone. Backgrounds whose prefab fails to load are left out of the list.
    /// </summary>
    public void FillEditorObjects()
    {
        if (databaseBuilt)
            return;

        //create all object tables
        for (int i = 0; i < EditorObjectsList.objects.Length; i++)
        {
            string objPath = EditorObjectsList.objects[i];

            string[] names = objPath.Split('/');
            if (names.Length == 3)
            {
                string ambient = names[0];
                string typeFolder = names[1];
                string name = names[2];

                //find or create ambient
                AmbientObjects ao = FindOrCreateAmbient(ambient);

                ObjectType type = FolderNameToObjectType(typeFolder);
                if (type == ObjectType.Invalid)
                {
                    Debug.LogWarning("The given object type " + typeFolder + " couldn't be found");
                    // An unknown type folder does not drop the object; it is filed under Large
                    // instead.
                    type = ObjectType.Large;
                }

                //load editor prefab
                GameObject go = LoadEditorObject(objPath);
                DebugUtils.Assert(go != null, "Error loading editor object " + objPath);

                EditorGameObjectInfo ei = new EditorGameObjectInfo(name, objPath, go);
               

                //add it to the corresponding list
                Debug.Log("Created editor object " + name + " from path " + objPath);
                // The enum value cast to int selects that type's list inside the ambient.
                ao.objectsPerType[(int)type].objects.Add(ei);
            }
            else
            {
                Debug.LogWarning("This path is not a valid path for an editor object: " + objPath);
            }

        }

        //add backgrounds
        for (int i = 0; i < EditorObjectsList.backgrounds.Length; i++)
        {
            BackgroundInfo bg = new BackgroundInfo(EditorObjectsList.backgrounds[i]);
            if (bg.prefab != null)
            {
                backgrounds.Add(bg);
            }
        }
        databaseBuilt = true;
    }

    /// <summary>
    /// Matching is case-insensitive, so "kidsroom" and "KidsRoom" share one entry. The ambient
    /// keeps the spelling of the first path that created it.
    /// </summary>
    private AmbientObjects FindOrCreateAmbient(string name)
    {
        AmbientObjects ao = FindAmbientCaseInsensitive(name);
        if (ao == null)
        {
            ao = new AmbientObjects(name);
            ambientObjects.Add(ao);
        }
        return ao;
    }

    #region Get/find data
    public int GetNumAmbients()
    {
        return ambientObjects.Count;
    }

    /// <summary>
    /// Returns null for any index outside 0 to GetNumAmbients()-1.
    /// </summary>
    public AmbientObjects GetAmbient(int index)
    {
        if (index >= 0 && index < ambientObjects.Count)
        {
            return ambientObjects[index];
        }
        return null;
    }

    /// <summary>
    /// The comparison is case-sensitive. The loop does not stop at a match, so with duplicate names
    /// the last one wins. Returns null when nothing matches.
    /// </summary>
    public AmbientObjects FindAmbient(string name)
    {
        AmbientObjects ret = null;

        for (int i = 0; i < ambientObjects.Count; i++)
        {
            if (ambientObjects[i].name == name)
            {
                ret = ambientObjects[i];
            }
        }
        return ret;
    }

    /// <summary>
    /// Same as FindAmbient but lower-cases both sides first. The last match wins and no match gives
    /// null.
    /// </summary>
    public AmbientObjects FindAmbientCaseInsensitive(string name)
    {
        AmbientObjects ret = null;

        string caseIgnoringName = name.ToLower();

        for (int i = 0; i < ambientObjects.Count; i++)
        {
            if (ambientObjects[i].name.ToLower() == caseIgnoringName)
            {
                ret = ambientObjects[i];
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns -1 when no ambient has exactly this name. With duplicates it returns the highest
    /// matching index.
    /// </summary>
    public int FindAmbientIndex(string name)
    {
        int ret = -1;

        for (int i = 0; i < ambientObjects.Count; i++)
        {
            if (ambientObjects[i].name == name)
            {
                ret = i;
            }
        }
        return ret;
    }

    /// <summary>
    /// Accepts a path with or without the TrackEditor prefix and with either slash. For example,
    /// "TrackEditor\Kitchen\Medium\Egg" becomes Kitchen, Medium, Egg. The ambient lookup is
    /// case-sensitive, but type and object name are compared ignoring case. The first object whose
    /// name matches is returned. Null comes back, with a warning, at the first step that fails.
    /// </summary>
    public EditorGameObjectInfo FindObject(string path)
    {
        string[] names = path.Replace('\\', '/').Split('/');

        //if it starts with TrackEditor/, remove it!
        if (names.Length == 4 && names[0] == "TrackEditor")
        {
            names = new string[] { names[1], names[2], names[3] };
        }

        if (names.Length != 3)
        {
            Debug.LogWarning("The given path [" + path + "] is not valid. Divs have " + names.Length  + " elements!");
            return null;
        }

        AmbientObjects ambient = FindAmbient(names[0]);
        if (ambient == null)
        {
            Debug.LogWarning("The given path [" + path + "] has an ambient (" + names[0] + ") that couldn't be found!");
            return null;
        }

        ObjectType type = FolderNameToObjectType(names[1]);
        if (type == ObjectType.Invalid)
        {
            Debug.LogWarning("The given path [" + path + "] has an object type (" + names[1] + ") that couldn't be matched to a valid one!");
            return null;
        }

        ListObjectsPerType perType = ambient.objectsPerType[(int)type];
        if (perType != null && perType.objects != null && perType.objects.Count > 0)
        {
            string name = names[2].ToLower();

            for (int i = 0; i < perType.objects.Count; i++)
            {
                if (perType.objects[i].name.ToLower() == name)
                {
                    return perType.objects[i];
                }
            }
        }

        Debug.LogWarning("Couldn't find the object in the given path [" + path + "] although the ambient and object types are valid. Maybe it's an old object?");

        return null;
    }

    /// <summary>
    /// Compares against each background's ambient prefix, ignoring case. The last match wins and no
    /// match gives null.
    /// </summary>
    public BackgroundInfo FindAmbientBackgroundCaseInsensitive(string ambientName)
    {
        BackgroundInfo ret = null;

        string caseIgnoringName = ambientName.ToLower();

        for (int i = 0; i < backgrounds.Count; i++)
        {
            if (backgrounds[i].ambient.ToLower() == caseIgnoringName)
            {
                ret = backgrounds[i];
            }
        }

        return ret;
    }

    /// <summary>
    /// Suffix match on the full stored path, so "Street/Background/VisualBackground" matches
    /// "TrackEditor/Street/Background/VisualBackground". With several matches the last one wins.
    /// </summary>
    public BackgroundInfo FindBackground(string path)
    {
        BackgroundInfo ret = null;

        for (int i = 0; i < backgrounds.Count; i++)
        {
            if (backgrounds[i].path.EndsWith(path))
            {
                ret = backgrounds[i];
            }
        }

        return ret;
    }
    #endregion

    public class EditorGameObjectInfo
    {
        public string name;
        public string path;
        public GameObject prefab;

        /// <summary>
        /// Starts as null in the constructor.
        /// </summary>
        public GameObject buttonObj;

        public EditorGameObjectInfo(string name, string path, GameObject prefab)
        {
            this.name = name;
            this.path = path;
            this.prefab = prefab;
            this.buttonObj = null;
        }
    }

    public class ListObjectsPerType
    {
        /// <summary>
        /// Only the initial capacity of the list. The list still grows past 32 entries.
        /// </summary>
        public const int DefaultInitialListSize = 32;

        public ObjectType type;
        public List<EditorGameObjectInfo> objects = new List<EditorGameObjectInfo>(DefaultInitialListSize);

        public ListObjectsPerType(ObjectType type)
        {
            this.type = type;
        }
    }

    public class AmbientObjects
    {
        public string name;
        public ListObjectsPerType[] objectsPerType;

        public AmbientObjects() : this(string.Empty)
        {

        }

        /// <summary>
        /// Creates one list for every ObjectType from 0 to Count-1. Any valid type index therefore
        /// finds a non-null list.
        /// </summary>
        public AmbientObjects(string ambientName)
        {
            name = ambientName;
            //create one list per object type
            objectsPerType = new ListObjectsPerType[(int)ObjectType.Count];
            for (int i = 0; i < (int)ObjectType.Count; i++)
            {
                objectsPerType[i] = new ListObjectsPerType((ObjectType)i);
            }
        }
    }

    public class BackgroundInfo
    {
        public string ambient = string.Empty;
        public string path = string.Empty;
        public GameObject prefab;

        public BackgroundInfo()
        {

        }

        /// <summary>
        /// The stored path gains the TrackEditor/ prefix, while the ambient is taken from the
        /// unprefixed argument up to its first slash. For example,
        /// "Garage/Background/VisualBackground" gives ambient "Garage". An argument with no slash
        /// makes IndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public BackgroundInfo(string path)
        {
            this.path = "TrackEditor/" + path;
            int firsSlashIndex = path.IndexOf('/');
            this.ambient = path.Substring(0, firsSlashIndex);
            string p = this.path;
            // prefab stays null if nothing loads at that path or the asset is not a GameObject.
            this.prefab = Resources.Load(p) as GameObject;
        }
    }

    //convert from per object type to string for the gui
    public static string ObjectTypeToString(ObjectType objType)
    {
        // Only GameSpecific gets a special label, "Game_Specific". Every other value uses its enum
        // name.
        switch (objType)
        {
            case ObjectType.GameSpecific:
                return "Game_Specific";
            default:
                return objType.ToString();
        }
    }

    /// <summary>
    /// Matching ignores case, and GameSpecific is matched by "game specific" with a space. An
    /// unmatched string returns Count, not Invalid.
    /// </summary>
    public static ObjectType StringToObjectType(string str)
    {
        string lower = str.ToLower();

        if (lower == "large")
            return ObjectType.Large;
        else if (lower == "medium")
            return ObjectType.Medium;
        else if (lower == "movable")
            return ObjectType.Movable;
        else if (lower == "game specific")
            return ObjectType.GameSpecific;
        else
        {
            Debug.LogWarning("Unable to find the object type for string " + str);
            return ObjectType.Count;
        }
    }

    /// <summary>
    /// The folder name is the enum name unchanged, for example "GameSpecific".
    /// </summary>
    public static string ObjectTypeToFolderName(ObjectType objType)
    {
        return objType.ToString();
    }

    /// <summary>
    /// Compares the lower-cased folder with each enum name from 0 to Count-1. "medium" gives
    /// Medium, but "Game_Specific" matches nothing and returns Invalid with a warning.
    /// </summary>
    public static ObjectType FolderNameToObjectType(string folder)
    {
        string lower = folder.ToLower();
        for (int i = 0; i < (int)ObjectType.Count; i++)
        {
            ObjectType type = (ObjectType)i;

            string tmp = type.ToString().ToLower();
            if (tmp == lower)
            {
                return type;
            }
        }

        Debug.LogWarning("Unable to find the object type of folder " + folder);
        return ObjectType.Invalid;
    }

    /// <summary>
    /// "Kitchen/Large/Pot" is loaded as "TrackEditor/Kitchen/Large/Pot". If nothing loads, go is
    /// null and the GetComponent call throws. The catch logs that and null is returned. A prefab
    /// without an EditorObject component is still returned, with only a warning.
    /// </summary>
    public static GameObject LoadEditorObject(string path)
    {
        GameObject go = null;
        try
        {
            if (!path.StartsWith("TrackEditor"))
            {
                path = "TrackEditor/" + path;
            }

            go = Resources.Load(path) as GameObject;

            EditorObject eo = go.GetComponent<EditorObject>();
            if(eo == null)
            {
                Debug.LogWarning("The prefab at " + path + " doesn't have an EditorObject component. All objects that can be created in the editor should have one!");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error loading editor object " + path + "\n" + e.ToString());
        }
        return go;
    }
}
