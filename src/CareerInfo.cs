/*
 * Stores a player's career progress: currency, current episode, skill and its multiplier, a
 * tutorial flag, and the best score per event in an 8-episode by 6-event grid. It saves and loads
 * all of this through ISerializable. UpdateWithRaceResults is the per-race entry point: it records
 * the score, pays the money reward, recomputes the unlocked episode from total points, sends a
 * notification when it rises, and then adjusts skill by finishing position. TotalPoints is cached
 * and summed again only after a point change or a load sets the dirty flag.
 */
using UnityEngine;

public class CareerInfo : ISerializable
{
   public const float MinSkillModifier    = 1.0f;
   public const float MaxSkillModifier    = 3.0f;

   /// <summary>
   /// Indexed by finishing position 0 to 7. The first two positions gain skill, the third is
   /// neutral and the rest lose skill. Each read allocates a new array.
   /// </summary>
   public float[] SkillIncPerPosition
   {
      get
      {
         return new float[] { 0.05f,
                              0.025f,
                              0.0f,
                              -0.025f,
                               -0.05f,
                               -0.075f,
                               -0.1f,
                               -0.1f };
      }
   }

   /// <summary>
   /// Added to skillModifier per finishing position in UpdateSkillAfterRace, with the result
   /// clamped to 1 to 3.
   /// </summary>
   public float[] SkillModifierIncPerPosition
   {
      get
      {
         return new float[] { 0.25f, 
                              0.1f,
                              0.0f,
                              -0.25f,
                              -0.5f,
                              -1.0f,
                              -1.0f,
                              -1.0f };
      }
   }

   private int mainCurrency;
   private int altCurrency;
   private int currentEpisode;

   private float skill        = 0.1f;
   private float skillModifier   = 1.0f;

   private int totalPoints;
   /// <summary>
   /// Starts true so the first TotalPoints read sums the grid.
   /// </summary>
   private bool totalPointsDirty = true;

   /// <summary>
   /// Best points per [episode, event]; all bounds checks and loops assume 8 by 6.
   /// </summary>
   private int[,] pointsInEvents = new int[8, 6];

   private bool inGameTutorialPlayed;

   public int MainCurrency    { get { return this.mainCurrency; } }
   public int AlternativeCurrency   { get { return this.altCurrency; } }

   public int CurrentEpisode           { get { return this.currentEpisode; } }
   public float Skill                     { get { return this.skill; } }
   public int TotalPoints                 
   { 
      get { 

         if( totalPointsDirty ) {
            totalPoints = CalcTotalPoints();
         }

         return this.totalPoints; 
      } 
   }

   public bool InGameTutorialPlayed       { get { return this.inGameTutorialPlayed; } set { this.inGameTutorialPlayed = value; } }

   public CareerInfo()
   {
      for( int i = 0; i < 8; ++i ) {
         for( int j = 0; j < 6; ++j ) {

            pointsInEvents[i,j] = 0;
         }
      }
   }

   internal void UpdateWithRaceResults( GameSetupInfo setupInfo )
   {
      // sanity checks
      if( setupInfo.GameType != GameType.Career || setupInfo.Results.FinishReason != RaceFinishReason.EventFinished ) {
         // Only career races that ended with the event finished change progress; anything else
         // leaves all state untouched.
         return;
      }

      // The first FinishingPositions entry is the position index used for both the skill tables
      // and the money reward, so it must lie in 0 to 7.
      int posFinished   = setupInfo.Results.FinishingPositions[0];
      int score         = setupInfo.Results.PlayerScore;
      SetPointsInEvent( setupInfo.CareerEpisode, setupInfo.CareerEventIndex, score );

      // allocate money reward
      int moneyReward   = GetMoneyReward( setupInfo );
      AddMoney( moneyReward );

      // update the episode
      int prevEpisode = currentEpisode;
      // The episode is total points divided by the unlock threshold, capped at 7. If the threshold
      // were 100, a total of 250 would give episode 2.
      this.currentEpisode = Mathf.Min( TotalPoints / GameConstants.NumPointsToUnlockEpisode, 7 );
      // The notification fires only when the episode goes up.
      if( prevEpisode < this.currentEpisode ) {

         NotificationSystem.Instance.PushEpisodeUnlockedNotification( currentEpisode );
      }

      // allocate skill
      UpdateSkillAfterRace( posFinished, setupInfo.RaceType );
   }

   public int GetPointsInEvent( int episode, int eventIndex )
   {
      DebugUtils.Assert( episode >= 0 && episode < 8 && eventIndex >= 0 && eventIndex < 6,
                         "Episode or event index out of bounds" );
      return pointsInEvents[episode, eventIndex];
   }

   public void SetPointsInEvent( int episode, int eventIndex, int points )
   {
      DebugUtils.Assert( episode >= 0 && episode < 8 && eventIndex >= 0 && eventIndex < 6,
                         "Episode or event index out of bounds" );
      // Keeps the best score. A stored 120 stays 120 after a new 90, while a new 150 replaces it.
      pointsInEvents[episode, eventIndex] = Mathf.Max( points, pointsInEvents[episode, eventIndex] );
      totalPointsDirty = true;
   }

   /// <summary>
   /// No bounds check here, so an episode outside 0 to 7 throws.
   /// </summary>
   public int GetTotalPointsInEpisode( int episode )
   {
      int totalPoints = 0;
      for( int i = 0; i < 6; ++i ) {

         totalPoints += pointsInEvents[episode, i];
      }

      return totalPoints;
   }

   public int GetTotalPointsInCurrentEpisode()
   {
      // currentEpisode is capped at 7 everywhere it is computed, so the fallback of 0 only matters
      // for an out-of-range value set some other way.
      if( currentEpisode < 8 ) {

         return GetTotalPointsInEpisode( currentEpisode );
      }
      return 0;
   }

   /// <summary>
   /// Leaves InGameTutorialPlayed as it is.
   /// </summary>
   public void WipeProgress()
   {
      mainCurrency = 0;
      altCurrency  = 0;
      currentEpisode = 0;

      skill      = 0.1f;
      skillModifier = 1.0f;

      totalPoints = 0;
      // The grid and cached total are both zeroed below, so the cache is already correct and need
      // not be marked dirty.
      totalPointsDirty  = false;

      for( int i = 0; i < 8; ++i ) {
         for( int j = 0; j < 6; ++j ) {

            pointsInEvents[i,j] = 0;
         }
      }
   }

   private int CalcTotalPoints()
   {
      // Writes the cached field as it sums and also returns it, so the caller's assignment stores
      // the same value.
      totalPoints = 0;
      for( int i = 0; i < 8; ++i ) {
         for( int j = 0; j < 6; ++j ) {

            totalPoints += pointsInEvents[i,j];
         }
      }

      totalPointsDirty = false;
      return totalPoints;
   }

   #region money
   public void AddMoney( int amount )
   {
      mainCurrency += amount;
      Debug.Log( "Added " + amount + " credits. The user has " + mainCurrency + " credits in total" );
   }

   public bool SubstractMoney( int amount )
   {
      // The assert reports a shortfall in debug builds; the check below still refuses it and
      // leaves the balance unchanged.
      DebugUtils.Assert( mainCurrency >= amount, "Not enough money to do the money substraction!: " + mainCurrency + " < " + amount );

      if( mainCurrency < amount ) {
         return false;
      }

      this.mainCurrency -= amount;
      return true;
   }
   #endregion money

   #region ISerializable implementation
   public void Serialize( IBasicSerializer serializer, string attribName )
   {
      serializer.StartObject( attribName );

      serializer.Serialize( "mainCurrency", mainCurrency );
      serializer.Serialize( "altCurrency", altCurrency );
      serializer.Serialize( "currentEpisode", currentEpisode );
      serializer.Serialize( "skill", skill );
      serializer.Serialize( "skillModifier", skillModifier );
      serializer.Serialize( "inGameTutorialPlayed", inGameTutorialPlayed );

      for( int i = 0; i < 8; ++i ) {
         for( int j = 0; j < 6; ++j ) {

            // Keys look like "pointsInEvents[2,5]" and must match the ones Deserialize builds
            // exactly.
            string entryName = "pointsInEvents["+i +","+ j +"]";
            serializer.Serialize( entryName, pointsInEvents[i,j] );
         }
      }

      serializer.EndObject( attribName );
   }

   public bool Deserialize( IBasicDeserializer deserializer )
   {
      // returnValue is never changed, so loading reports success whatever the individual reads
      // return.
      bool returnValue = true;

      deserializer.Deserialize( "mainCurrency", ref mainCurrency );
      deserializer.Deserialize( "altCurrency", ref altCurrency );
      deserializer.Deserialize( "currentEpisode", ref currentEpisode );
      deserializer.Deserialize( "skill", ref skill );
      deserializer.Deserialize( "skillModifier", ref skillModifier );
      deserializer.Deserialize( "inGameTutorialPlayed", ref inGameTutorialPlayed );

      for( int i = 0; i < 8; ++i ) {
         for( int j = 0; j < 6; ++j ) {

            string entryName = "pointsInEvents["+i +","+ j +"]";
            // Starts at 0 for each cell, so a read that leaves it untouched stores 0 rather than
            // the previous cell's value.
            int points = 0;
            deserializer.Deserialize( entryName, ref points );

            pointsInEvents[i,j] = points;
         }
      }
      
      // The grid was replaced, so the total must be summed again before the next line reads
      // TotalPoints.
      totalPointsDirty = true;

      // The stored currentEpisode is overridden by the value derived from the loaded points.
      this.currentEpisode = Mathf.Min( TotalPoints / GameConstants.NumPointsToUnlockEpisode, 7 );

      return returnValue;
   }
   #endregion ISerializable implementation


   #region rewards and skill
   protected void UpdateSkillAfterRace( int finishPos, RaceType raceType )
   {
      // Time attack and time trial results leave both skill and its modifier unchanged.
      if( raceType != RaceType.TimeAttack && raceType != RaceType.TimeTrial ) {

         // Starting at modifier 1.0, a win adds 0.05 and raises the modifier to 1.25. The next win
         // adds 0.0625. Then a fourth place (index 3) subtracts 0.025 unscaled and drops the
         // modifier to 1.0.
         float skillGain = SkillIncPerPosition[finishPos];

         // if the result was good, multiply the skill by the skill modifier
         if( skillGain > 0.0f ) {
            skillGain *= skillModifier ;
         }
         skill += skillGain;

         skillModifier = Mathf.Clamp( skillModifier + SkillModifierIncPerPosition[finishPos], MinSkillModifier, MaxSkillModifier );
      }
   }

   public static int GetMoneyReward( GameSetupInfo setupInfo )
   {
      int finishPosIndex  = setupInfo.Results.FinishingPositions[0];
      // Event index 5 is the last of the 6 events in an episode.
      bool raceCompleted  = setupInfo.CareerEventIndex == 5;
      RaceType raceType   = setupInfo.RaceType;
      
      CareerProgressTable.CareerRaceEntry raceEntry = GameDatabase.Instance.Career[setupInfo.CareerEpisode, setupInfo.CareerEventIndex];
      int firstRaceReward = raceEntry.firstPositionReward;

      int moneyReward   = GameConstants.CalcMoneyRewardForPlayer( firstRaceReward, finishPosIndex, raceCompleted, raceType );

      // add some money for the coins collected
      int coinsReward   = GameConstants.MoneyRewardPerCoinCollected * setupInfo.Results.NumCoinsCollected;
      moneyReward       += coinsReward;

      return moneyReward;
   }
   #endregion rewards and skill
}
