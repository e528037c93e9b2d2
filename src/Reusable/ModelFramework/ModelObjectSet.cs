using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// The set a ModelObject keeps in a [Child] field (it owns its objects) or in a [Link] field
    /// (it refers to objects owned elsewhere). Every change runs as an undoable action.
    /// </summary>
    [DataContract(Name = "_MOS")]
    internal abstract class ModelObjectSet<T_ModelObject> : IModelObjectSet, IModelObjectSetInternal, IMasterObjectContainer, IMasterObjectIndexProvider
        where T_ModelObject : ModelObject
    {
        [DataMember(Name = "_h")]
        private ModelObject mObjectSetHolder;

        [DataMember(Name = "_c")]
        private List<T_ModelObject> mPrimaryObjectContainer = new List<T_ModelObject>();

        [DataMember(Name = "_t")]
        private int mLinkType = -1;

        /// <summary>
        /// Built by the first lookup by unique key, dropped by every change of the set.
        /// </summary>
        private UniqueKeyIndex<T_ModelObject> mUniqueKeyIndex;

        /// <summary>
        /// Raised for each object whose position in the set has changed.
        /// </summary>
        public event EventHandler<IndexChangedEventArgs<T_ModelObject>> IndexChanged;

        protected ModelObjectSet(ModelObject holderModelObject)
        {
            mObjectSetHolder = holderModelObject;
        }

        #region Properties
        public ModelObject ObjectSetHolder
        {
            get { return mObjectSetHolder; }
        }

        public List<T_ModelObject> PrimaryObjectContainer
        {
            get { return mPrimaryObjectContainer; }
        }

        public int Count
        {
            get { return mPrimaryObjectContainer.Count; }
        }

        public bool IsMasterObjectSet
        {
            get { return mObjectSetHolder.IsMasterObjectSet(this); }
        }

        /// <summary>
        /// The Type of the holder's LinkAttribute; -1 for a set of children.
        /// </summary>
        public int LinkType
        {
            get { return mLinkType; }
        }

        public Model InternalModel
        {
            get { return mObjectSetHolder.InternalModel; }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Appends a link, if the holder's IsValidLink allows it.
        /// </summary>
        public bool AddLink(T_ModelObject modelObject)
        {
            return InsertLink(mPrimaryObjectContainer.Count, modelObject);
        }

        /// <summary>
        /// Inserts a link at the index, if the holder's IsValidLink allows it.
        /// </summary>
        public bool InsertLink(int insertAtIndex, T_ModelObject modelObject)
        {
            if (!mObjectSetHolder.IsValidLink(modelObject, mLinkType))
            {
                return false;
            }
            ExecuteAndRecord(new AddLinkAction<T_ModelObject>(this, modelObject, insertAtIndex));
            return true;
        }

        /// <summary>
        /// Removes the link; the object itself stays where it is owned.
        /// </summary>
        public void RemoveLink(T_ModelObject modelObject)
        {
            ExecuteAndRecord(new RemoveLinkAction<T_ModelObject>(this, modelObject));
        }

        /// <summary>
        /// Moves the object to the index.
        /// </summary>
        public void ChangeIndex(T_ModelObject modelObject, int newIndex)
        {
            ExecuteAndRecord(new ChangeIndexAction<T_ModelObject>(this, modelObject, newIndex));
        }

        /// <summary>
        /// Deletes every child, or removes every link, as one undo step.
        /// </summary>
        public void Clear()
        {
            DoAsOneUndoStep(() =>
            {
                foreach (T_ModelObject modelObject in mPrimaryObjectContainer.ToList())
                {
                    if (IsMasterObjectSet)
                    {
                        MustDeleteMasterObject(modelObject);
                    }
                    else
                    {
                        RemoveLink(modelObject);
                    }
                }
            });
        }

        /// <summary>
        /// Deletes a child; whatever the deletion changes on its way is one undo step with it.
        /// </summary>
        public void MustDeleteMasterObject(ModelObject modelObject)
        {
            DoAsOneUndoStep(() => ExecuteAndRecord(new DeleteChildAction<T_ModelObject>(this, (T_ModelObject)modelObject)));
        }

        /// <summary>
        /// The contained object with the unique key, null if there is none.
        /// </summary>
        public T_ModelObject GetObjectByUniqueKey(int uniqueKey)
        {
            if (mUniqueKeyIndex == null)
            {
                mUniqueKeyIndex = new UniqueKeyIndex<T_ModelObject>(mPrimaryObjectContainer);
            }
            return mUniqueKeyIndex.GetObjectByUniqueKey(uniqueKey);
        }

        public int IndexOfMasterObject(ModelObject modelObject)
        {
            return mPrimaryObjectContainer.IndexOf(modelObject as T_ModelObject);
        }
        #endregion

        #region Callbacks
        protected internal virtual bool LinkAddedCallback(int insertAtIndex, T_ModelObject linkDestination, int linkType)
        {
            return mObjectSetHolder.LinkAddedCallback(linkDestination, linkType);
        }

        protected internal virtual bool LinkRemovedCallback(T_ModelObject linkDestination, int linkType)
        {
            return mObjectSetHolder.LinkRemovedCallback(linkDestination, linkType);
        }

        protected internal virtual bool ChildObjectCreatedCallback(int insertAtIndex, T_ModelObject modelObject)
        {
            return mObjectSetHolder.ChildObjectCreatedCallback(modelObject);
        }

        protected internal virtual bool ChildObjectDeletedCallback(T_ModelObject modelObject)
        {
            return mObjectSetHolder.ChildObjectDeletedCallback(modelObject);
        }

        /// <summary>
        /// A linked object was deleted: the link goes with it.
        /// </summary>
        internal void modelObject_LinkedObjectDeletedEventHandler(ModelObject linkDestination)
        {
            RemoveLink((T_ModelObject)linkDestination);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Builds the action that adds a new child; DoRecordAction records it and
        /// DoExecuteAddAndNotifyAction executes it.
        /// </summary>
        protected IVAction DoCreateAddAndNotifyAction(int insertAtIndex, T_ModelObject modelObject)
        {
            return new AddChildAction<T_ModelObject>(this, modelObject, insertAtIndex);
        }

        /// <summary>
        /// Records the action without executing it, when the model has an ActionManager that is
        /// not undoing or redoing.
        /// </summary>
        protected void DoRecordAction(IVAction action)
        {
            VActionManager actionManager = InternalModel.ActionManager;
            if (actionManager != null && !actionManager.ActionIsExecuting)
            {
                actionManager.RecordAction(action, false);
            }
        }

        protected void DoExecuteAddAndNotifyAction(IVAction action)
        {
            action.Execute();
        }

        protected void DoCreateAddAndNotifyActionAndRecordAction(int insertAtIndex, T_ModelObject modelObject)
        {
            IVAction action = DoCreateAddAndNotifyAction(insertAtIndex, modelObject);
            DoRecordAction(action);
            DoExecuteAddAndNotifyAction(action);
        }

        private void ExecuteAndRecord(IVAction action)
        {
            action.Execute();
            DoRecordAction(action);
        }

        /// <summary>
        /// Runs the change inside a transaction, so that all it records is one undo step; without
        /// an ActionManager, inside a transaction, or while undoing or redoing, it just runs.
        /// </summary>
        private void DoAsOneUndoStep(Action change)
        {
            VActionManager actionManager = InternalModel.ActionManager;
            if (actionManager == null || actionManager.IsTransactionRecording || actionManager.ActionIsExecuting)
            {
                change();
                return;
            }
            using (VTransaction.Create(actionManager))
            {
                change();
            }
        }
        #endregion

        #region Indexes
        internal void TriggerIndexChangedEventsForAllContainedObjectsBeginningAtIndex(int index)
        {
            if (IndexChanged == null)
            {
                return;
            }
            for (int i = index; i < mPrimaryObjectContainer.Count; i++)
            {
                IndexChanged(this, new IndexChangedEventArgs<T_ModelObject>(mPrimaryObjectContainer[i], i));
            }
        }

        internal void InvalidateIndexes()
        {
            mUniqueKeyIndex = null;
        }
        #endregion

        #region IModelObjectSetInternal
        void IModelObjectSetInternal.SetLinkInfos(int linkType)
        {
            mLinkType = linkType;
        }

        void IModelObjectSetInternal.InitLinkDeletedCallbacksOfContainedObjectsAfterDeserialization()
        {
            if (IsMasterObjectSet)
            {
                return;
            }
            foreach (T_ModelObject modelObject in mPrimaryObjectContainer)
            {
                modelObject.LinkedObjectDeletedEventHandler += modelObject_LinkedObjectDeletedEventHandler;
            }
        }
        #endregion

        #region Enumeration
        public IEnumerator<T_ModelObject> GetEnumerator()
        {
            return mPrimaryObjectContainer.GetEnumerator();
        }

        IEnumerator<ModelObject> IEnumerable<ModelObject>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
