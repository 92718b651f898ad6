//=====================================================
// Deprecated. Use PlayerPickUpMessage instead
//=====================================================
public class PlayerAcquiresPowerUpMessage : ISerializable
{
    public int playerIndex;
    public int pickUpIndex;
    public PowerUpType type;

    public PlayerAcquiresPowerUpMessage()
    {
    }

    /// <summary>
    /// Writes the three fields as one object named attribName. The keys used here are the ones
    /// Deserialize looks up.
    /// </summary>
    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);

        serializer.Serialize("playerIndex", playerIndex);
        serializer.Serialize("pickUpIndex", pickUpIndex);
        serializer.Serialize("type", (int) type);

        serializer.EndObject(attribName);
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        bool ret = true;
        int itype = 0;

        // Each read is called before "&& ret", so all three fields are attempted even if an
        // earlier one fails. The method returns true only when every read succeeds.
        ret = deserializer.Deserialize("playerIndex", ref playerIndex) && ret;
        ret = deserializer.Deserialize("pickUpIndex", ref pickUpIndex) && ret;
        ret = deserializer.Deserialize("type", ref itype) && ret;
        // The enum takes whatever itype holds, and itype starts at 0.
        type = (PowerUpType)itype;

        return ret;
    }
}
