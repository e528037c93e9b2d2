using System.IO;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// Converts a stored model from one file format version into the next.
    /// </summary>
    internal interface IConvertVersion
    {
        /// <summary>
        /// Gives the converted stream, or false with the errors.
        /// </summary>
        bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName);
    }

    /// <summary>
    /// Base of the version converters: converts the stream, and may then post-process each
    /// object read from the converted stream.
    /// </summary>
    internal abstract class ConvertVersionBase : IConvertVersion
    {
        public abstract bool Convert(Stream inputXML, out Stream convertedXML, out string errors);

        public abstract bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName);

        /// <summary>
        /// Called for each model object read from a converted file, once the whole model is read.
        /// Does nothing unless overridden.
        /// </summary>
        public virtual void PerformPostProcessingAfterDeSerialization(ModelObject modelObject)
        {
        }
    }
}
