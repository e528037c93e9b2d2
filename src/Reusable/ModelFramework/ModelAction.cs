/*
 * Base for undoable model actions: an action can snapshot a model object's cloned internal state
 * and its unique key before changing it, and later put them back when undone. Restoring the state
 * consumes the snapshot, while the saved key is kept and can be reapplied.
 */
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework
{
	//---------------------------------------------------------------------

	internal abstract class ModelAction : VActionBase
	{
		protected bool InternalCanExecute { get; set; }

		#region Internal Helpers ----------------------------------------------

		protected ModelAction()
		{
			this.InternalCanExecute = true;
		}

		protected void SaveState(ModelObject modelObject)
		{
			this.mModelObjectInternalState = modelObject.State.Clone();
		}
		private ModelObject.InternalState mModelObjectInternalState;

		protected void SaveUniqueKey(ModelObject modelObject)
		{
			this.mPrevUniqueKey = modelObject.UniqueKey;
		}
		private int? mPrevUniqueKey;

		protected void RestoreState(ModelObject modelObject)
		{
			if (null != this.mModelObjectInternalState)
			{
				modelObject.State = this.mModelObjectInternalState;
				// Clearing the snapshot makes a second RestoreState call do nothing until
				// SaveState is called again.
				this.mModelObjectInternalState = null;
			}
		}

		protected void RestoreUniqueKey(ModelObject modelObject)
		{
			if (this.mPrevUniqueKey.HasValue)
			{
				modelObject.State.UniqueKey = (this.mPrevUniqueKey.Value);
			}
		}

		#endregion ------------------------------------------------------------
	}
}
