/*
 * Tests saving the waveform model as XML text and loading it back, as well as failing loads, the
 * limit on the number of curves and saving a curve without a name. ModelWithEveryKind builds four
 * curves of different types carrying ramp, sine, pulse and exponential segments and view settings,
 * using the AddCurve, AddSegment and States helpers from WaveformModelTests. Round trips compare
 * view aspects and segment values and expect the re-saved text to match the first save character
 * for character.
 */
using System.IO;
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Xunit;
using static WaveformEditor.Model.Tests.WaveformModelTests;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Saving and loading the model as XML.
    /// </summary>
    public class PersistencyTests
    {
        /// <summary>
        /// Opening tag of a version 1.1 document, to be followed by hand-written, possibly broken
        /// content.
        /// </summary>
        private const string cRoot = "<WaveformEditor xmlns='http://www.vector-informatik.de/TSO/WaveformEditor' version='1.1'>";

        private static WaveformEditorModel ModelWithEveryKind()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel analog = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            analog.CurveViewAspect.Namespace = "Car::Body";
            analog.CurveViewAspect.Unit = "km/h";
            analog.CurveViewAspect.Comment = "fast";
            analog.CurveViewAspect.SamplingRate = 100;
            analog.CurveViewAspect.SetYValueMinMax(-2.5, 250);
            AddSegment<Ramp>(analog, "10", "0", "1,5").LinearInterpolation = false;
            var sine = AddSegment<Sine>(analog, "100", "1.5", "2");
            sine.Amplitude = new ValueWrapper("3");
            sine.Period = new ValueWrapper("40");
            sine.Phase = new ValueWrapper("90");
            sine.Offset = new ValueWrapper("0.5");
            IPartialWaveformEditorModel integer = AddCurve(model, EnumCurveType.DiscreteInteger, "Gear");
            integer.CurveViewAspect.SetYValueMinMax(-3, 7);
            var pulse = AddSegment<Pulse>(integer, "20", "0", "0");
            pulse.Amplitude = new ValueWrapper("2");
            pulse.Period = new ValueWrapper("5");
            pulse.DutyCycle = new ValueWrapper("40");
            AddSegment<Exponential>(AddCurve(model, EnumCurveType.Boolean, "On"), "6", "0", "1").Tau = new ValueWrapper("1.5");
            AddCurve(model, EnumCurveType.States, "Mode").CurveViewAspect.States = States(2, 0, 5);
            return model;
        }

        [Fact]
        public void SavedModelLoadsBackEqual()
        {
            WaveformEditorModel original = ModelWithEveryKind();
            string content;
            Assert.True(original.PersistAsString(out content));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);

            var loaded = new WaveformEditorModel();
            // The target model already holds a curve "Old"; the equality checks below expect the
            // load to replace it, not add to it.
            AddCurve(loaded, EnumCurveType.Boolean, "Old");
            Assert.True(loaded.LoadFromFile(path));
            File.Delete(path);

            // Loading leaves nothing to undo.
            Assert.False(loaded.ActionManager.CanUndo);
            Assert.Equal(original.PartialWaveformEditorModels.Select(p => p.CurveViewAspect), loaded.PartialWaveformEditorModels.Select(p => p.CurveViewAspect));
            Assert.Equal(original.PartialWaveformEditorModels.SelectMany(p => p.Segments.SelectMany(s => s.TimeValues.Concat(s.YValues))),
                loaded.PartialWaveformEditorModels.SelectMany(p => p.Segments.SelectMany(s => s.TimeValues.Concat(s.YValues))));
            string reloaded;
            Assert.True(loaded.PersistAsString(out reloaded));
            // Saving the loaded model must give exactly the first text, so nothing is lost or
            // reordered in the round trip.
            Assert.Equal(content, reloaded);
        }

        [Fact]
        public void BadInputFailsAndLeavesNoCurves()
        {
            var model = new WaveformEditorModel();
            AddCurve(model, EnumCurveType.Boolean, "Old");
            string path = Path.GetTempFileName();
            // Unclosed document, so parsing fails.
            File.WriteAllText(path, cRoot + "<Waveform name='A'>");

            Assert.False(model.LoadFromFile(path));
            File.Delete(path);
            // Once the file is deleted, loading the missing path fails as well.
            Assert.False(model.LoadFromFile(path));
            Assert.False(model.LoadFromString("<Other />"));

            // A waveform without a Properties element is refused with Fail, and the model ends up
            // with no curves, the "Old" one included.
            Assert.Equal(ModelLoadResult.Fail, model.LoadFromStringCheckDifferentVersion(cRoot + "<Waveform name='A' /></WaveformEditor>"));
            Assert.Empty(model.PartialWaveformEditorModels);
        }

        [Fact]
        public void EleventhCurveIsRefused()
        {
            var model = new WaveformEditorModel();
            // Eleven curves are saved; loading keeps the first 10 and reports that the maximum was
            // exceeded.
            for (int i = 0; i < 11; i++)
            {
                AddCurve(model, EnumCurveType.Boolean, "On" + i);
            }
            string content;
            model.PersistAsString(out content);

            var loaded = new WaveformEditorModel();
            Assert.Equal(ModelLoadResult.MaxCurveCountExeeded, loaded.LoadFromStringCheckDifferentVersion(content));
            Assert.Equal(10, loaded.PartialWaveformEditorModels.Count);
        }

        [Fact]
        public void CurveWithoutNameIsNotSaved()
        {
            var model = new WaveformEditorModel();
            AddCurve(model, EnumCurveType.Boolean, null);

            string content;
            // A curve with a null name stops the save: it returns false and the content is empty.
            Assert.False(model.PersistAsString(out content));
            Assert.Equal(string.Empty, content);
        }
    }
}
