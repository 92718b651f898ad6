/*
 * Static helpers that write a ulong or an array through any IBasicSerializer as a set of named
 * scalar entries, mirrored by DeserializerHelper on the reading side. A ulong is written as two
 * uint entries, name_high then name_low. An array is written as an int entry name.count, then one
 * entry per element named name[i], each sent to the serializer's overload for the element type. A
 * null array is written as count 0 with no elements, so it reads back as an empty array, not null.
 */
using UnityEngine;
public class SerializerHelper {
	//Manual 64 bit serialization
    public static void Serialize(IBasicSerializer serializer, string name, ulong val) {
        uint low = (uint)(val & uint.MaxValue);
        ulong newVal = val;
        newVal >>= 32;
        uint high = (uint)(newVal & uint.MaxValue);

        serializer.Serialize(name + "_high", high);
        serializer.Serialize(name + "_low", low);
    }

    /// <summary>
    /// For name "data" holding {7, 9} the entries are data.count = 2, data[0] = 7 and data[1] = 9;
    /// with BinarySerializer each entry becomes its own hashed record.
    /// </summary>
    public static void Serialize(IBasicSerializer serializer, string name, byte[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, bool[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, short[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, ushort[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, int[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, uint[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    /// <summary>
    /// Each element goes to the serializer's long overload; PlayerPrefsSerializer turns that into
    /// data[0]_low and data[0]_high style keys.
    /// </summary>
    public static void Serialize(IBasicSerializer serializer, string name, long[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, float[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, string[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    /// <summary>
    /// Each Color goes to the serializer's Color overload, which in PlayerPrefsSerializer writes
    /// name[i].r through name[i].a.
    /// </summary>
    public static void Serialize(IBasicSerializer serializer, string name, Color[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, Vector2[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, Vector3[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    public static void Serialize(IBasicSerializer serializer, string name, Vector4[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
    /// <summary>
    /// Each element is passed whole; the serializer's Quaternion overload splits it into x, y, z
    /// and w.
    /// </summary>
    public static void Serialize(IBasicSerializer serializer, string name, Quaternion[] array) {
        int size = 0;
        if (array != null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
    }
	
	/// <summary>
	/// Each element goes to the serializer's ISerializable overload, which calls that element's own
	/// Serialize under name[i].
	/// </summary>
	public static void Serialize<T>(IBasicSerializer serializer, string name, T[] array) where T : ISerializable, new() {
		int size = 0;
        if (array!=null) { size = array.Length; }

        serializer.Serialize(name + ".count", size);
        for (int i = 0; i < size; ++i) {
            string attribName = name + "[" + i + "]";
            serializer.Serialize(attribName, array[i]);
        }
	}
}
