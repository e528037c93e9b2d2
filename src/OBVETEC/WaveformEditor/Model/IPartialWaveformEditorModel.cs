using System;
using System.Collections.Generic;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    /// <summary>
    /// The partial model for one curve in a waveform: its description and its segments.
    /// </summary>
    public interface IPartialWaveformEditorModel : IDisposable
    {
        /// <summary>
        /// Gets the action manager of the parent model, or null without a parent.
        /// </summary>
        VActionManager ActionManager { get; }

        IList<ISegment> Segments { get; }

        ICurveViewAspect CurveViewAspect { get; set; }

        Guid Id { get; }

        IWaveformEditorModel Parent { get; }

        /// <summary>
        /// Creates a copy with its own identity, the same curve values and copies of the segments.
        /// </summary>
        IPartialWaveformEditorModel CreateCopy();

        /// <summary>
        /// Raises the parent model's ModelValidated event.
        /// </summary>
        void NotifyModelValidated();
    }
}
