/*
 * Holds one player's car choice and colours and syncs them through Steam lobby member data under a
 * single key. Setters mark the object dirty when a value actually changes. LoadPlayerInfoFromLobby
 * reads a member's data and UpdateLocalPlayerInLobby publishes the local user's data, and both
 * clear the flag. The data travels as eight comma-separated integers: car index, paintjob index,
 * then primary and secondary RGB. Name and SteamId are not part of that string.
 */
using UnityEngine;

public class OnlinePlayerInfo
{
    /// <summary>
    /// Lobby member data key under which the car info string is stored.
    /// </summary>
    private const string LobbyCarInfoKey = "carInfo";

    private ulong steamId;

    private int carIndex;
    private int paintjobIndex;
    private Color carColor = Color.white;
    private Color secondaryColor = Color.black;
    private string name = string.Empty;

    private bool dirty = false;

    public OnlinePlayerInfo()
    {

    }

    public ulong SteamId {
        get {
            return steamId;
        }

        set {
            // Once set, the dirty flag stays set until a load or publish clears it; assigning an
            // equal value does not set it.
            dirty = dirty || value != steamId;
            steamId = value;
        }
    }

    public string Name {
        get {
            return name;
        }
            
        set {
            dirty = dirty || value != name;
            name = value;
        }
    }
            

    public int CarIndex {
        get {
            return carIndex;
        }

        set {
            dirty = dirty || value != carIndex;
            carIndex = value;
        }
    }

    public int PaintjobIndex {
        get {
            return paintjobIndex;
        }

        set {
            dirty = dirty || value != paintjobIndex;
            paintjobIndex = value;
        }
    }

    public Color CarColor {
        get {
            return carColor;
        }

        set {
            dirty = dirty || value != carColor;
            carColor = value;
        }
    }

    public Color SecondaryCarColor {
        get {
            return secondaryColor;
        }

        set {
            dirty = dirty || value != secondaryColor;
            secondaryColor = value;
        }
    }

    public bool Dirty {
        get {
            return dirty;
        }
    }

    /// <summary>
    /// steamId must be set first because it selects which member's data is read. Missing or empty
    /// data leaves the current values. The dirty flag is cleared because the values now match the
    /// lobby.
    /// </summary>
    public void LoadPlayerInfoFromLobby(OnlineLobby lobby)
    {
        SteamNetworking network = SteamSDK.Instance.API.Networking;

        string info = network.GetLobbyMemberData(lobby.LobbyId, this.steamId, OnlinePlayerInfo.LobbyCarInfoKey);
        if (info != null && info.Length > 0) {
            UpdateCarInfoFromString(info);
        }

        dirty = false;
    }

    public void UpdateLocalPlayerInLobby(OnlineLobby lobby)
    {
        SteamNetworking network = SteamSDK.Instance.API.Networking;
        string info = ConvertCarInfoToString();
        // Writes data for the local Steam user regardless of this object's SteamId.
        network.SetLobbyMemberDataForLocalUser(lobby.LobbyId, OnlinePlayerInfo.LobbyCarInfoKey, info);
        dirty = false;
    }

    /// <summary>
    /// For example, car 2, paintjob 1, a white primary and a black secondary give
    /// "2,1,255,255,255,0,0,0"; the Color32 cast yields channels in the 0–255 range and alpha is
    /// dropped.
    /// </summary>
    private string ConvertCarInfoToString()
    {
        Color32 col1 = (Color32)carColor;
        Color32 col2 = (Color32)secondaryColor;
        string info = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
            this.carIndex,
            this.paintjobIndex,
            col1.r, col1.g, col1.b,
            col2.r, col2.g, col2.b);
        return info;
    }

    /// <summary>
    /// Accepts partial strings by applying each group only when enough fields exist. It writes the
    /// fields directly, bypassing the setters, so dirty is not set. An unparseable car or paintjob
    /// index keeps the old value, an unparseable colour channel becomes 0, and alpha is forced to
    /// 255.
    /// </summary>
    private void UpdateCarInfoFromString(string info)
    {
        string [] info_members = info.Split(new char[]{','});

        int carIndex = 0;
        if (info_members.Length >= 1 && int.TryParse(info_members[0], out carIndex)) {
            this.carIndex = carIndex;
        }

        if (info_members.Length >= 2 && int.TryParse(info_members[1], out carIndex)) {
            this.paintjobIndex = carIndex;
        }

        if (info_members.Length >= 5) {
            byte col_r = 0, col_g = 0, col_b = 0;
            byte.TryParse(info_members[2], out col_r);
            byte.TryParse(info_members[3], out col_g);
            byte.TryParse(info_members[4], out col_b);
            Color32 col = new Color32(col_r, col_g, col_b, (byte)255);
            carColor = col;
        }

        if (info_members.Length >= 8) {
            byte col_r = 0, col_g = 0, col_b = 0;
            byte.TryParse(info_members[5], out col_r);
            byte.TryParse(info_members[6], out col_g);
            byte.TryParse(info_members[7], out col_b);
            Color32 col = new Color32(col_r, col_g, col_b, (byte)255);
            secondaryColor = col;
        }
    }
}
