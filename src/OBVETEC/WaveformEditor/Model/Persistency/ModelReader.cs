/*
 * Rebuilds a WaveformEditorModel from an XML document: the root element is checked, every existing
 * partial model is disposed and removed, and the version attribute decides whether an XSLT
 * conversion runs first. A converted document is read again by the same method, and its outcome is
 * reported as Convert instead of Success. Each Waveform element becomes one
 * PartialWaveformEditorModel, built from its Properties element (unit, sampling rate, Y range and,
 * for state curves, the state list) and its Segments element, whose children are dispatched by
 * their type attribute to one reader per segment kind. The segment readers share
 * DeSerializeCommonElements for parent, interpolation, duration, start and stop. Typed values pass
 * through ParseBasicType, whose exceptions are caught at the top and turned into Fail.
 */
#region USINGS

using System;
using System.Xml.Linq;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;

#endregion

namespace Vector.OBVETEC.WaveformEditor.Model.Persistency
{
    /// <summary>
    /// Daten aus Xml Dokument importieren und aufbauen
    /// </summary>
    public static class ModelReader
    {
        /// <summary>
        /// Deserialisierung des Models
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="xDocument">XDokument.</param>
        /// <returns>
        ///     Ergebnis des Ladevorgangs.
        /// </returns>
        internal static ModelLoadResult DeSerialize(WaveformEditorModel model, XDocument xDocument)
        {
            // A null document fails before the model is touched, so the curves already loaded stay
            // in place.
            if (xDocument == null)
            {
                return ModelLoadResult.Fail;
            }

            // Waveform-Elemente
            XElement waveformDataElement = xDocument.Element(VocabularyPersistence.Namespace + VocabularyPersistence.WaveformEditor);
            // The root must be the WaveformEditor element in the persistence namespace; any other
            // root also fails while the existing curves are still intact.
            if (waveformDataElement == null)
            {
                return ModelLoadResult.Fail;
            }

            // Alle Kurven löschen, da nur eine Teilmenge geladen wird
            foreach (IPartialWaveformEditorModel partialWaveformEditorModel in model.PartialWaveformEditorModels)
            {
                // Each existing partial model is disposed before the list is emptied, so nothing
                // from the previous load stays alive once the new one starts.
                partialWaveformEditorModel.Dispose();
            }
            // Clearing happens before the try block and before any parsing, so a later Fail leaves
            // the model without the old curves, holding only the partial models read before the
            // failure.
            model.PartialWaveformEditorModels.Clear();

            // Every exception thrown below, including null references from missing required
            // attributes and parse errors rethrown by ParseBasicType, is caught and turned into
            // Fail.
            try
            {
                // ReSharper disable PossibleNullReferenceException
                // --> Warnung unterdrückt (nullchecks am Anfang der Methode)
                var versionAttribute = waveformDataElement.Attribute(VocabularyPersistence.Version);
                // A missing or unparsable version attribute throws and ends in Fail.
                var version = ParseBasicType<double>(versionAttribute.Value);

                // Check whether a conversion to latest version is necessary
                Type converterType = ModelConverter.ConversionRequired(version);
                // A non-null type means the file version matched one that ConversionRequired
                // knows, 1.0 or 1.01; any other version is read as it is.
                if (converterType != null)
                {
                    // Loading the XSLT from the type happens inside the try block, so a load error
                    // also ends in Fail.
                    var converter = new ModelConverter(converterType);
                    
                    XDocument newDocument;
                    // Convert catches transform errors itself and reports them only as false.
                    if (!converter.Convert(xDocument, out newDocument))
                    {
                        return ModelLoadResult.Fail;
                    }
                    // The converted document is read by this same method, which clears the model
                    // again and checks the version again; the recursion stops once the output
                    // carries a version for which ConversionRequired returns null.
                    var result = DeSerialize(model, newDocument);
                    // Success of the converted document is reported as Convert so the caller can
                    // tell that the file was changed while loading; Convert from a deeper
                    // conversion step stays Convert, and Fail and MaxCurveCountExeeded are passed
                    // on unchanged.
                    switch (result)
                    {
                        case ModelLoadResult.Success:
                        case ModelLoadResult.Convert:
                            return ModelLoadResult.Convert;
                        case ModelLoadResult.Fail:
                            return ModelLoadResult.Fail;
                        case ModelLoadResult.MaxCurveCountExeeded:
                            return ModelLoadResult.MaxCurveCountExeeded;
                        default:
                            return result;
                    }
                }

                // Waveformelemente deserialisieren
                int counter = 0;


                // Only Waveform children of the root in the persistence namespace are read; other
                // children are ignored, and curves are added in document order.
                foreach (XElement partialWaveformModel in waveformDataElement.Elements(VocabularyPersistence.Namespace + VocabularyPersistence.Waveform))
                {
                    // Maximale Anzahl von Kurven ist hier gleich der Anzahl der Kanäle
                    if (counter == 10)
                    {
                        // counter holds the number of curves already added, so ten Waveform
                        // elements load fine, while an eleventh returns here and leaves the first
                        // ten in the model.
                        return ModelLoadResult.MaxCurveCountExeeded;
                    }
                    // A false result stops the load at once and leaves the curves read so far in
                    // the model.
                    if (!DeSerializePartialModel(partialWaveformModel, model))
                    {
                        return ModelLoadResult.Fail;
                    }
                    counter++;
                }
                // A root with no Waveform elements also succeeds and gives an empty model.
                return ModelLoadResult.Success;
            }
            catch(Exception)
            {
                return ModelLoadResult.Fail;
            }
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// Deserialisierung des Partial Models
        /// </summary>
        /// <param name="waveformElement">XML-Element.</param>
        /// <param name="model">The model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializePartialModel(XElement waveformElement, WaveformEditorModel model)
        {
            // The Properties element is required; without it the curve fails before a partial
            // model is created.
            XElement propertyElement = waveformElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Properties);
            if (propertyElement == null)
            {
                return false;
            }

            XAttribute typeAttribute = propertyElement.Attribute(VocabularyPersistence.Type);
            // A missing or unparsable type attribute throws here.
            var partialModel = new PartialWaveformEditorModel(ParseBasicType<EnumCurveType>(typeAttribute.Value), model);

            // The name attribute is optional and sits on the Waveform element itself, not on
            // Properties; it is applied only when the view aspect is a CurveViewAspect.
            XAttribute waveformName = waveformElement.Attribute(VocabularyPersistence.Name);
            if (waveformName != null)
            {
                var curveViewAspect = partialModel.CurveViewAspect as CurveViewAspect;
                
                if (curveViewAspect != null)
                {
                    curveViewAspect.Name = waveformName.Value;
                }
            }

            XAttribute waveformId = waveformElement.Attribute(VocabularyPersistence.Id);
            if (waveformId != null)
            {
                // An unparsable id throws and fails the load.
                partialModel.Id = ParseBasicType<Guid>(waveformId.Value);
            }

            // DeSerializeProperties returns false when the view aspect is not a CurveViewAspect,
            // so such a curve cannot load.
            if (!DeSerializeProperties(propertyElement, partialModel.CurveViewAspect as CurveViewAspect))
            {
                return false;
            }

            // The Segments element is optional; a curve without it loads with no segments.
            var segmentsElement = waveformElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Segments);

            if (segmentsElement != null)
            {
                // Every child of Segments is read as a segment in document order, whatever its
                // element name, and the first failure aborts the whole curve.
                foreach (var segElement in segmentsElement.Elements())
                {
                    if(!DeserializeSegment(segElement, partialModel))
                    {
                        return false;
                    }
                }
            }
            
            // The partial model is added only after its properties and all of its segments
            // succeeded, so a failed curve never reaches the model's list.
            model.PartialWaveformEditorModels.Add(partialModel);
            return true;
        }

        /// <summary>
        /// Deserialisierung der CurveProperties.
        /// </summary>
        /// <param name="propertyElement">The property element.</param>
        /// <param name="properties">The properties.</param>
        private static bool DeSerializeProperties(XElement propertyElement, CurveViewAspect properties)
        {
            if (null == properties)
            {
                return false;
            }

            // Unit, namespace, comment and sampling rate are optional; missing ones keep the
            // values the new partial model already has.
            var value = propertyElement.Attribute(VocabularyPersistence.YValueUnit);

            if (value != null)
            {
                properties.Unit = value.Value;
            }

            value = propertyElement.Attribute(VocabularyPersistence.NameSpace);

            if (value != null)
            {
                properties.Namespace = value.Value;
            }

            value = propertyElement.Attribute(VocabularyPersistence.Comment);

            if (value != null)
            {
                properties.Comment = value.Value;
            }

            value = propertyElement.Attribute(VocabularyPersistence.SamplingRate);

            if (value != null)
            {
                // The sampling rate is parsed as uint, so a negative or fractional value throws
                // and fails the whole load.
                properties.SamplingRate = ParseBasicType<uint>(value.Value);
            }

            // The Y minimum and maximum attributes are required: a missing one gives a null
            // reference when its Value is read, which fails the whole load.
            value = propertyElement.Attribute(VocabularyPersistence.YValueMin);

            double minValue = ParseBasicType<double>(value.Value);

            value = propertyElement.Attribute(VocabularyPersistence.YValueMax);

            double maxValue = ParseBasicType<double>(value.Value);

            // Both bounds are set together in one call after both were parsed, so nothing is set
            // when either of them fails.
            properties.SetYValueMinMax(minValue, maxValue);

            // Liste der Zustände
            if (properties.Type != EnumCurveType.States)
            {
                // Only curves of type States carry a state list; for other curve types any child
                // elements of Properties are ignored.
                return true;
            }

            // Every child element of Properties is taken as a state value, whatever its name, and
            // appended to StatesInternal in document order.
            foreach (var stateValue in propertyElement.Elements())
            {
                // Name and value attributes are required for each state; a missing one throws when
                // its Value is read and fails the load.
                var name = stateValue.Attribute(VocabularyPersistence.Name);
                var val = stateValue.Attribute(VocabularyPersistence.StateValue);
                var sv = new CurveStateValue
                {
                    Name = name.Value,
                    Value = ParseBasicType<double>(val.Value)
                }
                ;

                // The state id is optional; without it the Id keeps whatever the new
                // CurveStateValue already holds.
                var idAttribute = stateValue.Attribute(VocabularyPersistence.Id);
                if (idAttribute != null)
                {
                    sv.Id = ParseBasicType<Guid>(idAttribute.Value);
                }

                properties.StatesInternal.Add(sv);
            }
            return true;
        }

        /// <summary>
        /// Ruft die Deserialisierung des jeweiligen Segment-Typs auf.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeserializeSegment(XElement segmentElement, PartialWaveformEditorModel partialModel)
        {
            var typeAttribute = segmentElement.Attribute(VocabularyPersistence.Type);
        
            // A segment without a type attribute makes the curve fail with false instead of
            // throwing.
            if (typeAttribute == null)
            {
                return false;
            }

            // An unknown type text throws; a number that names no segment type ends in false.
            var type = ParseBasicType<EnumSegmentType>(typeAttribute.Value);
            // Each of the four known segment kinds has its own reader; any other value of the enum
            // falls through to false.
            switch (type)
            {
                case EnumSegmentType.Ramp:
                    return DeSerializeRampSegment(segmentElement, partialModel);
                case EnumSegmentType.Sine:
                    return DeSerializeSineSegment(segmentElement, partialModel);
                case EnumSegmentType.Pulse:
                    return DeSerializePulseSegment(segmentElement, partialModel);
                case EnumSegmentType.Exponential:
                    return DeSerializeExponential(segmentElement, partialModel);
            }
            return false;
        }

        /// <summary>
        /// Deserialisierung eines Exponential-Segment.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializeExponential(XElement segmentElement, PartialWaveformEditorModel partialModel)
        {
            // The id is set before the common elements, and an unparsable id throws rather than
            // returning false.
            var exponential = new Exponential();
            SetId(segmentElement, exponential);
            if (!DeSerializeCommonElements(segmentElement, exponential, partialModel))
            {
                return false;
            }
            // Tau
            var val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Tau);
            // Tau is optional and stored as the raw element text in a ValueWrapper; no number
            // parsing happens here.
            if (val != null)
            {
                exponential.Tau = new ValueWrapper(val.Value);
            }
            // The segment is appended only after its common elements were read, and segments keep
            // their document order.
            partialModel.mSegments.Add(exponential);
            return true;
        }

        /// <summary>
        /// Deserialisierung eines Ramp-Segment.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializeRampSegment(XElement segmentElement, PartialWaveformEditorModel partialModel)
        {
            // A ramp has no fields of its own beyond the common elements.
            var ramp = new Ramp();
            SetId(segmentElement, ramp);
            if (!DeSerializeCommonElements(segmentElement, ramp, partialModel))
            {
                return false;
            }
            partialModel.mSegments.Add(ramp);
            return true;
        }

        /// <summary>
        /// Deserialisierung eines SinusSegment.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializeSineSegment(XElement segmentElement, PartialWaveformEditorModel partialModel)
        {
            var sine = new Sine();
            SetId(segmentElement, sine);
            if (!DeSerializeCommonElements(segmentElement, sine, partialModel))
            {
                return false;
            }
            // Amplitude, period, phase and offset are read by the same helper that the pulse
            // reader uses.
            DoDeserializeSine(segmentElement, sine);
            partialModel.mSegments.Add(sine);
            return true;
        }

        /// <summary>
        /// Deserialisierung eines Pulse-Segment.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializePulseSegment(XElement segmentElement, PartialWaveformEditorModel partialModel)
        {
            var pulse = new Pulse();
            SetId(segmentElement, pulse);
            if (!DeSerializeCommonElements(segmentElement, pulse, partialModel))
            {
                return false;
            }
            // A pulse is passed where a Sine is expected, so it reads the same four sine elements
            // and adds its duty cycle on top.
            DoDeserializeSine(segmentElement, pulse);
            // Duty Cycle
            var val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.DutyCycle);
            if (val != null)
            {
                pulse.DutyCycle = new ValueWrapper(val.Value);
            }
            partialModel.mSegments.Add(pulse);
            return true;
        }

        /// <summary>
        /// Gemeinsame Eigenschaften laden.
        /// </summary>
        /// <param name="segmentElement">Segment-Element.</param>
        /// <param name="segment">Segment-Implemenetierung.</param>
        /// <param name="partialModel">The partial model.</param>
        /// <returns>
        ///     <c>true</c> bei Erfolg, sonst <c>false</c>
        /// </returns>
        private static bool DeSerializeCommonElements(XElement segmentElement, ISegment segment, IPartialWaveformEditorModel partialModel)
        {
            // Linear interpolation defaults to true when the attribute is absent.
            bool isLinearInterpolated = true;

            // The parent is set before any value, so the setters below already run with the
            // segment attached to its partial model.
            segment.Parent = partialModel;
            var linearInterpolationAttribute = segmentElement.Attribute(VocabularyPersistence.LinearInterpolation);
            if (linearInterpolationAttribute != null)
            {
                // The bool goes through the invariant converter, so text such as "true" or "False"
                // is accepted and anything else throws.
                isLinearInterpolated = ParseBasicType<bool>(linearInterpolationAttribute.Value);
            }

            var durationElement = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Duration);
            var startElement = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Start);
            var stopElement = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Stop);

            // Duration, start and stop are each optional and passed as raw text to ValueWrapper; a
            // missing one leaves the segment's own value.
            if (durationElement != null)
            {
                segment.Duration = new ValueWrapper(durationElement.Value);                
            }
            if (startElement != null)
            {
                segment.Start = new ValueWrapper(startElement.Value);                
            }
            if (stopElement != null)
            {
                segment.Stop = new ValueWrapper(stopElement.Value);                
            }
            segment.LinearInterpolation = isLinearInterpolated;
            // Every path returns true, so failures in this method surface only as exceptions from
            // the bool parse.
            return true;
        }

        /// <summary>
        /// Setzt die Id.
        /// </summary>
        /// <param name="segmentElement">The segment element.</param>
        /// <param name="seg">The seg.</param>
        private static void SetId(XElement segmentElement, BaseSegment seg)
        {
            // The id attribute is optional; when it is missing the segment keeps the id it already
            // has.
            var id = segmentElement.Attribute(VocabularyPersistence.Id);
            if (id != null)
            {
                seg.Id = ParseBasicType<Guid>(id.Value);
            }
        }

        /// <summary>
        /// Parses the basic type.
        /// </summary>
        /// <param name="stringToParse">The string to parse.</param>
        private static T ParseBasicType<T>(string stringToParse) where T : struct
        {
            try
            {
                // For floating-point types, any ',' characters 
                // are mapped to '.' before parsing with the invariant culture.
                if(typeof(T) == typeof(double) || typeof(T) == typeof(float) || typeof(T) == typeof(decimal))
                {
                    // Comma becomes a dot so "1,5" reads as 1.5; a thousands separator like
                    // "1,000.5" then fails to parse.
                    stringToParse = stringToParse.Replace(',', '.');
                }

                // The converter registered for T parses with the invariant culture, so the result
                // does not depend on the user's regional settings.
                object result = System.ComponentModel.TypeDescriptor.GetConverter(typeof (T)).ConvertFromInvariantString(stringToParse);

                // A null result is mapped to default(T), for example 0 for double or Guid.Empty
                // for Guid.
                if (result != null)
                {
                    return (T)result;
                }
                return default(T);
            }
            catch (Exception)
            {
                // Any parse error, including a null string, is passed on, so DeSerialize reports
                // Fail rather than a load with default values.
                throw;
            }
        }

        /// <summary>
        /// Each of the four elements is optional and stored as its raw text in a ValueWrapper; a
        /// missing one leaves the segment's own value.
        /// </summary>
        private static void DoDeserializeSine(XContainer segmentElement, Sine sine)
        {
            // Amplitude
            var val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Amplitude);
            if (val != null)
            {
                sine.Amplitude = new ValueWrapper(val.Value);
            }

            // Period
            val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Period);
            if (val != null)
            {
                sine.Period = new ValueWrapper(val.Value);
            }

            // Phase
            val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Phase);
            if (val != null)
            {
                sine.Phase = new ValueWrapper(val.Value);
            }

            // Offset
            val = segmentElement.Element(VocabularyPersistence.Namespace + VocabularyPersistence.Offset);
            if (val != null)
            {
                sine.Offset = new ValueWrapper(val.Value);                
            }
        }
    }
}
