/*
 * Builds AI racer names by pairing a first name with a surname, starting each array at a random
 * index and stepping through both by a fixed stride, and keeps a pool of these names for lookup by
 * index. The static constructor seeds the generator from the rendered frame count and fills the
 * pool with 8 names. PoolPlayerNames clears and refills the pool, and GetPoolName wraps any index
 * onto it.
 */
using System.Collections.Generic;

public static class AIPlayerNames
{
   public const int PrimeIncNumber = 53;


   static System.Random random;
   static string[] names;
   static string[] surnames;
   static List<string> playerNames;

   static AIPlayerNames()
   {
      playerNames = new List<string>( 8 );

      int randomSeed = UnityEngine.Time.renderedFrameCount;
      random = new System.Random( randomSeed );

      names = new string[]{
         "Ian", "Edd", "Craig", "Count", "Billy", "Mike", "Don", "Nina", "Liam", "Dick", "Tony", "Sarah", "Charlie", "Alex"
      };


      surnames = new string[]{
         "McSpeed", "Phillips", "Rapido", "Turbo", "Boost", "Lightning", "Wind", "Rider", "Barkley", "Rush"
      };

      // for default instantiate names for 8 players
      PoolPlayerNames( 8 );
   }
	



   public static void GenerateListNames( List<string> playerNames, int numPlayers )
   {
      // Next() is never negative, so the remainder is a valid start index for each array.
      int nameIndex = random.Next() % names.Length;
      int surnameIndex = random.Next() % surnames.Length;

      for( int i = 0; i < numPlayers; ++i ) {

         playerNames.Add( names[nameIndex] + " " + surnames[surnameIndex] );

         // The stride of 53 advances names by 11 (mod 14) and surnames by 3 (mod 10). Both are
         // coprime to their lengths, so every entry is visited before one repeats. For example,
         // names go 0, 11, 8, … while surnames go 0, 3, 6, …. A full pair repeats only after 70
         // steps.
         nameIndex = (nameIndex + PrimeIncNumber) % names.Length;
         surnameIndex = (surnameIndex + PrimeIncNumber) % surnames.Length;
      }
   }

   public static void PoolPlayerNames( int numPlayers )
   {
      playerNames.Clear();
      GenerateListNames( playerNames, numPlayers );
   }

   public static string GetPoolName( int index )
   {
      // The index wraps, so index 9 on an 8-name pool gives name 1. An empty pool, from
      // PoolPlayerNames(0), makes the modulo throw.
      string name = playerNames[index % playerNames.Count];
      return name;
   }

}
