namespace Vector.OBVETEC.WaveformEditor.Model.Segments
{
    /// <summary>
    /// Kind of a segment.
    /// </summary>
    public enum EnumSegmentType
    {
        None,
        Ramp,
        Sine,
        Pulse,
        Exponential
    }
}
