/*
 * An undoable property change. It stores the old and new values and a setter delegate. Execute
 * writes the new value, undo writes the old one, and each write is followed by
 * NotifyPostPropChange on the owner unless notifyPostPropChange was false.
 */
using System;

namespace Vector.Reusable.ModelFramework {
    internal class SetPropertyAction<T_Property> : ModelAction {
        private readonly ModelObject.ChangeProperty<T_Property> mChangeProperty;
        private readonly T_Property mValueOld;
        private readonly T_Property mValueNew;
        private readonly ModelObject mModelObject;
        private readonly bool mNotifyPostPropChange;

        internal SetPropertyAction(T_Property valueOld, T_Property valueNew,
            ModelObject.ChangeProperty<T_Property> changeProperty, ModelObject modelObject, bool notifyPostPropChange=true) {
            mChangeProperty = changeProperty;
            mValueOld = valueOld;
            mValueNew = valueNew;
            mModelObject = modelObject;
            mNotifyPostPropChange = notifyPostPropChange;
        }

        /// <summary>
        /// Takes the value as a parameter, so execute and undo share one path that differs only in
        /// the value written.
        /// </summary>
        private void Do(T_Property valueNew) {
            mChangeProperty(valueNew);
            if (mNotifyPostPropChange)
                mModelObject.NotifyPostPropChange();
        }

        protected internal override void UnExecuteCore() {
            if (!InternalCanExecute) {
                Do(mValueOld);
            }

            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore() {
            if (InternalCanExecute) {
                Do(mValueNew);
            }
            InternalCanExecute = false;
        }

        public override string ToString() {
            // Shows the new value, the one execute applies.
            return String.Format("SetPropertyAction ({0}:{1})", mModelObject, mValueNew);
        }
    }
}
