using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector.Reusable.UndoFramework.Core
{
	internal class History
	{
		private readonly List<IVAction> mActions;
		private int mCurrentIndex;
		private int mSavedIndex;
		private readonly int mCapacity;

		internal History(int capacity)
		{
			// A negative capacity means unlimited; the default is 100 entries.
			mCapacity = capacity;
			mActions = new List<IVAction>();
			// -1 means no action is applied, as after undoing everything.
			mCurrentIndex = -1;
			// -2 means no saved state is recorded, so the model counts as unsaved until marked.
			mSavedIndex = -2;
		}

		internal History() : this(100) {}


		internal void AppendAction(IVAction action)
		{
			if (mActions.Any())
			{
				// Drops every redoable action after the current one before the new action is
				// added.
				mActions.RemoveRange(mCurrentIndex + 1, mActions.Count - 1 - mCurrentIndex);
            }
			mActions.Add(action);
			if (mCapacity >= 0 && mActions.Count > mCapacity)
			{
				// When trimming the oldest entry, the index is not moved; since everything shifted
				// down by one, it already points at the new last action. The saved position shifts
				// down with the entries.
				mActions.RemoveAt(0);
				mSavedIndex--;
			}
			else
			{
				mCurrentIndex = mActions.Count - 1;
			}
		}

		internal IVAction MoveNext()
		{
			// mCurrentIndex is the last applied action; redo moves one step forward.
			if (mCurrentIndex + 1 >= mActions.Count)
			{
				return null;
			}

			mCurrentIndex++;
			return mActions[mCurrentIndex];
		}

		internal bool HasNext
		{
			get { return mActions.Any() && mCurrentIndex < mActions.Count - 1;}
		}

		internal IVAction MovePrevious()
		{
			if (mActions.Count < mCurrentIndex)
			{
				return null;
			}

			// Returns the action at the current position and then steps back, so -1 means
			// everything has been undone.
			IVAction result = mActions[mCurrentIndex];
			mCurrentIndex--;
			return result;
		}

		internal bool HasPrevious
		{
			get { return mActions.Any() && !(mCurrentIndex < 0); }
		}

		internal void NotifyFailedTransaction(VTransaction.EnumOpDir dir)
		{
			switch (dir)
			{
				case VTransaction.EnumOpDir.Execute:
					// A failed transaction reverses the index move made for it, keeping the
					// history on the last successfully applied action.
					mCurrentIndex--;
					break;

				case VTransaction.EnumOpDir.Unexecute:
					mCurrentIndex++;
					break;

				case VTransaction.EnumOpDir.Unspec:
					// Should not ever happen
					break;

				default:
					throw new ArgumentOutOfRangeException("dir");
			}
		}
		
		internal void Clear()
		{
			mActions.Clear();
			mCurrentIndex = -1;
			mSavedIndex = -2;
		}

		internal bool IsModelInLastSavedState
		{
			get { return mCurrentIndex == mSavedIndex; }
			set 
			{ 
				if(!value)
				{ return; }
				
				// Setting false is ignored; only a save marks the current position.
				mSavedIndex = mCurrentIndex; 
			}
		}
	}
}
