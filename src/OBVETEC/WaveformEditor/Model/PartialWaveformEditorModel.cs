/*
 * Bundles one curve's view aspect and its segment list with a unique Id and a link to the owning
 * WaveformEditorModel. Through that link the aspect and the segments obtain the action manager
 * used for undo recording. CreateCopy builds a copy whose aspect and segments point back to the
 * copy, not to the original.
 */
namespace Vector.OBVETEC.WaveformEditor.Model
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Vector.OBVETEC.WaveformEditor.Model.Curve;
    using Vector.OBVETEC.WaveformEditor.Model.Segments;
    using Vector.Reusable.UndoFramework.Core;

    /// <summary>
    /// The partial model for one curve in a waveform.
    /// </summary>
    internal class PartialWaveformEditorModel : NotifyPropertyChanged, IPartialWaveformEditorModel, IDisposable
    {
        private CurveViewAspect mCurveViewAspect;        
        internal List<ISegment> mSegments;
        private readonly WaveformEditorModel mParent;

        /// <summary>
        /// Creates the partial model for a curve of the given type.
        /// </summary>
        public PartialWaveformEditorModel(EnumCurveType curveType, WaveformEditorModel parent)
        {
            mCurveViewAspect = new CurveViewAspect(curveType, this);
            mSegments = new List<ISegment>();
            mParent = parent;
            // Each instance gets a fresh Id, so copies from CreateCopy differ in Id from their
            // source.
            Id = Guid.NewGuid();
        }

        public void NotifyModelValidated()
        {
            if(mParent == null)
            {
                return;
            }
            mParent.NotifyModelValidated();
        }


        /// <summary>
        /// Null when there is no owning model; the aspect and segment setters then apply changes
        /// directly.
        /// </summary>
        public VActionManager ActionManager
        {
            get
            {
                if (mParent == null)
                {
                    return null;
                }
                return mParent.ActionManager;
            }
        }

        public IList<ISegment> Segments
        {
            get
            {
                return mSegments;
            }
        }

        public ICurveViewAspect CurveViewAspect
        {
            get
            {
                return mCurveViewAspect;
            }
            set
            {
                // This uses CurveViewAspect's == operator, which compares values, so assigning an
                // equal but distinct aspect is ignored and the current instance is kept.
                if( mCurveViewAspect == value )
                {
                    return;
                }
                // The cast requires a CurveViewAspect; any other ICurveViewAspect implementation
                // throws InvalidCastException. The new aspect's Parent is not changed here.
                mCurveViewAspect = (CurveViewAspect)value;
                OnPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }

        public Guid Id { get; internal set; }

        void IDisposable.Dispose()
        {
            // Only empties the list; the segments themselves are not disposed here.
            mSegments.Clear();
            GC.SuppressFinalize(this);
        }
        public IWaveformEditorModel Parent
        {
            get
            {
                return mParent;
            }
        }

        public IPartialWaveformEditorModel CreateCopy()
        {
            // The copy shares the owning model but gets its own Id.
            PartialWaveformEditorModel copy = new PartialWaveformEditorModel(mCurveViewAspect.Type, mParent);
            // Passing the copy as the target model makes CopyValuesFrom set the new aspect's
            // Parent to the copy.
            copy.CurveViewAspect.CopyValuesFrom(CurveViewAspect, copy);
            foreach (var segment in mSegments)
            {
                // Copied segments belong to the copy, as its aspect does.
                ISegment segmentCopy = segment.CreateCopy();
                segmentCopy.Parent = copy;
                copy.mSegments.Add(segmentCopy);
            }
            return copy;
        }

    }
}
