/*
 * Builds small faulty models with the shared helpers from WaveformModelTests, runs ModelValidator
 * on them and compares the results as "ErrorType: ErrorText" strings in the order they were
 * reported. Most tests validate the in-memory model. The last test saves two models to temporary
 * files to check that a signal name used in both files is reported.
 */
using System.IO;
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Vector.OBVETEC.WaveformEditor.Model.Validation;
using Xunit;
using static WaveformEditor.Model.Tests.WaveformModelTests;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Validation of curves and segments.
    /// </summary>
    public class ValidationTests
    {
        /// <summary>
        /// Keeps the collector's order, so the expected arrays also check the order in which faults
        /// are reported.
        /// </summary>
        private static string[] Errors(IModelValidationResultCollector collector)
        {
            return collector.Results.Select(r => r.ErrorType + ": " + r.ErrorText).ToArray();
        }

        private static IModelValidationResultCollector Validate(WaveformEditorModel model)
        {
            // The cross-file test reads two collectors and finds the first still empty after the
            // second run, so each read of ResultCollector gives a separate collector.
            IModelValidationResultCollector collector = ModelValidator.ResultCollector;
            // The path is null and the list of context files is empty, so only the in-memory model
            // is checked.
            ModelValidator.ValidateWaveforms(null, model, new string[0], collector);
            return collector;
        }

        private static string Save(WaveformEditorModel model)
        {
            // GetTempFileName creates an empty file, which the persisted content then overwrites.
            // The caller must delete the file.
            string content, path = Path.GetTempFileName();
            model.PersistAsString(out content);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void FaultyModelGivesTheResourceTexts()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel curve = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            curve.CurveViewAspect.SetYValueMinMax(0, 10);
            // The start value "x" is not a number, which gives the SegmentStart result. The
            // nameless Boolean curve added next gives the Name result.
            AddSegment<Ramp>(curve, "5", "x", "1");
            AddCurve(model, EnumCurveType.Boolean, "");

            Assert.Equal(new[] { "SegmentStart: Value must be a valid number.", "Name: Name '' is invalid." }, Errors(Validate(model)));
        }

        [Fact]
        public void CurveFaultsAreFound()
        {
            var model = new WaveformEditorModel();
            AddCurve(model, EnumCurveType.Boolean, "1x").CurveViewAspect.Namespace = "Car::::Body";
            AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            AddCurve(model, EnumCurveType.DiscreteInteger, "Gear").CurveViewAspect.SetYValueMinMax(0.5, 3);
            AddCurve(model, EnumCurveType.States, "Empty");
            ICurveViewAspect mode = AddCurve(model, EnumCurveType.States, "Mode").CurveViewAspect;
            // States 1, 2, 1 repeat the value 1 at indexes 0 and 2. The empty States curve gives
            // the "At least one state" result.
            mode.States = States(1, 2, 1);

            IModelValidationResultCollector collector = Validate(model);
            Assert.Equal(new[]
                {
                    "Name: Name '1x' is invalid.",
                    "Namespace: Namespace 'Car::::Body' is invalid.",
                    "Minimum: Minimum must be smaller or equal than Maximum.",
                    "Maximum: Minimum must be smaller or equal than Maximum.",
                    "Minimum: Value must be a valid integer.",
                    "States: At least one state must be defined.",
                    "States: All states must allow unique values.",
                    "States: All states must allow unique values.",
                    "States: All states must allow unique values.",
                    "States: All states must allow unique values.",
                }, Errors(collector));
            // Results 0 to 5 cover the other faults, so Skip(6) reaches the four uniqueness
            // results, which point at the states with indexes 0, 2, 2 and 0.
            Assert.Equal(new[] { mode.States[0].Id, mode.States[2].Id, mode.States[2].Id, mode.States[0].Id },
                collector.Results.Skip(6).Select(r => r.StateId));
        }

        [Fact]
        public void SegmentFaultsAreFound()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel curve = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            curve.CurveViewAspect.SetYValueMinMax(0, 10);
            // Duration "1.5" fails the integer check and Stop "x" the number check. The expected
            // list reports Stop before Duration.
            AddSegment<Ramp>(curve, "1.5", "0", "x");
            AddSegment<Ramp>(curve, "-1", "x", "0");
            var sine = AddSegment<Sine>(curve, "1", "0", "0");
            sine.Phase = new ValueWrapper("400");
            var pulse = AddSegment<Pulse>(curve, "1", "0", "0");
            pulse.Period = new ValueWrapper("1");
            // A duty cycle of 101 is above 100 %.
            pulse.DutyCycle = new ValueWrapper("101");
            AddSegment<Exponential>(curve, "1", "0", "0").Tau = new ValueWrapper("y");

            Assert.Equal(new[]
                {
                    "SegmentStop: Value must be a valid number.",
                    "SegmentDuration: Value must be a valid integer.",
                    "SegmentDuration: Values must be larger than 0.",
                    "SegmentPeriod: Values must be larger than 0.",
                    "SegmentPhase: Phase must be within 0 and 360°.",
                    "SegmentDutyCycle: Duty cycle must be within 0 and 100 %.",
                    "SegmentTau: Value must be a valid number.",
                }, Errors(Validate(model)));
        }

        [Fact]
        public void NameUsedTwiceAcrossContextFilesIsReported()
        {
            var first = new WaveformEditorModel();
            AddCurve(first, EnumCurveType.Boolean, "On");
            var second = new WaveformEditorModel();
            AddCurve(second, EnumCurveType.Boolean, "On");
            string firstPath = Save(first), secondPath = Save(second);

            IModelValidationResultCollector alone = ModelValidator.ResultCollector;
            // With only its own file as context, the name "On" clashes with nothing. Adding the
            // second file, which also has "On", gives exactly one uniqueness result.
            ModelValidator.ValidateWaveforms(firstPath, new[] { firstPath }, alone);
            IModelValidationResultCollector both = ModelValidator.ResultCollector;
            ModelValidator.ValidateWaveforms(firstPath, new[] { firstPath, secondPath }, both);
            // The temporary files are deleted before the assertions run.
            File.Delete(firstPath);
            File.Delete(secondPath);

            Assert.Empty(alone.Results);
            Assert.Equal(new[] { "Name: Signal name must be unique." }, Errors(both));
        }
    }
}
