/*
 * Undoable actions that add a link, add a child or delete a child in a model object set. Each
 * ExecuteCore runs Do only while InternalCanExecute is set and then clears it. Each UnExecuteCore
 * runs Undo only while the flag is cleared and then sets it, so a repeated execute or undo does
 * nothing. AddLinkAction inserts with DoAdd and undoes with DoRemoveLink. AddChildAction adds
 * through DoAddAndNotify and undoes with DoDeleteChild. DeleteChildAction is the reverse of
 * AddChildAction.
 */
using System;

namespace Vector.Reusable.ModelFramework {
    internal class AddLinkAction<T_ModelObject> : ModelObjectSetAction<T_ModelObject> where T_ModelObject : ModelObject {
        internal AddLinkAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject currentLink, int indexOfModelObject) : base(modelObjectSet, currentLink, indexOfModelObject) {
        }

        private void Do() {
            DoAdd(mIndexOfModelObject, mModelObject, false);
        }

        private void Undo() {
            DoRemoveLink(mModelObject);
        }

        protected internal override void UnExecuteCore() {
            // The flag is cleared only after a successful execute, so undo runs only for an action
            // that has been applied.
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
            return String.Format("AddLinkAction ({0}-->{1})",
                mModelObject.LogicalParent.GetDumpString(),
                mModelObject.GetDumpString());
        }
    }

    internal abstract class AddDeleteChildAction<T_ModelObject> : ModelObjectSetAction<T_ModelObject> where T_ModelObject : ModelObject {
        internal AddDeleteChildAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject currentLink, int indexOfModelObject) : base(modelObjectSet, currentLink, indexOfModelObject) {
        }

        /// <summary>
        /// Inserts the object first, then notifies in a fixed order: the set's child callback, the
        /// object's own created callback, then the model. The model call also passes whether the
        /// object's init has not finished.
        /// </summary>
        protected void DoAddAndNotify(int insertAtIndex, T_ModelObject modelObject, bool isUndo) {
            DoAdd(insertAtIndex, modelObject, isUndo);
            mModelObjectSet.ChildObjectCreatedCallback(insertAtIndex, modelObject);
            modelObject.ObjectCreatedCallback();
            ((IMasterObjectContainer)mModelObjectSet).InternalModel.NotifyObjectCreated(modelObject, !modelObject.ObjectInitFinished);
            // Only when undoing into a master set does the restored object announce its single
            // links again.
            if (isUndo && mModelObjectSet.IsMasterObjectSet)
                modelObject.NotifyObjectLinkedForSingleLinksAfterUndo();
        }
    }

    internal class AddChildAction<T_ModelObject> : AddDeleteChildAction<T_ModelObject> where T_ModelObject : ModelObject {
        internal AddChildAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject currentLink, int indexOfModelObject) : base(modelObjectSet, currentLink, indexOfModelObject) {
        }

        private void Do() {
            DoAddAndNotify(mIndexOfModelObject, mModelObject, false);
        }

        private void Undo() {
            DoDeleteChild(mModelObject, true);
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
            return String.Format("AddChildAction ({0}-->{1})",
                mModelObject.LogicalParent.GetDumpString(),
                mModelObject.GetDumpString());
        }
    }

    internal class DeleteChildAction<T_ModelObject> : AddDeleteChildAction<T_ModelObject> where T_ModelObject : ModelObject {
        /// <summary>
        /// The index is taken from the object's current position at construction, so undo can put
        /// the object back in the same place.
        /// </summary>
        internal DeleteChildAction(ModelObjectSet<T_ModelObject> modelObjectSet, T_ModelObject currentLink) : base(modelObjectSet, currentLink, modelObjectSet.PrimaryObjectContainer.IndexOf(currentLink)) {
        }

        private void Do() {
            DoDeleteChild(mModelObject, false);
        }

        private void Undo() {
            // Passing true makes DoAdd restore the state saved at delete time and lets
            // DoAddAndNotify re-announce the object's single links.
            DoAddAndNotify(mIndexOfModelObject, mModelObject, true);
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
            return String.Format("DeleteChildAction ({0}-->{1})",
                mModelObject.LogicalParent.GetDumpString(),
                mModelObject.GetDumpString());
        }
    }
}
