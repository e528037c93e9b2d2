/*
 * Undoable replacement of an owned single child. Do detaches the outgoing child: it removes it
 * from SingleChilds, detaches it and runs the deletion callbacks and notification. Do then
 * attaches the incoming child: it sets its state, calls the setter, adds it to SingleChilds, sets
 * its master container and runs the creation callbacks and notification. Execute passes the
 * current and new child, and undo swaps them with isUndo true.
 */
using System;
using System.Windows.Forms;

namespace Vector.Reusable.ModelFramework {
    internal class SetSingleChildAction<T_ChildType> : ModelAction where T_ChildType : ModelObject {
        private readonly ModelObject.ChangeMember<T_ChildType> mChangeChild;
        private readonly T_ChildType mCurrentChild;
        private readonly T_ChildType mNewChild;
        private readonly ModelObject mModelObject;

        internal SetSingleChildAction(T_ChildType currentChild, T_ChildType newChild,
            ModelObject.ChangeMember<T_ChildType> changeChild,
            ModelObject modelObject) {
            mChangeChild = changeChild;
            mCurrentChild = currentChild;
            mNewChild = newChild;
            mModelObject = modelObject;
        }

        /// <summary>
        /// The state of the new child as undo removed it, for redo to bring back.
        /// </summary>
        private ModelObject.InternalState mNewChildState;

        /// <summary>
        /// On execute the removed child's state is saved and the new child's state restored; on
        /// undo the reverse happens, so redo and undo bring back the object as it was.
        /// </summary>
        private void Do(T_ChildType currentChild, T_ChildType newChild, bool isUndo) {
            // A null outgoing child, as when no child was set, skips the detach steps.
            if (currentChild != null) {
                if (!isUndo) SaveState(currentChild);
                else mNewChildState = currentChild.State.Clone();
                mModelObject.State.SingleChilds.Remove(currentChild);
                ((IMasterObject)currentChild).ObjectDeletedFromMasterContainer();
                mModelObject.ChildObjectDeletedCallback(currentChild);
                currentChild.ObjectDeletedCallback();
                mModelObject.MasterObjectContainer.InternalModel.NotifyObjectDeleted(currentChild, !mModelObject.ObjectInitFinished);
                currentChild.ObjectDisposedCallback();
            }
            // On undo, RestoreState brings back the child that execute removed. On redo, the state
            // cloned at undo is put back. On the first execute mNewChildState is null, so the new
            // child keeps its own state.
            if (isUndo) RestoreState(newChild);
            else if (mNewChildState != null) newChild.State = mNewChildState;
            // The setter is also called with null, which clears the member when the incoming child
            // is null.
            mChangeChild(newChild);
            if (newChild == null) return;
            if (!(mModelObject is IMasterObjectContainer))
                MessageBox.Show(String.Format("Error in ModelObject.SetSingleChild\n" +
                                              "Can't assign a single child if I'm not a Master Object Container! \n" +
                                              "Implement IMasterObjectContainer for <{0}>!",
                    GetType().FullName));
            // The Contains check keeps SingleChilds free of duplicates when the same child is
            // attached again.
            if (!mModelObject.State.SingleChilds.Contains(newChild))
                mModelObject.State.SingleChilds.Add(newChild);
            ((IMasterObject)newChild).SetMasterContainer(mModelObject as IMasterObjectContainer);
            mModelObject.ChildObjectCreatedCallback(newChild);
            newChild.ObjectCreatedCallback();
            mModelObject.MasterObjectContainer.InternalModel.NotifyObjectCreated(newChild, !mModelObject.ObjectInitFinished);
            // The attached child re-announces its own single links.
            newChild.NotifyObjectLinkedForSingleLinksAfterUndo();
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                Do(mNewChild, mCurrentChild, true);
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                Do(mCurrentChild, mNewChild, false);
            }
            InternalCanExecute = false;
        }

        public override string ToString() {
            return String.Format("SetSingleChildAction ({0}-->{1})",
                mModelObject.GetDumpString(),
                mNewChild?.GetDumpString());
        }
    }
}
