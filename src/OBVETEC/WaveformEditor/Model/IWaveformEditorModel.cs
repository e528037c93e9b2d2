using System.Collections.Generic;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    /// <summary>
    /// The waveform editor data as seen by its callers: the partial models, one per curve, and
    /// saving and loading them as XML.
    /// </summary>
    public interface IWaveformEditorModel
    {
        /// <summary>
        /// Gets the partial models referenced by this model.
        /// </summary>
        IList<IPartialWaveformEditorModel> PartialWaveformEditorModels { get; }

        /// <summary>
        /// Loads the model from the given file; false when the file is missing or cannot be loaded.
        /// </summary>
        bool LoadFromFile(string filePath);

        /// <summary>
        /// Loads the model from the given XML content; false when it cannot be loaded.
        /// </summary>
        bool LoadFromString(string content);

        /// <summary>
        /// Loads the model from the given XML content and tells how it was loaded.
        /// </summary>
        ModelLoadResult LoadFromStringCheckDifferentVersion(string content);

        /// <summary>
        /// Writes the model as XML into content; false when that fails.
        /// </summary>
        bool PersistAsString(out string content);
    }
}
