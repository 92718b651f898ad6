/*
 * Read side of a name-keyed serialization scheme: each overload looks up one attribute by its name
 * and either fills an existing ISerializable object or writes into the ref variable, covering
 * integers, text and Unity vector, colour and rotation types.
 */
using UnityEngine;

public interface IBasicDeserializer
{
	// Serialization
	bool Deserialize(string attribName, ISerializable obj);
	/// <summary>
	/// Each overload returns bool, so a caller can check whether the named attribute was read
	/// before trusting the ref value.
	/// </summary>
	bool Deserialize(string attribName, ref bool val);
	bool Deserialize(string attribName, ref short val);
	bool Deserialize(string attribName, ref ushort val);
	bool Deserialize(string attribName, ref uint val);
	bool Deserialize(string attribName, ref char val);
	bool Deserialize(string attribName, ref byte val);
	bool Deserialize(string attribName, ref int val);
	bool Deserialize(string attribName, ref long val);
	bool Deserialize(string attribName, ref ulong val);
	bool Deserialize(string attribName, ref float val);
	bool Deserialize(string attribName, ref string val);
	bool Deserialize(string attribName, ref Color val);
	bool Deserialize(string attribName, ref Vector2 val);
	bool Deserialize(string attribName, ref Vector3 val);
	bool Deserialize(string attribName, ref Vector4 val);
	bool Deserialize(string attribName, ref Quaternion val);
}
