/*
 * Keeps a sliding window of the most recent float samples and maintains their mean, minimum and
 * maximum as each sample arrives. The sum is updated incrementally. Each new sample can lower the
 * minimum or raise the maximum directly, and a full rescan happens only when the evicted oldest
 * sample may have held an extreme. A maxSize of zero or less turns off eviction, so the window
 * grows without limit.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvgCalculator
{
   public const int DefaultQueueSize = 50;

   private int maxSize;
   private List<float> values;

   private float avg;
   private float min;
   private float max;

   private float avgAccum;

   public float Avg { get { return this.avg; } }
   public float Min { get { return this.min; } }
   public float Max { get { return this.max; } }

   public AvgCalculator() : this( DefaultQueueSize )
   {
   }

   public AvgCalculator( int maxSize )
   {
      this.maxSize = maxSize;

      // Only the list's starting capacity falls back to 50; maxSize itself keeps the zero or
      // negative value that disables eviction.
      int defaultCapacity = maxSize > 0 ? maxSize : DefaultQueueSize;
      this.values       = new List<float>( defaultCapacity );
   }

   public void Clear()
   {
      this.values.Clear();

      this.avg          = 0.0f;
      this.min          = 0.0f;
      this.max          = 0.0f;
      this.avgAccum     = 0.0f;
   }


   public void Add( float val )
   {
      bool min  = false;
      bool max  = false;

      if( maxSize > 0 && this.values.Count >= maxSize ) {

         float oldVal = this.values[0];
         this.values.RemoveAt( 0 );

         // If the evicted value equals the current extreme, that extreme may no longer be in the
         // window, so it is rescanned after the new value is added. For example, window [5,3,2] at
         // size 3 plus a 4 evicts 5, and the rescan gives max 4.
         max      = oldVal >= this.max;
         min      = oldVal <= this.min;

         this.avgAccum -= oldVal;
      }

      this.values.Add( val );
      this.avgAccum += val;

      this.avg          = this.avgAccum / this.values.Count;

      // Count == 1 makes the first sample set both extremes, instead of comparing it against the
      // zero left by construction or Clear.
      if( this.values.Count == 1 || val < this.min ) {
         this.min = val;
      }

      if( this.values.Count == 1 || val > this.max ) {
         this.max = val;
      }

      if( min ) {
         CalculateMin();
      }

      if( max ) {
         CalculateMax();
      }
   }

   private void CalculateMin()
   {
      if( this.values.Count == 0 ) {

         this.min = 0.0f;
         return;
      }

      this.min = this.values[0];
      for( int i = 1; i < this.values.Count; ++i ) {

         this.min = Mathf.Min( this.values[i], this.min );
      } 
   }

   private void CalculateMax()
   {
      if( this.values.Count == 0 ) {

         this.max = 0.0f;
         return;
      }

      this.max = this.values[0];
      for( int i = 1; i < this.values.Count; ++i ) {

         this.max = Mathf.Max( this.values[i], this.max );
      } 
   }
}
