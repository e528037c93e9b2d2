namespace Vector.OBVETEC.WaveformEditor.Model.Curve
{
    using System;
    using System.Collections.Generic;
    using Vector.Reusable.UndoFramework.Core;

    /// <summary>
    /// Action class for undo redo of state changes
    /// </summary>
    internal class ChangeStatesAction : VActionBase
    {
        /// <summary>
        /// Zu ändernde Liste
        /// </summary>
        private readonly IList<CurveStateValue> mOriginalList;

        /// <summary>
        /// Liste mit den alten Werten
        /// </summary>
        private readonly IList<CurveStateValue> mOldValues;

        /// <summary>
        /// Liste mit den neuen Werten
        /// </summary>
        private readonly IList<CurveStateValue> mNewValues;

        /// <summary>
        /// Notify Aktion, bei ändern der Liste
        /// </summary>
        private readonly Action mNotifyAction;
     
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeStatesAction"/> class.
        /// </summary>
        /// <param name="originalList">The original list.</param>
        /// <param name="oldValues">The old values.</param>
        /// <param name="newValues">The new values.</param>
        /// <param name="notifyAction">The notify action.</param>
        public ChangeStatesAction(IList<CurveStateValue> originalList, IList<CurveStateValue> oldValues, IList<CurveStateValue> newValues, Action notifyAction)
        {
            // The target list is kept by reference; Execute and UnExecute overwrite its content in
            // place.
            this.mOriginalList = originalList;
            // Old and new values are copied on construction so later edits to the caller's lists
            // cannot change what undo and redo restore.
            this.mOldValues = new List<CurveStateValue>();
            CopyValues(oldValues, this.mOldValues);
            this.mNewValues = new List<CurveStateValue>();
            CopyValues(newValues, this.mNewValues);
            this.mNotifyAction = notifyAction;
        }

        /// <summary>
        /// Executes the Action.
        /// </summary>
        protected internal override void ExecuteCore()
        {
            // Replaces the whole content of the target, so items not in mNewValues are dropped.
            CopyValues(this.mNewValues, this.mOriginalList);
            if (this.mNotifyAction != null)
            {
                // Optional; runs after the list already holds the new values.
                this.mNotifyAction();
            }
        }

        /// <summary>
        /// Cancels the execution of an action.
        /// </summary>
        protected internal override void UnExecuteCore()
        {
            // Restores the snapshot made when the action was created.
            CopyValues(this.mOldValues, this.mOriginalList);
            if (this.mNotifyAction != null)
            {
                this.mNotifyAction();
            }
        }

        /// <summary>
        /// wert kopieren.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        internal static void CopyValues(IList<CurveStateValue> source, IList<CurveStateValue> target)
        {
            // Target is emptied first; passing the same list as source and target would therefore
            // lose all values.
            target.Clear();
            foreach (CurveStateValue sv in source)
            {
                // Fresh copies, so the snapshot and the target never share CurveStateValue
                // instances.
                target.Add(new CurveStateValue
                               {
                                   Id = sv.Id,
                                   Name = sv.Name,
                                   Value = sv.Value
                               });
            }
        }
    }
}
