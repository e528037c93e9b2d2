/*
 * Builds a pulse (square-wave) segment on top of the Sine parameters by adding a duty cycle in
 * percent, and turns those parameters into a polyline of time/value points. CalculatePoints
 * samples the pulse level at each integer time step and emits a pair of points at the same time
 * wherever the level flips, so edges are vertical. DutyCycle changes are recorded with the
 * parent's action manager before SetDutyCycle stores the value and raises PropertyChanged.
 */
namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Vector.Reusable.UndoFramework.Core;
    using Vector.Reusable.UndoFramework.Extensions;
    #endregion

    /// <summary>
    /// Represents a pulse segment
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "hasChangeBeenMade")]
    public sealed class Pulse : Sine
    {
        /// <summary>
        /// The duty cycle in percent... not in promille
        /// </summary>
        private ValueWrapper mDutyCycle;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pulse"/> class.
        /// </summary>
        public Pulse()
        {
            // Starts at 0 percent, which CalculatePoints draws as a flat line.
            this.DutyCycle = new ValueWrapper(0, null);
        }

        /// <summary>
        /// Gets the type of the segment.
        /// </summary>
        /// <value>
        /// The type of the segment.
        /// </value>
        public override EnumSegmentType SegmentType
        {
            get { return EnumSegmentType.Pulse; }
        }

        /// <summary>
        /// Calculates the points.
        /// </summary>
        protected override void CalculatePoints()
        {
            // Percent and degrees become fractions: a duty cycle of 25 gives 0.25, and a phase of
            // 90 gives 0.25 of a period.
            double dutyCycle = this.DutyCycle.DoubleValue / 100.0;
            double phase = this.Phase.DoubleValue / 360.0;

            // A zero duty cycle or amplitude has no pulses, so the segment collapses to two points
            // from Start to Start, or to Stop under linear interpolation.
            if (Math.Abs(dutyCycle) < 5e-15 ||
               Math.Abs(this.Amplitude.DoubleValue) < 5e-15)
            {
                this.mTimeValues = new[] { 0.0, this.Duration.DoubleValue };
                this.mYValues = new[] { this.Start.DoubleValue, this.LinearInterpolation ? this.Stop.DoubleValue : this.Start.DoubleValue };
                return;
            }

            var times = new List<double>();
            var values = new List<double>();

            double actualValue = this.Start.DoubleValue;
            times.Add(0.0);
            values.Add(this.Start.DoubleValue);

            // A negative phase is shifted into the positive range, e.g. -90 degrees gives -0.25
            // and then 0.75 of a period.
            double modPhase = phase >= 0.0 ? phase : phase + 1.0;

            // Invert logic before phase positive
            if ((modPhase * this.Period.DoubleValue) < (this.Period.DoubleValue * dutyCycle))
            {
                actualValue += this.Amplitude.DoubleValue;
            }

            // A second point at time 0 draws the vertical step from Start to the first level plus
            // Offset.
            times.Add(0);
            values.Add(actualValue + this.Offset.DoubleValue);

            for (int i = 1; i < this.Duration.IntegerValue; i++)
            {
                var lastValue = actualValue;
                // Sample i is high while its position within the period, shifted by the phase,
                // lies below the duty fraction; e.g. Period 10, duty 50, phase 0 gives i = 1..4
                // high, 5..9 low and 10 high again.
                if (((i + (modPhase * this.Period.DoubleValue)) % this.Period.DoubleValue) < (this.Period.DoubleValue * dutyCycle))
                {
                    actualValue = this.Start.DoubleValue + this.Amplitude.DoubleValue;
                }
                else
                {
                    actualValue = this.Start.DoubleValue;
                }

                // Under linear interpolation the level drifts from Start toward Stop by (Stop -
                // Start) / Duration per step.
                var localOffset = this.LinearInterpolation ? ((this.Stop.DoubleValue - this.Start.DoubleValue) / this.Duration.IntegerValue) * i : 0;
                localOffset += this.Offset.DoubleValue;

                // Steps without a level change add no points; a change adds two points at time i,
                // old level then new, forming a vertical edge.
                if (Math.Abs(lastValue - actualValue) < 5e-15)
                {
                    continue;
                }

                times.Add(i);
                values.Add(lastValue + localOffset);

                times.Add(i);
                values.Add(actualValue + localOffset);
            }

            // The segment ends at Duration with the last level, then a second point at the same
            // time sets the value to Stop.
            times.Add(this.Duration.IntegerValue);
            values.Add(actualValue + (this.LinearInterpolation ? (this.Stop.DoubleValue - this.Start.DoubleValue) + this.Offset.DoubleValue : this.Offset.DoubleValue));

            times.Add(this.Duration.IntegerValue);
            values.Add(this.Stop.DoubleValue);

            this.mTimeValues = times.ToArray();
            this.mYValues = values.ToArray();
        }

        /// <summary>
        /// Gets or sets the duty cycle.
        /// </summary>
        /// <value>
        /// The duty cycle.
        /// </value>
        public ValueWrapper DutyCycle
        {
            get
            {
                return this.mDutyCycle;
            }

            set
            {
                // Equality compares the string text, so assigning an equal wrapper neither records
                // an action nor raises PropertyChanged.
                if (this.mDutyCycle != null && this.mDutyCycle.Equals(value))
                {
                    // Value not changed
                    return;
                }
                
                // The recorded action holds the old and new wrapper with SetDutyCycle as its
                // setter; nothing is recorded while the manager is already executing an action.
                if (this.Parent != null && this.Parent.ActionManager != null && !this.Parent.ActionManager.ActionIsExecuting)
                {
                    this.Parent.ActionManager.RecordAction(new VChangePropertyAction<ValueWrapper>(this.mDutyCycle, value, this.SetDutyCycle));
                }

                this.SetDutyCycle(value);
            }
        }

        /// <summary>
        /// Sets the duty cycle.
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetDutyCycle(ValueWrapper value)
        {
            this.mDutyCycle = value;
            this.OnPropertyChanged("DutyCycle");
        }

        /// <summary>
        /// Creates a copy of this segment.
        /// </summary>
        /// <returns>
        /// Copy of this segment.
        /// </returns>
        public override ISegment CreateCopy()
        {
            // The copy shares the same ValueWrapper instances for the Sine parameters and
            // DutyCycle; CopyBaseProperties then copies the base properties.
            var copy = new Pulse
                           {
                               Offset = this.Offset, 
                               Period = this.Period, 
                               Amplitude = this.Amplitude, 
                               Phase = this.Phase, 
                               DutyCycle = this.DutyCycle
                           };
            this.CopyBaseProperties(copy);
            return copy;
        }
    }
}
