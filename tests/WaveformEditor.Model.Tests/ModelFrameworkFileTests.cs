/*
 * Tests that write the test model as data-contract XML and read it back, that run version
 * converters when loading older files, and that use an item set as a dictionary. BuildModel gives
 * a fixed model with children, a nested part, links and a single reference; each round trip loads
 * the text into a fresh TestModel and compares DumpToString output with the original's. The two
 * converter classes write into one shared list, so a test can check the order in which conversion
 * and per-object post-processing run. WithVersion rewrites the stored format version so that the
 * same text passes for an older or a newer file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Vector.Reusable.ModelFramework;
using WaveformEditor.Model.Tests.ModelFrameworkModel;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Converts version 1 into 2 by renaming the item "A" in the stored text.
    /// </summary>
    internal class RenamingConverter : ConvertVersion_NoChange
    {
        /// <summary>
        /// List owned by the test; each Convert call adds one entry to it.
        /// </summary>
        private readonly List<string> mLog;

        public RenamingConverter(List<string> log)
        {
            mLog = log;
        }

        /// <summary>
        /// Reads the whole input as text and replaces "&gt;A&lt;" with "&gt;A2&lt;", so an element
        /// whose text is exactly A, such as the item named "A", loads as "A2". It reports success
        /// with empty errors whatever the input holds.
        /// </summary>
        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName)
        {
            mLog.Add("convert 1");
            string text = new StreamReader(inputXML).ReadToEnd();
            // The converted text is handed on as a new MemoryStream of its UTF-8 bytes, positioned
            // at its start.
            convertedXML = new MemoryStream(Encoding.UTF8.GetBytes(text.Replace(">A<", ">A2<")));
            errors = "";
            return true;
        }
    }

    /// <summary>
    /// Converts version 2 into 3 by setting each item's value after the load.
    /// </summary>
    internal class ValueConverter : ConvertVersion_PerObjectModification
    {
        private readonly List<string> mLog;

        public ValueConverter(List<string> log)
        {
            mLog = log;
        }

        /// <summary>
        /// Only logs and leaves the conversion itself to the base class; the values are set later,
        /// in PerformPostProcessingAfterDeSerialization.
        /// </summary>
        public override bool Convert(Stream inputXML, out Stream convertedXML, out string errors, string fileName)
        {
            mLog.Add("convert 2");
            return base.Convert(inputXML, out convertedXML, out errors, fileName);
        }

        /// <summary>
        /// The tests expect one call for each loaded model object. Every object's type name is
        /// logged, but only TestItem instances get Value set to 42.
        /// </summary>
        public override void PerformPostProcessingAfterDeSerialization(ModelObject modelObject)
        {
            mLog.Add("post " + modelObject.GetType().Name);
            var item = modelObject as TestItem;
            if (item != null)
            {
                item.Value = 42;
            }
        }
    }

    public class ModelFrameworkFileTests
    {
        /// <summary>
        /// Assembly that holds the test model types, passed to every write, read and clone call.
        /// </summary>
        private static readonly Assembly sAssembly = typeof(TestModel).Assembly;

        /// <summary>
        /// Root with items A and B, part A1 under A, Favourites links to A1 and then B, and
        /// Settings.Selected set to A.
        /// </summary>
        private static TestModel BuildModel()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            TestRoot root = model.Root;
            TestItem a = ModelFrameworkTests.Add(root.Items, "A");
            TestItem b = ModelFrameworkTests.Add(root.Items, "B");
            TestItem a1 = ModelFrameworkTests.Add(a.Parts, "A1");
            root.Favourites.AddLink(a1);
            root.Favourites.AddLink(b);
            root.Settings.Selected = a;
            return model;
        }

        /// <summary>
        /// Group 1 captures the FileFormatVersion start tag with any attributes, and the "3&lt;"
        /// after it is replaced; for example "&lt;FileFormatVersion&gt;3&lt;" with version 1
        /// becomes "&lt;FileFormatVersion&gt;1&lt;". The braces keep the group reference apart from
        /// the digit that follows, since "$11" would name group 11. Nothing changes unless the
        /// stored version is 3.
        /// </summary>
        private static string WithVersion(string xml, int version)
        {
            return Regex.Replace(xml, "(<FileFormatVersion[^>]*>)3<", "${1}" + version + "<");
        }

        [Fact]
        public void ModelComesBackFromStringAndClone()
        {
            TestModel model = BuildModel();
            string dump = model.DumpToString();
            string xml = model.WriteAsDataContract<TestModel>(sAssembly);

            var fromString = new TestModel();
            var log = new List<string>();
            // Registered before the read to check that a load raises exactly one loaded event.
            fromString.RegisterModelEventObserver(new RecordingObserver("normal", log));
            Assert.True(fromString.ReadFromDataContract<TestModel>(xml, sAssembly));
            Assert.Equal(dump, fromString.DumpToString());
            Assert.Equal(new[] { "normal loaded" }, log);

            TestModel clone = model.CloneModel<TestModel>(sAssembly);
            Assert.Equal(dump, clone.DumpToString());

            // The loaded links still go with the object they link to.
            clone.Root.Items.PrimaryObjectContainer[0].Delete();
            // Deleting A in the clone also removes the link to its part A1 and clears Selected, as
            // in a model built in code; the unchanged dump of the original then shows that the
            // clone shares no objects with it.
            Assert.Equal(ModelFrameworkTests.Lines(
                "[Root] root",
                "  [Child] TestSettings \"settings\"",
                "  [Child 0-0] TestItem \"B\"",
                "  [Link 0-0] TestRoot \"root\"::TestItem \"B\""), clone.DumpToString());
            Assert.Null(clone.Root.Settings.Selected);
            Assert.Equal(dump, model.DumpToString());
        }

        [Fact]
        public void OlderFileRunsTheConvertersAndNewerFileIsRefused()
        {
            string xml = BuildModel().WriteAsDataContract<TestModel>(sAssembly);
            var log = new List<string>();
            var model = new TestModel();
            // Converters are keyed by the version they start from, so a version 1 file runs
            // converter 1 and then converter 2.
            model.mConverters[1] = new RenamingConverter(log);
            model.mConverters[2] = new ValueConverter(log);

            Assert.True(model.ReadFromDataContract<TestModel>(WithVersion(xml, 1), sAssembly));

            Assert.Equal(new[] { "A2", "B" }, model.Root.Items.PrimaryObjectContainer.Select(item => item.Name));
            Assert.All(model.GetAllModelObjects<TestItem>(), item => Assert.Equal(42, item.Value));
            // The two Convert calls come first; every later entry is a per-object post-processing
            // call, one per model object.
            Assert.Equal(new[] { "convert 1", "convert 2" }, log.Take(2));
            Assert.All(log.Skip(2), entry => Assert.StartsWith("post ", entry));
            Assert.Equal(model.GetAllModelObjects().Count(), log.Count - 2);

            // A file without a version runs the whole chain.
            var unversioned = new TestModel();
            // Only converter 1 is registered; a file with no version element must still be
            // converted from version 1.
            unversioned.mConverters[1] = new RenamingConverter(log);
            Assert.True(unversioned.ReadFromDataContract<TestModel>(Regex.Replace(xml, "<FileFormatVersion[^>]*>3</FileFormatVersion>", ""), sAssembly));
            Assert.Equal("A2", unversioned.Root.Items.PrimaryObjectContainer[0].Name);

            var newer = new TestModel();
            // A version above the current one is refused, and the model is left without a root.
            Assert.False(newer.ReadFromDataContract<TestModel>(WithVersion(xml, 4), sAssembly));
            Assert.Null(newer.Root);
        }

        [Fact]
        public void FailedLoadLeavesNoConverterArmedForTheNextLoad()
        {
            string xml = BuildModel().WriteAsDataContract<TestModel>(sAssembly);
            var log = new List<string>();
            var model = new TestModel();
            model.mConverters[2] = new ValueConverter(log);

            // Text without a version runs the chain, so converter 2 logs "convert 2" before this
            // load fails. The following version 3 load must then run neither conversion nor
            // post-processing: the log keeps that single entry and every value stays 0.
            Assert.False(model.ReadFromDataContract<TestModel>("not a model file", sAssembly));
            Assert.True(model.ReadFromDataContract<TestModel>(xml, sAssembly));

            Assert.Equal(new[] { "convert 2" }, log);
            Assert.All(model.GetAllModelObjects<TestItem>(), item => Assert.Equal(0, item.Value));
        }

        [Fact]
        public void SetWorksAsDictionary()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            ItemSet items = model.Root.Items;

            // Setting an existing key returns the same item and only replaces its value, so the
            // count stays 1.
            TestItem a = items.SetInDictionary("a", "1");
            Assert.Same(a, items.SetInDictionary("a", "2"));
            Assert.Equal(1, items.Count);
            string value;
            Assert.True(items.TryGetFromDictionary("a", out value));
            Assert.Equal("2", value);
            // A missing key gives false and sets the out value to null.
            Assert.False(items.TryGetFromDictionary("b", out value));
            Assert.Null(value);

            // Keys read back from a file are other instances of equal strings.
            ItemSet loaded = model.CloneModel<TestModel>(sAssembly).Root.Items;
            Assert.True(loaded.TryGetFromDictionary("a", out value));
            Assert.Equal("2", value);
            // The loaded key is matched by value, so this updates the existing entry instead of
            // adding a second one.
            loaded.SetInDictionary("a", "3");
            Assert.Equal(1, loaded.Count);
        }
    }
}
