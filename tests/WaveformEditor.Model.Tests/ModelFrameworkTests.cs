/*
 * Tests building, dumping, deleting, reordering and undoing the test model, together with grouped
 * property changes and recorded transactions. NewModel gives each test a model with a fresh
 * VActionManager and a root, so changes are recorded for undo; Add creates a named item in one
 * call. Tests compare DumpToString output, in which each object is a line with a bracketed tag,
 * its type and its quoted name, and nesting adds two spaces of indent. After changes they also
 * check IsModelConsistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.Reusable.ModelFramework;
using Vector.Reusable.UndoFramework.Core;
using WaveformEditor.Model.Tests.ModelFrameworkModel;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    public class ModelFrameworkTests
    {
        internal static TestModel NewModel()
        {
            // The action manager is set before CreateRoot, so root creation is recorded as well;
            // the step-by-step test undoes it like any other change.
            var model = new TestModel { ActionManager = new VActionManager() };
            model.CreateRoot();
            return model;
        }

        internal static TestItem Add(ItemSet items, string name)
        {
            return items.CreateAndAdd(item => item.Name = name);
        }

        internal static string Lines(params string[] lines)
        {
            // Every line ends in Environment.NewLine, the last one included, to match the
            // DumpToString text.
            return string.Concat(lines.Select(line => line + Environment.NewLine));
        }

        [Fact]
        public void BuildsChildrenLinksAndSingleRefsAndDumpsThem()
        {
            TestModel model = NewModel();
            TestRoot root = model.Root;
            TestItem a = Add(root.Items, "A");
            TestItem b = Add(root.Items, "B");
            TestItem a1 = Add(a.Parts, "A1");
            // Inserting at index 0 shifts A and B, which show up as 0-1 and 0-2 in the dump.
            root.Items.CreateAndAdd<TestItem>(0, item => item.Name = "First");
            Assert.True(root.Favourites.AddLink(b));
            // Inserting at 0 puts the A1 link ahead of the B link that was added before it.
            Assert.True(root.Favourites.InsertLink(0, a1));
            root.Settings.Selected = a;

            Assert.Equal(Lines(
                "[Root] root",
                "  [Child] TestSettings \"settings\"",
                "    [Link] TestRoot \"root\"::TestItem \"A\"",
                "  [Child 0-0] TestItem \"First\"",
                "  [Child 0-1] TestItem \"A\"",
                "    [Child 0-0] TestItem \"A1\"",
                "  [Child 0-2] TestItem \"B\"",
                "  [Link 0-0] TestRoot \"root\"::TestItem \"A\"::TestItem \"A1\"",
                "  [Link 0-1] TestRoot \"root\"::TestItem \"B\""), model.DumpToString());
            Assert.True(model.IsModelConsistent());
            // Links that form a cycle are checked once.
            a.Related.AddLink(b);
            b.Related.AddLink(a);
            Assert.True(model.IsModelConsistent());
            Assert.Equal(1, a.IndexInMasterContainer);
            Assert.Same(a, a1.LogicalParent);
            Assert.Same(root, root.Settings.LogicalParent);
            // Six objects: root, settings, First, A, A1 and B.
            Assert.Equal(6, model.GetAllModelObjects().Count());
            Assert.Same(a1, a.Parts.GetObjectByUniqueKey(a1.UniqueKey));

            // The holder's IsValidLink refuses the link.
            Assert.False(root.Favourites.AddLink(Add(root.Items, "xB")));
            // The refused link leaves the Favourites count at 2, although the item "xB" was itself
            // created.
            Assert.Equal(2, root.Favourites.Count);

            model.ClearModel();
            Assert.Equal(Lines("No Root Object!"), model.DumpToString());
            Assert.Empty(model.GetAllModelObjects());
            // Clearing resets the key of a former object to 0, as deletion does.
            Assert.Equal(0, a1.UniqueKey);
        }

        [Fact]
        public void ChangeIndexMovesTheObjectAndRaisesIndexChanged()
        {
            TestModel model = NewModel();
            ItemSet items = model.Root.Items;
            Add(items, "A");
            Add(items, "B");
            TestItem c = Add(items, "C");
            var changes = new List<string>();
            items.IndexChanged += (sender, e) => changes.Add(e.ModelObject.Name + e.NewIndex);

            // Moving C to the front raises IndexChanged for each item in its new order: C at 0, A
            // at 1 and B at 2.
            items.ChangeIndex(c, 0);

            Assert.Equal(new[] { "C", "A", "B" }, items.PrimaryObjectContainer.Select(item => item.Name));
            Assert.Equal(new[] { "C0", "A1", "B2" }, changes);
            Assert.Equal(0, c.IndexInMasterContainer);
        }

        [Fact]
        public void DeleteCascadesToChildrenAndLinks()
        {
            TestModel model = NewModel();
            TestRoot root = model.Root;
            TestItem a = Add(root.Items, "A");
            TestItem b = Add(root.Items, "B");
            TestItem a1 = Add(a.Parts, "A1");
            root.Favourites.AddLink(a1);
            root.Favourites.AddLink(b);
            root.Settings.Selected = a;

            // Deleting A removes its part A1, the Favourites link to A1 and the Selected
            // reference, while B and its link stay.
            a.Delete();

            string after = Lines(
                "[Root] root",
                "  [Child] TestSettings \"settings\"",
                "  [Child 0-0] TestItem \"B\"",
                "  [Link 0-0] TestRoot \"root\"::TestItem \"B\"");
            Assert.Equal(after, model.DumpToString());
            Assert.Null(root.Settings.Selected);
            Assert.Equal(0, a1.UniqueKey);
            Assert.True(model.IsModelConsistent());

            // Objects restored by undo are hooked up again: a new delete cascades too.
            model.ActionManager.Undo();
            root.Settings.Delete();
            model.ActionManager.Undo();
            Assert.Same(a, root.Settings.Selected);
            a.Delete();
            Assert.Equal(after, model.DumpToString());
            Assert.True(model.IsModelConsistent());
        }

        [Fact]
        public void EveryStructuralChangeIsUndoneAndRedoneStepByStep()
        {
            // No NewModel here: creating the root is the first recorded step.
            var model = new TestModel { ActionManager = new VActionManager() };
            TestItem a = null, b = null, a1 = null;
            // Each entry must be exactly one undo step. The step that only reads Settings changes
            // the dump too, because all dumps must differ.
            var steps = new List<Action>
            {
                () => model.CreateRoot(),
                () => a = model.Root.Items.CreateAndAdd(),
                () => a.Name = "A",
                () => b = model.Root.Items.CreateAndAdd<TestItem>(0),
                () => b.Name = "B",
                () => a1 = a.Parts.CreateAndAdd(),
                () => a1.GroupSetPropertyActions(() => { a1.Name = "A1"; a1.Value = 5; }),
                () => model.Root.Favourites.AddLink(a1),
                () => model.Root.Favourites.InsertLink(0, b),
                () => Assert.NotNull(model.Root.Settings),
                () => model.Root.Settings.Selected = a,
                () => model.Root.Settings.Entries.CreateAndAdd(),
                () => model.Root.Items.ChangeIndex(a, 0),
                () => model.Root.Favourites.RemoveLink(b),
                () => a.Delete(),
                () => model.Root.Settings.Entries.PrimaryObjectContainer[0].Delete(),
                () => model.Root.Settings.Delete(),
            };
            var dumps = new List<string> { model.DumpToString() };
            foreach (Action step in steps)
            {
                step();
                dumps.Add(model.DumpToString());
                Assert.True(model.IsModelConsistent());
            }
            // Each step changed the model, so no two dumps are equal and every undo or redo check
            // below compares distinct states.
            Assert.Equal(dumps.Count, dumps.Distinct().Count());

            // Undoing step i must restore dumps[i], the state before it. Afterwards CanUndo must
            // be false, showing that each step recorded exactly one undo entry.
            for (int i = steps.Count - 1; i >= 0; i--)
            {
                model.ActionManager.Undo();
                Assert.Equal(dumps[i], model.DumpToString());
            }
            Assert.False(model.ActionManager.CanUndo);
            // Redo goes forward again; redo i must give dumps[i], the state after step i.
            for (int i = 1; i <= steps.Count; i++)
            {
                model.ActionManager.Redo();
                Assert.Equal(dumps[i], model.DumpToString());
                Assert.True(model.IsModelConsistent());
            }
            Assert.False(model.ActionManager.CanRedo);
        }

        [Fact]
        public void GroupSetPropertyActionsIsOneStepAndOneNotification()
        {
            TestModel model = NewModel();
            TestItem a = Add(model.Root.Items, "A");
            int changes = 0;
            model.ModelChanged += (sender, e) => changes++;

            // Both changes inside the group make one ModelChanged and one undo entry; a single
            // undo restores Name and Value and raises one more ModelChanged, giving a count of 2.
            a.GroupSetPropertyActions(() =>
            {
                a.Name = "N";
                a.Value = 7;
            });
            Assert.Equal(1, changes);

            model.ActionManager.Undo();
            Assert.Equal("A", a.Name);
            Assert.Equal(0, a.Value);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void RecordModelTransactionIsOneStepAndDiscardRollsBack()
        {
            TestModel model = NewModel();
            VActionManager manager = model.ActionManager;
            string before = model.DumpToString();

            // Both adds inside the using block are expected to form a single step: one Undo
            // reverts both, and one Redo reapplies both.
            using (new RecordModelTransaction(manager, model))
            {
                Add(model.Root.Items, "A");
                Add(model.Root.Items, "B");
            }
            string after = model.DumpToString();
            manager.Undo();
            Assert.Equal(before, model.DumpToString());
            manager.Redo();
            Assert.Equal(after, model.DumpToString());

            // Creating and deleting C and adding a link all happen inside the transaction. Discard
            // rolls them back, Dispose afterwards changes nothing, and one Undo then reaches the
            // first state, so the discarded work left no undo step.
            var transaction = new RecordModelTransaction(manager, model);
            Add(model.Root.Items, "C").Delete();
            model.Root.Favourites.AddLink(model.Root.Items.PrimaryObjectContainer[0]);
            transaction.Discard();
            transaction.Dispose();
            Assert.Equal(after, model.DumpToString());
            manager.Undo();
            Assert.Equal(before, model.DumpToString());
        }
    }
}
