/*
 * A serializable record of a player using a power-up: when, who, where, which type, and the index
 * of the targeted player. These are written and read as one named object through the basic
 * serializer interfaces.
 */
using UnityEngine;

//=====================================================
// Deprecated. Please use PickUpUseMessage
//=====================================================
public class PlayerUsesPowerUpMessage : ISerializable
{
    public float    time          ;
    public int      playerIndex   ;
    public Vector3  position;
    public PowerUpType type;
    public int playerTarget;

    public PlayerUsesPowerUpMessage()
    {
    }

    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("time", time);
        serializer.Serialize("playerIndex", playerIndex);
        serializer.Serialize("position", position);
        // The enum is stored as an int, so PowerUpType numbering must stay stable for old data to
        // read back correctly.
        serializer.Serialize("type", (int)type);
        serializer.Serialize("playerTarget", playerTarget);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;
        int itype = 0;

        // Every read is attempted even after a failure, and any failure makes the result false.
        // type is assigned only after all the reads.
        ret = deserializer.Deserialize("time", ref time ) && ret;
        ret = deserializer.Deserialize("playerIndex", ref playerIndex ) && ret;
        ret = deserializer.Deserialize("position", ref position) && ret;
        ret = deserializer.Deserialize("type", ref itype ) && ret;
        ret = deserializer.Deserialize("playerTarget", ref playerTarget) && ret;
        type = (PowerUpType)itype;

        return ret;
    }
}
