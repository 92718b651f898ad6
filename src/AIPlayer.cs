using UnityEngine;
using System.Collections.Generic;

public class AIPlayer : DebugRenderObj
{
    public const float DistPropToRecalcTarget = 0.5f; // When the actual dist is within (1 +/- DistPropOfTargetDist) of the calc one, we'll update the target instead of recalculating it
    public const float TimeToKeepInitialLane = 4; // Don't keep going alongside scenery if this time hasn't passed
    public const float MinSpeedToAllowDrifting = 30; // If we're going slower than this we don't need to "slow"

    public const float DistAheadToCheckForBoost = 50;

    public const float AggressiveSpeedFactorMinDifficulty = 2f; // If a an aggressive AI is driving along a straight, it will go at double the ideal speed
    public const float PassiveSpeedFactorMinDifficulty = 0.35f; // Passive AI will go at 35% of the ideal speed if it's slower than the ideal
    public const float IdealAngleToSteeringFactor = 5; // How fast we react to the angle between the target and our front
    public const float AggressiveAngleToSteeringFactor = 20; // How fast we react to the angle between the target and our front
    public const float PassiveAngelToSteeringFactor = 2.5f; // How fast we react to the angle between the target and our front
    public const float WantToDriftSteeringMultiplier = 3; // How fast we react to the angle between the target and our front

    public float carIdealDriftingAngleDegs = 30; // The angle the car should have when it's drifting
    public float carIdealDriftingSpeedKmh = 150; // The speed the car should have when its drifting

    public float minTargetDistance = 15; // How far ahead of the car is the target used for steering
    public float maxTargetDistance = 40;

    public float speedForMinTargetDistKmh = 50; // (if we are here or under the min distance will be minTargetDistance)
    public float speedForMaxTargetDistKmh = 200; // (if we are here or over the min distance will be maxTargetDistance)

    [System.Serializable]
    public class SkillBasedParams
    {
        public float chancesShortcutSkill0; // The chances that the ai will take a shortcut when it exists on a node where it can do it (with skill = 0)
        public float chancesShortcutSkill1 = 1; // Same as above, but with skill = 1

        public float aggressiveChancesSkill0 = 0.05f; // The chances that the AI will be aggressive with skill 0
        public float aggressiveChancesSkill1 = 0.50f; // The chances that the AI will be aggressive with skill 1

        public float chancesTriggerAttackPowerUpSkill0 = 0.025f; // The chances that the AI will *trigger* an ATTACK power-up with skill 0
        public float chancesTriggerAttackPowerUpSkill1 = 0.025f; // The chances that the AI will *trigger* an ATTACK power-up with skill 1

        public float maxAngleToTriggerBoostSkill0Degs = 45; // The maximum angle between [us] and [the direction ahead at DistAheadToCheckForBoost meters ahead] to trigger the boosting (Degrees) if skill = 0
        public float maxAngleToTriggerBoostSkill1Degs = 15; // The same as above, but for skill = 1 

        internal float maxAngleToTriggerBoostSkill0; // The angle in radians = maxAngleToTriggerBoostSkill0Degs
        internal float maxAngleToTriggerBoostSkill1; // The angle in radians = maxAngleToTriggerBoostSkill1Degs
    }
    public SkillBasedParams skillParams = new SkillBasedParams();
    public float maxUDistanceFromRacingLine = 0.4f; // How far from the racing line the target can be (and how far from the racing line the AI can go) when skill = 0 in a uv-link distance

    public float periodToRecalculateTargetU = 10; // Target U (lateral position in the track) is recalculated every X seconds
    public float periodToRedecideCharacterType = 30; // The AI character type is reevaluated every X seconds
    public float periodToReevaluateDriftingChances = 0.4f; // We evaluate if we want to drift (or to change the wantToDrift flag) every X seconds
    public float periodToReevaluatePowerUpUsage = 1; // We evaluate if we want to trigger the current power-up every X seconds
    public float periodToReevaluateBoostUsage = 0.25f; // We evaluate if we want to boost every X seconds

    private bool initialized = false;
    private AITrack track;
    private Car car;
    private LogicPlayer logicPlayer;

    private float speedForMinTargetDist;
    private float speedForMaxTargetDist;
    internal float carIdealDriftingAngle;
    internal float carIdealDriftingSpeed;

    private AITrackLink currLink;
    private Vector2 currUV;

    private Vector3 target; // The global position of the target
    private AITrackLink targetLink; // Not needed, but... why not?
    private Vector2 targetUV;

    private float uDistToRacingLine;

    private AICharacterType characterType;
    private bool wantToDrift = false;

    private bool triggerPowerUp;
    private bool triggerBoost;

    public AITrack Track
    {
        get { return this.track; }
        internal set { this.track = value; }
    }
    public int PlayerIndex { get { return logicPlayer.playerIndex; } }
    public bool IsAIControlled { get; internal set; }

    public AITrackLink CurrLink { get { return this.currLink; } }
    public Vector2 CurrUV { get { return this.currUV; } }

    public Vector3 Target { get { return this.target; } }
    public AITrackLink TargetLink { get { return this.targetLink; } }
    public Vector2 TargetUV { get { return this.targetUV; } }

    public float IdealSpeed { get { return this.idealSpeed; } }    
    public float UDistToRacingLine { get { return this.uDistToRacingLine; } internal set { this.uDistToRacingLine = value; } }

    public AICharacterType CharacterType { get { return this.characterType; } internal set { this.characterType = value; } }
    public bool WantToDrift { get { return this.wantToDrift; } internal set { this.wantToDrift = value; } }

    public bool TriggerPowerUp { get { return triggerPowerUp; } }
    public bool TriggerBoost { get { return triggerBoost; } }

    public static bool RenderAIPlayerInfo = false;

    // Use this for initialization
    private void Start()
    {
        // Reset also serves later restarts; the one-time component lookups happen only on the
        // first call.
        this.Reset();
    }

    internal static RaceScript raceScript = null;
    private float idealSpeed = 1000;
    private float currentSkill = 1;
    
    // Update is called once per frame
    private void Update()
    {
        float dt = Time.deltaTime;
        recalcTargetUTimer -= dt;
        if (recalcTargetUTimer <= 0)
        {
            this.RecalculateTargetU();
        }
        redecideCharacterTypeTimer -= dt;
        if (redecideCharacterTypeTimer <= 0)
        {
            this.RedecideCharacterType();
        }


        this.track.UpdateTrackPosition(transform.position, ref currLink, ref currUV);
        if (raceScript != null)
        {
            currentSkill = raceScript.GetSkillValueForPlayer(this);
        }

        float idealDist = this.DistanceToTarget();
        float actualDist = (target - transform.position).magnitude;

        // The tolerance is proportional: with idealDist 20 and DistPropToRecalcTarget 0.5, any
        // actual distance from 10 to 30 keeps the current target and only slides it forward;
        // outside that band the target is rebuilt from the car's own track position.
        if (Mathf.Abs(actualDist - idealDist) <= DistPropToRecalcTarget * idealDist) // Is it close to where we want it? keep updating the target then!
        {
            this.UpdateTarget(actualDist, idealDist);
        }
        else // It's not so close, so recalculate the target
        {
            this.RecalculateTarget();
        }

        this.idealSpeed = this.CalculateIdealTargetSpeed();

        this.CheckDrifting();

        this.EvaluatePowerUpUsage();
        this.EvaluateBoostUsage();
    }

    public override void DebugRender()
    {
        if (RenderAIPlayerInfo)
        {
            DrawHelper.DrawArrow(transform.position, target, Color.red);
            string infoString = string.Format("Player {0} ({1}). AI difficulty = {2:0.000}. Ideal Speed = {3:0.0}Kmh", PlayerIndex, characterType, currentSkill, Utils.MsToKmh(idealSpeed));
            DrawHelper.DrawTextLine(infoString);
        }
    }

    public void Reset()
    {
        if (!initialized)
        {
            car = GetComponent<Car>();
            logicPlayer = GetComponent<LogicPlayer>();
            InitParams();
            track = (AITrack.FindObjectOfType(typeof(AITrack))) as AITrack;
            initialized = true;
        }
        currLink = null;
        this.FindInitialTrackPos();
        this.RecalculateTarget();
    }

    private void InitParams()
    {
        this.speedForMinTargetDist = Utils.KmhToMs(speedForMinTargetDistKmh);
        this.speedForMaxTargetDist = Utils.KmhToMs(speedForMaxTargetDistKmh);
        this.carIdealDriftingAngle = Mathf.Deg2Rad * carIdealDriftingAngleDegs;
        this.carIdealDriftingSpeed = Utils.KmhToMs(carIdealDriftingSpeedKmh);

        this.skillParams.maxAngleToTriggerBoostSkill0 = Mathf.Deg2Rad * skillParams.maxAngleToTriggerBoostSkill0Degs; 
        this.skillParams.maxAngleToTriggerBoostSkill1 = Mathf.Deg2Rad * skillParams.maxAngleToTriggerBoostSkill1Degs; 
    }

    private void FindInitialTrackPos()
    {
        // The AI needs the track graph and its start node before anything else can run.
        DebugUtils.Assert(this.track != null && this.track.startNode != null, "The AI Track is not valid");
        if (!track.Initialized)
        {
            track.Init();
        }
        if (currLink == null)
        {
            // Always start by the start line
            currLink = track.startNode.PrevLinks[0];
            currUV = new Vector2(0.5f, 0.5f);
        }
        track.UpdateTrackPosition(transform.position, ref currLink, ref currUV);

    }

    private void UpdateTarget(float actualDist, float idealDist)
    {
        float distToMove = idealDist - actualDist;
        // The target is only ever pushed forward here; when the car has closed in past the ideal
        // distance the target stays put until the gap reopens or leaves the band and is rebuilt.
        if (distToMove > 0)
        {
            AITrackLink.MoveForward(ref targetLink, ref targetUV, distToMove, new SelectNextLinkDelegate(this.SelectNextLink));
            float minU, maxU;
            this.GetULimits(targetLink, targetUV.y, out minU, out maxU);

            float racingLineU = targetLink.GetRacingLineU(targetUV.y);
            // The lateral offset chosen in RecalculateTargetU is reapplied against the racing line
            // at the new v, so the AI keeps the same relative lane as the line bends, clamped to
            // the current skill limits.
            targetUV.x = Mathf.Clamp(racingLineU + uDistToRacingLine, minU, maxU);
            target = targetLink.GetPoint(targetUV);
        }
    }

    private void RecalculateTarget()
    {
        this.targetLink = currLink;
        this.targetUV = currUV;
        float distToMove = this.DistanceToTarget();
        AITrackLink.MoveForward(ref targetLink, ref targetUV, distToMove, new SelectNextLinkDelegate(this.SelectNextLink));
        this.RecalculateTargetU();

        this.target = targetLink.GetPoint(targetUV);
    }

    private float DistanceToTarget()
    {
        float speed = car.groundSpeed;
        // Linear ramp of target distance with ground speed: with the defaults (50 to 200 km/h
        // mapped to 15 to 40 m), a car at 125 km/h gets interpFactor 0.5 and looks 27.5 m ahead.
        // Below 50 km/h, including reversing, it stays at 15 m.
        float interpFactor = Mathf.Clamp01((speed - this.speedForMinTargetDist) / (this.speedForMaxTargetDist - this.speedForMinTargetDist));
        float idealDist = Mathf.Lerp(minTargetDistance, this.maxTargetDistance, interpFactor);
        return idealDist;
    }

    private float CalculateIdealTargetSpeed()
    {
        float idealTrackSpeed = targetLink.GetIdealSpeed(targetUV.y);

        // Calculate the maximum factors we can reduce/increase if we are very skilled or not skilled at all
        float reductionFactorForSkill0 = 1;
        switch (characterType)
        {
            case AICharacterType.Aggressive:
                reductionFactorForSkill0 = AggressiveSpeedFactorMinDifficulty;
                break;
            case AICharacterType.Passive:
                reductionFactorForSkill0 = PassiveSpeedFactorMinDifficulty;
                break;
            default:
                // Any other character type leaves the factor at 1, so the AI drives at the ideal
                // track speed.
                DebugUtils.Assert(false, "Invalid character type: " + characterType);
                break;
        }

        // We'll use a factor that's 0 if we are skillless, and 1 if we are perfect
        float skillFactor = this.currentSkill;
        // Eases the skill curve so mid skills are already close to ideal: skill 0.5 gives 0.75, so
        // a passive AI drives at lerp(0.35, 1, 0.75) = 0.84 of the ideal track speed.
        float quadraticFactor = skillFactor * (2 - skillFactor);

        // We'll interpolate between the factor for skill 0 and the ideal speed (factor 1)
        float reductionFactor = Mathf.Lerp(reductionFactorForSkill0, 1, quadraticFactor);

        float speed = reductionFactor * idealTrackSpeed;
        return speed;
    }

    private void GetULimits(AITrackLink link, float v, out float minU, out float maxU)
    {
        float racingLineU = link.GetRacingLineU(v);

        // We'll get the "range" based on the skill
        float distSkillFaktor = (1 - currentSkill);
        // Skill 1 gives a zero range, pinning the target to the racing line; skill 0 allows up to
        // maxUDistanceFromRacingLine either side, clamped to the 0..1 width of the link.
        float rangeMaxDist = distSkillFaktor * maxUDistanceFromRacingLine;

        if (this.wantToDrift) // (already if we are drifting, not only if we want to drift) Aaaah, dirt! Let's get close to the borders!
        {
            rangeMaxDist = 0;
        }

        minU = Mathf.Clamp01(racingLineU - rangeMaxDist);
        maxU = Mathf.Clamp01(racingLineU + rangeMaxDist);
    }

    private float recalcTargetUTimer = 0;
    private void RecalculateTargetU()
    {
        // We'll select a random U
        if (logicPlayer.TotalTime > TimeToKeepInitialLane) // Don't keep going alongside scenery if this time hasn't passed
        {
            float minU, maxU;
            this.GetULimits(targetLink, targetUV.y, out minU, out maxU);
            targetUV.x = Random.Range(minU, maxU);
        }
        else // For now, we keep our lateral position if it's so early in the track
        {
            targetUV.x = currUV.x;
        }
        
        // Recalculate this one just in case (it might be that we're a shortcut, for example)
        float racingLineU = targetLink.GetRacingLineU(targetUV.y);
        // The offset is stored relative to the racing line so UpdateTarget can keep it as the
        // target moves along links whose racing line differs.
        this.uDistToRacingLine = targetUV.x - racingLineU;

        float rand = Random.Range(0.9f, 1.1f); // Add some noise (up to 10% in each direction) to the timer so the AI won't do everything at the same time :-) (otherwise the lines wouldn't spread!)
        recalcTargetUTimer = periodToRecalculateTargetU * rand;
    }

    private float redecideCharacterTypeTimer = 0;
    private void RedecideCharacterType()
    {
        // Past 70% of the race (RaceProgress is compared against NumLaps, so it is counted in
        // laps) the AI always turns passive; with 3 laps that is after 2.1 laps.
        if (logicPlayer.RaceProgress > 0.7f * GameSetupInfo.Instance.NumLaps)
        {
            characterType = AICharacterType.Passive;
        }
        else
        {
            float rand = Random.Range(0, 1.0f);
            float aggressiveChances = Mathf.Lerp(skillParams.aggressiveChancesSkill0, skillParams.aggressiveChancesSkill1, currentSkill);
            characterType = rand < aggressiveChances ? AICharacterType.Aggressive : AICharacterType.Passive;
        }
        redecideCharacterTypeTimer = periodToRedecideCharacterType;
    }

    public float GetAngleToSteeringFactor()
    {
        // Get an angle to give to more
        // (more skillful AI can control their drift better)
        float angleToGiveToMore;
        switch(characterType)
        {
            case AICharacterType.Aggressive:
                angleToGiveToMore = AIPlayer.AggressiveAngleToSteeringFactor;
                break;
            case AICharacterType.Passive:
                angleToGiveToMore = AIPlayer.PassiveAngelToSteeringFactor;
                break;
            default:
                DebugUtils.Assert(false, "Unknown character type! " + characterType);
                angleToGiveToMore = AIPlayer.IdealAngleToSteeringFactor;
                break;
        }
        // At skill 1 every type steers with IdealAngleToSteeringFactor; lower skills drift towards
        // the type's own factor, overreacting when aggressive and reacting sluggishly when
        // passive.
        float toSteeringFactor = Mathf.Lerp(angleToGiveToMore, AIPlayer.IdealAngleToSteeringFactor, this.currentSkill);

        if (wantToDrift)
        {
            toSteeringFactor *= AIPlayer.WantToDriftSteeringMultiplier;
        }

        return toSteeringFactor;
    }

    private float driftingEvaluationTimer = 0;
    private void CheckDrifting()
    {
        driftingEvaluationTimer -= Time.deltaTime; // also reduces it in editor :-)
        if (driftingEvaluationTimer <= 0)
        {
            // Check if we wanted to drift
            float driftChances = targetLink.GetDriftingChances(targetUV.y);
            float rand = Random.value;
            // Drifting is only started above MinSpeedToAllowDrifting, which is compared to
            // groundSpeed as is; a car already drifting may keep wanting to at any speed.
            wantToDrift = rand < driftChances && (car.groundSpeed >= MinSpeedToAllowDrifting || car.drifting);

            // Links flagged KeepDrifting override the roll so a drift that has begun is not
            // dropped mid-corner.
            if (car.drifting && targetLink.KeepDrifting)
            {
                wantToDrift = true;
            }
            driftingEvaluationTimer = periodToReevaluateDriftingChances;
        }
    }

    private float powerUpEvaluationTimer = 0;
    private void EvaluatePowerUpUsage()
    {
        this.powerUpEvaluationTimer -= Time.deltaTime;

        if(this.powerUpEvaluationTimer <= 0)
        {
            switch(this.logicPlayer.CurrentPowerUpType)
            {
                case PowerUpType.Invalid:
                    this.triggerPowerUp = false;
                    break;
                case PowerUpType.BoostFill:
                    this.triggerPowerUp = this.TriggerBoostFill();
                    break;
                case PowerUpType.OilSpill:
                    this.triggerPowerUp = this.TriggerAttackBackwardsPowerUp();
                    break;
                case PowerUpType.GlueSpill:
                    this.triggerPowerUp = this.TriggerAttackBackwardsPowerUp();
                    break;
                case PowerUpType.Mine:
                    this.triggerPowerUp = this.TriggerAttackBackwardsPowerUp();
                    break;
                case PowerUpType.Trap:
                    this.triggerPowerUp = this.TriggerAttackBackwardsPowerUp();
                    break;
                case PowerUpType.Missile:
                    this.triggerPowerUp = this.TriggerAttackForwardPowerUp();
                    break;
                case PowerUpType.Ball8:
                    this.triggerPowerUp = this.TriggerAttackForwardPowerUp();
                    break;
                // An unknown type leaves triggerPowerUp as it was on the previous evaluation.
                default:
                    DebugUtils.Assert(false, "Unknown power-up type!: " + logicPlayer.CurrentPowerUpType);
                    break;
            }
            this.powerUpEvaluationTimer = periodToReevaluatePowerUpUsage;
        }
    }

    private bool TriggerAttackBackwardsPowerUp()
    {
        float rand = Random.value;
        float chancesFactor = Mathf.Lerp(skillParams.chancesTriggerAttackPowerUpSkill0, skillParams.chancesTriggerAttackPowerUpSkill1, this.currentSkill);
        bool shouldTrigger = rand < chancesFactor;

        return shouldTrigger;
    }
    
    private bool TriggerAttackForwardPowerUp()
    {
        float rand = Random.value;
        float chancesFactor = Mathf.Lerp(skillParams.chancesTriggerAttackPowerUpSkill0, skillParams.chancesTriggerAttackPowerUpSkill1, this.currentSkill);
        bool shouldTrigger = rand < chancesFactor;

        return shouldTrigger;
    }

    private bool TriggerBoostFill()
    {
        DebugUtils.Assert(logicPlayer.CurrentPowerUpType == PowerUpType.BoostFill, "Error! Checking for a boost fill power-up but we have " + logicPlayer.CurrentPowerUpType);
        return true;
    }

    private float boostEvaluationTimer = 0;
    private void EvaluateBoostUsage()
    {
        this.boostEvaluationTimer -= Time.deltaTime;
        
        // Only checked once the boost bar is full; triggerBoost keeps its last value while the bar
        // is below full or the timer is running.
        if(car.BoostBar >= 1 && this.boostEvaluationTimer <= 0)
        {
            // Get the link/uv a bit ahead of us
            AITrackLink link = currLink;
            Vector2 uv = currUV;
            // Looks DistAheadToCheckForBoost metres down the track, following the same branch
            // choice rule as the target, to see whether the road ahead is straight enough.
            AITrackLink.MoveForward(ref link, ref uv, DistAheadToCheckForBoost, new SelectNextLinkDelegate(this.SelectNextLink));

            // Get angle between the direction ahead the track and our direction
            Vector3 dir1 = currLink.DirectionNormalized;
            Vector3 dir2 = link.DirectionNormalized;

            Vector2 d1 = new Vector2(dir1.x, dir1.z);
            Vector2 d2 = new Vector2(dir2.x, dir2.z);

            float prodEsc = Vector2.Dot(d1, d2);
            float prodVec = MathUtils.Cross(d1, d2);
            // Signed angle in the horizontal plane from the dot and 2D cross products; only its
            // magnitude is used, so left and right bends count the same.
            float angleBetweenTracks = Mathf.Atan2(prodVec, prodEsc);
            float absAngle = Mathf.Abs(angleBetweenTracks);

            // Check if the angle is small in order to trigger the boost
            float maxAngle = Mathf.Lerp(skillParams.maxAngleToTriggerBoostSkill0, skillParams.maxAngleToTriggerBoostSkill1, this.currentSkill);
            // Higher skill uses a tighter angle, boosting only on straighter stretches: 45 degrees
            // at skill 0, 15 at skill 1 with the defaults.
            this.triggerBoost = absAngle < maxAngle;
            this.boostEvaluationTimer = periodToReevaluateBoostUsage;
        }
    }


    public AITrackLink SelectNextLink(List<AITrackLink> links)
    {
        // A single option needs no random draw, so this skips the allocations below on ordinary
        // links.
        if(links.Count == 1)
        {
            return links[0];
        }

        // First make two candidate lists
        List<AITrackLink> shorcutLinks = new List<AITrackLink>();
        List<AITrackLink> notShortcuts = new List<AITrackLink>();
        for(int i=0; i<links.Count; ++i)
        {
            if(links[i].IsShortcut)
            {
                shorcutLinks.Add(links[i]);
            }
            else
            {
                notShortcuts.Add(links[i]);
            }
        }

        List<AITrackLink> selection;
        // If one of those lists is empty, there's no point drawing lots, to this speeds up things
        if (shorcutLinks.Count == 0)
        {
            selection = notShortcuts;
        }
        else if (notShortcuts.Count == 0)
        {
            selection = shorcutLinks;
        }
        else
        {

            // Otherwise we will take the list depending on the chances for its links to get selected (higher skill = higher chances)

            float rand = Random.value;
            float shortcutChances = Mathf.Lerp(skillParams.chancesShortcutSkill0, skillParams.chancesShortcutSkill1, this.currentSkill);

            if (rand < shortcutChances)
            {
                selection = shorcutLinks;
            }
            else
            {
                selection = notShortcuts;
            }
        }

        // and select a random link in the selected list
        int index = Random.Range(0, selection.Count);
        return selection[index];
    }
}
