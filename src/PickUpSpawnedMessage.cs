/*
 * A serializable record of a pick-up spawn, carrying its index, position and power-up type. These
 * are written and read as one named object through the basic serializer interfaces.
 */
using UnityEngine;

//=====================================================
// Deprecated. Use PickUpSpawnMessage
//=====================================================
public class PickUpSpawnedMessage : ISerializable
{
    public int      index   ;
    public Vector3  position;
    public PowerUpType type;

    public PickUpSpawnedMessage()
    {
    }

    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("index", index);
        serializer.Serialize("position", position);
        // The enum is written as an int and cast back on reading, so PowerUpType values must keep
        // their numbering.
        serializer.Serialize("type", (int)type);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;
        int itype = 0;

        // Each read is called before "&& ret", so every field is attempted even after a failure.
        // The result is false if any read failed.
        ret = deserializer.Deserialize("index", ref index ) && ret;
        ret = deserializer.Deserialize("position", ref position) && ret;
        ret = deserializer.Deserialize("type", ref itype ) && ret;
        type = (PowerUpType)itype;

        return ret;
    }
}
