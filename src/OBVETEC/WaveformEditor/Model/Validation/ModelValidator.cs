/*
 * Checks waveform editor models and adds each problem found as a result to a collector.
 * ValidateWaveforms first loads every context file to gather the name, namespace, file and id of
 * its curves, then for each partial model checks the curve view aspect (identifier syntax,
 * uniqueness against that context, type-specific limits or states) and every segment (common
 * Start, Stop and Duration values, then Sine, Pulse or Exponential fields). Results are recorded
 * only when the collector is a ModelValidationResultCollector; other implementations are silently
 * ignored. Curve problems use error class 1, common segment fields class 2 and type-specific
 * segment fields class 3.
 */
namespace Vector.OBVETEC.WaveformEditor.Model.Validation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;

    using Vector.OBVETEC.WaveformEditor.Model.Curve;
    using Vector.OBVETEC.WaveformEditor.Model.Segments;

    /// <summary>
    /// Validates models of the waveform model.
    /// </summary>
    public static class ModelValidator
    {
        /// <summary>
        /// Identifier representation.
        /// </summary>
        private const string cIsCIdentifier = @"^([A-Za-z_][A-Za-z0-9_]*)$";

        /// <summary>
        /// Gets the result collector.
        /// </summary>
        /// <value>
        /// The result collector.
        /// </value>
        public static IModelValidationResultCollector ResultCollector
        {
            // Each read creates a new, empty collector, so callers must keep the instance they
            // receive and pass it to every validation call whose results they want together.
            get
            {
                return new ModelValidationResultCollector();
            }
        }

        /// <summary>
        /// Validates the waveforms.
        /// </summary>
        /// <param name="waveformFilePath">The waveform file path.</param>
        /// <param name="validatedModel">The validated model.</param>
        /// <param name="waveformsFilesInContext">The list of waveform file files in context.</param>
        /// <param name="resultCollector">The result collector.</param>
        public static void ValidateWaveforms(string waveformFilePath, IWaveformEditorModel validatedModel, IEnumerable<string> waveformsFilesInContext, IModelValidationResultCollector resultCollector)
        {
            var waveformsInContext = new List<NameAndNamespace>();

            // Context files that fail to load or yield no parameter data contribute no entries and
            // produce no error.
            foreach (var waveform in waveformsFilesInContext)
            {
                var model = new WaveformEditorModel();
                if (!model.LoadFromFile(waveform))
                {
                    continue;
                }

                var waveformParameters = model.GetParameterData();
                if (waveformParameters == null)
                {
                    continue;
                }

                var fileName = waveform;
                // Each entry keeps the file path it came from; ValidateNameAndNamespace uses that
                // path to tell the validated file's own entries from others.
                waveformsInContext.AddRange(waveformParameters.Select(d => new NameAndNamespace(d.WaveformName, d.Namespace, fileName, d.Id)));
            }

            // Each partial model is checked on its own, but all of them are compared against the
            // same context list.
            foreach (var model in validatedModel.PartialWaveformEditorModels)
            {
                // The file path is passed so entries coming from the validated file itself can be
                // recognized.
                ValidateCurveViewAspect(model.CurveViewAspect, waveformsInContext, waveformFilePath, resultCollector);
                ValidateSegments(model.Segments, resultCollector);
            }
        }

        /// <summary>
        /// Validates the waveforms.
        /// </summary>
        /// <param name="waveformFilePath">The waveform file path.</param>
        /// <param name="waveformsFilesInContext">The list of waveform file files in context.</param>
        /// <param name="resultCollector">The result collector.</param>
        public static void ValidateWaveforms(string waveformFilePath, IEnumerable<string> waveformsFilesInContext, IModelValidationResultCollector resultCollector)
        {
            // This overload loads the model from the path itself; if loading fails it returns
            // without adding any result.
            var validatedModel = new WaveformEditorModel();
            if (!validatedModel.LoadFromFile(waveformFilePath))
            {
                return;
            }

            ValidateWaveforms(waveformFilePath, validatedModel, waveformsFilesInContext, resultCollector);
        }

        /// <summary>
        /// Validates the segments.
        /// </summary>
        /// <param name="segments">The segments.</param>
        /// <param name="resultCollector">The result collector.</param>
        public static void ValidateSegments(IEnumerable<ISegment> segments, IModelValidationResultCollector resultCollector)
        {
            // Without the concrete collector type no segment is checked at all.
            var collector = resultCollector as ModelValidationResultCollector;

            if (collector == null)
            {
                return;
            }

            // Every segment is checked; results accumulate in the collector and nothing stops at
            // the first error.
            foreach (var segment in segments)
            {
                ValidateSegment(segment, collector);
            }
        }

        /// <summary>
        /// Validates the segment.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="resultCollector">The result collector.</param>
        public static void ValidateSegment(ISegment segment, IModelValidationResultCollector resultCollector)
        {
            var collector = resultCollector as ModelValidationResultCollector;

            if (collector == null || segment == null)
            {
                return;
            }

            // Start is only validated at the first segment, the others update themselves
            if (!segment.Start.ValidDouble && (segment.Parent.Segments.IndexOf(segment) == 0))
            {
                // The lambda is stored as ModelExpression of a SegmentValidationResult, with the
                // segment as ModelObject, so the exact faulty field can be located.
                collector.AddError(2, () => segment.Start, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentStart);
            }

            // Stop is checked on every segment, unlike Start.
            if (!segment.Stop.ValidDouble)
            {
                collector.AddError(2, () => segment.Stop, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentStop);
            }

            // The sign check runs only when Duration parsed as an integer, so a Duration yields at
            // most one result; e.g. "1.5" fails parsing and "-3" fails the sign check.
            if (!segment.Duration.ValidInteger)
            {
                collector.AddError(2, () => segment.Duration, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueInteger, EnumValidationErrorType.SegmentDuration);
            }
            else if (segment.Duration.IntegerValue < 0)
            {
                collector.AddError(2, () => segment.Duration, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorValueGt0, EnumValidationErrorType.SegmentDuration);
            }

            // Type-specific checks follow the common ones; other segment types such as Ramp get
            // only the common checks, and an object whose runtime type does not match its
            // SegmentType is skipped by the as cast.
            switch (segment.SegmentType)
            {
                case EnumSegmentType.Sine:
                    var sine = segment as Sine;
                    if (sine != null)
                    {
                        ValidateSine(sine, collector);
                    }

                    break;
                case EnumSegmentType.Pulse:
                    var pulse = segment as Pulse;
                    if (pulse != null)
                    {
                        ValidatePulse(pulse, collector);
                    }

                    break;
                case EnumSegmentType.Exponential:
                    var exponential = segment as Exponential;
                    if (exponential != null)
                    {
                        ValidateExponential(exponential, collector);
                    }

                    break;
            }
        }

        /// <summary>
        /// Validates the sine.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="resultCollector">The result collector.</param>
        private static void ValidateSine(Sine segment, ModelValidationResultCollector resultCollector)
        {
            if (segment == null || resultCollector == null)
            {
                return;
            }

            // Amplitude and Offset only have to parse as numbers, while Period must also be
            // greater than zero and Phase must lie within -360 to 360 degrees inclusive, e.g. 360
            // passes and 360.5 fails.
            if (!segment.Amplitude.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.Amplitude, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentAmplitude);
            }

            if (!segment.Period.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.Period, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentPeriod);
            }
            else if (segment.Period.DoubleValue <= 0.0)
            {
                resultCollector.AddError(3, () => segment.Period, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorValueGt0, EnumValidationErrorType.SegmentPeriod);
            }

            if (!segment.Phase.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.Phase, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentPhase);
            }
            else if (segment.Phase.DoubleValue < -360 || segment.Phase.DoubleValue > 360)
            {
                resultCollector.AddError(3, () => segment.Phase, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorPhaseBounds, EnumValidationErrorType.SegmentPhase);
            }

            if (!segment.Offset.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.Offset, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentOffset);
            }
        }

        /// <summary>
        /// Validates the pulse.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="resultCollector">The result collector.</param>
        private static void ValidatePulse(Pulse segment, ModelValidationResultCollector resultCollector)
        {
            if (segment == null || resultCollector == null)
            {
                return;
            }

            // A pulse carries all Sine parameters, so it is first checked as a sine; then its duty
            // cycle must parse and lie within 0 to 100 percent inclusive.
            ValidateSine(segment, resultCollector);

            if (!segment.DutyCycle.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.DutyCycle, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentDutyCycle);
            }
            else if (segment.DutyCycle.DoubleValue < 0.0 || segment.DutyCycle.DoubleValue > 100.0)
            {
                resultCollector.AddError(3, () => segment.DutyCycle, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorDutyCycleBounds, EnumValidationErrorType.SegmentDutyCycle);
            }
        }

        /// <summary>
        /// Validates the validation exponential.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="resultCollector">The result collector.</param>
        private static void ValidateExponential(Exponential segment, ModelValidationResultCollector resultCollector)
        {
            if (segment == null || resultCollector == null)
            {
                return;
            }

            // Tau must parse and be strictly positive; 0 is reported with the same message as a
            // negative value.
            if (!segment.Tau.ValidDouble)
            {
                resultCollector.AddError(3, () => segment.Tau, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorInvalidValueDouble, EnumValidationErrorType.SegmentTau);
            }
            else if (segment.Tau.DoubleValue <= 0.0)
            {
                resultCollector.AddError(3, () => segment.Tau, segment, segment.Parent.Id, segment.Id, ModelResources.ErrorValueGt0, EnumValidationErrorType.SegmentTau);
            }
        }

        /// <summary>
        /// Validates the curve view aspect.
        /// </summary>
        /// <param name="curveViewAspect">The curve view aspect.</param>
        /// <param name="waveformsInContext">The model's Waveforms in context.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="resultCollector">The result collector.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "waveformsInContext", Justification = "Validation supposed to go on")]
        public static void ValidateCurveViewAspect(ICurveViewAspect curveViewAspect, IEnumerable<NameAndNamespace> waveformsInContext, string fileName, IModelValidationResultCollector resultCollector)
        {
            // Both steps always run, so a curve can collect naming and type errors in one pass.
            ValidateNameAndNamespace(curveViewAspect, waveformsInContext, fileName, resultCollector);
            ValidateCurveTypeSpecifics(curveViewAspect, resultCollector);
        }

        /// <summary>
        /// Validates the name of the curve and its namespace
        /// </summary>
        /// <param name="curveViewAspect">The curve view aspect.</param>
        /// <param name="waveformsInContext">The list of waveform file files in context.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="resultCollector">The result collector.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "waveformsInContext", Justification = "Validation supposed to go on")]
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        private static void ValidateNameAndNamespace(ICurveViewAspect curveViewAspect, IEnumerable<NameAndNamespace> waveformsInContext, string fileName, IModelValidationResultCollector resultCollector)
        {
            var collector = resultCollector as ModelValidationResultCollector;

            if (collector == null)
            {
                return;
            }

            // empty name is not allowed
            var waveformFormatIsValid = true;

			// Name must be a C-style identifier, a letter or underscore followed by letters,
			// digits or underscores, so "_x1" passes and "1x" or "a-b" fail. An empty or
			// whitespace-only name is reported with an empty value in the message.
			if (string.IsNullOrWhiteSpace(curveViewAspect.Name))
            {
                collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorInvalid, ModelResources.Name, string.Empty), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Name, curveViewAspect.Parent.Id);
                waveformFormatIsValid = false;
            }
            else if (!Regex.IsMatch(curveViewAspect.Name, cIsCIdentifier))
            {
                collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorInvalid, ModelResources.Name, curveViewAspect.Name), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Name, curveViewAspect.Parent.Id);
                waveformFormatIsValid = false;
            }

            // A missing or whitespace-only namespace is allowed. Otherwise it is split on "::" and
            // each part must be an identifier; an empty part, as in "A::::B" or "::A", also fails,
            // and only the first bad part is reported.
            if (!string.IsNullOrWhiteSpace(curveViewAspect.Namespace))
            {
                var splittedNamespaces = curveViewAspect.Namespace.Split(new[] { "::" }, StringSplitOptions.None);

                foreach (var nameSpace in splittedNamespaces)
                {
                    if (nameSpace == null)
                    {
                        continue;
                    }

                    if (nameSpace.Length == 0 || !Regex.IsMatch(nameSpace, cIsCIdentifier))
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorInvalid, ModelResources.Namespace, curveViewAspect.Namespace), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Namespace, curveViewAspect.Parent.Id);
                        waveformFormatIsValid = false;
                        break;
                    }
                }
            }

            // Uniqueness is checked only when name and namespace are well formed and a context
            // list exists.
            if (waveformsInContext == null || !waveformFormatIsValid)
            {
                return;
            }

            // The list is materialized once because Count enumerates it again inside the loop.
            var waveformsInContextList = waveformsInContext as IList<NameAndNamespace> ?? waveformsInContext.ToList();

            foreach (var waveform in waveformsInContextList)
            {
                // Entries with a different name or namespace, and the entry belonging to this
                // partial model itself, are not conflicts.
                if (!waveform.IsEqual(curveViewAspect) || waveform.Id == curveViewAspect.Parent.Id)
                {
                    continue;
                }

                // A match from the file being validated is tolerated while the whole context holds
                // fewer than two matches; e.g. a single matching entry from this file is skipped,
                // but with two matches each one is reported. The path comparison is an exact
                // string comparison.
                if (fileName != null && waveform.FileName.Equals(fileName) && waveformsInContextList.Count(wf => wf.IsEqual(curveViewAspect)) < 2)
                {
                    continue;
                }

                // One result is added per conflicting entry, so a name clashing with three curves
                // yields three results.
                collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorNameNotUnique, curveViewAspect.FullyQualifiedName), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Name, curveViewAspect.Parent.Id);
            }
        }

        /// <summary>
        /// Validates the type of the curve.
        /// </summary>
        /// <param name="curveViewAspect">The curve view aspect.</param>
        /// <param name="resultCollector">The result collector.</param>
        private static void ValidateCurveTypeSpecifics(ICurveViewAspect curveViewAspect, IModelValidationResultCollector resultCollector)
        {
            var collector = resultCollector as ModelValidationResultCollector;
            if (collector == null)
            {
                return;
            }

            // Only ContinuousAnalog, DiscreteInteger and States curves have type-specific checks.
            switch (curveViewAspect.Type)
            {
                case EnumCurveType.ContinuousAnalog:
                    // Maximum must be strictly greater than Minimum, so equal limits such as 5 and
                    // 5 fail; both fields are reported so each can be marked.
                    if (curveViewAspect.Maximum <= curveViewAspect.Minimum)
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorMinMustBeLessMax), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Minimum, curveViewAspect.Parent.Id);
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorMinMustBeLessMax), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Maximum, curveViewAspect.Parent.Id);
                    }

                    break;
                case EnumCurveType.DiscreteInteger:
                    // The int cast truncates toward zero, so a limit counts as integral only if it
                    // differs from its truncation by at most 5e-15; e.g. 2.5 truncates to 2 and is
                    // reported, while -3.0 passes.
                    var truncatedValue = (int)curveViewAspect.Minimum;
                    var intsOk = true;
                    if (Math.Abs(truncatedValue - curveViewAspect.Minimum) > 5e-15)
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorInvalidValueInteger), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Minimum, curveViewAspect.Parent.Id);
                        intsOk = false;
                    }

                    truncatedValue = (int)curveViewAspect.Maximum;
                    if (Math.Abs(truncatedValue - curveViewAspect.Maximum) > 5e-15)
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorInvalidValueInteger), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Maximum, curveViewAspect.Parent.Id);
                        intsOk = false;
                    }

                    // The order check runs only when both limits are integral, so a non-integer
                    // limit is not also reported as out of order.
                    if (intsOk && curveViewAspect.Maximum <= curveViewAspect.Minimum)
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorMinMustBeLessMax), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Minimum, curveViewAspect.Parent.Id);
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorMinMustBeLessMax), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.Maximum, curveViewAspect.Parent.Id);
                    }

                    break;
                case EnumCurveType.States:
                    // A States curve needs at least one state; uniqueness of state values is
                    // checked only when some exist.
                    if (curveViewAspect.States == null || curveViewAspect.States.Count == 0)
                    {
                        collector.AddError(1, false, string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorAtLeastOneStateToBeDefined), curveViewAspect.FullyQualifiedName, EnumValidationErrorType.States, curveViewAspect.Parent.Id);
                    }
                    else
                    {
                        ValidateUniqueStateValues(curveViewAspect.Parent, curveViewAspect.States, curveViewAspect.FullyQualifiedName, resultCollector);
                    }

                    break;
            }
        }

        /// <summary>
        /// Validates the unique state values.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="states">The states.</param>
        /// <param name="fullyQualifiedName">Name of the fully qualified.</param>
        /// <param name="resultCollector">The result collector.</param>
        public static void ValidateUniqueStateValues(IPartialWaveformEditorModel model, IList<CurveStateValue> states, string fullyQualifiedName, IModelValidationResultCollector resultCollector)
        {
            var collector = resultCollector as ModelValidationResultCollector;

            if (collector == null)
            {
                return;
            }

            // Iterate states
			// ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var state in states)
            {
                // Check state value with other states
                CurveStateValue duplicateState = states.FirstOrDefault(otherState => !ReferenceEquals(otherState, state) && Math.Abs(otherState.Value - state.Value) <= 5e-15);

                // States count as duplicates when their values differ by at most 5e-15. The first
                // other such state is paired with the current one, so a pair A, B is found from
                // both sides and produces four results, two per state id.
                if (duplicateState == null)
                {
                    continue;
                }

                var message = string.Format(CultureInfo.CurrentCulture, ModelResources.ErrorStateValueMustBeUnique);
                // With no model, Guid.Empty is used as the partial model id; the state's own id
                // goes into the StateId of the result.
                collector.AddError(1, false, message, fullyQualifiedName, EnumValidationErrorType.States, model != null ? model.Id : new Guid(), state.Id);
                collector.AddError(1, false, message, fullyQualifiedName, EnumValidationErrorType.States, model != null ? model.Id : new Guid(), duplicateState.Id);
            }
        }
    }
}
