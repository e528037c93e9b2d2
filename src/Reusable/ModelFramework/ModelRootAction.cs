/*
 * Undoable actions that create or delete the model's root object. The base class keeps the root
 * instance in mModelRoot across execute and undo. DeleteModelRoot saves the root's state, detaches
 * it, notifies the model and resets the root. RestoreModelRoot writes that same instance back into
 * the model's root field by reflection, then re-attaches and re-announces it.
 * CreateModelRootAction builds a new root only on its first run.
 */
using System.Reflection;

namespace Vector.Reusable.ModelFramework
{
    internal abstract class ModelRootAction : ModelAction
    {
        protected ModelObject mModelRoot;
        protected readonly Model mModel;

        protected abstract void Do();
        protected abstract void Undo();

        internal ModelRootAction(Model model)
        {
            mModel = model;
        }

        protected void DeleteModelRoot(bool isUndo)
        {
            ModelObject oldRootObject = mModel.GetRootObject();
            // The instance is kept so that a later restore puts back this same object rather than
            // a new one.
            mModelRoot = oldRootObject;
            // The state is saved while the root is still attached, before it is detached and the
            // model's root is reset.
            SaveState(oldRootObject);
            ((IMasterObject)oldRootObject).ObjectDeletedFromMasterContainer();
            mModel.NotifyObjectDeleted(oldRootObject);
            mModel.ResetRootObject();
        }

        protected void RestoreModelRoot()
        {
            // The saved state is restored before the root is placed in the model and announced, so
            // listeners see the full object.
            RestoreState(mModelRoot);
            FieldInfo myFieldInfo = mModel.GetRootObjectField();
            // The root is set through the FieldInfo returned by GetRootObjectField rather than
            // through a setter.
            myFieldInfo.SetValue(mModel, mModelRoot);
            ((IMasterObject)mModelRoot).SetMasterContainer(mModel);
            ((IMasterObjectContainer)mModel).InternalModel.NotifyObjectCreated(mModelRoot);
            // The root re-announces its single links only after it is back in the model.
            mModelRoot.NotifyObjectLinkedForSingleLinksAfterUndo();
        }

        protected internal override void UnExecuteCore()
        {
            if (!InternalCanExecute)
            {
                Undo();
            }
            InternalCanExecute = true;
        }

        protected internal override void ExecuteCore()
        {
            if (InternalCanExecute)
            {
                Do();
            }
            InternalCanExecute = false;
        }
    }

    internal class CreateModelRootAction<T_ModelRoot>
        : ModelRootAction
        where T_ModelRoot : ModelObject, new() {
        internal CreateModelRootAction(Model model) : base(model) { }

        private void CreateModelRoot() {
            // A non-null root means this action already ran and was undone, so redo brings back
            // the removed instance and its state.
            if (mModelRoot != null) {
                RestoreModelRoot();
                return;
            }
            mModelRoot = new T_ModelRoot();
            FieldInfo myFieldInfo = mModel.GetRootObjectField();
            myFieldInfo.SetValue(mModel, mModelRoot);
            ((IMasterObject)mModelRoot).SetMasterContainer(mModel);
            ((IMasterObjectContainer)mModel).InternalModel.NotifyObjectCreated(mModelRoot);
        }

        protected override void Do() {
            CreateModelRoot();
        }

        protected override void Undo() {
            DeleteModelRoot(true);
        }

        public override string ToString() {
            return "CreateModelRootAction";
        }
    }

    internal class DeleteModelRootAction : ModelRootAction {
        internal DeleteModelRootAction(Model model) : base(model) { }

        protected override void Do() {
            DeleteModelRoot(false);
        }

        protected override void Undo() {
            RestoreModelRoot();
        }

        public override string ToString() {
            return "DeleteModelRootAction";
        }
    }
}
