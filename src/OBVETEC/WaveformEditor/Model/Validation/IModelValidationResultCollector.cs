namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Collects the results of a model validation.
    /// </summary>
    public interface IModelValidationResultCollector
    {
        /// <summary>
        /// Gets the validation results.
        /// </summary>
        ReadOnlyCollection<ModelValidationResult> Results { get; }
    }
}
