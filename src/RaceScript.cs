using UnityEngine;

public class RaceScript : DebugRenderObj
{
    /// <summary>
    /// Indexed by PlayerIndex in metres relative to the reference player, so every player index
    /// needs an entry in both arrays.
    /// </summary>
    public float[] initialTargetDistances = { 0.0f, 50.0f,  5.0f,  0.0f,  0.0f, -10.0f, -20.0f, -30.0f };
    public float[] finalTargetDistances =   { 0.0f, 50.0f, 25.0f, -25.0f, -50.0f, -75.0f, -100.0f, -100.0f };

    // Race parameters per difficulty:
    private float   difficulty = 0.5f;							// if no difficulty setup is given, assume medium setup
    private float   maxOffsetUp = 0.25f;							// if it's too faster than it should, tune down his difficulty at most this much
    private float   maxOffsetDown = 0.25f;						// if it's too slow, give him a boost, but at most this much
    private float   distanceForMaxOffsetUp = 50.0f;				// if it's faster than his target in the race, and before this much distance, tune down his difficulty
    private float   distanceForMaxOffsetDown = 50.0f;				// if slower than his target, and before this much distance, boost up his difficulty
    private float   propTrackForMaxOffsetUp = 0.1f;
    private float   propTrackForMaxOffsetDown = 0.1f;
    
    private float[]   initialTargets;
    private float[]   finalTargets;

    private AIPlayer     refPlayer;			// the reference player, relative to whom all the offsets are calculated. The guy we want to catch is the 0, if we add positive
    // offsets, aiPlayers will try to get ahead of the target, if we put a negative offset, they will try at the back
    private LogicPlayer refLogicPlayer;	// ref player's LogicPlayer

    public void Init( GameSetupInfo setupInfo, AIPlayer refPlayer )
    {
        this.refPlayer = refPlayer;
        refLogicPlayer = refPlayer.GetComponent<LogicPlayer>();

        FillInDifficultyParams( setupInfo );
    }

    private void FillInDifficultyParams( GameSetupInfo setupInfo )
    {
        difficulty = setupInfo.DifficultyInfo.Difficulty;
        maxOffsetUp = setupInfo.DifficultyInfo.MaxOffsetUp;
        maxOffsetDown = setupInfo.DifficultyInfo.MaxOffsetDown;

        // Without a valid track, the default proportions of 0.1 remain.
        Track track = refLogicPlayer.track;
        if ( track != null && track.Valid )
        {
            float trackLength = track.TrackLength;
            // Converts the metres into a fraction of one lap. For example, 50 m on a 1000 m track
            // gives 0.05.
            propTrackForMaxOffsetUp = distanceForMaxOffsetUp / trackLength;
            propTrackForMaxOffsetDown = distanceForMaxOffsetDown / trackLength;
        }
        

        int count = initialTargetDistances.Length;
        initialTargets = new float[count];
        finalTargets = new float[count];

        for ( int i = 0; i < count; i++)
        {
            // TargetsOffset shifts every target equally, so a positive offset asks all AIs to run
            // further ahead.
            initialTargets[i] = initialTargetDistances[i] + setupInfo.DifficultyInfo.TargetsOffset;
            finalTargets[i] = finalTargetDistances[i] + setupInfo.DifficultyInfo.TargetsOffset;
        }
    }

    public float GetSkillValueForPlayer( AIPlayer player ) 
    {
        // if we aren't initialized, just return the initial difficulty:
        float skillValue = difficulty;
        // Before Init, every AI gets the plain difficulty.
        if ( refPlayer == null ) return skillValue;

        float aiProgress = player.GetComponent<LogicPlayer>().RaceProgress;
        float targetProgress = GetTargetRaceProgressForPlayer( player );

        // This value should be between -1.0f and 1.0f, unless wird shit happens
        float progressDif = aiProgress - targetProgress;
        float difSkillOffset = 0.0f;
        /* 
         * if ( aiProgress > targetProgress ) then difSkillOffset > 0 => Lower skill
         *          =>  an AI going faster than he has to should get slower
         * if ( aiProgress < targetProgress ) then difSkillOffset < 0 => Higher skill
         *          =>  an AI going slower than he needs to should increase his speed a bit
         */

        float propDist;

        // if we are too fast:
        if ( progressDif >= 0.0f )
        {
            // Full correction is reached at the distance threshold. For example, 0.025 ahead
            // against 0.05 gives 0.5 * maxOffsetUp.
            propDist = Mathf.Min( progressDif / propTrackForMaxOffsetUp, 1.0f );

            difSkillOffset = propDist * maxOffsetUp;
        }
        else
        {
            propDist = Mathf.Max( progressDif / propTrackForMaxOffsetDown, -1.0f );

            difSkillOffset = propDist * maxOffsetDown;
        }

        // Subtracting lowers the skill of an AI that is ahead and raises it for one that is
        // behind. The clamp then keeps the result within 0..1.
        skillValue -= difSkillOffset;

        // Ensure it's in the proper range:
        skillValue = Mathf.Clamp01( skillValue );

        return skillValue;
    }

    public override void DebugRender()
    {

    }

    // Positive offset means in front; negative offsets that we shoould be behind the refPlayer
    public float GetTargetDistanceFromReferencePlayer( AIPlayer player )
    {
        int n = player.PlayerIndex;

        float numLaps = GameSetupInfo.Instance.NumLaps;

        float raceProgress = player.GetComponent<LogicPlayer>().RaceProgress;
        // RaceProgress is divided by the lap count to get the fraction of the whole race.
        float propRace = raceProgress / numLaps;
        // The 1.1 factor makes the blend reach the final targets at about 91% of the race instead
        // of at the finish.
        propRace = Mathf.Clamp01( propRace * 1.1f );    // Some AIs are going to stay a little behind just to make sure it doesn't happen, so we aceelerate them a little above 1.0

		float targetDistance = Mathf.Lerp( initialTargets[n], finalTargets[n], propRace );

        return targetDistance;
    }

    private float GetTargetRaceProgressForPlayer( AIPlayer player )
    {
        float targetDistance = GetTargetDistanceFromReferencePlayer( player );

        // Distances become lap fractions so they can be added to the reference player's
        // RaceProgress.
        float propTargetDistance = targetDistance / refLogicPlayer.track.TrackLength;
        float refPlayerProgress = refLogicPlayer.RaceProgress;

        float targetProgress = refPlayerProgress + propTargetDistance;

        return targetProgress;
    }
}
