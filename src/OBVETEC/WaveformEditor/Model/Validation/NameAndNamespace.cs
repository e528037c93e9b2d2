namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System;

    using Vector.OBVETEC.WaveformEditor.Model.Curve;

    /// <summary>
    /// Represents a pair of Name and Namespace, which are elements of a Curve.
    /// </summary>
    public struct NameAndNamespace
    {
        /// <summary>
        /// The name
        /// </summary>
        private readonly string mName;

        /// <summary>
        /// The namespace
        /// </summary>
        private readonly string mNamespace;

        /// <summary>
        /// makes sense only in context of a waveform file
        /// </summary>
        public Guid Id;

        /// <summary>
        /// makes sense only in context of a waveform file
        /// </summary>
        public string FileName;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NameAndNamespace"/> struct.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nameSpace">The namespace.</param>
        /// <param name="fileName">name of the original waveform file</param>
        /// <param name="id">id of the waveform file</param>
        public NameAndNamespace(string name, string nameSpace, string fileName, Guid id)
        {
            this.mName = name;
            this.mNamespace = nameSpace;
            this.FileName = fileName;
            this.Id = id;
        }

        /// <summary>
        /// Determines whether this instance is equal to the specified reference properties.
        /// </summary>
        /// <param name="reference">The reference properties.</param>
        /// <returns>
        ///   <c>true</c> if the specified reference properties are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEqual(ICurveViewAspect reference)
        {
            if (reference == null)
            {
                return false;
            }

            // A null and an empty namespace count as the same; a curve with a namespace never
            // matches one without.
            if ((string.IsNullOrEmpty(reference.Namespace) && !string.IsNullOrEmpty(this.mNamespace))
                || (string.IsNullOrEmpty(this.mNamespace) && !string.IsNullOrEmpty(reference.Namespace)))
            {
                return false;
            }

            // Name and namespace are compared by ordinal, case-sensitive equality; a null
            // reference Name throws here.
            return reference.Name.Equals(this.mName) && (string.IsNullOrEmpty(reference.Namespace) || reference.Namespace.Equals(this.mNamespace));
        }
    }
}
