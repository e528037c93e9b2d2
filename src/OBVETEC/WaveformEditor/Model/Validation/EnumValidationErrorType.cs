namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    /// <summary>
    /// The curve or segment value a validation result is about.
    /// </summary>
    public enum EnumValidationErrorType
    {
        Name,
        Namespace,
        Minimum,
        Maximum,
        States,
        SegmentStart,
        SegmentStop,
        SegmentDuration,
        SegmentAmplitude,
        SegmentPeriod,
        SegmentPhase,
        SegmentOffset,
        SegmentDutyCycle,
        SegmentTau
    }
}
