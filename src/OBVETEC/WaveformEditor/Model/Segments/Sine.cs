/*
 * Defines a sine-shaped waveform segment whose offset, period, amplitude and phase are each held
 * in a ValueWrapper and changed through undoable setters. CalculatePoints combines them with the
 * base segment's Start, Stop, Duration and LinearInterpolation into arrays of time and y values.
 * Without a valid positive period, or with a near-zero amplitude, it falls back to a two-point
 * line. CreateCopy builds a new Sine with the same parameter values and base properties.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vector.OBVETEC.WaveformEditor.Model.Common;

// BEGIN MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]
using Vector.Reusable.UndoFramework.Extensions;

// END MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]

namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    public class Sine : BaseSegment
    {
        private ValueWrapper mOffset;
        private ValueWrapper mPeriod;
        private ValueWrapper mAmplitude;
        private ValueWrapper mPhase;


        /// <summary>
        /// All four parameters start at zero, so a new sine has no period and no amplitude and
        /// CalculatePoints takes the two-point fallback.
        /// </summary>
        public Sine()
        {
            Offset = new ValueWrapper(0, null);
            Amplitude = new ValueWrapper(0, null);
            Period = new ValueWrapper(0, null);
            Phase = new ValueWrapper(0, null);
        }


        public override EnumSegmentType SegmentType
        {
            get
            {
                return EnumSegmentType.Sine;
            }
        }
        protected override void CalculatePoints()
        {
            // Phase is in degrees and becomes a fraction of a period: 90 gives 0.25, a shift of a
            // quarter period.
            var phi_0 = Phase.DoubleValue / 360d;
            // Only a valid period above 0 and an amplitude of at least 5E-15 in magnitude produce
            // a sampled sine.
            if (Period.ValidDouble && Period.DoubleValue > 0 && Amplitude.ValidDouble && Math.Abs(Amplitude.DoubleValue) >= 5E-15 )
            {
                var y = new List<double>();
                var x = new List<double>();
                // By default there are 250 samples per period. For example, period 10 with
                // duration 100000 starts at dx 0.04 (2,500,000 samples), and nine doublings reach
                // dx 20.48, about 4883 samples.
                double dx = Period.DoubleValue / 250;
                // Limits the curve to about 5000 points by doubling the step until the sample
                // count is within the limit, so at least half the limit is kept.
                while (Duration.IntegerValue / dx > 5000)
                {
                    dx *= 2;
                }

                // Sampling starts one step in; the point at time 0 is pinned to Start rather than
                // computed from the sine.
                double t = dx;
                x.Add(0);
                y.Add(Start.DoubleValue);
                // The loop stops before Duration, and the end point is appended separately with
                // Stop.
                while (t < Duration.IntegerValue)
                {
                    x.Add(t);
                    // y = A·sin(2π(t/P + phase fraction)) + Start + Offset.
                    double yy = Amplitude.DoubleValue * Math.Sin(2 * Math.PI / Period.DoubleValue * (t + phi_0 * Period.DoubleValue)) + Start.DoubleValue + Offset.DoubleValue;
                    if (LinearInterpolation) // calculate base linear function
                    {
                        // Adds a straight ramp from Start at t = 0 toward Stop at Duration, and
                        // the sine rides on it. For example, Start 0, Stop 10 and Duration 100 add
                        // 1 at t = 10.
                        yy += (Stop.DoubleValue - Start.DoubleValue) / Duration.IntegerValue * t;
                    }
                    y.Add(yy);
                    t += dx;
                }

                // check if equal or make equal

                if (Math.Abs(phi_0) < 5E-15 && Duration.IntegerValue % Period.DoubleValue < 5E-15)
                {
                    // With zero phase and a duration that is a whole number of periods, the last
                    // sampled point is replaced by Stop, and then Stop is appended again at
                    // Duration.
                    y[y.Count - 1] = Stop.DoubleValue;
                }

                x.Add(Duration.IntegerValue);
                y.Add(Stop.DoubleValue);
                mTimeValues = x.ToArray();
                mYValues = y.ToArray();
            }
            else
            {
                // Fallback with two points: flat at Start, or a line from Start to Stop when
                // LinearInterpolation is set.
                mTimeValues = new double[]{0,Duration.IntegerValue};
                mYValues = new[] { Start.DoubleValue, LinearInterpolation? Stop.DoubleValue : Start.DoubleValue };
            }

        }

        public ValueWrapper Offset
        { 
            get
            {
                return mOffset;
            }
            set
            {
                // Equal values per ValueWrapper.Equals are ignored; while the field is still null,
                // any value goes through.
                if (mOffset != null && mOffset.Equals(value)) return;

                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<ValueWrapper>(mOffset, value, SetOffset));
                }
                else
                {
                    SetOffset(value);
                }
            }
        }
        /// <summary>
        /// Sets the field and notifies without recording; the recorded action receives it as its
        /// setter.
        /// </summary>
        internal void SetOffset(ValueWrapper value)
        {
            mOffset = value;
            OnPropertyChanged("Offset");
        }
        public ValueWrapper Period
        { 
            get
            {
                return mPeriod;
            }
            set
            {
                if (mPeriod != null && mPeriod.Equals(value)) return;

                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<ValueWrapper>(mPeriod, value, SetPeriod));
                }
                else
                {
                    SetPeriod(value);
                }
            }
        }
        internal void SetPeriod(ValueWrapper value)
        {
            mPeriod = value;
            OnPropertyChanged("Period");
        }
        public ValueWrapper Amplitude
        { 
            get
            {
                return mAmplitude;
            }
            set
            {
                if (mAmplitude != null && mAmplitude.Equals(value)) return;

                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<ValueWrapper>(mAmplitude, value, SetAmplitude));
                }
                else
                {
                    SetAmplitude(value);
                }
            }
        }
        internal void SetAmplitude(ValueWrapper value)
        {
            mAmplitude = value;
            OnPropertyChanged("Amplitude");
        }
        public ValueWrapper Phase
        { 
            get
            {
                return mPhase;
            }
            set
            {
                if (mPhase != null && mPhase.Equals(value)) return;

                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<ValueWrapper>(mPhase, value, SetPhase));
                }
                else
                {
                    SetPhase(value);
                }
            }
        }
        internal void SetPhase(ValueWrapper value)
        {
            mPhase = value;
            OnPropertyChanged("Phase");
        }

        /// <summary>
        /// The four parameters are assigned to the copy's fields directly, bypassing the setters,
        /// so nothing is recorded. CopyBaseProperties then copies the base segment's values.
        /// </summary>
        public override ISegment CreateCopy()
        {
            Sine copy = new Sine();
            copy.mOffset = this.Offset;
            copy.mPeriod = this.Period;
            copy.mAmplitude = this.Amplitude;
            copy.mPhase = this.Phase;
            this.CopyBaseProperties(copy);
            return copy;
        }

    }
}
