namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System;
    using System.Linq.Expressions;

    using Vector.OBVETEC.WaveformEditor.Model.Segments;

    /// <summary>
    /// Describes the segment value expression that is marked as invalid due to some sort of reason.
    /// </summary>
    public class SegmentValidationResult : ModelValidationResult
    {
        /// <summary>
        /// Gets or sets the model expression.
        /// </summary>
        public Expression<Func<ValueWrapper>> ModelExpression
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the model object.
        /// </summary>
        /// <value>
        /// The model object.
        /// </value>
        public Object ModelObject
        {
            get;
            set;
        }
    }
}
