/*
 * Samples an exponential approach from Start toward Stop with time constant Tau at whole time
 * steps from 0 to Duration, with the last point placed exactly at Stop. When Tau is invalid or not
 * positive, or Start and Stop are practically equal, only the two end points are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    public class Exponential : BaseSegment
    {
        private ValueWrapper mTau;
        public Exponential()
        {
            Tau = new ValueWrapper(0);
        }
        public override EnumSegmentType SegmentType
        {
            get { return EnumSegmentType.Exponential; }
        }

        protected override void CalculatePoints()
        {
            if (!mTau.ValidDouble || mTau.DoubleValue <= 0 || Math.Abs(Start.DoubleValue - Stop.DoubleValue) < 0.000000000000005)
            {
                // Fallback of two points at 0 and Duration; with LinearInterpolation off, Y stays
                // at Start and the line is flat.
                mTimeValues = new[] { 0.0, Duration.IntegerValue };
                mYValues = new[] { Start.DoubleValue, this.LinearInterpolation ? Stop.DoubleValue : Start.DoubleValue };
            }
            else
            {
                List<double> timeValues = new List<double>();
                List<double> yValues = new List<double>();

                timeValues.Add(0);
                yValues.Add(Start.DoubleValue);

                for (int i = 1; i < Duration.IntegerValue; ++i)
                {
                    timeValues.Add(i);
                    // y = Start + (Stop - Start)(1 - e^(-i/Tau)), e.g. Start 0, Stop 10 and Tau 2
                    // give about 3.93 at i = 1 and 6.32 at i = 2. With Duration 1 or less the loop
                    // does not run and only the two end points remain.
                    yValues.Add((Stop.DoubleValue - Start.DoubleValue) * (1 - Math.Exp(-(i / mTau.DoubleValue))) + Start.DoubleValue);
                }
                timeValues.Add(Duration.IntegerValue);
                yValues.Add(Stop.DoubleValue);

                mTimeValues = timeValues.ToArray();
                mYValues = yValues.ToArray();
            }
        }

        public ValueWrapper Tau
        {
            get { return mTau; }
            set
            {
                if (mTau != null && mTau.Equals(value))
                    return;

                if (Parent != null && Parent.ActionManager != null && Parent.ActionManager.ActionIsExecuting == false)
                    Parent.ActionManager.RecordAction(new Vector.Reusable.UndoFramework.Extensions.VChangePropertyAction<ValueWrapper>(mTau, value, SetTau));
                SetTau(value);
            }
        }
        internal void SetTau(ValueWrapper value)
        {
            mTau = value;
            OnPropertyChanged("Tau");
        }

        public override ISegment CreateCopy()
        {
            // Sets mTau directly to bypass the setter; the constructor's Tau assignment has
            // already raised a change, so the copy recalculates on first read.
            var newSegment = new Exponential() { mTau = this.Tau, };
            base.CopyBaseProperties(newSegment);
            return newSegment;
        }
    }
}
