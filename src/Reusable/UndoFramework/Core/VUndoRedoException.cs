using System;

namespace Vector.Reusable.UndoFramework.Core
{
	/// <summary>
	/// Raised by the VActionManager when recording, undoing or redoing an action fails.
	/// </summary>
	[Serializable]
	public class VUndoRedoException : Exception
	{
		public VUndoRedoException(string message) : base(message) {}

		public VUndoRedoException(string message, Exception innerException) : base(message, innerException) {}
	}
}
