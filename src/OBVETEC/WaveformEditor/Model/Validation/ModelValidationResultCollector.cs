namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq.Expressions;

    using Vector.OBVETEC.WaveformEditor.Model.Segments;

    /// <summary>
    /// Collects model validation results. See <see cref="SegmentValidationResult"/> and <see cref="ModelValidationResult"/>.
    /// </summary>
    internal class ModelValidationResultCollector : IModelValidationResultCollector
    {
        /// <summary>
        /// Result collector
        /// </summary>
        private readonly List<ModelValidationResult> mResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValidationResultCollector"/> class.
        /// </summary>
        public ModelValidationResultCollector()
        {
            this.mResults = new List<ModelValidationResult>();
        }

        /// <summary>
        /// Gets the validation results.
        /// </summary>
        /// <value>
        /// The validation results.
        /// </value>
        public ReadOnlyCollection<ModelValidationResult> Results
        {
            // A new read-only wrapper is returned on each read; it reflects later additions, but
            // callers cannot change the list through it.
            get { return new ReadOnlyCollection<ModelValidationResult>(this.mResults); }
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="validationErrorClass">The error class.</param>
        /// <param name="exp">The expression.</param>
        /// <param name="modelObject">The model object.</param>
        /// <param name="partialModelId">The partial model containing the error.</param>
        /// <param name="elementId">The element id.</param>
        /// <param name="errorText">The text.</param>
        /// <param name="type">The validation error type.</param>
        internal void AddError(uint validationErrorClass, Expression<Func<ValueWrapper>> exp, object modelObject, Guid partialModelId, Guid elementId, string errorText, EnumValidationErrorType type)
        {
            // Segment errors are stored as SegmentValidationResult with an expression for the
            // faulty value, so one list holds both kinds of result.
            this.mResults.Add(new SegmentValidationResult { ValidationErrorClass = validationErrorClass,  ModelExpression = exp, PartialModelId = partialModelId, ElementId = elementId, ErrorText = errorText, ModelObject = modelObject, ErrorType = type });
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="validationErrorClass">The validation error class.</param>
        /// <param name="isWarning">if set to <c>true</c> [is warning].</param>
        /// <param name="errorText">The text.</param>
        /// <param name="fullyQualifiedCurveName">Name of the fully qualified curve.</param>
        /// <param name="errorType">The error type.</param>
        /// <param name="partialModelId">The partial model containing the error.</param>
        /// <param name="stateGuid">The state unique identifier.</param>
        internal void AddError(uint validationErrorClass, bool isWarning, string errorText, string fullyQualifiedCurveName, EnumValidationErrorType errorType, Guid partialModelId, Guid stateGuid)
        {
            this.mResults.Add(new ModelValidationResult { ErrorText = errorText, IsWarning = isWarning, FullyQualifiedCurveName = fullyQualifiedCurveName, ErrorType = errorType, StateId = stateGuid, PartialModelId = partialModelId, ValidationErrorClass = validationErrorClass });
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="validationErrorClass">The validation error class.</param>
        /// <param name="isWarning">if set to <c>true</c> [is warning].</param>
        /// <param name="errorText">The text.</param>
        /// <param name="fullyQualifiedCurveName">Name of the fully qualified curve.</param>
        /// <param name="errorType">The error type.</param>
        /// <param name="partialModelId">The partial model containing the error.</param>
        internal void AddError(uint validationErrorClass, bool isWarning, string errorText, string fullyQualifiedCurveName, EnumValidationErrorType errorType, Guid partialModelId)
        {
            // Results not tied to a state get an empty state id.
            this.AddError(validationErrorClass, isWarning, errorText, fullyQualifiedCurveName, errorType, partialModelId, Guid.Empty);
        }
    }
}
