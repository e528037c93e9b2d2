/*
 * Turns an editor model into an XML string: a root element carrying the file format version holds
 * one waveform element per partial model, each with a properties element, plus State children for
 * state curves, and a segments element filled by WriteSegment and its per-type helpers. The
 * document is saved to a memory stream as indented UTF-8 without a byte order mark, then decoded
 * back into a string. Any exception while building or writing makes Serialize return null instead
 * of passing the exception on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;

namespace Vector.OBVETEC.WaveformEditor.Model.Persistency
{
    public static class ModelWriter
    {
        internal static string Serialize(IWaveformEditorModel model) 
        {
            try
            {
                // For a numeric version the format gives one decimal under invariant culture, e.g.
                // 2 becomes "2.0" whatever the current culture is.
                var root = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.WaveformEditor,
                    new XAttribute(VocabularyPersistence.Version, String.Format(CultureInfo.InvariantCulture, "{0:0.0}", WaveformEditorModel.CurrentFileFormatVersion)));
                foreach (var partialWaveformEditorModel in model.PartialWaveformEditorModels)
                {
                    var waveform = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Waveform, new XAttribute(VocabularyPersistence.Name, partialWaveformEditorModel.CurveViewAspect.Name), new XAttribute(VocabularyPersistence.Id, partialWaveformEditorModel.Id));

                    // LinearInterpolation is written as true at the waveform level whatever the
                    // segments hold; each segment writes its own flag in WriteSegment. XAttribute
                    // rejects a null value, so a null Comment throws here and ends in a null
                    // result.
                    var properties = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Properties,
                        new XAttribute(VocabularyPersistence.Type, partialWaveformEditorModel.CurveViewAspect.Type.ToString()),
                        new XAttribute(VocabularyPersistence.YValueMin, partialWaveformEditorModel.CurveViewAspect.Minimum),
                        new XAttribute(VocabularyPersistence.YValueMax, partialWaveformEditorModel.CurveViewAspect.Maximum),
                        new XAttribute(VocabularyPersistence.Comment, partialWaveformEditorModel.CurveViewAspect.Comment),
                        new XAttribute(VocabularyPersistence.SamplingRate, partialWaveformEditorModel.CurveViewAspect.SamplingRate),
                        new XAttribute(VocabularyPersistence.LinearInterpolation, true));
                    // Unit and Namespace are optional attributes, added only when present, since
                    // XAttribute does not accept null; Namespace is also left out when empty.
                    if(partialWaveformEditorModel.CurveViewAspect.Unit != null)
                        properties.Add(new XAttribute(VocabularyPersistence.YValueUnit, partialWaveformEditorModel.CurveViewAspect.Unit));
                    if(!String.IsNullOrEmpty(partialWaveformEditorModel.CurveViewAspect.Namespace))
                        properties.Add(new XAttribute(VocabularyPersistence.NameSpace, partialWaveformEditorModel.CurveViewAspect.Namespace));

                    // Only state curves get State children, each holding the name, the value as
                    // invariant-culture text and the state's Id.
                    if (partialWaveformEditorModel.CurveViewAspect.Type == EnumCurveType.States)
                    {
                        foreach (CurveStateValue stateValue in partialWaveformEditorModel.CurveViewAspect.States)
                        {
                            XElement stateXml = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.State,
                                new XAttribute(VocabularyPersistence.Name, stateValue.Name),
                                new XAttribute(VocabularyPersistence.StateValue, stateValue.Value.ToString(CultureInfo.InvariantCulture)),
                                new XAttribute(VocabularyPersistence.Id, stateValue.Id));
                            properties.Add(stateXml);
                        }
                    }
                    waveform.Add(properties);

                    var segments = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Segments);
                    // Segments of type None are skipped inside WriteSegment, so the segments
                    // element may be empty.
                    foreach (var segment in partialWaveformEditorModel.Segments)
                    {
                        WriteSegment(segments, segment);
                    }
                    waveform.Add(segments);

                    root.Add(waveform);
                }

                var encoding = new UTF8Encoding(false); // do not stream a UTF8 BOM
                // The same encoding object writes and later decodes the bytes, so the returned
                // string matches what the writer produced.
                MemoryStream memStr = new MemoryStream();
                var writerSetting = new XmlWriterSettings
                                        {
                                            Indent = true,
                                            CloseOutput = true,
                                            Encoding = encoding,
                                        };
                // Disposing the writer flushes it and, because CloseOutput is set, closes the
                // memory stream, so the bytes are read only after this block.
                using (var writer = XmlWriter.Create(memStr, writerSetting))
                {
                    var doc = new XDocument(
                        new XDeclaration("1.0", "UTF-8", "yes"),
                        root
                        );
                    doc.Save(writer);
                }

                // MemoryStream.ToArray still works after the stream has been closed by the writer.
                return encoding.GetString(memStr.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one Segment element to root, with type, Id and the segment's own
        /// LinearInterpolation as attributes and Duration, Start and Stop as child elements taken
        /// from StringValue, followed by type-specific children.
        /// </summary>
        private static void WriteSegment(XContainer root, ISegment segment)
        {
            if (segment.SegmentType == EnumSegmentType.None)
                return;

            XElement segmentXml = new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Segment);
            var segmentTypeAttribute = new XAttribute(VocabularyPersistence.Type, segment.SegmentType);
            var segmentIdAttribute = new XAttribute(VocabularyPersistence.Id, segment.Id);
            segmentXml.Add(segmentTypeAttribute);
            segmentXml.Add(segmentIdAttribute);
            segmentXml.Add(new XAttribute(VocabularyPersistence.LinearInterpolation, segment.LinearInterpolation.ToString(CultureInfo.InvariantCulture)));
            segmentXml.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Duration, segment.Duration.StringValue));
            segmentXml.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Start, segment.Start.StringValue));
            segmentXml.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Stop, segment.Stop.StringValue));

            // Sine, Pulse and Exponential add their own parameter elements; Ramp has none and is
            // added at once. Any other type throws ArgumentOutOfRangeException, which the catch in
            // Serialize turns into a null result.
            switch (segment.SegmentType)
            {
                case EnumSegmentType.Sine:
                    WriteSineSegment(segmentXml, segment as Sine);
                    break;
                case EnumSegmentType.Pulse:
                    WritePulseSegment(segmentXml, segment as Pulse);
                    break;
                case EnumSegmentType.Exponential:
                    WriteExponentialSegment(segmentXml, segment as Exponential);
                    break;
                case EnumSegmentType.Ramp:
                    root.Add(segmentXml);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            root.Add(segmentXml);
        }

        private static void WriteSineSegment(XContainer segmentElement, Sine sine)
        {
            // Parameters go out as their StringValue text, not converted from a number here.
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Amplitude, sine.Amplitude.StringValue));
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Period, sine.Period.StringValue));
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Phase, sine.Phase.StringValue));
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Offset, sine.Offset.StringValue));
        }

        private static void WritePulseSegment(XContainer segmentElement, Pulse pulse)
        {
            // The pulse is passed as a Sine, so its Amplitude, Period, Phase and Offset are
            // written first and DutyCycle follows them.
            WriteSineSegment(segmentElement, pulse);
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.DutyCycle, pulse.DutyCycle.StringValue));
        }

        private static void WriteExponentialSegment(XContainer segmentElement, Exponential exponential)
        {
            // Beyond the common Duration, Start and Stop elements, an exponential segment adds
            // only Tau.
            segmentElement.Add(new XElement(VocabularyPersistence.Namespace + VocabularyPersistence.Tau, exponential.Tau.StringValue));
        }
    }
}
