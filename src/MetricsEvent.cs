/*
 * Base for every metrics event. It holds the game time, player index and world position an event
 * can carry, with -1 and the origin as the unset values. It also supplies the header that
 * subclasses write first and read back first inside their own objects.
 */
using UnityEngine;

/// <summary>
/// This is the base class for all kind of metric events. It's responsible
/// of encoding the shared logic of serializing and deserializing itself to
/// and from an archive.
/// </summary>
public abstract class MetricsEvent : ISerializable
{
    public float time = -1f;
    public int playerIndex = -1;
    public Vector3 position = new Vector3(0, 0, 0);

    public abstract MetricsEventTypes Type { get; }

    public MetricsEvent()
    {
    }

    public MetricsEvent(float time, int playerIndex)
    {
        this.time = time;
        this.playerIndex = playerIndex;
    }

    public MetricsEvent(float time, int playerIndex, Vector3 pos)
    {
        this.time = time;
        this.playerIndex = playerIndex;
        position = pos;
    }

    public float GameTime
    {
        get { return time; }
    }

    public int PlayerIndex
    {
        get { return playerIndex; }
    }

    public Vector3 Position
    {
        get { return position; }
    }

    public abstract void Serialize(IBasicSerializer serializer, string attribName);

    public abstract bool Deserialize(IBasicDeserializer deserializer);

    protected void SerializeCommonInfo(IBasicSerializer serializer)
    {
        // The type goes first so the reader can check it against this class before reading
        // anything else.
        serializer.Serialize("Type", (int)Type); 
        serializer.Serialize("time", time);
        serializer.Serialize("playerIndex", playerIndex);
        serializer.Serialize("position", position);
    }

    protected bool DeserializeCommonInfo(IBasicDeserializer deserializer)
    {
        bool success = true;
        // Seeded with this class's own type code, then compared with the code the archive holds
        // and asserted equal.
        int typeAsInt = (int)Type;
        success = deserializer.Deserialize("Type", ref typeAsInt) && success;
        DebugUtils.Assert(typeAsInt == (int)Type, "The type of the class doesn't match the serialized type!?");
        success = (typeAsInt == (int)Type);

        success = deserializer.Deserialize("time", ref time) && success;
        success = deserializer.Deserialize("playerIndex", ref playerIndex) && success;
        success = deserializer.Deserialize("position", ref position) && success;
        return success;
    }
}
