/*
 * Provides the helpers AddCurve, AddSegment and States, which ValidationTests also uses through
 * using static, and tests the model's curves and segments. The tests check how a curve's view
 * aspect normalises, derives, compares and copies its values, and how each segment type turns its
 * string parameters into time and y arrays. They also check that SegmentCollection changes
 * curve.Segments and reports each change as an event, that parameter data sums segment durations
 * per curve, and that a curve raises the model's ModelValidated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Common;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Curves, segments, the segment collection, parameter data and ModelValidated.
    /// </summary>
    public class WaveformModelTests
    {
        internal static IPartialWaveformEditorModel AddCurve(WaveformEditorModel model, EnumCurveType type, string name)
        {
            // The name is set before the curve is added to the model.
            IPartialWaveformEditorModel curve = model.CreatePartialModel(type);
            curve.CurveViewAspect.Name = name;
            model.PartialWaveformEditorModels.Add(curve);
            return curve;
        }

        internal static T AddSegment<T>(IPartialWaveformEditorModel curve, string duration, string start, string stop) where T : BaseSegment, new()
        {
            // Parent is set in the initializer, before the segment is added to curve.Segments.
            // Values are passed as strings in ValueWrapper, so tests can give text that is not a
            // valid number.
            var segment = new T { Parent = curve, Duration = new ValueWrapper(duration), Start = new ValueWrapper(start), Stop = new ValueWrapper(stop) };
            curve.Segments.Add(segment);
            return segment;
        }

        internal static ReadOnlyCollection<CurveStateValue> States(params double[] values)
        {
            // Each state is named "S" plus its value; States(1, 2, 1) gives S1, S2 and S1 and
            // keeps the duplicate.
            return values.Select(v => new CurveStateValue { Name = "S" + v, Value = v }).ToList().AsReadOnly();
        }

        [Fact]
        public void CurvesDescribeDeriveAndCopyTheirValues()
        {
            var model = new WaveformEditorModel();
            int validationChanges = 0;
            model.ValidationStateChanged += (s, e) => validationChanges++;
            IPartialWaveformEditorModel analog = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            ICurveViewAspect aspect = analog.CurveViewAspect;
            aspect.Namespace = "Body";
            aspect.Unit = "km/h";
            aspect.Comment = "fast" + Environment.NewLine + "car" + Environment.NewLine + Environment.NewLine;
            aspect.SetYValueMinMax(-5, 5);
            AddSegment<Ramp>(analog, "1", "0", "1");

            // Counts ValidationStateChanged raised during all of the setup above; the test expects
            // two.
            Assert.Equal(2, validationChanges);
            // Trailing newlines are dropped from the comment, but the inner line break is kept.
            Assert.Equal("fast" + Environment.NewLine + "car", aspect.Comment);
            Assert.Equal("Body::Speed", aspect.FullyQualifiedName);
            Assert.Equal("Speed [fast  ...]", aspect.ToString());

            IPartialWaveformEditorModel copy = analog.CreateCopy();
            Assert.NotEqual(analog.Id, copy.Id);
            Assert.Same(copy, copy.CurveViewAspect.Parent);
            Assert.Same(copy, copy.Segments.Single().Parent);
            // The copy's aspect equals the original even though its Parent differs; after its
            // Maximum changes, the two no longer compare equal.
            Assert.Equal(aspect, copy.CurveViewAspect);
            copy.CurveViewAspect.SetYValueMinMax(-5, 6);
            Assert.NotEqual(aspect, copy.CurveViewAspect);

            var snapshot = new CurveViewAspect(aspect) { Parent = analog };
            aspect.Unit = "m/s";
            // The snapshot was taken before Unit became "m/s", so updating from it brings back
            // "km/h".
            aspect.UpdateValuesFrom(snapshot, true);
            Assert.Equal("km/h", aspect.Unit);

            ICurveViewAspect states = AddCurve(model, EnumCurveType.States, "Gear").CurveViewAspect;
            states.States = States(3, -1);
            // Minimum and Maximum come from the state values whatever their order: States(3, -1)
            // gives -1 and 3.
            Assert.Equal(new[] { -1.0, 3.0 }, new[] { states.Minimum, states.Maximum });
            model.ActionManager.Undo();
            Assert.Empty(states.States);
            model.ActionManager.Redo();
            Assert.Equal(2, states.States.Count);

            ICurveViewAspect boolean = AddCurve(model, EnumCurveType.Boolean, "On").CurveViewAspect;
            // A Boolean curve keeps its 0 to 1 range whatever bounds are passed.
            boolean.SetYValueMinMax(5, 9);
            Assert.Equal(new[] { 0.0, 1.0 }, new[] { boolean.Minimum, boolean.Maximum });
            // After copying the analog aspect's values, the Boolean aspect compares equal to it.
            boolean.CopyValuesFrom(aspect, boolean.Parent);
            Assert.Equal(aspect, boolean);
        }

        [Fact]
        public void SegmentsComputeTheirPointsFromTheirParameters()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel curve = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");

            // A ramp has two points, at times 0 and Duration, with y values Start and Stop.
            var ramp = AddSegment<Ramp>(curve, "10", "1", "3");
            Assert.Equal(new[] { 0.0, 10.0 }, ramp.TimeValues);
            Assert.Equal(new[] { 1.0, 3.0 }, ramp.YValues);
            // Without linear interpolation, the y values become 1, 1, 3 (a step), while
            // SegmentBorders keep the two end points.
            ramp.LinearInterpolation = false;
            Assert.Equal(new[] { new[] { 0.0, 10.0 }, new[] { 1.0, 3.0 } }, ramp.SegmentBorders);
            Assert.Equal(new[] { 1.0, 1.0, 3.0 }, ramp.YValues);

            var sine = AddSegment<Sine>(curve, "1000", "0", "0");
            sine.Amplitude = new ValueWrapper("2");
            sine.Period = new ValueWrapper("1000");
            // Duration 1000 with Period 1000 gives 251 points; the peak stays within 0.01 of the
            // amplitude 2.
            Assert.Equal(251, sine.TimeValues.Length);
            Assert.InRange(sine.YValues.Max(), 1.99, 2.0);
            // Limited to 5000 points, a long sine keeps more than half of them.
            sine.Duration = new ValueWrapper("24000");
            Assert.InRange(sine.TimeValues.Length, 2500, 5002);

            var pulse = AddSegment<Pulse>(curve, "10", "0", "0");
            pulse.Amplitude = new ValueWrapper("1");
            pulse.Period = new ValueWrapper("4");
            pulse.DutyCycle = new ValueWrapper("50");
            // Period 4 with a duty cycle of 50 puts an edge every 2 time units. Each edge time
            // appears twice to draw a vertical jump, and the signal starts high at amplitude 1 and
            // ends low at time 10.
            Assert.Equal(new[] { 0.0, 0, 2, 2, 4, 4, 6, 6, 8, 8, 10, 10 }, pulse.TimeValues);
            Assert.Equal(new[] { 0.0, 1, 1, 0, 0, 1, 1, 0, 0, 1, 1, 0 }, pulse.YValues);

            var exponential = AddSegment<Exponential>(curve, "4", "0", "10");
            exponential.Tau = new ValueWrapper("2");
            Assert.Equal(new[] { 0.0, 1, 2, 3, 4 }, exponential.TimeValues);
            // With Tau 2, Start 0 and Stop 10, the point at t = 1 is 10 × (1 − e^−0.5) ≈ 3.93.
            // Points fall on each whole time unit from 0 to 4.
            Assert.Equal(10 * (1 - Math.Exp(-0.5)), exponential.YValues[1], 12);

            // "2,5" is read as 2.5. When the text "x" is invalid, ValidDouble is false and
            // DoubleValue keeps 2.5, the value of the wrapper passed in.
            exponential.Stop = new ValueWrapper("2,5", exponential.Stop);
            Assert.Equal(2.5, exponential.YValues.Last());
            exponential.Stop = new ValueWrapper("x", exponential.Stop);
            Assert.False(exponential.Stop.ValidDouble);
            Assert.Equal(2.5, exponential.Stop.DoubleValue);

            // Two undos revert both Stop edits back to 10. After a third undo, the exponential has
            // only two points instead of five.
            model.ActionManager.Undo();
            model.ActionManager.Undo();
            Assert.Equal(10.0, exponential.YValues.Last());
            model.ActionManager.Undo();
            Assert.Equal(2, exponential.YValues.Length);

            // The copy gets a new Id but the same parameter strings and computed points.
            var copy = (Pulse)pulse.CreateCopy();
            Assert.NotEqual(pulse.Id, copy.Id);
            Assert.Equal("50", copy.DutyCycle.StringValue);
            Assert.Equal(pulse.YValues, copy.YValues);
        }

        [Fact]
        public void SegmentCollectionKeepsTheCurveInStepAndReportsChanges()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel curve = AddCurve(model, EnumCurveType.ContinuousAnalog, "Speed");
            var first = AddSegment<Ramp>(curve, "1", "0", "1");
            var collection = new SegmentCollection(curve);
            var changes = new List<SegmentChangedEventArgs.EnumType>();
            collection.ElementsChanged += (s, e) => changes.Add(e.ChangeType);

            var second = new Sine { Parent = curve };
            // Inserting at index 0 puts the new segment before the existing one in curve.Segments.
            collection.Insert(0, second);
            Assert.Equal(new ISegment[] { second, first }, curve.Segments);
            first.Stop = new ValueWrapper("2");
            collection.Select(first);
            collection.AddSelect(second);
            Assert.Equal(2, collection.SelectedElements.Count);
            collection.DeSelect(first);
            collection.Remove(second);
            Assert.Empty(collection.SelectedElements);
            Assert.Equal(new ISegment[] { first }, curve.Segments);
            collection.Select(first);
            collection.DeSelectAll();
            collection.Clear();
            Assert.Empty(curve.Segments);

            // Removing the selected sine empties the selection without a Deselected event, and
            // Clear raises no event.
            Assert.Equal(new[] { "Added", "Edited", "Selected", "Selected", "Deselected", "Removed", "Selected", "Deselected" },
                changes.Select(c => c.ToString()));
        }

        [Fact]
        public void ParameterDataSumsTheDurationsOfEachCurve()
        {
            var model = new WaveformEditorModel();
            IPartialWaveformEditorModel gear = AddCurve(model, EnumCurveType.DiscreteInteger, "Gear");
            gear.CurveViewAspect.Namespace = "Car";
            gear.CurveViewAspect.Comment = "c";
            AddSegment<Ramp>(gear, "10", "0", "1");
            AddSegment<Sine>(gear, "5", "1", "0");
            AddCurve(model, EnumCurveType.Boolean, "On");

            // Gear's duration is 10 + 5 = 15. "On" has no segments, so its duration is 0. Entries
            // follow the order in which the curves were added.
            List<WaveformParameterData> data = model.GetParameterData().ToList();

            Assert.Equal(new[] { "Gear", "On" }, data.Select(d => d.WaveformName));
            Assert.Equal(new object[] { "Car", "c", EnumCurveType.DiscreteInteger, gear.Id, 15 },
                new object[] { data[0].Namespace, data[0].Comment, data[0].WaveformType, data[0].Id, data[0].Duration });
            Assert.Equal(0, data[1].Duration);
        }

        [Fact]
        public void PartialModelRaisesModelValidated()
        {
            var model = new WaveformEditorModel();
            int validated = 0;
            model.ModelValidated += (s, e) => validated++;

            // One notification from the curve raises the model's ModelValidated exactly once.
            AddCurve(model, EnumCurveType.Boolean, "On").NotifyModelValidated();

            Assert.Equal(1, validated);
        }
    }
}
