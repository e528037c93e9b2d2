namespace Vector.Reusable.UndoFramework.Core
{
	/// <summary>
	/// An undoable step that the VActionManager records, undoes and redoes.
	/// </summary>
	public interface IVAction
	{
		/// <summary>
		/// Applies the action to the model.
		/// </summary>
		void Execute();

		/// <summary>
		/// Reverts what Execute applied.
		/// </summary>
		void UnExecute();

		bool CanExecute();

		bool CanUnExecute();

		/// <summary>
		/// Returns true when the given action was merged into this one and need not be recorded itself.
		/// </summary>
		bool TryToMerge(IVAction actionToMerge);
	}
}
