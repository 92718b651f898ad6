/*
 * Holds four float difficulty tuning values with defaults set by the constructor. It copies them
 * from another instance and reads and writes them through ISerializable under their property
 * names.
 */
using UnityEngine;

public class DifficultyConfig : ISerializable
{
   public DifficultyConfig()
   {
      Difficulty = 0.5f;
      MaxOffsetUp = 0.25f;
      MaxOffsetDown = 0.25f;
      TargetsOffset = 0.0f;
   }

   public float Difficulty
   {
      get;
      set;
   }


   public float MaxOffsetUp
   {
      get;
      set;
   }

   public float MaxOffsetDown
   {
      get;
      set;
   }

   public float TargetsOffset
   {
      get;
      set;
   }


   /// <summary>
   /// other must not be null; all four values are copied.
   /// </summary>
   public void CopyFrom( DifficultyConfig other )
   {
      this.Difficulty = other.Difficulty;
      this.MaxOffsetUp = other.MaxOffsetUp;
      this.MaxOffsetDown = other.MaxOffsetDown;
      this.TargetsOffset = other.TargetsOffset;
   }

   #region ISerializable implementation
   public void Serialize( IBasicSerializer serializer, string attribName )
   {
      serializer.StartObject( attribName );

      serializer.Serialize( "Difficulty", Difficulty );
      serializer.Serialize( "MaxOffsetUp", MaxOffsetUp );
      serializer.Serialize( "MaxOffsetDown", MaxOffsetDown );
      serializer.Serialize( "TargetsOffset", TargetsOffset );

      serializer.EndObject( attribName );
   }

   public bool Deserialize( IBasicDeserializer deserializer )
   {
      bool returnValue = true;

      // One temporary serves all four reads. If a read leaves it untouched, that property gets the
      // previous property's value, or 0 for the first.
      float value = 0.0f;
      // The call sits before &&, so each read runs even after an earlier one fails, and the result
      // is false if any fails.
      returnValue = deserializer.Deserialize( "Difficulty", ref value ) && returnValue;
      this.Difficulty = value;

      returnValue = deserializer.Deserialize( "MaxOffsetUp", ref value ) && returnValue;
      this.MaxOffsetUp = value;

      returnValue = deserializer.Deserialize( "MaxOffsetDown", ref value ) && returnValue;
      this.MaxOffsetDown = value;

      returnValue = deserializer.Deserialize( "TargetsOffset", ref value ) && returnValue;
      this.TargetsOffset = value;

      return returnValue;
   }
   #endregion
}
