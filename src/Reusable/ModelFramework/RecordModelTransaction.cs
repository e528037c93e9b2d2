/*
 * A scope that attaches an action manager to a model and opens a transaction on it. Disposing
 * detaches the manager and commits, while Discard detaches it and discards the transaction.
 */
using System;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework
{
	class RecordModelTransaction : IDisposable
	{
		private readonly Model mModel;
		private readonly VTransaction mTransaction;

		public RecordModelTransaction(VActionManager actionManager, Model model)
		{
			this.mModel = model;
			model.ActionManager = actionManager;

			this.mTransaction = VTransaction.Create(actionManager);
		}

		public void Discard()
		{
			mModel.ActionManager = null;
			mTransaction.Discard();
		}

		#region IDisposable Members

		public void Dispose()
		{
			mModel.ActionManager = null;
			mTransaction.Commit();
		}

		#endregion
	}
}
