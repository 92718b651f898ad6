/*
 * Keeps a ring buffer of the last bufferSize frame durations, fed from Time.deltaTime in Update.
 * The average, shortest and longest durations and their FPS inverses are computed from that buffer
 * on each read. Before Start allocates the buffer, every duration property returns 1, so every FPS
 * reads 1. The buffer starts zeroed, so until it has filled once, the zeros lower the average and
 * MinFrameDuration is 0, which makes MaxFPS infinite.
 */
using UnityEngine;

public class FPSCalculator : MonoBehaviour {

    public float AverageFrameDuration {
        get {
            if (frameTimes == null) {
                return 1.0f;
            }

            float average = 0.0f;
            foreach (float duration in frameTimes) {
                average += duration;
            }

            // Divides by the whole buffer length, zeros included. With ten 0.02 s frames and ten
            // unused slots, the average is 0.01 and AverageFPS reports 100 instead of 50.
            float averageDuration = average / frameTimes.Length;
            return averageDuration;
        }
    }

    public float MaxFrameDuration {
        get {
            if (frameTimes == null) {
                return 1.0f;
            }

            float maximum = 0.0f;
            foreach (float duration in frameTimes) {
                if (duration > maximum) {
                    maximum = duration;
                }
            }

            return maximum;
        }
    }

    public float MinFrameDuration {
        get {
            if (frameTimes == null) {
                return 1.0f;
            }

            // Starts at float.MaxValue so that the first entry always replaces it.
            float minimum = float.MaxValue;
            foreach (float duration in frameTimes) {
                if (duration < minimum) {
                    minimum = duration;
                }
            }

            return minimum;
        }
    }

    public float AverageFPS {
        get {
            return 1.0f / AverageFrameDuration;
        }
    }

    /// <summary>
    /// The lowest FPS comes from the longest frame, so MinFPS uses MaxFrameDuration and MaxFPS uses
    /// MinFrameDuration.
    /// </summary>
    public float MinFPS {
        get {
            return 1.0f / MaxFrameDuration;
        }
    }

    public float MaxFPS {
        get {
            return 1.0f / MinFrameDuration;
        }
    }

    /// <summary>
    /// Ring buffer; nextIndex points at the oldest entry, which the next Update overwrites.
    /// </summary>
    private float[] frameTimes;

    /// <summary>
    /// Read only in Start, so changing it later does not resize the buffer. With 0, Update throws
    /// when it indexes the empty array.
    /// </summary>
    public int bufferSize = 20;

    private int  nextIndex;

	// Use this for initialization
	void Start () {
        frameTimes = new float[bufferSize];
        for(int i = 0; i < frameTimes.Length; ++i) {
            frameTimes[i] = 0.0f;
        }
	}
	
	// Update is called once per frame
	void Update () {
        frameTimes[nextIndex] = Time.deltaTime;
        // Wraps to 0 after the last slot, so with size 20 the 21st frame overwrites the first.
        nextIndex = (nextIndex + 1) % frameTimes.Length;
	}
}
