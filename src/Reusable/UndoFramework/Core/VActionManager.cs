/*
 * Keeps an undo history of actions and moves through it. RecordAction merges a new action into the
 * last recorded one, adds it to a recording transaction, or appends it to the history and executes
 * it. Undo and Redo step the history cursor and then unexecute or execute the action found there.
 * While ActionIsExecuting is set, recording, undo and redo throw, and a recording transaction also
 * blocks undo and redo.
 */
using System;
using System.Globalization;
using Vector.Reusable.UndoFramework.Extensions;

namespace Vector.Reusable.UndoFramework.Core
{
	/// <summary>
	/// Class allowing undo 
	/// </summary>
	public class VActionManager
	{
		private readonly History mHistory;
		/// <summary>
		/// Each new action is first offered to this action's TryToMerge, and a merged action is
		/// dropped. Only actions appended to the history replace it.
		/// </summary>
		private IVAction mLastRecordedAction;

		public bool CanUndo
		{
			get { return mHistory.HasPrevious; }
		}

		public bool CanRedo
		{
			get { return mHistory.HasNext; }
		}

		public bool ActionIsExecuting
		{
			get;
			private set;
		}

		public IVAction CurrentAction
		{
			get;
			internal set;
		}

		public bool IsTransactionRecording
		{
			get;
			internal set;
		}

		public VActionManager() 
		{
			mHistory = new History();
		}

		/// <summary>
		/// History trims the oldest action once it holds more than capacity actions, and a negative
		/// capacity leaves it unbounded.
		/// </summary>
		public VActionManager(int capacity)
		{
			mHistory = new History(capacity);
		}

		public bool IsModelInLastSavedState
		{
			get
			{
				return mHistory != null && mHistory.IsModelInLastSavedState;
			}
			// Only true has an effect, marking the current cursor position as saved. The getter
			// turns false again once the cursor moves away.
			set
			{
				if(!value || mHistory == null)
				{ return; }
				
				mHistory.IsModelInLastSavedState = true;
			}
		}
		
		/// <summary>
		/// Record the given action and execute it.
		/// If you want to record your action without executing it, call RecordAction(action, false) instead.
		/// </summary>
		/// <param name="action"></param>
		public void RecordAction(IVAction action)
		{
			RecordAction(action, true);
		}

		public void RecordAction(IVAction action, bool execute)
		{
			// ignore null actions
			if (action == null || (mLastRecordedAction != null && mLastRecordedAction.TryToMerge(action)))
			{
				return;
			}

			// ignore actions without changes
			VActionBase baseAction = action as VActionBase;
			if(baseAction != null && !baseAction.HasChanges)
			{ 
				return; 
			}

			if (ActionIsExecuting)
			{
				throw new VUndoRedoException("Action is being executed already");
			}

			try
			{
				// Inside a recording transaction the action goes into that transaction rather than
				// the history, and it is not executed here.
				VTransaction transaction = CurrentAction as VTransaction;
				if (IsTransactionRecording && transaction != null)
				{
					transaction.AddAction(action);
				}
				else
				{
					mHistory.AppendAction(action);
					mLastRecordedAction = action;
					// With execute false, or when CanExecute returns false, the action is recorded
					// but not run.
					if (execute && action.CanExecute())
					{
						action.Execute();
						IUpdateGuiAspect iUpdateGuiAspect = action as IUpdateGuiAspect;
						if(iUpdateGuiAspect != null && iUpdateGuiAspect.UpdateGui != null)
						{
							iUpdateGuiAspect.UpdateGui();
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failure in Execute or UpdateGui is wrapped, but the action stays appended to
				// the history.
				throw new VUndoRedoException("Error upon recording action", e);
			}
		}

		public void Undo()
		{
			string errMessage = null;

			if (ActionIsExecuting)
			{
				throw new VUndoRedoException("Action is being executed already");
			}
			if (IsTransactionRecording)
			{
				throw new VUndoRedoException("Cannot undo while a transaction is being recorded");
			}

			try
			{
				// This is set before the CanUndo check, so the finally block also resets it on the
				// early return.
				ActionIsExecuting = true;
				if (!CanUndo)
				{
					return;
				}
				// MovePrevious returns the action at the cursor and then steps back, so the cursor
				// ends on the action before it.
				IVAction action = mHistory.MovePrevious();
				errMessage = string.Format(CultureInfo.CurrentCulture, "Error upon undoing action {0}", action);
				CurrentAction = action;
				if (action != null && action.CanUnExecute())
				{
					action.UnExecute();
					IUpdateGuiAspect iUpdateGuiAspect = action as IUpdateGuiAspect;
					if(iUpdateGuiAspect != null && iUpdateGuiAspect.UpdateGui != null)
					{
						iUpdateGuiAspect.UpdateGui();
					}
				}
			}
			catch (Exception e)
			{
				if (errMessage != null)
				{
					throw new VUndoRedoException(errMessage, e);
				}
				throw new VUndoRedoException("Error upon undoing action", e);
			}
			finally
			{
				ActionIsExecuting = false;
			}
		}

		public void Redo()
		{
			string errMessage = null;
			if (ActionIsExecuting)
			{
				throw new VUndoRedoException("Action is being executed already");
			}
			if (IsTransactionRecording)
			{
				throw new VUndoRedoException("Cannot redo while a transaction is being recorded");
			}

			try
			{
				if (!CanRedo)
				{
					return;
				}
				ActionIsExecuting = true;
				IVAction action = mHistory.MoveNext();
				errMessage = string.Format(CultureInfo.CurrentCulture, "Error upon redoing action {0}", action);
				CurrentAction = action;
				if (action != null && action.CanExecute())
				{
					action.Execute();
					IUpdateGuiAspect iUpdateGuiAspect = action as IUpdateGuiAspect;
					if(iUpdateGuiAspect != null && iUpdateGuiAspect.UpdateGui != null)
					{
						iUpdateGuiAspect.UpdateGui();
					}
				}
			}
			catch (Exception e)
			{
				if (errMessage != null)
				{
					throw new VUndoRedoException(errMessage, e);
				}
				throw new VUndoRedoException("Error upon redoing action", e);
			}
			finally
			{
				ActionIsExecuting = false;
			}
		}

		public void Clear()
		{
			mHistory.Clear();
		}

		/// <summary>
		/// History reverses the cursor step of the failed direction: back one after Execute,
		/// forward one after Unexecute.
		/// </summary>
		internal void NotifyFailedTransaction(VTransaction.EnumOpDir dir)
		{
			mHistory.NotifyFailedTransaction(dir);
		}
	}
}
