namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System;

    /// <summary>
    /// Describes a validation result which is not <see cref="SegmentValidationResult">segment related</see>.
    /// </summary>
    public class ModelValidationResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is the warning.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the warning; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarning 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        /// <value>
        /// The error text.
        /// </value>
        public string ErrorText
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the fully qualified name of the curve (or curve parameter).
        /// </summary>
        public string FullyQualifiedCurveName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        public EnumValidationErrorType ErrorType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the state id.
        /// </summary>
        public Guid StateId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the validation error class.
        /// </summary>
        /// <value>
        /// The validation error class.
        /// </value>
        public uint ValidationErrorClass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the element id.
        /// </summary>
        /// <value>
        /// The element id.
        /// </value>
        public Guid ElementId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the partial model id.
        /// </summary>
        public Guid PartialModelId
        {
            get;
            set;
        }
    }
}
