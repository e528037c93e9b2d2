/*
 * Each test edits the view aspect of a freshly added curve and checks how the model's action
 * manager records, undoes and redoes those edits, tracks the saved state, groups edits into
 * transactions and wraps failures. The assertions show that creating and adding the curve leaves
 * nothing to undo, so every expected history starts with the test's own edits. The last test
 * instead drives a standalone VActionManager with a counting action to check GUI update callbacks.
 */
using System;
using Vector.OBVETEC.WaveformEditor.Model;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using Vector.Reusable.UndoFramework.Core;
using Vector.Reusable.UndoFramework.Extensions;
using Xunit;

namespace WaveformEditor.Model.Tests
{
    /// <summary>
    /// Recording, undo and redo of curve edits through the model's VActionManager.
    /// </summary>
    public class UndoTests
    {
        /// <summary>
        /// Returns the curve after it has been added, so callers can reach its CurveViewAspect.
        /// </summary>
        private static IPartialWaveformEditorModel AddCurve(WaveformEditorModel model)
        {
            IPartialWaveformEditorModel curve = model.CreatePartialModel(EnumCurveType.ContinuousAnalog);
            model.PartialWaveformEditorModels.Add(curve);
            return curve;
        }

        [Fact]
        public void CurveEditsAreUndoneAndRedoneInOrder()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            aspect.Name = "Speed";
            aspect.Unit = "km/h";

            // Each property set is its own step: the first undo reverts only Unit, the second only
            // Name, and then nothing is left.
            model.ActionManager.Undo();
            Assert.Equal("Speed", aspect.Name);
            Assert.NotEqual("km/h", aspect.Unit);
            model.ActionManager.Undo();
            Assert.NotEqual("Speed", aspect.Name);
            Assert.False(model.ActionManager.CanUndo);

            // After the redo, the Unit step still waits to be redone, so CanRedo is true until a
            // new edit such as Namespace clears the redo side.
            model.ActionManager.Redo();
            Assert.Equal("Speed", aspect.Name);
            Assert.True(model.ActionManager.CanRedo);
            aspect.Namespace = "Body";
            Assert.False(model.ActionManager.CanRedo);
        }

        [Fact]
        public void CapacityDropsTheOldestSteps()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            // This loop records 100 steps (N0 to N99), and N100 below makes a 101st. After 100
            // undos Name is "N0" and CanUndo is false, so the step that first set "N0" was dropped
            // and the history holds 100 steps.
            for (int i = 0; i < 100; i++)
            {
                aspect.Name = "N" + i;
            }
            // Marking the current step as saved and then editing clears the flag.
            model.ActionManager.IsModelInLastSavedState = true;
            aspect.Name = "N100";
            Assert.False(model.ActionManager.IsModelInLastSavedState);
            for (int i = 0; i < 100; i++)
            {
                model.ActionManager.Undo();
            }
            Assert.False(model.ActionManager.CanUndo);
            Assert.Equal("N0", aspect.Name);
        }

        [Fact]
        public void SavedStateFollowsUndoRedoAndClear()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            // A fresh model does not count as saved until the flag is set.
            Assert.False(model.ActionManager.IsModelInLastSavedState);
            model.ActionManager.IsModelInLastSavedState = true;
            aspect.Name = "A";
            Assert.False(model.ActionManager.IsModelInLastSavedState);
            // Undoing back to the step that was marked as saved makes the flag true again.
            model.ActionManager.Undo();
            Assert.True(model.ActionManager.IsModelInLastSavedState);
            model.ActionManager.Redo();
            // Setting the flag to false overrides it even while the model sits on the saved step.
            model.ActionManager.IsModelInLastSavedState = false;
            Assert.False(model.ActionManager.IsModelInLastSavedState);

            // Clear empties the history and leaves the saved flag false.
            model.ActionManager.Clear();
            Assert.False(model.ActionManager.IsModelInLastSavedState);
            Assert.False(model.ActionManager.CanUndo);
        }

        [Fact]
        public void MinimumAndMaximumAreOneStep()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            double minimum = aspect.Minimum, maximum = aspect.Maximum;

            // Both bounds change in one recorded step, so a single undo restores both and leaves
            // nothing more to undo.
            aspect.SetYValueMinMax(2, 8);
            Assert.Equal(2, aspect.Minimum);
            Assert.Equal(8, aspect.Maximum);
            model.ActionManager.Undo();
            Assert.Equal(minimum, aspect.Minimum);
            Assert.Equal(maximum, aspect.Maximum);
            Assert.False(model.ActionManager.CanUndo);
            model.ActionManager.Redo();
            Assert.Equal(8, aspect.Maximum);
        }

        [Fact]
        public void TransactionIsOneStepAndDiscardRecordsNothing()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            // Edits made while the transaction is open are recorded as one step when it is
            // disposed, so one undo reverts both Name and Unit.
            using (VTransaction.Create(model.ActionManager))
            {
                aspect.Name = "A";
                aspect.Unit = "V";
                Assert.True(model.ActionManager.IsTransactionRecording);
            }
            Assert.Equal("V", aspect.Unit);
            model.ActionManager.Undo();
            Assert.NotEqual("A", aspect.Name);
            Assert.NotEqual("V", aspect.Unit);

            // Discard reverts the Name change, and the Commit that follows records nothing, so no
            // undo step appears.
            VTransaction discarded = VTransaction.Create(model.ActionManager);
            aspect.Name = "B";
            discarded.Discard();
            discarded.Commit();
            Assert.False(model.ActionManager.IsTransactionRecording);
            Assert.NotEqual("B", aspect.Name);
            Assert.False(model.ActionManager.CanUndo);

            // Committing a transaction with no edits adds no step.
            VTransaction.Create(model.ActionManager).Commit();
            Assert.False(model.ActionManager.CanUndo);
        }

        [Fact]
        public void FailingActionSurfacesAndHistoryStaysOnLastGoodStep()
        {
            var model = new WaveformEditorModel();
            ICurveViewAspect aspect = AddCurve(model).CurveViewAspect;
            string original = aspect.Name;
            aspect.Name = "A";

            var transaction = VTransaction.Create(model.ActionManager);
            aspect.Unit = "V";
            // The recorded action throws from its setter, and Commit wraps that
            // InvalidOperationException in a VUndoRedoException. Afterwards a single undo reaches
            // the original Name, so neither the Unit edit nor the failing action is left as a
            // step; only the earlier Name step remains.
            model.ActionManager.RecordAction(new VChangePropertyAction<int>(0, 1, value => { throw new InvalidOperationException(); }));
            var error = Assert.Throws<VUndoRedoException>(() => transaction.Commit());
            Assert.IsType<InvalidOperationException>(error.InnerException);

            model.ActionManager.Undo();
            Assert.Equal(original, aspect.Name);
            Assert.False(model.ActionManager.CanUndo);
        }

        [Fact]
        public void UpdateGuiIsCalledAfterEachStep()
        {
            // RecordAction, Undo and Redo each call the action's UpdateGui once, which gives a
            // count of 3.
            var manager = new VActionManager();
            var action = new GuiAction();
            manager.RecordAction(action);
            manager.Undo();
            manager.Redo();
            Assert.Equal(3, action.Updates);
        }

        /// <summary>
        /// Counts GUI updates: each read of UpdateGui returns a new delegate that increments
        /// Updates. TryToMerge returns false, so the action is never merged into another one.
        /// </summary>
        private sealed class GuiAction : IVAction, IUpdateGuiAspect
        {
            public int Updates;
            public Action UpdateGui { get { return () => Updates++; } }
            public void Execute() {}
            public void UnExecute() {}
            public bool CanExecute() { return true; }
            public bool CanUnExecute() { return true; }
            public bool TryToMerge(IVAction actionToMerge) { return false; }
        }
    }
}
