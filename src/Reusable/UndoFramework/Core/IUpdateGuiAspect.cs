using System;

namespace Vector.Reusable.UndoFramework.Core
{
	/// <summary>
	/// Optional aspect of an action: the VActionManager calls UpdateGui after executing, undoing or
	/// redoing the action.
	/// </summary>
	public interface IUpdateGuiAspect
	{
		Action UpdateGui { get; }
	}
}
