/*
 * Static helpers that rebuild ulong values and arrays from any IBasicDeserializer, reading the key
 * names SerializerHelper writes. A ulong comes back from two uint entries, name_high and name_low.
 * An array comes from an int entry name.count followed by one entry per element, named name[0],
 * name[1] and so on. Each helper attempts every read even after a failure and returns true only if
 * all of them succeeded, so callers get whatever was found plus a flag.
 */
using UnityEngine;

public class DeserializerHelper : MonoBehaviour {
	//Deserializing 64 bit integrals manually
    public static bool Deserialize(IBasicDeserializer deserializer, string name, ref ulong val) {
        uint low = (uint)(val & uint.MaxValue);
        ulong newVal = val;
        newVal >>= 32;
        uint high = (uint)(newVal & uint.MaxValue);

        bool success = deserializer.Deserialize(name + "_high", ref high);
        // The read sits left of && so it still runs when the high read already failed.
        success = deserializer.Deserialize(name + "_low", ref low) && success;
        newVal = high;
        newVal <<= 32;
        val = newVal + low;

		return success;
    }

    /// <summary>
    /// The count read sets the array length and overwrites success; if it fails and leaves size at
    /// 0, the result is an empty array. For name "ids" with count 3 the element keys are ids[0],
    /// ids[1] and ids[2].
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out byte[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new byte[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Same pattern as the byte version; each element stays false, the default of a new bool array,
    /// until read.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out bool[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new bool[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out short[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new short[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out ushort[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new ushort[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Elements of a new numeric array start at zero, which is what a missing element reads as when
    /// the deserializer leaves the ref untouched.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out int[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new int[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out uint[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new uint[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Each element goes to the deserializer's long overload, which in PlayerPrefsDeserializer
    /// reads the _low and _high keys of that element's name.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out long[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new long[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out float[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new float[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Elements start as string.Empty rather than the array's null, so a missing element comes back
    /// empty when the deserializer leaves the ref untouched.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out string[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new string[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = string.Empty;
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Each Color is zeroed before its read; with PlayerPrefsDeserializer that read covers sub-keys
    /// such as cols[0].r through cols[0].a.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out Color[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new Color[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = new Color(0, 0, 0, 0);
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out Vector2[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new Vector2[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = new Vector2(0, 0);
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out Vector3[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new Vector3[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = new Vector3(0, 0, 0);
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out Vector4[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new Vector4[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = new Vector4(0, 0, 0, 0);
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
    /// <summary>
    /// Elements start at Quaternion.identity, not the all-zero default of a new Quaternion array,
    /// so an element the deserializer leaves untouched is the identity rotation.
    /// </summary>
    public static bool Deserialize(IBasicDeserializer deserializer, string name, out Quaternion[] array) {
        bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new Quaternion[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = Quaternion.identity;
            success = deserializer.Deserialize(attribName, ref array[i]) && success;
        }
        return success;
    }
	
	/// <summary>
	/// Each element is created with new T() and then filled through the deserializer's
	/// ISerializable overload under name[i]; the new() constraint is what allows that construction.
	/// </summary>
	public static bool Deserialize<T>(IBasicDeserializer deserializer, string name, out T[] array) where T : ISerializable, new() {
		bool success = true;
        int size = 0;

        success = deserializer.Deserialize(name + ".count", ref size);
        array = new T[size];
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            array[i] = new T();//Unity can't instantiate using new() if it's a MonoBehaviour(in which case we can't use this helper function as we can't instantiate objects, but the object could still be null for other reasons...)
			success = deserializer.Deserialize(attribName, array[i]) && success;
		}
		return success;
	}
}
