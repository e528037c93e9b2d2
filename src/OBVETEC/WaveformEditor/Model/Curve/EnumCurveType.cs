namespace Vector.OBVETEC.WaveformEditor.Model.Curve
{
    /// <summary>
    /// Kind of values a curve holds.
    /// </summary>
    public enum EnumCurveType
    {
        ContinuousAnalog,
        DiscreteInteger,
        Boolean,
        States
    }
}
