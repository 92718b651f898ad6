using System;
using UnityEngine;

/// <summary>  
/// Debugging tools!  
/// </summary>  
public class SuperToyCarsDebugInfoManager : DebugInfoManager
{
    /// <summary>
    /// Each option pairs a key with two flags; H and L are each registered twice with the flags
    /// swapped, so the flags tell the two entries of one key apart.
    /// </summary>
    void Start()
    {
        // init manager with common options  
        RegisterCommonOptions();

        // keys that manipulate the drawing of stuff  
        RegisterDebugInfoOption(KeyCode.T, true, false, "Show Player Car Telemetry", OnShowPlayerCarTelemetry);
        RegisterDebugInfoOption(KeyCode.H, true, false, "Show Vehicles Forces", OnShowCarForces);
        RegisterDebugInfoOption(KeyCode.L, true, false, "Show Track Logic", OnShowTrackLogicInfo);
        RegisterDebugInfoOption(KeyCode.L, false, true, "Show Player Logic Info", OnShowPlayerLogicInfo);
        RegisterDebugInfoOption(KeyCode.B, false, true, "Infinite Boost", OnInfiniteBoost);

        // ai stuff
        RegisterDebugInfoOption(KeyCode.I, true, false, "Show AI Track", OnShowAITrack);
        RegisterDebugInfoOption(KeyCode.W, true, false, "Show AI Players Info", OnShowAIPlayersInfo);
        RegisterDebugInfoOption(KeyCode.Q, true, false, "Toggle AI on Player", OnTurnPlayerToAI);

        // keys that manipulate the HUD
        RegisterDebugInfoOption(KeyCode.H, false, true, "Hide/Show HUD", OnHideHUD);
        RegisterDebugInfoOption(KeyCode.F, false, true, "Show the FrameRate counter", OnShowFrameRate);

        // keys that test online
        RegisterDebugInfoOption(KeyCode.O, false, true, "Show Online Info", OnShowOnlineInfo);
    }

    /// <summary>
    /// Debug draw the player car telemetry
    /// </summary>
    public void OnShowPlayerCarTelemetry(DebugInfoOption option)
    {
        if (playerVehicle != null)
        {
            Car playerCar = playerVehicle.GetComponent(typeof(Car)) as Car;
            if (playerCar != null)
            {
                playerCar.RenderTelemetry = !playerCar.RenderTelemetry;
            }
        }
    }

    /// <summary>
    /// Draws the vehicle forces, thus displaying when and which forces are applied to cars
    /// </summary>
    public void OnShowCarForces(DebugInfoOption option)
    {
        // Every Car in the scene flips its own flag, so cars whose flags differ stay out of step
        // with each other.
        UnityEngine.Object[] cars = GameObject.FindObjectsOfType(typeof(Car));
        foreach (object o in cars)
        {
            Car car = o as Car;
            if (car != null)
            {
                car.RenderVelocityAndForces = !car.RenderVelocityAndForces;
            }
        }
    }

    /// <summary>
    /// Toggles infinite boost on the player car.
    /// </summary>
    public void OnInfiniteBoost(DebugInfoOption option)
    {
        if (playerVehicle != null)
        {
            Car playerCar = playerVehicle.GetComponent(typeof(Car)) as Car;
            if (playerCar != null)
            {
                playerCar.InfiniteBoost = !playerCar.InfiniteBoost;
            }
        }
    }

    /// <summary>
    /// Draw the track within the car logic, including the global track forward curve, the road limits and the waypoints
    /// </summary>
    public void OnShowTrackLogicInfo(DebugInfoOption option)
    {
        Track.DebugRenderTrack = !Track.DebugRenderTrack;
    }

    /// <summary>
    /// Prints some logic information on the player car position in the track
    /// </summary>
    public void OnShowPlayerLogicInfo(DebugInfoOption option)
    {
        // Unlike the other player toggles, playerVehicle is not null-checked here, so this throws
        // if no player vehicle is set.
        LogicPlayer logicPlayer = playerVehicle.GetComponent(typeof(LogicPlayer)) as LogicPlayer;
        if (logicPlayer != null)
        {
            logicPlayer.DebugRenderPlayerLogic = !logicPlayer.DebugRenderPlayerLogic;
        }
    }

    public void OnShowAITrack(DebugInfoOption option)
    {
        AITrackNode.RenderAITrack = !AITrackNode.RenderAITrack;
    }

    public void OnShowAIPlayersInfo(DebugInfoOption option)
    {
        AIPlayer.RenderAIPlayerInfo = !AIPlayer.RenderAIPlayerInfo;
    }

    public void OnTurnPlayerToAI(DebugInfoOption option)
    {
        // Each press replaces the input controller with a new AIController; nothing here restores
        // the previous controller.
        Car playerCar = playerVehicle.GetComponent<Car>();
        playerCar.inputController = new AIController(playerCar);
    }

    public void OnHideHUD(DebugInfoOption option)
    {
        // Assumes a UIRoot exists and that its first child is the HUD panel; GetChild throws
        // rather than returning null when there are no children.
        UIRoot uiRoot = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        Transform panel = uiRoot.transform.GetChild(0);
        if (panel != null)
        {
            panel.gameObject.SetActive(!panel.gameObject.activeSelf);
        }

        // toggle the minimap too
        MiniMap miniMap = GameObject.FindObjectOfType(typeof(MiniMap)) as MiniMap;
        // Passing true includes inactive cameras, which is needed because the camera may have been
        // deactivated by an earlier press.
        MiniMapCamera[] miniMapCam = miniMap.GetComponentsInChildren<MiniMapCamera>(true);
        if ((miniMapCam != null) && (miniMapCam.Length > 0))
        {
            miniMapCam[0].gameObject.SetActive(!miniMapCam[0].gameObject.activeSelf);
        }
    }

    /// <summary>
    /// toggels the FPS 
    /// </summary>
    public void OnShowFrameRate(DebugInfoOption option)
    {
        HUD hud = GameObject.FindObjectOfType(typeof(HUD)) as HUD;
        if (hud != null)
        {
            hud.ShowFPS = !hud.ShowFPS;
        }
    }

    /// <summary>
    /// toggles the OnlineManager debug render
    /// </summary>
    public void OnShowOnlineInfo(DebugInfoOption option)
    {
        OnlineManager.DebugRenderEnabled = !OnlineManager.DebugRenderEnabled;
    }
}
