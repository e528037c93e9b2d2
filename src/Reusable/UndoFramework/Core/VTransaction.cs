using System;
using System.Collections.Generic;

namespace Vector.Reusable.UndoFramework.Core
{
	/// <summary>
	/// Collects the actions recorded while it is open and records them as one undo step.
	/// </summary>
	public class VTransaction : IVAction, IDisposable
	{
		/// <summary>
		/// The direction in which a transaction failed.
		/// </summary>
		public enum EnumOpDir
		{
			Execute,
			Unexecute,
			Unspec
		}

		private readonly VActionManager mActionManager;
		private readonly List<IVAction> mActions = new List<IVAction>();
		private bool mIsClosed;

		private VTransaction(VActionManager actionManager)
		{
			mActionManager = actionManager;
		}

		/// <summary>
		/// Starts recording: until Commit, Dispose or Discard, the manager hands each recorded action
		/// to this transaction without executing it.
		/// </summary>
		public static VTransaction Create(VActionManager actionManager)
		{
			VTransaction transaction = new VTransaction(actionManager);
			actionManager.CurrentAction = transaction;
			actionManager.IsTransactionRecording = true;
			return transaction;
		}

		internal void AddAction(IVAction action)
		{
			mActions.Add(action);
		}

		/// <summary>
		/// Stops recording and records the collected actions as one step, executing them in order.
		/// Does nothing after Discard or a previous Commit.
		/// </summary>
		public void Commit()
		{
			if (mIsClosed)
			{
				return;
			}
			StopRecording();
			if (mActions.Count > 0)
			{
				mActionManager.RecordAction(this);
			}
		}

		/// <summary>
		/// Stops recording, undoes the collected actions in reverse order and records nothing.
		/// </summary>
		public void Discard()
		{
			if (mIsClosed)
			{
				return;
			}
			StopRecording();
			UnExecuteActions();
		}

		private void StopRecording()
		{
			mIsClosed = true;
			mActionManager.IsTransactionRecording = false;
			mActionManager.CurrentAction = null;
		}

		public void Execute()
		{
			try
			{
				foreach (IVAction action in mActions)
				{
					action.Execute();
				}
			}
			catch (Exception)
			{
				mActionManager.NotifyFailedTransaction(EnumOpDir.Execute);
				throw;
			}
		}

		public void UnExecute()
		{
			try
			{
				UnExecuteActions();
			}
			catch (Exception)
			{
				mActionManager.NotifyFailedTransaction(EnumOpDir.Unexecute);
				throw;
			}
		}

		private void UnExecuteActions()
		{
			for (int i = mActions.Count - 1; i >= 0; i--)
			{
				mActions[i].UnExecute();
			}
		}

		public bool CanExecute()
		{
			return true;
		}

		public bool CanUnExecute()
		{
			return true;
		}

		public bool TryToMerge(IVAction actionToMerge)
		{
			return false;
		}

		public void Dispose()
		{
			Commit();
		}
	}
}
