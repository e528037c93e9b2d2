namespace Vector.OBVETEC.WaveformEditor.Model.Persistency
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Xsl;
    using Vector.OBVETEC.WaveformEditor.Model.Converter;

    /// <summary>
    /// Modell Konvertierung
    /// </summary>
    internal class ModelConverter
    {
        /// <summary>
        /// Referenz auf CompiledTransform.
        /// </summary>
        private readonly XslCompiledTransform mCompiledTransform;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelConverter"/> class.
        /// </summary>
        /// <param name="type">Type der Ressource.</param>
        public ModelConverter(Type type)
        {
            this.mCompiledTransform = new XslCompiledTransform();
            // Loads a compiled stylesheet by its type; the types come from ConversionRequired.
            this.mCompiledTransform.Load(type);
        }

        /// <summary>
        /// Konvertiert das angegebene alte Dokument.
        /// </summary>
        /// <param name="oldDocument">The old document.</param>
        /// <param name="newDocument">The new document.</param>
        /// <returns>
        /// Erfolg.
        /// </returns>
        public bool Convert(XDocument oldDocument, out XDocument newDocument)
        {
            // Stays null on failure, so callers get either a document and true or null and false.
            newDocument = null;
            try
            {
                XDocument newDoc = new XDocument();

                // The writer must be disposed before newDoc is used; disposing flushes the
                // transform output into the document.
                using (XmlWriter writer = newDoc.CreateWriter())
                {
                    this.mCompiledTransform.Transform(oldDocument.CreateReader(), writer);
                }

                newDocument = newDoc;

                // Any exception from the transform is reported only as false.
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Preüft ob zum laden des Dokumentes gewandelt werden muss.
        /// </summary>
        /// <param name="fileVersion">Version des Dokumentes.</param>
        /// <returns>
        /// Gibt den System Type der Ressource zurück, sonst null
        /// </returns>
        public static Type ConversionRequired(double fileVersion)
        {
            // Versions are compared with a tolerance because they are parsed as double; 1.0 and
            // 1.01 each select their stylesheet, any other version needs none.
            if (Math.Abs(fileVersion - 1.0) < 5e-15)
            {
                return typeof(SortDataPoints);     
            }

            if (Math.Abs(fileVersion - 1.01) < 5e-15)
            {
                return typeof(Convert1_0To1_1);
            }

            return null;
        }
    }
}
