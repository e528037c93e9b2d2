/*
 * Groups actions into one undo step. The constructor registers the group with the model's
 * ActionManager through RecordAction, so actions added later through AddAction become part of the
 * recorded step. Execute runs them in the order they were added, and undo runs them in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector.Reusable.ModelFramework {
    internal class SetPropertyGroupAction : ModelAction {
        List<ModelAction> mActions = new List<ModelAction>();
        private ModelObject mModelObject;
        internal SetPropertyGroupAction(ModelObject modelObject) {
            mModelObject = modelObject;
            mModelObject.InternalModel.ActionManager.RecordAction(this);
        }

        internal void AddAction(ModelAction action) {
            mActions.Add(action);
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                // Reversing a copy keeps mActions in the original order that redo needs.
                var actions = mActions.ToList();
                actions.Reverse();
                actions.ForEach(act=>act.UnExecuteCore());
            }
            // The owner is notified once for the whole group, and only if the group has actions.
            // The notification is sent even when the guard skipped the member actions.
            if (mActions.Any()) {
                mModelObject.NotifyPostPropChange();
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                mActions.ForEach(act => act.ExecuteCore());
            }
            if (mActions.Any()) {
                mModelObject.NotifyPostPropChange();
            }
            InternalCanExecute = false;
        }

        public override string ToString() {
            return String.Format("SetPropertyAction ({0})", mModelObject);
        }
    }
}
