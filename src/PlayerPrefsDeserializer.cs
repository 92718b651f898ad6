/*
 * Reads an object's fields back from the PlayerPrefs keys PlayerPrefsSerializer writes.
 * LoadFromDisk is the only way to get an instance: it passes a fresh deserializer to
 * obj.Deserialize. Nested objects push their name onto prefixes while they read, so a field's key
 * is the dot-joined path of enclosing names plus its own. Narrow integers and bool go through the
 * int reader, 64-bit values read a _low/_high pair, and vectors and colors read one float key per
 * component.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPrefsDeserializer : IBasicDeserializer {
    private List<string> prefixes = new List<string>();

    private PlayerPrefsDeserializer() { }
    public static bool LoadFromDisk(ISerializable obj) {
        DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
        if(obj == null) { return false; }

        PlayerPrefsDeserializer deserializer = new PlayerPrefsDeserializer();
        bool deserializeSuccess = obj.Deserialize(deserializer);

        return deserializeSuccess;
    }
	
	/// <summary>
	/// Non-empty prefixes are joined with dots before name; empty ones are skipped, so an empty
	/// root name adds no leading dot. Prefixes "" and "player" with name "hp" give player.hp.
	/// </summary>
	private string ComposeFullName(string name) {
        string fullName = string.Empty;
        for (int i = 0; i < prefixes.Count; ++i) {
            if (prefixes[i].Length > 0) {
                fullName += prefixes[i] + ".";
            }
        }
        fullName += name;
		
		return fullName;
    }

    /// <summary>
    /// The pop after obj.Deserialize keeps later sibling keys from picking up this object's name.
    /// </summary>
    public bool Deserialize(string attribName, ISerializable obj) {
        prefixes.Add(attribName);
        bool success = obj.Deserialize(this);
        prefixes.RemoveAt(prefixes.Count-1);

        return success;
    }

    public bool Deserialize(string attribName, ref bool val) {
		int ival = val ? 1 : 0;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = ival == 0 ? false : true; }
		return success;
	}
	public bool Deserialize(string attribName, ref short val) {
		int ival = val;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = (short)ival; }
		return success;
	}
	public bool Deserialize(string attribName, ref ushort val) {
		int ival = val;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = (ushort)ival; }
		return success;
	}
	/// <summary>
	/// Goes through int and back, keeping the 32-bit pattern in the default unchecked context: a
	/// stored -1 becomes 4294967295.
	/// </summary>
	public bool Deserialize(string attribName, ref uint val) {
		int ival = (int)val;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = (uint)ival; }
		return success;
	}
	public bool Deserialize(string attribName, ref char val) {
		int ival = val;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = (char)ival; }
		return success;
	}
	/// <summary>
	/// Narrowing casts have no range check, so in the default unchecked context a stored 300 reads
	/// back as byte 44.
	/// </summary>
	public bool Deserialize(string attribName, ref byte val) {
		int ival = val;
		bool success = Deserialize(attribName, ref ival);
		if(success) { val = (byte)ival; }
		return success;
	}
	
    /// <summary>
    /// HasKey is checked first so a missing key returns false and leaves val as it was; the
    /// narrow-type overloads rely on this.
    /// </summary>
    public bool Deserialize(string attribName, ref int val) {
        string fullName = ComposeFullName(attribName);
        if (PlayerPrefs.HasKey(fullName)) {
            val = PlayerPrefs.GetInt(fullName, val);
            return true;
        } else {
            return false;
        }
    }
	/// <summary>
	/// Reads the low and high 32 bits that PlayerPrefsSerializer writes. Only the "_low" key is
	/// checked for presence.
	/// </summary>
	public bool Deserialize(string attribName, ref long val) {
        string fullName = ComposeFullName(attribName);
        if (PlayerPrefs.HasKey(fullName + "_low")) {
            // The current halves become the GetInt defaults, so a missing _high key keeps the old
            // upper 32 bits. Low is cast to uint when joined, so a low of -1 adds 4294967295
            // instead of sign-extending into the high bits.
            int low = (int)val;
            int high = (int)(val >> 32);
			
            low = PlayerPrefs.GetInt(fullName + "_low", low);
            high = PlayerPrefs.GetInt(fullName + "_high", high);
            // For example, low 1 and high 1 give 1 + 2^32 = 4294967297.
            val = (uint)low | ((long)high << 32);
            return true;
        } else {
            return false;
        }
    }
    public bool Deserialize(string attribName, ref ulong val) {
        string fullName = ComposeFullName(attribName);
        if (PlayerPrefs.HasKey(fullName + "_low")) {
            // As with long, the old halves serve as defaults. The int-to-uint casts keep the bit
            // pattern, so a stored -1 half reads as 4294967295.
            uint low = (uint)val;
            uint high = (uint)(val >> 32);
			
            low = (uint)PlayerPrefs.GetInt(fullName + "_low", (int)low);
            high = (uint)PlayerPrefs.GetInt(fullName + "_high", (int)high);
            // Joins the serializer's 32-bit halves, so low 0 and high 1 give 4294967296.
            val = low | ((ulong)high << 32);
            return true;
        } else {
            return false;
        }
    }
	public bool Deserialize(string attribName, ref float val) {
        string fullName = ComposeFullName(attribName);
        if (PlayerPrefs.HasKey(fullName)) {
            val = PlayerPrefs.GetFloat(fullName, val);
            return true;
        } else {
            return false;
        }
    }
    public bool Deserialize(string attribName, ref string val) {
        string fullName = ComposeFullName(attribName);
        if (PlayerPrefs.HasKey(fullName)) {
            val = PlayerPrefs.GetString(fullName, val);
            return true;
        } else {
            return false;
        }
    }
	
	/// <summary>
	/// Every component read is attempted. Components that exist are applied even when others are
	/// missing, and the result is false if any was missing.
	/// </summary>
	public bool Deserialize(string attribName, ref Color val) {
		bool success = true;
		success = Deserialize(attribName + ".r", ref val.r) && success;
		success = Deserialize(attribName + ".g", ref val.g) && success;
		success = Deserialize(attribName + ".b", ref val.b) && success;
		success = Deserialize(attribName + ".a", ref val.a) && success;
		return success;
	}
	public bool Deserialize(string attribName, ref Vector2 val) {
		bool success = true;
		success = Deserialize(attribName + ".x", ref val.x) && success;
		success = Deserialize(attribName + ".y", ref val.y) && success;
		return success;
	}
	public bool Deserialize(string attribName, ref Vector3 val) {
		bool success = true;
		success = Deserialize(attribName + ".x", ref val.x) && success;
		success = Deserialize(attribName + ".y", ref val.y) && success;
		success = Deserialize(attribName + ".z", ref val.z) && success;
		return success;
	}
	public bool Deserialize(string attribName, ref Vector4 val) {
		bool success = true;
		success = Deserialize(attribName + ".x", ref val.x) && success;
		success = Deserialize(attribName + ".y", ref val.y) && success;
		success = Deserialize(attribName + ".z", ref val.z) && success;
		success = Deserialize(attribName + ".w", ref val.w) && success;
		return success;
	}
	public bool Deserialize(string attribName, ref Quaternion val) {
		bool success = true;
		success = Deserialize(attribName + ".x", ref val.x) && success;
		success = Deserialize(attribName + ".y", ref val.y) && success;
		success = Deserialize(attribName + ".z", ref val.z) && success;
		success = Deserialize(attribName + ".w", ref val.w) && success;
		return success;
	}
}
