/*
 * Moves an object to a new position inside its set's container, as an undoable action. The old
 * position is read when the action is constructed, so undo moves the object back there.
 */
using System;

namespace Vector.Reusable.ModelFramework {
    internal class ChangeIndexAction<T_ModelObject> : ModelAction where T_ModelObject : ModelObject {
        protected readonly T_ModelObject mModelObject;
        protected readonly int mNewIndex;
        protected int mOldIndex;
        protected readonly ModelObjectSet<T_ModelObject> mModelObjectSet;

        internal ChangeIndexAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject modelObject, int newIndex) {
            mModelObjectSet = modelObjectSet;
            mModelObject = modelObject;
            mNewIndex = newIndex;
            // The action must be created before the object is moved, or the recorded old index is
            // already the new one.
            mOldIndex = mModelObjectSet.PrimaryObjectContainer.IndexOf(mModelObject);
        }

        private void Do(int newIndex) {
            // Do returns without change if the object is not in the container, the target is at or
            // past the end, or the object is already there.
            int container_old_pos = mModelObjectSet.PrimaryObjectContainer.IndexOf(mModelObject);
            if (container_old_pos < 0) return;
            int container_size = mModelObjectSet.PrimaryObjectContainer.Count;
            if (newIndex >= container_size) return;
            if (container_old_pos == newIndex) return;
            mModelObjectSet.PrimaryObjectContainer.RemoveAt(container_old_pos);
            mModelObjectSet.PrimaryObjectContainer.Insert(newIndex, mModelObject);
            // Every entry between the two positions shifts, so events start at the lower index.
            // Moving from 1 to 4 starts them at 1, and moving from 4 to 1 also starts them at 1.
            mModelObjectSet.TriggerIndexChangedEventsForAllContainedObjectsBeginningAtIndex(newIndex > container_old_pos ? container_old_pos : newIndex);
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                Do(mOldIndex);
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                Do(mNewIndex);
            }
            InternalCanExecute = false;
        }
    }
}
