using System;
using Vector.OBVETEC.WaveformEditor.Model.Curve;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    /// <summary>
    /// The parameters of one waveform, as given by <see cref="IParameterServerAccess.GetParameterData"/>.
    /// </summary>
    public class WaveformParameterData
    {
        public string WaveformName { get; set; }
        public string Namespace { get; set; }
        public string Comment { get; set; }
        public EnumCurveType WaveformType { get; set; }
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the summed duration of the waveform's segments.
        /// </summary>
        public int Duration { get; set; }
    }
}
