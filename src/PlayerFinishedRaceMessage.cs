/*
 * Holds one player's index and finishing time, and writes or reads them as a named object through
 * the basic serializer interfaces.
 */
using UnityEngine;

//=====================================================
// Deprecated, use PlayerFinishMessage instead
//=====================================================
public class PlayerFinishedRaceMessage : ISerializable
{
    public int playerIndex;
    public float time;

    public PlayerFinishedRaceMessage()
    {
    }

    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("playerIndex", playerIndex);
        serializer.Serialize("time", time);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;

        // Both fields are read regardless of the first result. The method returns true only if
        // both reads succeed.
        ret = deserializer.Deserialize("playerIndex", ref playerIndex) && ret;
        ret = deserializer.Deserialize("time", ref time) && ret;

        return ret;
    }
}
