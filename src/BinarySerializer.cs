/*
 * Writes an object tree into a fixed-size byte buffer as a flat run of records, then hands the
 * used bytes to a file or a new array. A value record is the uint hash of its name, a 4-byte int
 * size and the payload. An object record is a name hash plus a size covering every byte written
 * between StartObject and the matching EndObject. A Save call resets buffer and index and calls
 * the object's Serialize with this serializer, so any StartObject, EndObject and Serialize calls
 * made meanwhile append at the shared index. Sizes start as a zero placeholder and are patched
 * through WriteToIndex once the payload length is known.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class BinarySerializer : IBasicSerializer {
    /// <summary>
    /// Length of the buffer each Save call allocates when no size is given. The buffer never grows,
    /// so output past this length makes an array write throw, which the Save methods catch and
    /// report as false.
    /// </summary>
    internal const int DefaultBufferSize = 102400;

    private int bufferSize;
    private byte[] buffer;
    /// <summary>
    /// Next byte to write. After a successful save it equals the number of bytes produced; after a
    /// failed one it is set to -1.
    /// </summary>
    private int index;
    
    public BinarySerializer() : this(DefaultBufferSize) { }
    public BinarySerializer(int bufferSize) {
        this.bufferSize = bufferSize;
    }

    /// <summary>
    /// Bookkeeping for one open object: sizeIndex is where its 4-byte size placeholder sits, and
    /// startIndex is the first byte after it, from which EndObject measures the body.
    /// </summary>
    public struct ObjInfo {
        public int sizeIndex;
        public int startIndex;
        public string name;
    }
    /// <summary>
    /// Stack of open objects: StartObject pushes and EndObject pops the last entry, so objects must
    /// be closed in reverse order of opening, with matching names.
    /// </summary>
    private List<ObjInfo> objHierarchy = new List<ObjInfo>();

    /// <summary>
    /// Creates or truncates the file, serializes obj under its runtime type name into a new buffer,
    /// and writes only the first index bytes. Any exception, including running past the buffer, is
    /// logged and returns false; finally closes the file either way.
    /// </summary>
    public bool SaveToFile(ISerializable obj, string path) {
        DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
        if(obj == null) { return false; }
        
        FileStream f = null;
        try {
            f = new FileStream(path, FileMode.Create, FileAccess.Write);

            buffer = new byte[bufferSize];
            index = 0;
            
            string name = obj.GetType().ToString();
            obj.Serialize(this, name);

            f.Write(buffer, 0, index);
        } catch (Exception e) {
            Debug.LogWarning("Error saving object " + obj.ToString() + " to file " + path + ":" + e.ToString());
            buffer = null;
            index = -1;
            return false;
        } finally {
            if (f != null) { f.Close(); }
        }

        return true;
    }
    /// <summary>
    /// Same encoding as SaveToFile, but the result is copied into an array of exactly index bytes,
    /// so a 12-byte output gives a 12-byte memBuffer; memBuffer is null whenever false is returned.
    /// </summary>
    public bool SaveToMemory(ISerializable obj, out byte[] memBuffer) {
        DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
        if (obj == null) {
            memBuffer = null;
            return false;
        }

        try {
            buffer = new byte[bufferSize];
            index = 0;

            string name = obj.GetType().ToString();
            obj.Serialize(this, name);

            memBuffer = new byte[index];
            Array.Copy(buffer, memBuffer, index);
        } catch (Exception e) {
            Debug.LogWarning("Error saving object " + obj.ToString() + " to memory:" + e.ToString());
            buffer = null;
            index = -1;
            memBuffer = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starting at index 0, the hash takes bytes 0-3, the placeholder gets sizeIndex 4 and the body
    /// starts at startIndex 8.
    /// </summary>
    public void StartObject(string name) {
        ObjInfo info;
        info.name = name;
		
		SerializeName(name);
        info.sizeIndex = index;
        int val = 0;
		Write(val); //It should never be 0 this is just useful during debug or in case something goes wrong

        info.startIndex = index; //We save the index right away here because the child object shouldn't be storing the size
		
        this.objHierarchy.Add(info);
    }
    /// <summary>
    /// Continuing the StartObject example: one int field inside (hash, size, value) ends at index
    /// 20, so size is 20 - 8 = 12 and lands at byte 4. The name is only asserted; the pop happens
    /// regardless.
    /// </summary>
    public void EndObject(string name) {
        DebugUtils.Assert(objHierarchy.Count > 0, "Error! No object has been started!");
        ObjInfo info = objHierarchy[objHierarchy.Count-1];
        objHierarchy.RemoveAt(objHierarchy.Count-1);
        DebugUtils.Assert(info.name == name, "Error the names don't match!");
		
        int startIndex = index;
		int size = startIndex - info.startIndex;
		WriteToIndex(info.sizeIndex, size);
    }
    /// <summary>
    /// Writes nothing itself; the bytes come from whatever obj.Serialize writes back through this
    /// serializer under the given name.
    /// </summary>
    public void Serialize(string name, ISerializable obj) {
        obj.Serialize(this, name);
    }
	
	/// <summary>
	/// Every primitive overload has the same shape: name hash, zero placeholder at startIndex,
	/// payload, then the payload length patched over the placeholder. A byte record is 4 + 4 + 1 =
	/// 9 bytes.
	/// </summary>
	public void Serialize(string name, byte val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
    public void Serialize(string name, bool val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, short val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, ushort val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, int val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, uint val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, long val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, ulong val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, float val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	/// <summary>
	/// Each char is written as two UTF-16 bytes, with no length prefix or terminator, so the size
	/// field is the only record of the length: "abc" stores size 6.
	/// </summary>
	public void Serialize(string name, string val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val);
		WriteToIndex(startIndex, sizeWritten);
	}
	/// <summary>
	/// Four floats in r, g, b, a order give a 16-byte payload.
	/// </summary>
	public void Serialize(string name, Color val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten = Write(val.r);
		sizeWritten += Write(val.g);
		sizeWritten += Write(val.b);
		sizeWritten += Write(val.a);
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, Vector2 val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val.x);
		sizeWritten += Write(val.y);
		
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, Vector3 val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val.x);
		sizeWritten += Write(val.y);
		sizeWritten += Write(val.z);
		
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, Vector4 val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val.x);
		sizeWritten += Write(val.y);
		sizeWritten += Write(val.z);
		sizeWritten += Write(val.w);
		
		WriteToIndex(startIndex, sizeWritten);
	}
	public void Serialize(string name, Quaternion val) {
        SerializeName(name);
        int startIndex = index;
		int sizeWritten = 0;
		Write(sizeWritten);
		
		sizeWritten  = Write(val.x);
		sizeWritten += Write(val.y);
		sizeWritten += Write(val.z);
		sizeWritten += Write(val.w);
		
		WriteToIndex(startIndex, sizeWritten);
	}


    //Internal helper functions
    private void SerializeName(string name) {
        // Only the uint returned by Utils.Hash is stored, never the name text, so the binary
        // output carries no names.
        uint hash = Utils.Hash(name);
        Write(hash);
    }
	
	/// <summary>
	/// Write always advances index, so this saves index, jumps to targetIndex to overwrite the
	/// 4-byte placeholder and then restores it. Without the restore, later records would overwrite
	/// the bytes after the placeholder.
	/// </summary>
	private void WriteToIndex(int targetIndex, int val) {
        int prevIndex = index;
        index = targetIndex;
        Write(val);
        index = prevIndex;
    }
	//For the write functions we return the size written
	private int Write(byte val) {
		buffer[index] = val;
        index += 1;
		return 1;
	}
    private int Write(short val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(ushort val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(int val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(uint val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(long val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(ulong val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(float val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(bool val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(char val) {
        byte[] b = System.BitConverter.GetBytes(val);
        for (int i = 0; i < b.Length; ++i) {
            buffer[index] = b[i];
            index += 1;
        }
		return b.Length;
    }
    private int Write(string val) {
		int sizeWritten = 0;
		char[] chars = val.ToCharArray();
        for (int i = 0; i < chars.Length; ++i) {
            sizeWritten += Write(chars[i]);
        }
		return sizeWritten;
    }
}
