/*
 * Holds the user's graphics options: reflection, shadow and MSAA levels as clamped indices into
 * static name tables, plus two linked post-effect flags. It persists them through ISerializable.
 * Defaults come from Unity's current quality level. ApplySettings pushes the shadow and
 * anti-aliasing choices into QualitySettings and runs again after every load.
 * SetCameraRenderingPath is a separate static helper that picks deferred lighting only at quality
 * level 2.
 */
using UnityEngine;

public class CustomQualitySettings : ISerializable
{
   public static string[] ReflectionsLevelNames = { "Low", "Medium", "High" };
   public static string[] ShadowsLevelNames = { "Disabled", "Medium", "High" };
   public static string[] AntiAliasLevelNames = { "Disabled", "2x MSAA", "4x MSAA", "8x MSAA" };

   /// <summary>
   /// Parallel to AntiAliasLevelNames: index 1 means 2 samples and index 0 means none.
   /// </summary>
   public static int[] AntiAliasMultiSampleLevels = { 0, 2, 4, 8 };

   private int reflectionsQualityLevel;
   private int shadowsQualityLevel;
   private int antiAliasLevel;

   private bool outlinesEnabled = true;
   private bool depthOfFieldEnabled = true;


   public int ReflectionsQualityLevel
   {
      get
      {
         return reflectionsQualityLevel;
      }

      set
      {
         // Clamped to the name table, so setting 5 stores 2 and the name lookups stay in range.
         reflectionsQualityLevel = Mathf.Clamp( value, 0, ReflectionsLevelNames.Length - 1 );
      }
   }

   public int ShadowsQualityLevel
   {
      get
      {
         return shadowsQualityLevel;
      }

      set
      {
         shadowsQualityLevel = Mathf.Clamp( value, 0, ShadowsLevelNames.Length - 1 );
      }
   }

   public int AntiAliasLevel 
   {
      get
      {
         return antiAliasLevel;
      }
   
      set
      {
         antiAliasLevel = Mathf.Clamp( value, 0, AntiAliasLevelNames.Length - 1 );
      }
   }

   public bool OutlinesEnabled
   {
      get
      {
         return outlinesEnabled;
      }
      set
      {
         outlinesEnabled = value;
         // Turning outlines off also turns depth of field off; turning outlines back on does not
         // restore it.
         if( !outlinesEnabled ) {

            depthOfFieldEnabled = false;
         }
      }
   }

   public bool DepthOfFieldEnabled 
   {
      get
      {
         return depthOfFieldEnabled;
      }
   
      set
      {
         // Depth of field can only be on while outlines are on.
         if( outlinesEnabled ) {

            depthOfFieldEnabled = value;
         }
         else {

            depthOfFieldEnabled = false;
         }
      }
   }

   public string ReflectionsQualityLevelName
   {
      get { return ReflectionsLevelNames[ reflectionsQualityLevel ]; }
   }

   public string ShadowsQualityLevelName
   {
      get { return ShadowsLevelNames[ shadowsQualityLevel ]; }
   }

   public string AntiAliasLevelName
   {
      get { return AntiAliasLevelNames[ antiAliasLevel ]; }
   }



   public CustomQualitySettings()
   {
      int qualitySettingsLevel = QualitySettings.GetQualityLevel();

      // Reflections are capped at index 1, while shadows and anti-aliasing take the quality level
      // directly. Level 2 gives medium reflections, high shadows and 4x MSAA.
      reflectionsQualityLevel    = Mathf.Min( qualitySettingsLevel, 1 );  // reflections medium/high
      shadowsQualityLevel        = qualitySettingsLevel;
      antiAliasLevel             = qualitySettingsLevel;
   }


   public void ApplySettings()
   {
      // A shadow level outside 0 to 2 leaves the current shadow settings as they are. Reflections and
      // the two flags are read where they apply: ReflectionsUpdater, EdgeDetectPostProcess, AutoAdjustDoF.
      switch( shadowsQualityLevel ) {
         case 0:
         {
            QualitySettings.shadowDistance = 0.0f;
            QualitySettings.shadowCascades = 0;
            break;
         }

         case 1:
         {
            QualitySettings.shadowDistance = 100.0f;
            QualitySettings.shadowCascades = 2;
            break;
         }

         case 2:
         {
            QualitySettings.shadowDistance = 150.0f;
            QualitySettings.shadowCascades = 4;
            break;
         }
      }

      // The index is mapped to a sample count, so level 3 sets 8 samples.
      QualitySettings.antiAliasing = AntiAliasMultiSampleLevels[ antiAliasLevel ];
   }

   #region ISerializable implementation

   public void Serialize( IBasicSerializer serializer, string attribName )
   {
      serializer.StartObject( attribName );
      {
         serializer.Serialize( "reflectionsQualityLevel", reflectionsQualityLevel );
         serializer.Serialize( "shadowsQualityLevel", shadowsQualityLevel );
         serializer.Serialize( "antiAliasLevel", antiAliasLevel );

         serializer.Serialize( "outlinesEnabled", outlinesEnabled );
         serializer.Serialize( "depthOfFieldEnabled", depthOfFieldEnabled );
      }
      serializer.EndObject( attribName );
   }

   public bool Deserialize( IBasicDeserializer deserializer )
   {
      bool returnValue = true;

      // The read comes before &&, so every field is still read after an earlier failure, and the
      // result is false if any read fails.
      returnValue = deserializer.Deserialize( "reflectionsQualityLevel", ref reflectionsQualityLevel ) && returnValue;
      returnValue = deserializer.Deserialize( "shadowsQualityLevel", ref shadowsQualityLevel ) && returnValue;
      returnValue = deserializer.Deserialize( "antiAliasLevel", ref antiAliasLevel ) && returnValue;

      returnValue = deserializer.Deserialize( "outlinesEnabled", ref outlinesEnabled ) && returnValue;
      returnValue = deserializer.Deserialize( "depthOfFieldEnabled", ref depthOfFieldEnabled ) && returnValue;

      // Loaded values go straight into the fields, so the setters' clamping and the outline and
      // depth-of-field link are not applied here.
      ApplySettings();

      return returnValue;
   }
   #endregion ISerializable implementation

   public static void SetCameraRenderingPath( Camera camera )
   {
      if( camera == null ) {
         return;
      }

      // Only quality level 2 uses deferred lighting; every other level uses forward rendering.
      switch( QualitySettings.GetQualityLevel() ) {

         case 2:
            camera.renderingPath = RenderingPath.DeferredLighting;
            break;

         default:
            camera.renderingPath = RenderingPath.Forward;
            break;
      }
   }
}
