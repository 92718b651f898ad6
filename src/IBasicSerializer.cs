/*
 * Write side of the same scheme: StartObject and EndObject take a name to bracket a group, and
 * each Serialize overload writes one named value, with an ISerializable overload for nested
 * objects.
 */
using UnityEngine;

public interface IBasicSerializer
{
	
	void StartObject(string name);
	void EndObject(string name);

	void Serialize(string name, ISerializable obj);
	void Serialize(string name, byte val);
	void Serialize(string name, bool val);
	void Serialize(string name, short val);
	void Serialize(string name, ushort val);
	void Serialize(string name, uint val);
	void Serialize(string name, int val);
	void Serialize(string name, long val);
	void Serialize(string name, ulong val);
	void Serialize(string name, float val);
	void Serialize(string name, string val);
	void Serialize(string name, Color val);
	void Serialize(string name, Vector2 val);
	void Serialize(string name, Vector3 val);
	void Serialize(string name, Vector4 val);
	void Serialize(string name, Quaternion val);
}
