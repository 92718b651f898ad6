//=====================================================
// Deprecated. Use Player run and event messages
//=====================================================
public class RaceUpdateMessage : ISerializable
{
    public float                 time        ;
    /// <summary>
    /// Holds one entry for each player owned by this client. The count is packed into a single
    /// byte.
    /// </summary>
    public PlayerUpdateMessage[]     playerUpdates; // [numMessages]

    public RaceUpdateMessage() 
    {
    }

    /// <summary>
    /// Takes the race time, then builds a PlayerUpdateMessage for each player whose lobby UserId
    /// equals this client's PlayerSteamId. The first pass counts these players and the second fills
    /// the array, so it is sized exactly. With four players where 1 and 3 are local, the array has
    /// length 2: slot 0 comes from player 1 and slot 1 from player 3.
    /// </summary>
    public RaceUpdateMessage(OnlineRaceController raceController)
    {
        RaceManager raceManager = raceController.RaceManager;

        time = raceManager.RaceTime;

        // For this client, count all new spawned items and last positions of players
        int numMessages = 0;
        bool[] isLocal = new bool[ raceManager.NumPlayers ];
        for ( int i = 0; i < isLocal.Length; i++ )
        {
            OnlinePlayerState state = raceController.Lobby.GetPlayerState( i );
            isLocal[i] = state.UserId == raceController.Lobby.PlayerSteamId;

            if ( isLocal[i] )
            {
                ++numMessages;
            }
        }

        // Fill all the player messages
        playerUpdates = new PlayerUpdateMessage[ numMessages ];
        int cur = 0;
        for ( int i = 0; i < isLocal.Length; i++ )
        {
            if ( isLocal[i] )
            {
                playerUpdates[cur] = new PlayerUpdateMessage( raceManager.GetLogicPlayer( i ) );
                ++cur;
            }
        }
    }

    //========================================
    // Serialization is not used, instead we
    // serialize manually in the UpdateMessageCollection
    // class
    //========================================
    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        // Packing is done only through PackMessage and UnpackMessage.
        DebugUtils.Assert(false, "This message is not prepared to be serialized. Instead use the PackMessage function");
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        DebugUtils.Assert(false, "This message is not prepared to be deserialized. Instead use the UnpackMessage function");
        return false;   
    }

    public byte[] PackMessage()
    {
        // The layout is a 4-byte time, a 1-byte count, then 38 bytes per player update. Two
        // updates give 5 + 76 = 81 bytes.
        byte[] msg = new byte[4 + 1 + playerUpdates.Length * PlayerUpdateMessage.PackedMessageSize];
        int offset = 0;

        // The count is cast to a byte, so the format holds at most 255 entries.
        byte numPlayerUpdates = (byte) playerUpdates.Length;
        Utils.PackToByteArray(msg, time, ref offset);
        Utils.PackToByteArray(msg, numPlayerUpdates, ref offset);

        for (int i = 0; i < playerUpdates.Length; i++)
        {
            playerUpdates[i].PackMessage(msg, ref offset);
        }

        return msg;
    }

    public bool UnpackMessage(byte[] msg, ref int offset)
    {
        bool ret = true;

        byte numPlayerUpdates = 0;
        // Only the 5-byte header is checked here. Each nested UnpackMessage checks its own 38
        // bytes, and a short buffer makes that entry and the rest return false.
        if (msg.Length < offset + 4 + 1)
        {
            return false;
        }
        Utils.UnpackFromArray(msg, out time, ref offset);
        Utils.UnpackFromArray(msg, out numPlayerUpdates, ref offset);

        playerUpdates = new PlayerUpdateMessage[(int)numPlayerUpdates];
        for (int i = 0; i < playerUpdates.Length; i++)
        {
            playerUpdates[i] = new PlayerUpdateMessage();
            // The unpack is called before "&& ret", so every entry is created and attempted even
            // after one fails.
            ret = playerUpdates[i].UnpackMessage(msg, ref offset) && ret;
        }

        return ret;
    }
}
