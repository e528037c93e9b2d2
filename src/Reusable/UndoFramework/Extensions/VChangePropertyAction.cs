using System;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.UndoFramework.Extensions
{
	/// <summary>
	/// Changes a property through its setter: execute passes the new value, undo the old one.
	/// </summary>
	internal class VChangePropertyAction<T> : VActionBase
	{
		private readonly T mOldValue;
		private readonly T mNewValue;
		private readonly Action<T> mSetter;

		public VChangePropertyAction(T oldValue, T newValue, Action<T> setter)
		{
			mOldValue = oldValue;
			mNewValue = newValue;
			mSetter = setter;
		}

		protected internal override void ExecuteCore()
		{
			mSetter(mNewValue);
		}

		protected internal override void UnExecuteCore()
		{
			mSetter(mOldValue);
		}
	}
}
