using System.IO;

namespace Vector.Reusable.ModelFramework
{
	/// <summary>
	/// Use this base class if you are too lazy to override the Convert method and implement an empty converter.
	/// </summary>
	internal class ConvertVersion_NoChange : ConvertVersionBase
	{
        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors)
        {
            return Convert(inputXML, out convertedXML, out errors, null);
        }

        /// <summary>
        /// Returns the input stream itself as the output, so the next step reads the same stream.
        /// </summary>
        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName)
        {
			errors = "";
			convertedXML = inputXML;
			return true;
		}
	}
}
