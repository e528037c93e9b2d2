using System;
using System.ComponentModel;

namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    /// <summary>
    /// One segment of a curve, computing its sample points from its parameters.
    /// </summary>
    public interface ISegment : INotifyPropertyChanged
    {
        EnumSegmentType SegmentType { get; }

        /// <summary>
        /// Gets the time of each sample point, from 0 to the duration.
        /// </summary>
        double[] TimeValues { get; }

        /// <summary>
        /// Gets the value of each sample point.
        /// </summary>
        double[] YValues { get; }

        /// <summary>
        /// Gets the first and last time, and the first and last value; null without points.
        /// </summary>
        double[][] SegmentBorders { get; }

        IPartialWaveformEditorModel Parent { get; set; }
        ValueWrapper Duration { get; set; }
        ValueWrapper Start { get; set; }
        ValueWrapper Stop { get; set; }
        bool LinearInterpolation { get; set; }
        Guid Id { get; }

        void SetDuration(ValueWrapper value);
        void SetStart(ValueWrapper value);
        void SetStop(ValueWrapper value);

        /// <summary>
        /// Creates a copy of this segment.
        /// </summary>
        ISegment CreateCopy();
    }
}
