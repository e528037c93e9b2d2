using System.Collections.Generic;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    /// <summary>
    /// Gives the parameters of each waveform of a model.
    /// </summary>
    public interface IParameterServerAccess
    {
        /// <summary>
        /// Gets one entry per waveform.
        /// </summary>
        IEnumerable<WaveformParameterData> GetParameterData();
    }
}
