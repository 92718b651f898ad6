/*
 * Holds per-object editor settings: a category, a path, flags for which edits are allowed, and one
 * float scale. GetScale and SetScale map that float onto a different property for each category.
 * The Scale property gives callers one value to edit whatever the object is.
 */
using UnityEngine;

public class EditorObject : MonoBehaviour {

    public EditorObjectType type;
    private string path;
    public bool canMove = true;
    public bool canRotateY = true;
    public bool canScale = true;

    public string Path
    {
        get { return path; }
        // The setter is internal, so only code in the same assembly can assign the path.
        internal set { path = value; }
    }

    public float Scale
    {
        get { return GetScale(); }
        set { SetScale(value); }
    }
	// Use this for initialization
	void Start () {
	
	}

    /// <summary>
    /// Track nodes report their TrackNode width, or 1 if the component is missing. Pick-ups always
    /// report 1. Checkpoints and every other type report localScale.x.
    /// </summary>
    public float GetScale()
    {
        float scaleTmp = 1.0f;
        switch (type)
        {
            case EditorObjectType.TrackNode:
                TrackNode node = GetComponent<TrackNode>();
                if (node != null)
                {
                    scaleTmp = node.width;
                }
                break;
            case EditorObjectType.PickUp:
                scaleTmp = 1.0f;
                break;
                case EditorObjectType.Checkpoint:
                    scaleTmp = gameObject.transform.localScale.x;
                    break;
            default:
                    scaleTmp = gameObject.transform.localScale.x;
                break;
        }

        return scaleTmp;
    }

    /// <summary>
    /// Mirrors GetScale. Track nodes get a new width, pick-ups ignore the value, and checkpoints
    /// stretch only along X. Every other type scales uniformly. For example, SetScale(2) turns a
    /// checkpoint scale of (1,3,1) into (2,3,1), but sets any other type to (2,2,2).
    /// </summary>
    public void SetScale(float scale)
    {
        switch (type)
        {
            case EditorObjectType.TrackNode:
                TrackNode node = GetComponent<TrackNode>();
                if (node != null)
                {
                    node.width = scale;
                }
                break;
            case EditorObjectType.PickUp:
                break;
            case EditorObjectType.Checkpoint:
                gameObject.transform.localScale = new Vector3(scale, gameObject.transform.localScale.y, gameObject.transform.localScale.z);
                break;
            default:
                    gameObject.transform.localScale = new Vector3(scale, scale, scale);
                break;
        }
    }
}
