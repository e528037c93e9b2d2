/*
 * ModelObjectSetAction holds the set, the object and the object's index. It provides the three
 * operations the set actions share. DoAdd inserts an object. DoRemoveLink drops a linked object.
 * DoDeleteChild removes an owned child after saving its state. A set with IsMasterObjectSet owns
 * its objects, while other sets hold links, and DoAdd branches on this. RemoveLinkAction removes a
 * link and undoes by re-adding it at the index recorded at construction.
 */
using System;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework {
    internal abstract class ModelObjectSetAction<T_ModelObject>
        : ModelAction where T_ModelObject : ModelObject {
        protected readonly T_ModelObject mModelObject;
        protected readonly int mIndexOfModelObject;
        protected readonly ModelObjectSet<T_ModelObject> mModelObjectSet;

        internal ModelObjectSetAction(ModelObjectSet<T_ModelObject> modelObjectSet,
                                      T_ModelObject currentLink,
                                      int indexOfModelObject) {
            mModelObjectSet = modelObjectSet;
            mModelObject = currentLink;
            mIndexOfModelObject = indexOfModelObject;
        }

        protected void DoRemoveLink(T_ModelObject modelObject) {
            // Cached indexes are invalidated before the container changes.
            mModelObjectSet.InvalidateIndexes();
            mModelObjectSet.PrimaryObjectContainer.Remove(modelObject);
            mModelObjectSet.LinkRemovedCallback(modelObject, mModelObjectSet.LinkType);
            ((IMasterObjectContainer)mModelObjectSet).InternalModel.NotifyObjectUnlinked(mModelObjectSet.ObjectSetHolder,
                modelObject,
                mModelObjectSet.LinkType, !mModelObjectSet.ObjectSetHolder.ObjectInitFinished);
            // Unsubscribes the handler that DoAdd attaches to link-type sets.
            modelObject.LinkedObjectDeletedEventHandler -= mModelObjectSet.modelObject_LinkedObjectDeletedEventHandler;
        }

        protected void DoDeleteChild(T_ModelObject modelObject, bool isUndo) {
            mModelObjectSet.InvalidateIndexes();
            mModelObjectSet.PrimaryObjectContainer.Remove(modelObject);
            // The state is saved while the object is still attached, so that DoAdd's RestoreState
            // can bring it back on undo.
            SaveState(modelObject);
            ((IMasterObject)modelObject).ObjectDeletedFromMasterContainer();
            mModelObjectSet.ChildObjectDeletedCallback(modelObject);
            modelObject.ObjectDeletedCallback();
            ((IMasterObjectContainer)mModelObjectSet).InternalModel.NotifyObjectDeleted(modelObject, !mModelObjectSet.ObjectSetHolder.ObjectInitFinished);
            // The disposed callback comes last, after the set, the object and the model have all
            // handled the deletion.
            modelObject.ObjectDisposedCallback();
        }

        protected void DoAdd(int insertAtIndex, T_ModelObject modelObject, bool isUndo) {
            int col_count = mModelObjectSet.PrimaryObjectContainer.Count;
            // An index past the end is clamped to an append. With two objects and index 5, the
            // object goes in at index 2.
            if (insertAtIndex > col_count)
                insertAtIndex = col_count;
            mModelObjectSet.InvalidateIndexes();
            mModelObjectSet.PrimaryObjectContainer.Insert(insertAtIndex, modelObject);

            // Only link sets subscribe to the object's deletion event and raise link callbacks and
            // notifications.
            if (!mModelObjectSet.IsMasterObjectSet) {
                modelObject.LinkedObjectDeletedEventHandler += mModelObjectSet.modelObject_LinkedObjectDeletedEventHandler;
                mModelObjectSet.LinkAddedCallback(insertAtIndex, modelObject, mModelObjectSet.LinkType);
                ((IMasterObjectContainer)mModelObjectSet).InternalModel.NotifyObjectLinked(mModelObjectSet.ObjectSetHolder,
                    modelObject, mModelObjectSet.LinkType, !mModelObjectSet.ObjectSetHolder.ObjectInitFinished);
            }

            // Master sets restore the state that DoDeleteChild saved. This is how an undone delete
            // gets its object back unchanged.
            if (mModelObjectSet.IsMasterObjectSet)
                RestoreState(modelObject);

            // Every entry from the insert position onward has moved up by one, so index events
            // start there.
            mModelObjectSet.TriggerIndexChangedEventsForAllContainedObjectsBeginningAtIndex(insertAtIndex);
        }
    }

    internal class RemoveLinkAction<T_ModelObject> : ModelObjectSetAction<T_ModelObject> where T_ModelObject : ModelObject {
        /// <summary>
        /// The index is read before removal, so undo re-inserts the object where it was.
        /// </summary>
        internal RemoveLinkAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject currentLink) : base(modelObjectSet, currentLink, modelObjectSet.PrimaryObjectContainer.IndexOf(currentLink)) {
        }

        private void Do() {
            DoRemoveLink(mModelObject);
        }

        private void Undo() {
            DoAdd(mIndexOfModelObject, mModelObject, true);
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                Undo();
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                Do();
            }
            InternalCanExecute = false;
        }

        public override string ToString() {
            return String.Format("RemoveLinkAction ({0}-->{1})",
                mModelObject.LogicalParent.GetDumpString(),
                mModelObject.GetDumpString());
        }
    }
}
