namespace Vector.OBVETEC.WaveformEditor.Model
{
    /// <summary>
    /// Result of loading a model.
    /// </summary>
    public enum ModelLoadResult
    {
        Success,
        Fail,
        /// <summary>
        /// Loaded from a file of an older version, which was converted.
        /// </summary>
        Convert,
        /// <summary>
        /// The file holds more curves than a model may have; only the first ones were loaded.
        /// </summary>
        MaxCurveCountExeeded
    }
}
