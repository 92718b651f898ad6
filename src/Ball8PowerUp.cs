/*
 * Spawns the 8-ball projectile for a player. The constructor locates the scene's camera and race
 * managers and loads the ball prefab from Resources. Each trigger instantiates one Ball8 in front
 * of the player, optionally aimed along the local player's forced camera direction. Used stays
 * true after a throw until Reset, so TriggerPowerUp throws at most once per reset, while
 * ForceTriggerPowerUp throws regardless.
 */
using UnityEngine;

public class Ball8PowerUp : IPowerUp {
    public const float InitialDistanceForward = 5f;

    private bool used = false;
    private LogicPlayer owner;
    private Object ball8Object;

    private CameraManager cameraMgr;
    private RaceManager raceMgr;


    public Ball8PowerUp(LogicPlayer owner) {
        this.owner = owner;
        cameraMgr = Object.FindObjectOfType(typeof(CameraManager)) as CameraManager;
        raceMgr = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;

        CreateBallObject();
        Reset();
    }

    #region IPowerUp implementation

    public virtual PowerUpType Type {
        get { return PowerUpType.Ball8; }
    }

    public virtual bool Used {
        get { return used; }
    }

    public virtual void Reset() {
        this.used = false;
    }

    /// <summary>
    /// Returns true even when already used, so the caller treats a spent power-up as finished
    /// without a second ball being spawned.
    /// </summary>
    public virtual bool TriggerPowerUp(LogicPlayer player) {
        if (used) {
            return true;
        }
        return ForceTriggerPowerUp(player, player.transform.position, null);
    }

    // Important: Returning true means power-up use is over (there is nothing more to wait for).
    public virtual bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
        var playerForward = player.transform.forward;

        // Place the ball a bit in front of the player and a bit higher
        var ballPos = player.transform.position + Ball8PowerUp.InitialDistanceForward * playerForward + new Vector3(0, 2.0f, 0);

        // The ball sits InitialDistanceForward (5) units ahead along the player's forward and 2
        // units up, with the player's rotation. Ball8.Start later launches it along this object's
        // forward axis, so any rotation applied before then sets the throw direction.
        var ballObj = Object.Instantiate(this.ball8Object, ballPos, player.transform.rotation) as GameObject;

        // Check if this is the local human player. If so, make the ball direction follow the camera's forward direction,
        // so it follows the player's aiming.
        if (player.IsLocalPlayer) {
            int camIndex = this.raceMgr.GetCameraIndex(player.playerIndex);
            if (camIndex >= 0 && camIndex < this.cameraMgr.ThirdPersonCameras.Length) {
                var tpCam = this.cameraMgr.ThirdPersonCameras[camIndex];
                if (tpCam.gameObject.activeInHierarchy && tpCam.ForceCameraDirection) {
                    var playerRight = player.transform.right;
                    // ForcedCameraDirection is read as (right, forward) components in the player's
                    // frame: (0,1) aims straight ahead, and (1,0) aims straight to the right.
                    var fwdDir = playerRight * tpCam.ForcedCameraDirection.x + playerForward * tpCam.ForcedCameraDirection.y;
                    ballObj.transform.LookAt(ballPos + fwdDir);
                }    
            }
        }
        
        var ball = ballObj.GetComponent<Ball8>();
        DebugUtils.Assert(ball != null, "Error! The 8-ball archetype doesn't have a Ball8 component!");
        // Owner lets Ball8's collision handling skip the thrower. The scale starts at
        // initialScale, and Ball8.Update grows it to 1 over timeToReachFullSize.
        ball.Owner = player.GetComponent<Car>();
        ballObj.transform.localScale = new Vector3(ball.initialScale, ball.initialScale, ball.initialScale);

        // Play power-up release SFX
        var soundController = player.GetComponent<CarSoundController>();
        if (ball.throwBall8Sound != null && soundController != null) {
            soundController.PlayRaceEventSound(ball.throwBall8Sound, ball.throwBall8Volume);
        }
        
        used = true;
        
        return true;
    }

    private void CreateBallObject() {
        ball8Object = Resources.Load("PowerUps/Ball8");
    }

    public virtual void Update() {
    }

    #endregion
}
