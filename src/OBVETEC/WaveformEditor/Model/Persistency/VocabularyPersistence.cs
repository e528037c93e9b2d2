/*
 * Collects in one place the XML namespace, element names and attribute names of the waveform
 * editor document format, so that code reading and writing these documents uses the same spelling
 * for every tag. Element names are PascalCase and attribute names are lower camel case, which
 * keeps pairs such as Value and StateValue apart.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Vector.OBVETEC.WaveformEditor.Model.Persistency
{
  internal static class VocabularyPersistence
  {
    #region Xml Dictionary matching

    // namespace of this document
    public static XNamespace Namespace = @"http://www.vector-informatik.de/TSO/WaveformEditor";

    /// <summary>
    /// XML names are matched case-sensitively, so changing any of these strings means files saved
    /// with the old spelling no longer match the lookups that use these constants.
    /// </summary>
    public const string WaveformEditor = "WaveformEditor";

    public const string Waveform = "Waveform";

    public const string Properties = "Properties";

    public const string State = "State";

    public const string StiFileName = "StiFileName";

    public const string Segments = "Segments";

    public const string Segment = "Segment";

    public const string Duration = "Duration";

    public const string Value = "Value";

    // Segment Parameter

    public const string Start = "Start";

    public const string Stop = "Stop";

    public const string Offset = "Offset";

    public const string Period = "Period";

    public const string Amplitude = "Amplitude";

    public const string Phase = "Phase";

    public const string DutyCycle = "DutyCycle";

    public const string Tau = "Tau";

    #endregion

    #region Xml Attribute Names

    /// <summary>
    /// Attribute names from here on start with a lower-case letter, unlike the element names above.
    /// </summary>
    public const string Version = @"version";

    public const string Name = @"name";

    public const string NameSpace = @"nameSpace";

    public const string Comment = @"comment";

    public const string Type = @"type";

    /// <summary>
    /// StateValue and Value differ only in case: Value is an element name, StateValue an
    /// attribute name.
    /// </summary>
    public const string StateValue = @"value";

    public const string LinearInterpolation = @"linearInterpolation";

    public const string YValueName = @"yValueName";

    public const string YValueUnit = @"yValueUnit";

    public const string YValueMin = @"yValueMin";

    public const string YValueMax = @"yValueMax";

    public const string Time = @"time";

    public const string YValue = @"yValue";

    /// <summary>
    /// Unlike its neighbours this literal is not verbatim, which changes nothing because it
    /// contains no escape sequences.
    /// </summary>
    public const string SamplingRate = "samplingRate";

    public const string Id = @"id";

    #endregion
  }
}
