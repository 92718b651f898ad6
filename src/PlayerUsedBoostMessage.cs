//=====================================================
// Deprecated. Use PlayerRunMessage instead
//=====================================================
public class PlayerUsedBoostMessage : ISerializable
{
    public float   time;
    public int     playerIndex;

    public PlayerUsedBoostMessage()
    {
    }

    /// <summary>
    /// Writes time and playerIndex as one object named attribName, using the same keys Deserialize
    /// reads.
    /// </summary>
    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("time", time);
        serializer.Serialize("playerIndex", playerIndex);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;

        // The second read happens even if the first fails. The method returns true only if both
        // succeed.
        ret = deserializer.Deserialize("time", ref time ) && ret;
        ret = deserializer.Deserialize("playerIndex", ref playerIndex ) && ret;

        return ret;
    }
}
