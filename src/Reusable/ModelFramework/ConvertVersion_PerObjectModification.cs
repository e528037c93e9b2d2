/*
 * Abstract converter whose two Convert overloads return the input stream itself as the converted
 * stream, with empty errors and success; the short overload forwards a null file name.
 */
using System.IO;

namespace Vector.Reusable.ModelFramework
{
	internal abstract class ConvertVersion_PerObjectModification : ConvertVersion_NoChange
	{
        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors)
        {
            return Convert(inputXML, out convertedXML, out errors, null);
        }

        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName)
        {
            errors = "";
            convertedXML = inputXML;
            return true;
        }
    }
}
