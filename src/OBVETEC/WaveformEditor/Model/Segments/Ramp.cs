namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    /// <summary>
    /// Represents a ramp segment
    /// </summary>
    public sealed class Ramp : BaseSegment
    {
        /// <summary>
        /// Gets the type of the segment.
        /// </summary>
        /// <value>
        /// The type of the segment.
        /// </value>
        public override EnumSegmentType SegmentType
        {
            get { return EnumSegmentType.Ramp; }
        }

        /// <summary>
        /// Calculates the points.
        /// </summary>
        protected override void CalculatePoints()
        {
            // With interpolation the ramp is a straight line from Start to Stop.
            if (this.LinearInterpolation)
            {
                this.mTimeValues = new[] { 0.0, this.Duration.IntegerValue };
                this.mYValues = new[] { this.Start.DoubleValue, this.Stop.DoubleValue };
            }
            else
            {
                // Without interpolation the value holds at Start and jumps to Stop at the end,
                // using two points at the same time.
                this.mTimeValues = new[] { 0.0, this.Duration.IntegerValue, this.Duration.IntegerValue };
                this.mYValues = new[] { this.Start.DoubleValue, this.Start.DoubleValue, this.Stop.DoubleValue };
            }
        }

        /// <summary>
        /// Creates a copy of this segment.
        /// </summary>
        /// <returns>
        /// Copy of this segment.
        /// </returns>
        public override ISegment CreateCopy()
        {
            var copy = new Ramp();
            this.CopyBaseProperties(copy);
            return copy;
        }
    }
}
