/*
 * Undoable change of one single outgoing link, identified by mLinkType. Do unlinks the old target,
 * then links the new one. Unlinking clears the member, runs the removed callback, sends the
 * unlinked notification and unregisters the outgoing link. Linking mirrors these steps. Undo calls
 * Do with the two targets swapped.
 */
using System;

namespace Vector.Reusable.ModelFramework {
    internal class SetSingleLinkAction<T_LinkType> : ModelAction where T_LinkType : ModelObject {
        private readonly ModelObject.ChangeMember<T_LinkType> mChangeLink;
        private readonly T_LinkType mCurrentLink;
        private readonly T_LinkType mNewLink;
        private readonly ModelObject mModelObject;
        private readonly int mLinkType;

        internal SetSingleLinkAction(T_LinkType currentLink, T_LinkType newLink, int linkType,
            ModelObject.ChangeMember<T_LinkType> changeLink, ModelObject modelObject) {
            mChangeLink = changeLink;
            mCurrentLink = currentLink;
            mNewLink = newLink;
            mLinkType = linkType;
            mModelObject = modelObject;
        }

        private void Do(T_LinkType currentLink, T_LinkType newLink) {
            // Setting the same target again does nothing, with no callbacks or notifications.
            if (currentLink == newLink) return;
            if (currentLink != newLink && currentLink != null) {
                // The member is cleared before the callbacks and notification, so they see the
                // link already gone.
                mChangeLink(null);
                mModelObject.LinkRemovedCallback(currentLink, mLinkType);
                ((IMasterObject)mModelObject).MasterContainer.InternalModel.NotifyObjectUnlinked(mModelObject,
                    currentLink,
                    mLinkType, !mModelObject.ObjectInitFinished);
                mModelObject.InternalUnregisterOutgoingLink(currentLink);
            }
            // A null target leaves the member cleared. Undoing a change from null to X calls Do(X,
            // null), which unlinks X and stops here.
            if (newLink == null) return;
            mChangeLink(newLink);
            mModelObject.LinkAddedCallback(newLink, mLinkType);
            ((IMasterObject)mModelObject).MasterContainer.InternalModel.NotifyObjectLinked(mModelObject, newLink,
                mLinkType, !mModelObject.ObjectInitFinished);
            mModelObject.InternalRegisterOutgoingLink(newLink);
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                Do(mNewLink, mCurrentLink);
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                Do(mCurrentLink, mNewLink);
            }
            InternalCanExecute = false;
        }

        public override string ToString() {
            return String.Format("SetSingleLinkAction [LinkType={0}] ({1}-->{2})", mLinkType,
                mModelObject.GetDumpString(),
                mNewLink?.GetDumpString());
        }
    }
}
