using System.Collections.ObjectModel;

namespace Vector.OBVETEC.WaveformEditor.Model.Curve
{
    /// <summary>
    /// The descriptive data of one curve.
    /// </summary>
    public interface ICurveViewAspect
    {
        EnumCurveType Type { get; set; }
        string Name { get; set; }
        string Unit { get; set; }
        string Namespace { get; set; }
        double Minimum { get; set; }
        double Maximum { get; set; }
        uint SamplingRate { get; set; }
        ReadOnlyCollection<CurveStateValue> States { get; set; }
        string Comment { get; set; }
        IPartialWaveformEditorModel Parent { get; set; }

        /// <summary>
        /// Gets namespace and name joined with "::".
        /// </summary>
        string FullyQualifiedName { get; }

        /// <summary>
        /// Takes the values of another curve, as undoable changes, and the given parent.
        /// </summary>
        void CopyValuesFrom(ICurveViewAspect other, IPartialWaveformEditorModel copiedModel);

        /// <summary>
        /// Takes the values and parent of another curve without recording undo actions.
        /// </summary>
        void UpdateValuesFrom(ICurveViewAspect other, bool notify);

        /// <summary>
        /// Sets minimum and maximum; when both change, as one undo step.
        /// </summary>
        void SetYValueMinMax(double yValueMin, double yValueMax);
    }
}
