/*
 * A serializable snapshot of a respawn: the time, which player, and the position, facing direction
 * and speed to restart with. All of these are written and read as one named object.
 */
using UnityEngine;

//=====================================================
// Deprecated. Use PlayerRunMessage
//=====================================================
public class PlayerRespawnedMessage : ISerializable
{
    public float       time;
    public int         playerIndex   ;
    public Vector3     position      ;
    public Vector3     forward       ;
    public float       speed         ;

    public PlayerRespawnedMessage()
    {
    }

    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        // These key names are what Deserialize looks up, so renaming one on either side breaks the
        // round trip.
        serializer.Serialize("time", time);
        serializer.Serialize("playerIndex", playerIndex);
        serializer.Serialize("position", position);
        serializer.Serialize("forward", forward);
        serializer.Serialize("speed", speed);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;

        // All five reads are attempted even after a failure. Any failed read makes the result
        // false.
        ret = deserializer.Deserialize("time", ref time) && ret;
        ret = deserializer.Deserialize("playerIndex", ref playerIndex ) && ret;
        ret = deserializer.Deserialize("position", ref position) && ret;
        ret = deserializer.Deserialize("forward", ref forward) && ret;
        ret = deserializer.Deserialize("speed", ref speed) && ret;

        return ret;
    }
}
