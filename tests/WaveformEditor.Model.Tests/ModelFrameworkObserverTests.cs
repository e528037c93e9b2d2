/*
 * Tests the order and content of the notifications that the model sends to four kinds of observer
 * (mappers, prior, normal and post), as well as its ModelChanged and DirtyFlagChanged events and
 * its model events. RecordingObserver writes each callback into a shared list, prefixed with its
 * name, so a single list shows the interleaving across all observers. Observe registers the four
 * kinds in the reverse of the expected calling order, and ToAll expands each expected text into
 * one entry per observer in sOrder. Every assertion compares the whole log, so an extra, missing
 * or reordered callback fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Vector.Reusable.ModelFramework;
using WaveformEditor.Model.Tests.ModelFrameworkModel;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Logs what it is told, for items and settings only, prefixed with its name. It also compares
    /// items, and is told of each change once all the same.
    /// </summary>
    internal class RecordingObserver : IModelObserver<TestItem>, IModelObserver<TestSettings>, IModelEvents, IComparer<TestItem>
    {
        private readonly string mName;
        private readonly List<string> mLog;

        public RecordingObserver(string name, List<string> log)
        {
            mName = name;
            mLog = log;
        }

        /// <summary>
        /// Entries look like "prior changed A": the observer's name, a space and the text.
        /// </summary>
        private void Log(string text)
        {
            mLog.Add(mName + " " + text);
        }

        public void OnNotifyForceFullUpdate() { Log("full update"); }
        public void OnNotifyFullUpdateIsDoneOnNextIdle() { Log("full update on idle"); }
        public void OnNotifyUpdatesDeferredUntilNextFullUpdate() { Log("deferred"); }
        /// <summary>
        /// The name is read when the notification arrives, so a rename is logged with the new name.
        /// </summary>
        public void OnNotifyPostPropChange(TestItem modelObject) { Log("changed " + modelObject.Name); }
        public void OnNotifyObjectDeleted(TestItem modelObject) { Log("deleted " + modelObject.Name); }
        public void OnNotifyObjectCreated(TestItem modelObject) { Log("created item"); }
        public void OnNotifyObjectLinked(TestItem linkSource, ModelObject linkDestination, int linkType) { Log("item linked"); }
        public void OnNotifyObjectUnlinked(TestItem linkSource, ModelObject linkDestination, int linkType) { Log("item unlinked"); }
        public void OnNotifyPostPropChange(TestSettings modelObject) { Log("settings changed"); }
        public void OnNotifyObjectDeleted(TestSettings modelObject) { Log("settings deleted"); }
        public void OnNotifyObjectCreated(TestSettings modelObject) { Log("settings created"); }
        /// <summary>
        /// The cast expects the destination to be a TestItem; the link type is logged as a plain
        /// number, and the tests expect 2 for Settings.Selected.
        /// </summary>
        public void OnNotifyObjectLinked(TestSettings linkSource, ModelObject linkDestination, int linkType) { Log("settings linked " + ((TestItem)linkDestination).Name + " " + linkType); }
        public void OnNotifyObjectUnlinked(TestSettings linkSource, ModelObject linkDestination, int linkType) { Log("settings unlinked " + ((TestItem)linkDestination).Name + " " + linkType); }
        public void ModelBecomingInvalid() { Log("becoming invalid"); }
        public void ModelCleared() { Log("cleared"); }
        public void ModelDisposed() { Log("disposed"); }
        public void ModelLoaded() { Log("loaded"); }
        /// <summary>
        /// Ordinal comparison by Name. The expected logs still hold one entry per change for this
        /// observer.
        /// </summary>
        public int Compare(TestItem x, TestItem y) { return string.CompareOrdinal(x.Name, y.Name); }
    }

    public class ModelFrameworkObserverTests
    {
        /// <summary>
        /// Order in which the model is expected to call the observer kinds, whatever order they
        /// were registered in.
        /// </summary>
        private static readonly string[] sOrder = { "mapper", "prior", "normal", "post" };

        /// <summary>
        /// Registers an observer of each kind, in another order than they are called.
        /// </summary>
        private static List<string> Observe(TestModel model)
        {
            var log = new List<string>();
            model.RegisterPostModelObserver(new RecordingObserver("post", log));
            model.RegisterModelObserver(new RecordingObserver("normal", log));
            model.RegisterPriorModelObserver(new RecordingObserver("prior", log));
            model.RegisterModelMapper(new RecordingObserver("mapper", log));
            return log;
        }

        private static IEnumerable<string> ToAll(params string[] texts)
        {
            // All four observers are listed for one text before the next text starts; for example
            // ToAll("x") gives "mapper x", "prior x", "normal x" and "post x".
            return texts.SelectMany(text => sOrder.Select(observer => observer + " " + text));
        }

        [Fact]
        public void TypedObserversAreToldOfEachChangeInOrder()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            List<string> log = Observe(model);

            TestItem a = model.Root.Items.CreateAndAdd();
            a.Name = "A";
            // A root rename leaves no entry, because the observer takes no TestRoot notifications.
            model.Root.Name = "other root";
            model.Root.Settings.Selected = a;
            a.Delete();

            // "settings created" comes from the step that sets Selected. Deleting A first unlinks
            // it from Settings and only then reports the deletion.
            Assert.Equal(ToAll("created item", "changed A", "settings created", "settings linked A 2",
                "settings unlinked A 2", "deleted A"), log);
        }

        [Fact]
        public void DeferredUpdatesReachOnlyMappersUntilTheFullUpdate()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            TestItem a = ModelFrameworkTests.Add(model.Root.Items, "A");
            List<string> log = Observe(model);

            // Every observer is told "deferred", but afterwards changes reach only the mapper
            // until NotifyForceFullUpdate tells all four and normal delivery resumes.
            model.StopUpdatesUntilNextFullUpdate();
            a.Name = "B";
            model.NotifyForceFullUpdate();
            a.Name = "C";

            Assert.Equal(ToAll("deferred").Concat(new[] { "mapper changed B" }).Concat(ToAll("full update", "changed C")), log);
        }

        [Fact]
        public void FullUpdateOnNextIdleGivesOneUpdateAndOneModelChanged()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            TestItem a = ModelFrameworkTests.Add(model.Root.Items, "A");
            List<string> log = Observe(model);
            int modelChanged = 0;
            model.ModelChanged += (sender, e) => modelChanged++;

            // While stopped, both changes to A reach only the mapper, each logged as "changed B".
            // The first idle event gives every observer a full update and raises ModelChanged
            // once; the second idle event adds nothing.
            model.StopUpdatesAndForceFullUpdateOnNextIdle();
            a.Name = "B";
            a.Value = 2;
            Assert.Equal(0, modelChanged);
            Application.RaiseIdle(EventArgs.Empty);
            Application.RaiseIdle(EventArgs.Empty);

            Assert.Equal(1, modelChanged);
            Assert.Equal(ToAll("full update on idle").Concat(new[] { "mapper changed B", "mapper changed B" })
                .Concat(ToAll("full update")), log);
        }

        [Fact]
        public void DirtyFlagChangesOnlyBetweenCleanAndDirty()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            TestItem a = ModelFrameworkTests.Add(model.Root.Items, "A");
            // Reset before subscribing so that counting starts from a clean model. Two changes
            // make the model dirty once, giving a count of 1; two resets make it clean once,
            // giving a count of 2.
            model.ResetDirtyFlag();
            int dirtyFlagChanged = 0;
            model.DirtyFlagChanged += (sender, e) => dirtyFlagChanged++;

            a.Name = "B";
            a.Delete();
            Assert.True(model.IsDirty);
            Assert.Equal(1, dirtyFlagChanged);
            model.ResetDirtyFlag();
            model.ResetDirtyFlag();
            Assert.False(model.IsDirty);
            Assert.Equal(2, dirtyFlagChanged);
        }

        [Fact]
        public void ClearAndDisposeRaiseTheModelEvents()
        {
            TestModel model = ModelFrameworkTests.NewModel();
            var log = new List<string>();
            model.RegisterModelEventObserver(new RecordingObserver("normal", log));
            model.RegisterPriorModelEventObserver(new RecordingObserver("prior", log));

            model.ClearModel();
            model.DisposeModel();

            // Prior event observers hear each event before normal ones. Clearing and disposing
            // each announce "becoming invalid" first.
            Assert.Equal(new[] { "prior becoming invalid", "normal becoming invalid", "prior cleared", "normal cleared",
                "prior becoming invalid", "normal becoming invalid", "prior disposed", "normal disposed" }, log);
        }
    }
}
