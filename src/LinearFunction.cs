/*
 * Piecewise-linear curve. values holds samples at evenly spaced points across the unit range.
 * GetValue maps x from [minX, maxX] into that range, blends the two neighbouring samples, and maps
 * the result into [minY, maxY]. DebugRender draws the axes and the curve inside a screen rectangle
 * through DrawHelper. Its overload also draws a vertical marker at a given x. At least two values
 * are needed, and minX must differ from maxX, or the divisions break.
 */
using UnityEngine;

public class LinearFunction {

    public float minX, minY;
    public float maxX = 1.0f, maxY = 1.0f;

    /// <summary>
    /// The default five samples form a straight ramp from 0 to 1, but both constructors replace
    /// this array.
    /// </summary>
    public float[] values = new float[5] {0.0f, 0.25f, 0.5f, 0.75f, 1.0f};

    public LinearFunction(float[] values) {
        this.values = values;
    }

    public LinearFunction(float[] values, float minX, float maxX, float minY, float maxY) {
        this.values = values;
        this.minX = minX;
        this.maxX = maxX;
        this.minY = minY;
        this.maxY = maxY;
    }

    /// <summary>
    /// Inputs outside [minX, maxX] are clamped, so the curve is flat beyond its ends.
    /// </summary>
    public float GetValue(float x) {
        // Clamp x so it falls between our range.
        x = Mathf.Clamp(x, minX, maxX);
        // Let's transform the value of x from our user space to 0..1 range (unit range)
        float unitValue = (x - minX) / (maxX - minX);

        // Trace with five samples: delta is 0.25. For a unit value of 0.6, segment ends 0.25 and
        // 0.5 are passed, and 0.75 >= 0.6 stops at index 2 with a start of 0.5. The local fraction
        // is (0.6 - 0.5) / 0.25 = 0.4, so the result blends values[2] and values[3] at 0.4, which
        // gives 0.6 with the default array.
        float delta         = 1.0f / (values.Length - 1);
        int index           = 0;
        float currentStart  = 0.0f;
        float currentEnd    = delta;
        for (int i = 0; i < values.Length - 1; ++i) {
            // Forcing the last segment keeps index + 1 inside the array even if float drift in
            // currentEnd leaves it just below 1.
            if (currentEnd >= unitValue || i == values.Length - 2) {
                index = i;
                break;
            }
            currentStart += delta;
            currentEnd   += delta;
        }

        // Clamped for the same drift, so the blend never extrapolates past a segment.
        float localValue = Mathf.Clamp01((unitValue - currentStart) / (currentEnd - currentStart));
        float localFunctionValue = Mathf.Lerp(values[index], values[index+1], localValue);

        // Samples are treated as fractions of the output range: 0.6 with minY 10 and maxY 20 gives
        // 16.
        return Mathf.Lerp(minY, maxY, localFunctionValue);
    }

    public void DebugRender(float left, float right, float top, float bottom) {
        DrawHelper.DrawLine2D(new Vector2(left, top), new Vector2(left, bottom), new Color(0.5f, 0.5f, 0.5f));
        DrawHelper.DrawLine2D(new Vector2(left, bottom), new Vector2(right, bottom), new Color(0.5f, 0.5f, 0.5f));

        float delta = 1.0f / (values.Length - 1);
        float currentStart = 0.0f;
        for (int i = 0; i < values.Length - 1; ++i) {
            
            float v1            = values[i];
            float currentEnd    = currentStart + delta;
            float v2            = values[i + 1];

            float px1   = Mathf.Lerp(left,   right, currentStart);
            float px2   = Mathf.Lerp(left,   right, currentEnd);
            // Samples are plotted directly as fractions of the height, without going through minY
            // and maxY.
            float py1   = Mathf.Lerp(bottom, top,   v1);
            float py2   = Mathf.Lerp(bottom, top,   v2);

            DrawHelper.DrawLine2D(new Vector2(px1,py1), new Vector2(px2, py2), new Color(1, 0, 0));
            currentStart = currentEnd;
        }
    }

    public void DebugRender(float left, float right, float top, float bottom, float x) {
        DebugRender(left, right, top, bottom);

        float y = GetValue(x);

        // Converts x and the result back to unit fractions so the marker lands on the curve drawn
        // by DebugRender. x is not clamped here, so an x outside the range puts the marker outside
        // the rectangle.
        float xUnit = (x - minX) / (maxX - minX);
        float yUnit = (y - minY) / (maxY - minY);

        float pointX = Mathf.Lerp(left, right, xUnit);
        float pointY = Mathf.Lerp(bottom, top, yUnit);

        // Drawn from the bottom axis up to the curve's height at x.
        DrawHelper.DrawLine2D(new Vector2(pointX, bottom), new Vector2(pointX, pointY), new Color(0.25f, 0.25f, 0.25f));
    }
}
