namespace Vector.Reusable.UndoFramework.Core
{
	// The only physical change we may do to our model is: create/destory objects, and set properties to objects
	// Thus, we find the following leafs to our VActionBase class (every such class handle only a specific type of change):
	//   CreateAction
	//   DestroyAction
	//   SetPropertyAction

	internal abstract class VActionBase : IVAction
	{
		#region Execute / UnExecute Internal Members ----------------------

		// Both of these methods assumes the model is in the state "from which the action"
		protected internal abstract void ExecuteCore();
		/// <summary>
		/// Subclasses implement these; they run only when HasChanges is true.
		/// </summary>
		protected internal abstract void UnExecuteCore();

		#endregion ----------------------------------------------------------
		
		#region Properties ------------------------------------------------------

		// Returns whether the action object produce any changes in the actual model
		// in its current situation. If the action object doesn't produce any changes, it is must 
		// not be recorded in the action manager. Trying to record action object in which HasChanges == false,
		// will have no effect in the undo mechanism.
		// Note: subclass may decrease the scope of this property, but may not increase the scope of this property.
		public virtual bool HasChanges
		{
			// To know why I implemented "HasChanges" like that, look at the comments under method "public void Execute()"
			get { return true; }
		}
		#endregion ----------------------------------------------------------

		// Validates that Execute is valid operation, should be used only for debug.
		public virtual bool CanExecute()
		{
			// Base actions allow execution in any state; subclasses narrow this.
			return true;
		}

		// Validates that UnExecute is valid operation, should be used only for debug.
		public virtual bool CanUnExecute()
		{
			return true;
		}

		public void Execute()
		{
			// Technical rational:
			//   Some operation has no Execute() business, but even still
			//   wants to store itself in the undo mechanism, only in order to
			//   be able to undo something that happens before it, if it will not 
			//   store itself, then the first operation on the model that will store itself
			//   will ahve a bad UnExecute() operation.
			if (this.HasChanges)
			{
				// When HasChanges is false the action still sits in the history but Execute does
				// nothing.
				this.ExecuteCore();
			}
		}

		public void UnExecute()
		{
			// See Execute() for technical reason.
			if (this.HasChanges)
			{
				// Mirrors Execute: undo is skipped for actions that report no changes.
				this.UnExecuteCore();
			}
		}

		#region IVAction Members

		/// <summary>
		/// Returning false keeps every recorded action as a separate undo step.
		/// </summary>
		public virtual bool TryToMerge(IVAction actionToMerge)
		{
			// Not mergeable (always returns false).
			return false;
		}

		#endregion
	}
}
