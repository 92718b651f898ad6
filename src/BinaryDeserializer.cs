/*
 * Rebuilds ISerializable objects from a binary buffer made of records, each holding a 4-byte name
 * hash, a 4-byte value length and then that many value bytes. The constructor indexes every record
 * in its region by hash. The static loaders get the bytes from a file, stream or array and index
 * the whole buffer. They then let the object read itself from the record keyed by its runtime type
 * name. That object calls the typed Deserialize overloads by attribute name, and a nested object
 * gets a child deserializer over its record's value bytes, so nesting recurses on the same array.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class BinaryDeserializer : IBasicDeserializer
{
	/// <summary>
	/// Shared by a deserializer and every child it creates (see the constructor call in Deserialize
	/// for objects); each instance only reads within its own region of it.
	/// </summary>
	private byte[] buffer;
	/// <summary>
	/// offset and size bound this instance's region, and EndIndex is its exclusive end; for
	/// example, offset 8 and size 12 cover bytes 8 to 19, with EndIndex 20.
	/// </summary>
	private int offset;
	private int size;
	private int EndIndex { get { return offset + size; } }

	/// <summary>
	/// Maps a name hash to where that record's value lies; filled once by AnalyzeBuffer and only
	/// read afterwards.
	/// </summary>
	private Dictionary<uint, AttribInfo> attributes = new Dictionary<uint, AttribInfo>();

	//no empty ctor, you need to pass an array of raw bytes
	private BinaryDeserializer(byte[] buffer, int offset, int size)
	{
		this.buffer = buffer;
		this.offset = offset;
		this.size = size;
		// Must run after the fields are set, because it reads buffer, offset and size; indexing up
		// front turns every later lookup into a dictionary hit.
		AnalyzeBuffer();
	}

	public static bool LoadFromFile(ISerializable obj, string path)
	{
		// Logged before the null check, so a null object appears as "null" instead of throwing
		// here.
		Logger.Log("Deserializing from file " + path + " an object of type " + (obj != null ? obj.GetType().ToString() : "null"));
		DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
		if (obj == null)
		{
			return false;
		}

		bool ret = true;
		try
		{
			// A missing file is only logged; ReadAllBytes then throws, the catch below logs it and
			// the method returns false.
			if (!File.Exists(path))
			{
				Logger.Log("The file " + path + " doesn't exist!!!");
			}
			byte[] buffer = File.ReadAllBytes(path);
			int length = buffer.Length;
			Logger.Log(LogChannels.GameLogic, "file open succcessfully. Length = " + length);
            
			// The whole file is one region starting at 0.
			BinaryDeserializer deserializer = new BinaryDeserializer(buffer, 0, length);

			//Deserialize the first attribute (it gets recursively called on the child objects)
			if (deserializer.attributes.Keys.Count > 0)
			{
				// Deserialize hashes this full type name to find the root record, so the root must
				// have been stored under the same string.
				string typeString = (obj.GetType()).ToString();
				uint typeHash = Utils.Hash(typeString);
				//get first hash
				foreach (uint hash in deserializer.attributes.Keys)
				{
					// Only the first key the dictionary enumerates is compared, and a mismatch
					// just warns; the lookup at Deserialize decides success.
					if (typeHash != hash)
					{
						Debug.LogWarning("The type is not the same?: " + typeHash + " != " + hash);
					}
					typeHash = hash;
					break;
				}
				// False if no record has the type name's hash, or if the object's own Deserialize
				// reports failure.
				ret = deserializer.Deserialize(typeString, obj);
				if (!ret)
				{
					Debug.LogWarning("Error deserializing the object. The file contents were loaded though");
				}
			}
			else
			{
				// No records means the buffer was empty or its first header was bad; throwing
				// routes this through the shared catch, which logs and returns false.
				throw new Exception("Error analyzing the serialized contents!");
			}
		}
		catch (Exception e)
		{
			Logger.LogWarning("Error loading object " + obj.ToString() + " to file " + path + ":" + e.ToString() + "\n");
			return false;
		}
		return ret;
	}
	public static bool LoadFromStream(ISerializable obj, Stream stream)
	{
		DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
		if (obj == null)
		{
			return false;
		}

		bool ret = true;
		try
		{
			// The stream is read to its end in chunks of at most 100 KB.
			byte[] chunk = new byte[1024 * 100];
			// Grows as needed, so streams longer than one chunk are joined in order.
			MemoryStream memory = new MemoryStream();
			int read;
			// Loops until Read returns 0 at end of stream; the stream is not closed here, so the
			// caller keeps ownership.
			while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
			{
				memory.Write(chunk, 0, read);
			}
			// Copies out exactly the bytes written, sized to the stream's content.
			byte[] buffer = memory.ToArray();
			int size = buffer.Length;
			//create deserializer
			BinaryDeserializer deserializer = new BinaryDeserializer(buffer, 0, size);

			//Deserialize the first attribute (it gets recursively called on the child objects)
			if (deserializer.attributes.Keys.Count > 0)
			{
				string typeString = (obj.GetType()).ToString();
				uint typeHash = Utils.Hash(typeString);
				//get first hash
				foreach (uint hash in deserializer.attributes.Keys)
				{
					if (typeHash != hash)
					{
						Debug.LogWarning("The type is not the same?: " + typeHash + " != " + hash);
					}
					typeHash = hash;
					break;
				}
				ret = deserializer.Deserialize(typeString, obj);
				if (!ret)
				{
					Debug.LogWarning("Error deserializing the object");
				}
			}
			else
			{
				throw new Exception("Error analyzing the serialized contents!");
			}

		}
		catch (Exception e)
		{
			Debug.LogWarning("Error loading object " + obj.ToString() + " from stream:" + e.ToString());
			return false;
		}
		return ret;
	}

	public static bool LoadFromMemory(ISerializable obj, byte[] buffer)
	{
		// buffer.Length is read before any try block, so a null buffer throws here instead of
		// returning false.
		return LoadFromMemory(obj, buffer, 0, buffer.Length);
	}

	/// <summary>
	/// Treats bytes offset to offset+size as the data; record positions stay absolute indices into
	/// buffer, so no copy is made.
	/// </summary>
	public static bool LoadFromMemory(ISerializable obj, byte[] buffer, int offset, int size)
	{
		DebugUtils.Assert(obj != null, "The object to serialize can't be null!");
		if (obj == null)
		{
			return false;
		}
		bool ret = true;
		try
		{
			//create deserializer
			BinaryDeserializer deserializer = new BinaryDeserializer(buffer, offset, size);

			//Deserialize the first attribute (it gets recursively called on the child objects)
			if (deserializer.attributes.Keys.Count > 0)
			{
				string typeString = (obj.GetType()).ToString();
				uint typeHash = Utils.Hash(typeString);
				//get first hash
				foreach (uint hash in deserializer.attributes.Keys)
				{
					if (typeHash != hash)
					{
						Debug.LogWarning("The type is not the same?: " + typeHash + " != " + hash);
					}
					typeHash = hash;
					break;
				}
				ret = deserializer.Deserialize(typeString, obj);
				if (!ret)
				{
					Debug.LogWarning("Error deserializing the object");
				}
			}
			else
			{
				throw new Exception("Error analyzing the serialized contents!");
			}

		}
		catch (Exception e)
		{
			Debug.LogWarning("Error loading object " + obj.ToString() + " from memory:" + e.ToString());
			return false;
		}
		return ret;
	}
	private void AnalyzeBuffer()
	{
		// Absolute index into buffer, advanced over one record per pass.
		int index = offset;
		while (index < (offset + size))
		{
			AttribInfo attrib;
			// Each header is 8 bytes. A record at 0 with size 6 has its hash in bytes 0-3, its
			// size in 4-7 and its value in 8-13, and the next record starts at 14.
			attrib.nameHash = ReadAttribNameHash(ref index);
			attrib.valueSize = ReadSize(ref index);
			attrib.valueIndex = index;
			//check size
			if (attrib.valueSize < 0 || ((attrib.valueIndex + attrib.valueSize) > (offset + size)))
			{
				Debug.LogError("Error deserializing! An attribute has negative size or too big a size!");
				return;
			}
			// Add throws on a repeated hash; inside a loader's try that becomes a false result.
			attributes.Add(attrib.nameHash, attrib);
			index = index + attrib.valueSize;
		}
	}
	private uint ReadAttribNameHash(ref int index)
	{
		//point to actual object (lock in hash...)
		uint hash = ReadHash(ref index);
		return hash;
	}
	private int ReadSize(ref int index)
	{
		// BitConverter uses the platform's byte order, so data must be read on a machine with the
		// same endianness it was written with.
		int size = BitConverter.ToInt32(buffer, index);
		index += 4;
		DebugUtils.Assert((size >= 0), "Error! A size should always be positive!");

		// A negative length is forced to 0, e.g. -5 becomes a zero-length value.
		return Math.Max(size, 0);
	}
	private uint ReadHash(ref int index)
	{
		uint hash = BitConverter.ToUInt32(buffer, index);
		index += 4;
		return hash;
	}

	//read byte val (taking into account the maxSize)
	private bool ReadByte(int index, int maxSize, ref byte val)
	{
		// maxSize is the attribute's byte count, and only a lower bound is checked; a larger
		// attribute is read from its first byte.
		if ((maxSize) < 1)
		{
			return false;
		}
		val = buffer[index];
		return true;
	}
	private bool ReadBool(int index, int maxSize, ref bool val)
	{
		if ((maxSize) < 1)
		{
			return false;
		}
		// Any nonzero byte reads as true.
		val = BitConverter.ToBoolean(buffer, index);
		return true;
	}

	private bool ReadShort(int index, int maxSize, ref short val)
	{
		if ((maxSize) < 2)
		{
			return false;
		}
		val = BitConverter.ToInt16(buffer, index);
		return true;
	}
	private bool ReadUShort(int index, int maxSize, ref ushort val)
	{
		if ((maxSize) < 2)
		{
			return false;
		}
		val = BitConverter.ToUInt16(buffer, index);
		return true;
	}

	private bool ReadInt(int index, int maxSize, ref int val)
	{
		if ((maxSize) < 4)
		{
			return false;
		}
		val = BitConverter.ToInt32(buffer, index);
		return true;
	}
	private bool ReadUInt(int index, int maxSize, ref uint val)
	{
		if ((maxSize) < 4)
		{
			return false;
		}
		val = BitConverter.ToUInt32(buffer, index);
		return true;
	}
	private bool ReadLong(int index, int maxSize, ref long val)
	{
		if ((maxSize) < 8)
		{
			return false;
		}
		val = BitConverter.ToInt64(buffer, index);
		return true;
	}
	private bool ReadULong(int index, int maxSize, ref ulong val)
	{
		if ((maxSize) < 8)
		{
			return false;
		}
		val = BitConverter.ToUInt64(buffer, index);
		return true;
	}
	private bool ReadFloat(int index, int maxSize, ref float val)
	{
		if ((maxSize) < 4)
		{
			return false;
		}
		val = BitConverter.ToSingle(buffer, index);
		return true;
	}
	private bool ReadChar(int index, int maxSize, ref char val)
	{
		//take this as the char defined value, so it matches the width in memory
		char temp = 'A';
		// Measures the byte width of a char (2 in .NET), so the size check matches what ToChar
		// consumes.
		byte[] bytes = BitConverter.GetBytes(temp);
		int bytesSize = bytes.Length;
		if ((maxSize) < bytesSize)
		{
			return false;
		}
		val = BitConverter.ToChar(buffer, index);
		return true;
	}
	private string ReadString(int size, ref int index)
	{
		char temp = 'A';
		byte[] bytes = BitConverter.GetBytes(temp);
		int bytesSize = bytes.Length;

		// size counts bytes, not characters; for example, 6 bytes starting at index 20 give
		// maxIndex 26 and three chars.
		int maxIndex = index + size;
		DebugUtils.Assert(maxIndex <= EndIndex, "The string is too long!");
		if (maxIndex > EndIndex)
		{
			// Clamped to this deserializer's end; records already pass this bound in
			// AnalyzeBuffer.
			maxIndex = EndIndex; //make sure we don't overflow
		}
		string ret = String.Empty;

		while (index < maxIndex)
		{
			// Each char takes bytesSize bytes and is appended in order; index is passed by ref, so
			// the caller sees where reading stopped.
			temp = BitConverter.ToChar(buffer, index);
			ret += temp;
			index = index + bytesSize;
		}
		return ret;
	}
	private bool GetAttribFromName(string attribName, out AttribInfo attrib)
	{
		// Records are found by hash alone, so two names that hash alike cannot be told apart.
		uint hash = Utils.Hash(attribName);
		if (!attributes.ContainsKey(hash))
		{
			// A default struct is assigned only because out parameters must be set on every path.
			attrib = new AttribInfo();
			return false;
		}
		attrib = attributes[hash];
		return true;
	}

	//If the attribute is not present, this will return false
	//also no deserialization function should call Deserialize multiple times on the
	//same object, because Deserialize contains the attribute name within the serialization
	//(so the next call gets a brand new attribute name hash -> returns false; but the data would 
	//probably be garbled anyway)
	public bool Deserialize(string attribName, ISerializable obj)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		// The child covers only this record's value bytes and re-indexes them as its own records,
		// so a nested object's attribute names are scoped to it.
		BinaryDeserializer attribDeserializer = new BinaryDeserializer(buffer, attrib.valueIndex, attrib.valueSize);
		return obj.Deserialize(attribDeserializer);
	}


	//If the attribute is not present the output value is left unchanged
	//Just test for the bool result
    public bool Deserialize(string attribName, ref bool val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		// False when the attribute exists but is shorter than the type's width; val is then left
		// unchanged too.
		return ReadBool(attrib.valueIndex, attrib.valueSize, ref val);
	}

	public bool Deserialize(string attribName, ref short val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadShort(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref ushort val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadUShort(attrib.valueIndex, attrib.valueSize, ref val);
	}

	public bool Deserialize(string attribName, ref int val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadInt(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref uint val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadUInt(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref long val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadLong(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref ulong val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadULong(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref float val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadFloat(attrib.valueIndex, attrib.valueSize, ref val);
	}
	public bool Deserialize(string attribName, ref char val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadChar(attrib.valueIndex, attrib.valueSize, ref val);
	}

	public bool Deserialize(string attribName, ref byte val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		return ReadByte(attrib.valueIndex, attrib.valueSize, ref val);
	}

	//Deserialize a string, this is not strictly conformant to the others:
	//Provide a helper attribute name (since it would be reduntant always passing the same value twice)
	public bool Deserialize(string attribName, ref string val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		int index = attrib.valueIndex;
		
		val = ReadString(attrib.valueSize, ref index);
		// Returns true once the attribute exists, even at zero length, which yields an empty
		// string.
		return true;
	}

	public bool Deserialize(string attribName, ref Color val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		bool ret = true;
		// ReadFloat comes before && ret, so every component is still tried after a failure. A
		// Color attribute of 12 bytes sets r, g and b, leaves a unchanged (12-12 = 0 < 4) and
		// returns false.
		ret = ReadFloat(attrib.valueIndex, attrib.valueSize, ref val.r) && ret;
		ret = ReadFloat(attrib.valueIndex + 4, attrib.valueSize - 4, ref val.g) && ret;
		ret = ReadFloat(attrib.valueIndex + 8, attrib.valueSize - 8, ref val.b) && ret;
		ret = ReadFloat(attrib.valueIndex + 12, attrib.valueSize - 12, ref val.a) && ret;
		return ret;
	}
	public bool Deserialize(string attribName, ref Vector2 val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		bool ret = true;
		// Same pattern as Color; with a 4-byte attribute x is read, y stays unchanged and the
		// result is false.
		ret = ReadFloat(attrib.valueIndex, attrib.valueSize, ref val.x) && ret;
		ret = ReadFloat(attrib.valueIndex + 4, attrib.valueSize - 4, ref val.y) && ret;
		return ret;
	}
	public bool Deserialize(string attribName, ref Vector3 val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}

		bool ret = true;
		// A 12-byte attribute fills x, y and z; a shorter one sets only the leading components
		// that fit.
		ret = ReadFloat(attrib.valueIndex, attrib.valueSize, ref val.x) && ret;
		ret = ReadFloat(attrib.valueIndex + 4, attrib.valueSize - 4, ref val.y) && ret;
		ret = ReadFloat(attrib.valueIndex + 8, attrib.valueSize - 8, ref val.z) && ret;
		return ret;
	}
	public bool Deserialize(string attribName, ref Vector4 val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		bool ret = true;
		// Needs 16 bytes: components sit at +0, +4, +8 and +12, each checked against the bytes
		// left after its position.
		ret = ReadFloat(attrib.valueIndex, attrib.valueSize, ref val.x) && ret;
		ret = ReadFloat(attrib.valueIndex + 4, attrib.valueSize - 4, ref val.y) && ret;
		ret = ReadFloat(attrib.valueIndex + 8, attrib.valueSize - 8, ref val.z) && ret;
		ret = ReadFloat(attrib.valueIndex + 12, attrib.valueSize - 12, ref val.w) && ret;
		return ret;
	}
	public bool Deserialize(string attribName, ref Quaternion val)
	{
		AttribInfo attrib;
		if (!GetAttribFromName(attribName, out attrib))
		{
			return false;
		}
		bool ret = true;
		// Same layout as Vector4: x, y, z and w in that order.
		ret = ReadFloat(attrib.valueIndex, attrib.valueSize, ref val.x) && ret;
		ret = ReadFloat(attrib.valueIndex + 4, attrib.valueSize - 4, ref val.y) && ret;
		ret = ReadFloat(attrib.valueIndex + 8, attrib.valueSize - 8, ref val.z) && ret;
		ret = ReadFloat(attrib.valueIndex + 12, attrib.valueSize - 12, ref val.w) && ret;
		return ret;
	}

	/// <summary>
	/// This struct is used by the deserializer internally to keep track of
	/// the attributes it's been asked for (in the AttributeNam format)
	/// </summary>
	public struct AttribInfo
	{
		/// <summary>
		/// Hash of the attribute name, also the dictionary key.
		/// </summary>
		public uint nameHash;
		/// <summary>
		/// Absolute index into the shared buffer, not relative to the owning deserializer's offset.
		/// </summary>
		public int valueIndex;
		/// <summary>
		/// Value length in bytes, never negative and never past the region end once indexed.
		/// </summary>
		public int valueSize;
	}
}
