/*
 * Shared base for waveform segments: it holds Start, Stop, Duration and the interpolation flag,
 * and fills sampled time and Y arrays on demand through the subclass's CalculatePoints. Every
 * property change goes through OnPropertyChanged, which sets mHasChanges, and the next read of
 * TimeValues, YValues or SegmentBorders recomputes both arrays and clears the flag. When a parent
 * with an action manager exists and no action is executing, the setters record a change action
 * holding the old value, the new value and the matching Set method; otherwise they call the Set
 * method directly.
 */
using System;
using System.Linq;

namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    public abstract class BaseSegment : NotifyPropertyChanged, ISegment
    {
        /// <summary>
        /// Both arrays are filled together by CalculatePoints, and the time and Y values at the
        /// same index form one point.
        /// </summary>
        protected double[] mTimeValues;
        protected double[] mYValues;
        private ValueWrapper mDuration;
        private ValueWrapper mStart;
        private ValueWrapper mStop;
        private bool mLinearInterpolation;

        public abstract EnumSegmentType SegmentType { get; }
        protected abstract void CalculatePoints();

        public abstract ISegment CreateCopy();

        protected BaseSegment()
        {
            mLinearInterpolation = true;
            Id = Guid.NewGuid();
            // Parent is still null here, so these setters apply directly, and each one raises a
            // change that leaves mHasChanges true, so the first read computes the points.
            Start = new ValueWrapper(0);
            Stop = new ValueWrapper(0);
            Duration = new ValueWrapper(0);
        }

        public double[] TimeValues
        {
            get
            {
                // Recomputes when anything changed since the last calculation or nothing has been
                // computed yet; CalculatePoints fills both arrays, so clearing the flag here also
                // covers YValues.
                if (mHasChanges || mTimeValues == null)
                {
                    CalculatePoints();
                    mHasChanges = false;
                }
                return mTimeValues;
            }
        }

        public double[] YValues
        {
            get
            {
                if (mHasChanges || mYValues == null)
                {
                    CalculatePoints();
                    mHasChanges = false;
                }
                return mYValues;
            }
        }

        public double[][] SegmentBorders
        {
            get
            {
                // Returns {{first time, last time}, {first Y, last Y}}, e.g. times 0 to 5 with Y
                // running from 1 to 3 give {{0, 5}, {1, 3}}; gives null when either array is
                // missing or empty.
                if (mHasChanges || mYValues == null || mTimeValues == null)
                {
                    CalculatePoints();
                    mHasChanges = false;
                }

                if (mYValues == null || mTimeValues == null || mYValues.Any() == false || mTimeValues.Any() == false)
                    return null;
                else                    
                    return new[] {
                                          new []
                                              {
                                                  mTimeValues.First(),
                                                  mTimeValues.Last(),                                                  
                                              },
                                          new[]
                                              {
                                                  mYValues.First(),
                                                  mYValues.Last(),                                                  
                                              }};
            }
        }

        public IPartialWaveformEditorModel Parent { get; set; }

        public virtual ValueWrapper Duration
        {
            get { return mDuration; }
            set
            {
                // An equal value returns early, so no action or notification is produced; the
                // first assignment, made while mDuration is null, always goes through.
                if (mDuration != null && mDuration.Equals(value))
                    return;

                // While an action is executing, or without a parent or action manager, the value
                // is applied directly through SetDuration instead of being recorded.
                if (Parent != null && Parent.ActionManager != null && Parent.ActionManager.ActionIsExecuting == false)
                    Parent.ActionManager.RecordAction(new Vector.Reusable.UndoFramework.Extensions.VChangePropertyAction<ValueWrapper>(mDuration, value, SetDuration));
                else
                    SetDuration(value);
            }
        }
        /// <summary>
        /// Applies a value without recording an action; raising Duration marks the segment for
        /// recalculation.
        /// </summary>
        public void SetDuration(ValueWrapper value)
        {
            mDuration = value;
            OnPropertyChanged("Duration");
        }

        public ValueWrapper Start
        {
            get { return mStart; }
            set
            {
                if (mStart != null && mStart.Equals(value))
                    return;

                if (Parent != null && Parent.ActionManager != null &&
                    Parent.ActionManager.ActionIsExecuting == false)
                    Parent.ActionManager.RecordAction(
                        new Vector.Reusable.UndoFramework.Extensions.VChangePropertyAction<ValueWrapper>(mStart, value, SetStart));
                else
                    SetStart(value);
            }
        }
        public void SetStart(ValueWrapper value)
        {
            mStart = value;
            OnPropertyChanged("Start");
        }

        public virtual ValueWrapper Stop
        {
            get { return mStop; }
            set
            {
                if (mStop != null && mStop.Equals(value))
                    return;

                if (Parent != null && Parent.ActionManager != null && Parent.ActionManager.ActionIsExecuting == false)
                    Parent.ActionManager.RecordAction(new Vector.Reusable.UndoFramework.Extensions.VChangePropertyAction<ValueWrapper>(mStop, value, SetStop));
                else
                    SetStop(value);
            }
        }
        public virtual void SetStop(ValueWrapper value)
        {
            mStop = value;
            OnPropertyChanged("Stop");
        }

        public bool LinearInterpolation
        {
            get { return mLinearInterpolation; }
            set
            {
                if (mLinearInterpolation == value)
                    return;

                if (Parent != null && Parent.ActionManager != null && Parent.ActionManager.ActionIsExecuting == false)
                    Parent.ActionManager.RecordAction(new Vector.Reusable.UndoFramework.Extensions.VChangePropertyAction<bool>(mLinearInterpolation, value, SetLinearInterpolation));
                else
                    SetLinearInterpolation(value);
            }
        }
        internal void SetLinearInterpolation(bool value)
        {
            mLinearInterpolation = value;
            OnPropertyChanged("LinearInterpolation");
        }

        /// <summary>
        /// Copies the shared fields directly instead of using the setters, so copying records no
        /// actions and raises no notifications; the copy keeps the new Id from its own constructor
        /// and, with mHasChanges still true from that constructor, computes its points on first
        /// read.
        /// </summary>
        protected void CopyBaseProperties(BaseSegment copyTo)
        {
            if (copyTo == null)
                return;
            copyTo.Parent = this.Parent;
            copyTo.mDuration = this.Duration;
            copyTo.mStart = this.Start;
            copyTo.mStop = this.Stop;
            copyTo.mLinearInterpolation = this.LinearInterpolation;
        }



        /// <summary>
        /// Set to a new Guid in the constructor; only code in this assembly can replace it.
        /// </summary>
        public Guid Id { get; internal set; }
    }
}
