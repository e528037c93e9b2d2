/*
 * Tests loading waveform files of older format versions through
 * LoadFromStringCheckDifferentVersion, which reports whether the file was converted or loaded as
 * is. WaveformFile wraps the given content in a minimal document with the given version attribute
 * and one waveform, "Speed": continuous analog, y range 0 to 10, no linear interpolation. The
 * tests then check the segments of the single resulting curve.
 */
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Loading files of older versions through the compiled converter stylesheets.
    /// </summary>
    public class OldFileTests
    {
        private static string WaveformFile(string version, string waveformContent)
        {
            return "<WaveformEditor xmlns='http://www.vector-informatik.de/TSO/WaveformEditor' version='" + version + "'>"
                + "<Waveform name='Speed'><Properties type='ContinuousAnalog' yValueMin='0' yValueMax='10' linearInterpolation='false' />"
                + waveformContent + "</Waveform></WaveformEditor>";
        }

        [Fact]
        public void Version1_0PointsAreSortedAndBecomeRamps()
        {
            var model = new WaveformEditorModel();

            // The points come out of time order (3, 0, 1.5). Sorted they are 0→1, 1.5→4 and 3→2,
            // which gives two ramps of 1.5 each: one from 1 to 4 and one from 4 to 2.
            var result = model.LoadFromStringCheckDifferentVersion(WaveformFile("1.0",
                "<Value time='3' yValue='2' /><Value time='0' yValue='1' /><Value time='1.5' yValue='4' />"));

            Assert.Equal(ModelLoadResult.Convert, result);
            var partialModel = model.PartialWaveformEditorModels.Single();
            Assert.Equal("Speed", partialModel.CurveViewAspect.Name);
            var segments = partialModel.Segments;
            Assert.All(segments, s => Assert.Equal(EnumSegmentType.Ramp, s.SegmentType));
            Assert.All(segments, s => Assert.False(s.LinearInterpolation));
            Assert.Equal(new[] { 1.5, 1.5 }, segments.Select(s => s.Duration.DoubleValue));
            Assert.Equal(new[] { 1.0, 4.0 }, segments.Select(s => s.Start.DoubleValue));
            Assert.Equal(new[] { 4.0, 2.0 }, segments.Select(s => s.Stop.DoubleValue));
        }

        [Fact]
        public void Version1_01IsConvertedAndCurrentVersionLoadsAsIs()
        {
            var model = new WaveformEditorModel();

            // Version 1.01 is converted too; points at time 0 and time 2 become one segment of
            // duration 2.
            Assert.Equal(ModelLoadResult.Convert, model.LoadFromStringCheckDifferentVersion(WaveformFile("1.01",
                "<Value time='0' yValue='1' /><Value time='2' yValue='3' />")));
            Assert.Equal(2.0, model.PartialWaveformEditorModels.Single().Segments.Single().Duration.DoubleValue);

            // A version 1.1 file already holds segments and reports Success, not Convert; it
            // replaces the earlier curve.
            Assert.Equal(ModelLoadResult.Success, model.LoadFromStringCheckDifferentVersion(WaveformFile("1.1",
                "<Segments><Segment type='Ramp'><Duration>5</Duration><Start>1</Start><Stop>3</Stop></Segment></Segments>")));
            Assert.Equal(5.0, model.PartialWaveformEditorModels.Single().Segments.Single().Duration.DoubleValue);
        }
    }
}
