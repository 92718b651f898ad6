/*
 * Writes an object's fields into PlayerPrefs as flat keys that PlayerPrefsDeserializer reads back.
 * SaveToDisk passes an empty name to obj.Serialize. StartObject and EndObject push and pop names
 * on prefixes, and each key is the dot-joined non-empty prefixes plus the field name. Narrow
 * integers and bool become int entries, 64-bit values become a _low/_high int pair, and vectors
 * and colors become one float key per component.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPrefsSerializer : IBasicSerializer {
    private List<string> prefixes = new List<string>();

    public PlayerPrefsSerializer() { }
    /// <summary>
    /// Returns false only for a null obj; otherwise the keys are set during obj.Serialize and true
    /// is returned.
    /// </summary>
    public bool SaveToDisk(ISerializable obj) {
        DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
        if(obj == null) { return false; }

        obj.Serialize(this, string.Empty);
        return true;
    }
	
	//Internal functions
	private string ComposeFullName(string name) {
        // Same composition as the deserializer's: prefixes "" and "player" with name "hp" give
        // player.hp, so both sides must nest objects identically.
        string fullName = string.Empty;
        for (int i = 0; i < prefixes.Count; ++i) {
            if (prefixes[i].Length > 0) {
                fullName += prefixes[i] + ".";
            }
        }
        fullName += name;
		
		return fullName;
    }
	
	//IBasicSerializer functions
    public void StartObject(string name) {
        prefixes.Add(name);
    }
    /// <summary>
    /// The name is only checked by assertions; the last prefix is removed regardless.
    /// </summary>
    public void EndObject(string name) {
        DebugUtils.Assert(prefixes.Count > 0, "Error! No object has been started!");
        DebugUtils.Assert(prefixes[prefixes.Count-1] == name, "Error! the ending object doesn't match the name passed");
        prefixes.RemoveAt(prefixes.Count-1);
    }
    public void Serialize(string name, ISerializable obj) {
        obj.Serialize(this, name);
    }
	
	public void Serialize(string name, byte val) {
		int ival = val;
		Serialize(name, ival);
	}
	public void Serialize(string name, bool val) {
		// Stored as 1 or 0; the deserializer reads any non-zero int as true.
		int ival = val ? 1 : 0;
		Serialize(name, ival);
	}
	public void Serialize(string name, short val) {
		int ival = val;
		Serialize(name, ival);
	}
	public void Serialize(string name, ushort val) {
		int ival = val;
		Serialize(name, ival);
	}
	public void Serialize(string name, uint val) {
		// The cast keeps the bit pattern, so 4294967295 is stored as -1 and the deserializer's
		// cast back restores it.
		int ival = (int)val;
		Serialize(name, ival);
	}
	
    public void Serialize(string name, int val) {		
        string fullName = ComposeFullName(name);
        PlayerPrefs.SetInt(fullName, val);
    }
	public void Serialize(string name, long val) {
        string fullName = ComposeFullName(name);
        // Splits into the low and high 32 bits; for example, 4294967297 gives low 1 and high 1.
        int low = (int)val;
        int high = (int)(val >> 32);
        PlayerPrefs.SetInt(fullName + "_low", low);
        PlayerPrefs.SetInt(fullName + "_high", high);
    }
    public void Serialize(string name, ulong val) {
        string fullName = ComposeFullName(name);
        // Splits into the low and high 32 bits, so ulong.MaxValue gives low and high 4294967295.
        uint low = (uint)val;
        uint high = (uint)(val >> 32);
        PlayerPrefs.SetInt(fullName + "_low", (int)low);
        PlayerPrefs.SetInt(fullName + "_high", (int)high);
    }
	public void Serialize(string name, float val) {
        string fullName = ComposeFullName(name);
        PlayerPrefs.SetFloat(fullName, val);
    }
    public void Serialize(string name, string val) {
        string fullName = ComposeFullName(name);
        PlayerPrefs.SetString(fullName, val);
    }
	
	/// <summary>
	/// Keys are name.r through name.a, each set through the float overload, which adds the
	/// prefixes.
	/// </summary>
	public void Serialize(string name, Color val) {
		Serialize(name + ".r", val.r);
		Serialize(name + ".g", val.g);
		Serialize(name + ".b", val.b);
		Serialize(name + ".a", val.a);
	}
	public void Serialize(string name, Vector2 val) {
		Serialize(name + ".x", val.x);
		Serialize(name + ".y", val.y);        
	}
	public void Serialize(string name, Vector3 val) {
		Serialize(name + ".x", val.x);
		Serialize(name + ".y", val.y);
		Serialize(name + ".z", val.z);        
	}
	public void Serialize(string name, Vector4 val) {
		Serialize(name + ".x", val.x);
		Serialize(name + ".y", val.y);
		Serialize(name + ".z", val.z);
		Serialize(name + ".w", val.w);   
	}
	public void Serialize(string name, Quaternion val) {
		Serialize(name + ".x", val.x);
		Serialize(name + ".y", val.y);
		Serialize(name + ".z", val.z);
		Serialize(name + ".w", val.w);        
	}
}
