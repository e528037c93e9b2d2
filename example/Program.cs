/*
 * Builds a waveform model with an analog speed curve of two segments and a states curve for gear,
 * then prints each segment's sample count and borders and each waveform's parameter data. It
 * validates the model against the file path and prints the results. It then writes the model as
 * XML to the file, loads that file into a fresh model, and prints the load result and each curve
 * name. Finally it renames the speed curve, undoes through the model's ActionManager and prints
 * the name that remains.
 */
using System;
using System.IO;
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.OBVETEC.WaveformEditor.Model.Segments;
using Vector.OBVETEC.WaveformEditor.Model.Validation;

namespace Example
{
    /// <summary>
    /// Builds a small waveform model, validates, saves and reloads it, and undoes a rename.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The first command-line argument, if given, is the file that is validated against,
            // written and read back.
            string filePath = args.Length > 0 ? args[0] : "waveform.xml";
            var model = new WaveformEditorModel();

            IPartialWaveformEditorModel speed = model.CreatePartialModel(EnumCurveType.ContinuousAnalog);
            speed.CurveViewAspect.Name = "Speed";
            speed.CurveViewAspect.Unit = "km/h";
            speed.CurveViewAspect.SetYValueMinMax(0, 200);
            AddSegment(speed, new Ramp { Duration = new ValueWrapper(100), Start = new ValueWrapper(0), Stop = new ValueWrapper(50) });
            AddSegment(speed, new Sine { Duration = new ValueWrapper(200), Start = new ValueWrapper(50), Stop = new ValueWrapper(50), Amplitude = new ValueWrapper(10), Period = new ValueWrapper(50) });
            // CreatePartialModel only builds the curve; it appears in the model once added to this
            // list.
            model.PartialWaveformEditorModels.Add(speed);

            IPartialWaveformEditorModel gear = model.CreatePartialModel(EnumCurveType.States);
            gear.CurveViewAspect.Name = "Gear";
            // Each state pairs a display name with its numeric curve value.
            gear.CurveViewAspect.States = new[] { new CurveStateValue { Name = "Neutral", Value = 0 }, new CurveStateValue { Name = "First", Value = 1 } }.ToList().AsReadOnly();
            model.PartialWaveformEditorModels.Add(gear);

            foreach (ISegment segment in speed.Segments)
            {
                // Row 0 holds the first and last time, row 1 the first and last value.
                double[][] borders = segment.SegmentBorders;
                Console.WriteLine("{0}: {1} points, time {2} to {3}, value {4} to {5}", segment.SegmentType, segment.TimeValues.Length, borders[0][0], borders[0][1], borders[1][0], borders[1][1]);
            }
            foreach (WaveformParameterData data in model.GetParameterData())
            {
                Console.WriteLine("Parameter: {0} ({1}) type {2}, duration {3}, id {4}, comment '{5}'", data.WaveformName, data.Namespace, data.WaveformType, data.Duration, data.Id, data.Comment);
            }

            IModelValidationResultCollector results = ModelValidator.ResultCollector;
            ModelValidator.ValidateWaveforms(filePath, model, new string[0], results);
            Console.WriteLine("Validation: {0} results", results.Results.Count);
            foreach (ModelValidationResult result in results.Results)
            {
                Console.WriteLine("Validation: {0}", result.ErrorText);
            }

            string content;
            model.PersistAsString(out content);
            File.WriteAllText(filePath, content);
            var loaded = new WaveformEditorModel();
            // LoadFromFile gives false when the file is missing or cannot be loaded.
            Console.WriteLine("Loaded {0}: {1}", filePath, loaded.LoadFromFile(filePath));
            foreach (IPartialWaveformEditorModel partialModel in loaded.PartialWaveformEditorModels)
            {
                Console.WriteLine("Curve: {0}", partialModel.CurveViewAspect.Name);
            }

            speed.CurveViewAspect.Name = "Velocity";
            // Undo takes back the latest recorded step.
            model.ActionManager.Undo();
            Console.WriteLine("After undoing the rename: {0}", speed.CurveViewAspect.Name);
        }

        private static void AddSegment(IPartialWaveformEditorModel partialModel, BaseSegment segment)
        {
            // The segment gets the curve as its Parent before it joins that curve's Segments.
            segment.Parent = partialModel;
            partialModel.Segments.Add(segment);
        }
    }
}
