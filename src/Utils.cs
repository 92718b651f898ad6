using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Class that contains miscConvenience util functions
/// </summary>
public class Utils
{
    public const float Epsilon = 0.00001f;
    public const float kmhToMs = 1.0f / 3.6f;

    public static float KmhToMs(float kmh)
    {
        // 1 m/s is 3.6 km/h, so 36 km/h gives 10 m/s.
        float ms = kmh * kmhToMs;
        return ms;
    }

    public static float MsToKmh(float ms)
    {
        float kmh = ms * 3.6f;
        return kmh;
    }

    public static float MphToMs(float mh)
    {
        // 1 mph is 0.44704 m/s; 2.2369363 is its inverse.
        float ms = mh * 0.44704f;
        return ms;
    }

    public static float MsToMph(float ms)
    {
        float mh = ms * 2.2369363f;
        return mh;
    }

    /// <summary>
    /// Converts a hexadecimal number (as a string value) to a colour number, without 
    /// taking into consideration the first byte.
    /// </summary>
    /// <param name="colAsHex">Colour as hexadecimal.</param>
    /// <returns>The color</returns>
    public static Color ParseHexCol(string colAsHex)
    {
        // Unparsable input yields opaque black, since Color(r,g,b) sets alpha to 1.
        Color theCol = new Color(0f, 0f, 0f);
        uint hex;
        if (TryParseHex(colAsHex, out hex))
        {
            // Only the low 24 bits are used, so any alpha byte in front is ignored; for example,
            // "FF8000" gives r=1, g≈0.502, b=0.
            uint R = (hex & 0xFF0000) >> 16;
            uint G = (hex & 0x00FF00) >> 08;
            uint B = (hex & 0x0000FF) >> 00;
            theCol.r = ((float)R) / 255.0f;
            theCol.g = ((float)G) / 255.0f;
            theCol.b = ((float)B) / 255.0f;
        }

        return theCol;
    }
    
    /// <summary>
    /// Converts a hexadecimal number (as a string value) to a colour number, taking into consideration the first byte.
    /// </summary>
    /// <param name="colAsHex">Colour as hexadecimal.</param>
    /// <returns>The Color and corresponding Alpha from string</returns>
    public static Color ParseHexColAlpha(string colAsHex)
    {
        // On failure, alpha stays 1; on success, all four bytes are read as AARRGGBB, so a
        // six-digit string gets alpha 0.
        Color theCol = new Color(0f, 0f, 0f);
        uint hex;
        if (TryParseHex(colAsHex, out hex))
        {
            uint A = (hex & 0xFF000000) >> 24;
            uint R = (hex & 0x00FF0000) >> 16;
            uint G = (hex & 0x0000FF00) >> 08;
            uint B = (hex & 0x000000FF) >> 00;
            theCol.a = ((float)A) / 255.0f;
            theCol.r = ((float)R) / 255.0f;
            theCol.g = ((float)G) / 255.0f;
            theCol.b = ((float)B) / 255.0f;
        }
        
        return theCol;
    }

    private static bool TryParseHex(string str, out uint num)
    {
        int offset = 0;
        // Only a lowercase "0x" prefix is skipped; "0X" fails because X is not a hex digit.
        if (str.Length >= 2 && str[0] == '0' && str[1] == 'x')
        {
            offset = 2;
        }

        num = 0;
        // An empty string, or a bare "0x", parses as 0 and succeeds; more than eight digits shift
        // the high bits out silently.
        for (int i = offset; i < str.Length; ++i)
        {
            int val;
            if (!ValidHexNumChar(str[i], out val))
            {
                return false;
            }

            // Each digit shifts in 4 bits, so "1F" gives 0x1 << 4 + 15 = 31.
            num <<= 4;
            num += (uint)val;
        }
        return true;
    }

    private static bool ValidHexNumChar(char c, out int val)
    {
        bool isValid;
        if (c >= '0' && c <= '9')
        {
            val = c - '0';
            isValid = true;
        }
        else if (c >= 'A' && c <= 'F')
        {
            val = 10 + (c - 'A');
            isValid = true;
        }
        else if (c >= 'a' && c <= 'f')
        {
            val = 10 + (c - 'a');
            isValid = true;
        }
        else
        {
            val = -1;
            isValid = false;
        }
        return isValid;
    }

    /// <summary>
    /// Hash function so that we can hash strings and uints everywhere!
    /// </summary>
    public static uint Hash(string str)
    {
        // A null string hashes to 0, the same as an empty string; uint arithmetic wraps silently.
        uint hash = 0;

        if (str != null)
        {
            for (int i = 0; i < str.Length; ++i)
            {
                hash += str[i];
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }

            // Final mixing steps spread the bits of the last characters across the whole hash.
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
        }

        return hash;
    }

    /// <summary>
    /// Converts a time value to a string in the form mm:ss.cc (where c = centiseconds)
    /// </summary>
    public static string TimeToString(float timeInSecs)
    {
        // Negative times show as 0:00.00; minutes are not capped, so 3725.5 s gives "62:05.50".
        float gameTime = Mathf.Max(0f, timeInSecs);
        int wholeSecs = (int)(gameTime);
        int minutes = wholeSecs / 60;
        int seconds = wholeSecs % 60;
        // Truncates rather than rounds, so 1.999 shows as .99.
        int centiSeconds = (int)(gameTime * 100) % 100;
        string time = string.Format("{0}:{1:00}.{2:00}", minutes, seconds, centiSeconds);
        return time;
    }

    /// <summary>
    /// Converts a time value to a string in the form h:mm:ss
    /// </summary>
    public static string TimeToStringHMS(float timeInSecs)
    {
        float gameTime = Mathf.Max(0f, timeInSecs);
        int wholeSecs = (int)(gameTime);
        int minutes = wholeSecs / 60;
        // For example, 3725 s gives 1:02:05.
        int hours = minutes / 60;
        minutes %= 60;
        int seconds = wholeSecs % 60;
        string time = string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds);
        return time;
    }

    /// <summary>
    /// Loads contents of a file as an array of bytes.
    /// </summary>
    /// <param name="path">The full path of the file.</param>
    /// <returns>Contents of file in an array of bytes. Null if the file cannot be read.</returns>
    public static byte[] LoadFileContents(string path)
    {
        FileStream file = null;
        byte[] fileContents = null;

        try
        {
            file = new FileStream(path, FileMode.Open, FileAccess.Read);

            // load contents in chunks and store them in a list
            int BLOCK_SIZE = 4096; // read block size - 4K sounds good for now
            // Each loop reads one 4096-byte block; a short read ends the loop, so a short read
            // before the end of the file truncates the contents.
            const int MAX_BLOCK_SIZE = 4096; // maximum read block size
            List<byte> contentsList = new List<byte>(MAX_BLOCK_SIZE);
            
            while (BLOCK_SIZE == MAX_BLOCK_SIZE)
            {
                byte[] aux = new byte[MAX_BLOCK_SIZE];
                BLOCK_SIZE = file.Read(aux, 0, MAX_BLOCK_SIZE);
                if (BLOCK_SIZE == MAX_BLOCK_SIZE)
                {                    
                    contentsList.AddRange(aux);                                        
                }
                else
                {
                    // last block, avoid junk on the last read by reading as many bytes as have been read
                    for (int i = 0; i < BLOCK_SIZE; ++i)
                    {
                        contentsList.Add(aux[i]);
                    }
                }
            }
            fileContents = contentsList.ToArray();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error loading contents of file " + path + ": " + e.ToString());
            fileContents = null;
        }

        // Closed outside the try block so the stream is released even after an exception.
        if (file != null)
        {
            file.Close();
        }

        return fileContents;
    }

    /// <summary>
    /// Methods to pack integers into a byte array, assuming the array is big enough and that the integers
    /// are stored in LITTLE ENDIAN.     
    /// </summary>    
    public static void PackToByteArray(byte[] msg, int val, ref int offset)
    {
        // BitConverter follows the machine's byte order, so little-endian holds only on
        // little-endian hardware; the offset moves forward by the size of the type.
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, uint val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, short val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, ushort val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, long val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, ulong val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }   
    
    public static void PackToByteArray(byte[] msg, float val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, double val, ref int offset)
    {
        byte[] aux = BitConverter.GetBytes(val);
        for (int i = 0; i < aux.Length; ++i)
        {
            msg[offset] = aux[i];
            ++offset;
        }
    }

    public static void PackToByteArray(byte[] msg, bool val, ref int offset)
    {
        msg[offset] = val ? (byte)1 : (byte)0;
        ++offset;
    }

    /// <summary>
    /// Store 1 byte for value 'val' in 'data' from 'offset'.
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="val"></param>
    /// <param name="offset"></param>
    public static void PackToByteArray(byte[] msg, byte val, ref int offset)
    {
        msg[offset] = val;
        ++offset;
    }

    public static bool UnpackFromArray(byte[] array, out byte val, ref int offset)
    {
        // Checks only that enough bytes remain; on failure, val is 0 and the offset is left
        // unchanged so the caller can stop.
        bool success = (array.Length >= (offset + 1));
        if (success)
        {
            val = array[offset];
            ++offset;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out bool val, ref int offset)
    {
        bool success = (array.Length >= (offset + 1));
        if (success)
        {
            // Any non-zero byte reads as true.
            val = (array[offset] == 0) ? false : true;
            ++offset;
        }
        else
        {
            val = false;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out short val, ref int offset)
    {
        bool success = (array.Length >= (offset + 2));
        if (success)
        {
            val = BitConverter.ToInt16(array, offset);
            offset += 2;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out ushort val, ref int offset)
    {
        bool success = (array.Length >= (offset + 2));
        if (success)
        {
            val = BitConverter.ToUInt16(array, offset);
            offset += 2;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out int val, ref int offset)
    {
        bool success = (array.Length >= (offset + 4));
        if (success)
        {
            val = BitConverter.ToInt32(array, offset);
            offset += 4;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out uint val, ref int offset)
    {
        bool success = (array.Length >= (offset + 4));
        if (success)
        {
            val = BitConverter.ToUInt32(array, offset);
            offset += 4;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out long val, ref int offset)
    {
        bool success = (array.Length >= (offset + 8));
        if (success)
        {
            val = BitConverter.ToInt64(array, offset);
            offset += 8;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out ulong val, ref int offset)
    {
        bool success = (array.Length >= (offset + 8));
        if (success)
        {
            val = BitConverter.ToUInt64(array, offset);
            offset += 8;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out float val, ref int offset)
    {
        bool success = (array.Length >= (offset + 4));
        if (success)
        {
            val = BitConverter.ToSingle(array, offset);
            offset += 4;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    public static bool UnpackFromArray(byte[] array, out double val, ref int offset)
    {
        bool success = (array.Length >= (offset + 8));
        if (success)
        {
            val = BitConverter.ToDouble(array, offset);
            offset += 8;
        }
        else
        {
            val = 0;
        }
        return success;
    }

    /// <summary>
    /// Convert the given float value in range [0..1] range into an 
    /// U8 byte 
    /// </summary>
    public static byte Convert01FloatToByte(float f)
    {
        float clampedF = Mathf.Clamp01(f);

        // get the equivalent U8 range
        clampedF *= 255;

        // store the value as U8
        byte ret = (byte)Mathf.RoundToInt(clampedF);
        return ret;
    }

    /// <summary>
    /// Convert the given byte value into a float in the range [0..1]
    /// </summary>
    public static float ConvertByteTo01Float(byte b)
    {
        float ret = (float)b;
        ret /= 255.0f;
        return ret;
    }

    public static short ConvertNormalizedFloatToShort(float f, float min, float max)
    {
        // convert to [-1..1] range
        float halfRange = (max + min) / 2.0f;
        float normalizedFloat = (f - halfRange) / (max - halfRange);
        normalizedFloat = Mathf.Clamp(normalizedFloat, -1.0f, 1.0f);

        // convert to the S16 size range
        normalizedFloat *= (float)Int16.MaxValue;

        // store the value as S16
        short ret = (short)Mathf.RoundToInt(normalizedFloat);        
        return ret;
    }

    public static float ConvertShortToNormalizedFloat(short s, float min, float max)
    {
        // convert to [0..1] range
        float ret = (float)s;
        // Round trip for min=0, max=10: 16384 becomes 0.50002 and then 7.5002, a small error from
        // the 32767 scale.
        ret /= (float)Int16.MaxValue;
        ret = (ret + 1) * 0.5f;

        // convert to the original range
        ret = Mathf.Lerp(min, max, ret);
        return ret;
    }

    public static ushort ConvertNormalizedPositiveFloatToUShort(float f, float max)
    {
        // normalize to a [0..1] range
        float newf = f / max;
        newf = Mathf.Clamp01(newf);

        // convert to the U16 range
        newf *= (float)UInt16.MaxValue;

        // store the value as U16
        ushort ret = (ushort)Mathf.RoundToInt(newf);
        return ret;
    }

    public static float ConvertUShortToNormalizedPositiveFloat(ushort s, float max)
    {
        float ret = (float)s;
        ret /= (float)UInt16.MaxValue;
        ret *= max;
        return ret;
    }

    public static byte ConvertNormalizedFloatToByte(float f, float min, float max)
    {
        // convert to [0..1] range
        float newf = (f - min) / (max - min);
        newf = Mathf.Clamp01(newf);

        // convert to the U8 size range
        newf *= (float)Byte.MaxValue;

        // store the value as U8
        byte ret = (byte)Mathf.RoundToInt(newf);
        return ret;
    }

    public static float ConvertByteToNormalizedFloat(byte b, float min, float max)
    {
        // convert from [0..1] range to a normalized (i.e original range) value
        float newf = (float)b;
        newf /= (float)Byte.MaxValue;        
        return Mathf.Lerp(min, max, newf);
    }

    /// <summary>
    /// invMaxPrecision is the number of steps per unit: f=2.345 with 100 gives 200 + 35 = 235;
    /// negatives keep the sign in both parts.
    /// </summary>
    public static int ConvertToFixedPoint(float f, int invMaxPrecision)
    {
        //get integer and fractional parts
        int i = (int)f;
        float frac = f - i;

        // move frac to invMaxPrecisionRange
        frac *= (float)invMaxPrecision;

        // get difference to i
        int diff = Mathf.RoundToInt(frac);

        // build our fixedpoint value
        int fixedPoint = i * invMaxPrecision + diff;

        return fixedPoint;
    }

    public static float ConvertFromFixedPoint(int i, int invMaxPrecision)
    {
        // get integer and fractional parts
        int integer = i / invMaxPrecision;
        int diff = i % invMaxPrecision;

        // move diff to [0..1] range
        float frac = (float)diff / (float)invMaxPrecision;

        // build our float value
        float fValue = frac + integer;

        return fValue;
    }

    private static KeyCode[] allKeyCodes = null;
    /// <summary>
    /// Returns any keycode peesed, or none if there were none
    /// </summary>
    public static KeyCode FetchKey()
    {
        if (allKeyCodes == null)
        {
		    // Cached because Enum.GetValues allocates; the first held key in enum order wins.
		    allKeyCodes = (KeyCode[]) Enum.GetValues( typeof( KeyCode ) );
        }

		for ( int i = 0; i < allKeyCodes.Length; ++i )
		{
			if ( Input.GetKey( allKeyCodes[i] ) )
			{
				return allKeyCodes[i];
			}
		}

		return KeyCode.None;
    }

    /// <summary>
    /// Converts a given KeyCode to a more friendlier string that can be displayed as
    /// help (i.e LeftArrow becomes "Left Arrow").
    /// </summary>
    public static string ConvertToString(KeyCode code)
    {
        string codeAsString = code.ToString();

        // Throws on an empty name; KeyCode names are never empty.
        string theString = string.Empty;
        theString += codeAsString[0];

        // When was the last char (if any!) we added uppercase?
        bool wasUpper = System.Char.IsUpper(theString[0]);

        // convert our keycode to something more friendly, separating through white spaces and
        // converting word init letters into uppercases
        for (int i = 1; i < codeAsString.Length; ++i)
        {
            bool isUpper = System.Char.IsUpper(codeAsString[i]);

            // A space is added only at the switch from lower to upper case, so runs of capitals
            // stay together; for example, LeftArrow becomes "Left Arrow".
            if (isUpper && !wasUpper)
            {
                // add whitepace (i.e this is the init of a word)
                theString += ' ';
            }

            // for during search for _, add a whitespace
            if (codeAsString[i] == '_')
            {
                theString += ' ';
            }
            else 
            {
                // add the char
                theString += codeAsString[i];
            }
            wasUpper = isUpper;
        }

        return theString;
    }

    /// <summary>
    /// Helper method that finds the first child component of a given object (including itself)
    /// </summary>
    /// <param name="obj">Source object</param>
    public static T GetComponentInChildren<T>(GameObject obj, bool includeInactive) where T: Component
    {
        // Unity includes obj itself in the search, so a component on obj is returned ahead of its
        // children; null if none is found.
        T theComponent = null;
        T[] childComponents = obj.GetComponentsInChildren<T>(includeInactive);
        if ((childComponents != null) && (childComponents.Length > 0))
        {
            // we'll use the first one
            theComponent = childComponents[0];
        }
        return theComponent;        
    }

    public static T GetComponentInChildren<T>(MonoBehaviour obj, bool includeInactive) where T : Component
    {
        T theComponent = null;
        T[] childComponents = obj.GetComponentsInChildren<T>(includeInactive);
        if ((childComponents != null) && (childComponents.Length > 0))
        {
            // we'll use the first one
            theComponent = childComponents[0];
        }
        return theComponent;
    }
    

    /// <summary>
    /// Helper function that iterates through the object *and all its children* and sets its layer to a new one.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, string layerName)
    {
        // An unknown layer name gives -1, which is passed straight to the int overload.
        int newLayer = LayerMask.NameToLayer(layerName);
        SetLayerRecursively(obj, newLayer);        
    }

    /// <summary>
    /// Helper function that iterates through the object *and all its children* and sets its layer to a new one.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer);            
        }
    }

    /// <summary>
    /// Helper method that draws a circle in gizmos centered around pos, with the given normal and 
    /// a certain radius, where normal is the normal to the circle surface                
    /// </summary>
    public static void DrawGizmosCircle(Vector3 pos, Vector3 normal, float radius)
    {
        DrawGizmosCircle(pos, normal, radius, 16);
    }

    /// <summary>
    /// Helper method that draws a circle in gizmos centered around pos, with the given normal and 
    /// a certain radius, where normal is the normal to the circle surface. The numSteps indicate how
    /// many steps are to be used when drawing the circle (more steps, smoother circle, but possibly slower)
    /// </summary>
    public static void DrawGizmosCircle(Vector3 pos, Vector3 normal, float radius, int numSteps)
    {
        Vector3 forward; // forward
        Vector3 side;    // side
        Vector3 up = Vector3.up;

        // When the normal is parallel to world up, the cross product degenerates, so a fixed X/Z
        // basis is used instead.
        if (1.0f - Mathf.Abs(Vector3.Dot(normal, up)) < Mathf.Epsilon)
        {
            // up and normal are too close to each other, use world x as perpendicular vector
            forward = Vector3.right;
            side = Vector3.forward;
        }
        else
        {
            // calculate the perpendicular vector to both normal and up (this represents the
            // 'local forward')
            forward = Vector3.Cross(normal, up).normalized;

            // similarly, use normal and forward to find the 'local side'
            side = Vector3.Cross(forward, normal).normalized;
        }

        // step is calculated using the fact that a circle is 360 degress, or 2 pi rads
        float angle = 0;
        float angleStep = (2.0f * Mathf.PI) / numSteps;
        Vector3 prevPoint = pos + radius * forward;
        // Runs numSteps+1 segments, so the last one is drawn over the first; the start point is
        // angle 0 on forward.
        for (int i = 0; i < numSteps + 1; i++)
        {
            angle += angleStep;
            float x = radius * Mathf.Sin(angle);
            float y = radius * Mathf.Cos(angle);

            Vector3 curPoint = pos + y * forward + x * side;
            Gizmos.DrawLine(prevPoint, curPoint);

            prevPoint = curPoint;
        }
    }

    /// <summary>
    /// Helper method for when we want to draw an arrow in Gizmos
    /// </summary>
    public static void DrawGizmosArrow(Vector3 pos, Vector3 to)
    {
        DrawGizmosArrow(pos, to, 0.2f);
    }

    public static void DrawGizmosArrow(Vector3 pos, Vector3 to, float arrowSize)
    {
        // Do not draw zero length arrows
        Vector3 dir = to - pos;
        float len = dir.magnitude;
        if (len <= 0)
        {
            return;
        }

        // for drawing the arrow head, we need to find a pependicular vector to our point,
        // to find this vector we check if the forward vector is close to forward (i.e 0,0,1), and
        // in that case we use right in order to avoid singulariries in the cross products
        Vector3 crossVec;
        Vector3 forwardVec = new Vector3(0.0f, 0.0f, 1.0f);
        // Catches dir being parallel to world Z, where the cross product with Z would be zero.
        if (len - Mathf.Abs(Vector3.Dot(dir, forwardVec)) < Utils.Epsilon)
        {
            crossVec = new Vector3(1.0f, 0.0f, 0.0f);
        }
        else
        {
            // find the normalized normal, which will provide a valid crossVec
            crossVec = Vector3.Cross(dir, forwardVec).normalized;            
        }

        // Head half-width is arrowSize*len/2; with the default of 0.2 on a 10-unit arrow, the head
        // starts 8 units out and is 2 units wide.
        Vector3 arrowMov = 0.5f * arrowSize * len * crossVec;

        Vector3 v1 = pos + (1.0f - arrowSize) * dir + arrowMov;
        Vector3 v2 = pos + (1.0f - arrowSize) * dir - arrowMov;

        Gizmos.DrawLine(pos, to);
        Gizmos.DrawLine(to, v1);
        Gizmos.DrawLine(to, v2);
        Gizmos.DrawLine(v1, v2);
    }
}
