/// <summary>
/// Base class of the models used within the various tools.
/// Manages all of its contained ModelObject instances and establishes
/// the global rules for their interaction.
/// </summary>

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Diagnostics;

namespace Vector.Reusable.ModelFramework
{
    [DataContract(Name = "_M")]
    internal abstract class Model : IMasterObjectContainer, IModelObserverSupport, IDirtyFlagAspect
    {
        /// <summary>
        /// Dirty flag handling
        /// </summary>
        #region DirtyFlag
        public event EventHandler DirtyFlagChanged;
        public event EventHandler ModelChanged;

        /// <summary>
        /// Flag to indicate whether the model is dirty
        /// </summary>
        private bool mIsDirty;

        /// <summary>
        /// returns true if an object has been modified and has not yet been persisted
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return mIsDirty;
            }
        }

        public void SetDirtyFlag()
        {
            // If this is the first time the model becomes dirty, fire
            // a "DirtyFlagChanged" event.
            HandleModelChangedEvent();
            // ModelChanged is raised, or held back while collecting, on every call.
            // DirtyFlagChanged is raised only on the clean-to-dirty transition, so a hundred edits
            // in a row give one DirtyFlagChanged.
            bool doChange = (!mIsDirty);
            mIsDirty = true;
            if (doChange)
            {
                TriggerDirtyFlagChanged();
            }
        }

        public void ResetDirtyFlag()
        {
            // Resetting an already clean model raises no event. ModelChanged is not raised here.
            bool doChange = mIsDirty;
            mIsDirty = false;
            if (doChange)
            {
                TriggerDirtyFlagChanged();
            }
        }

        private void TriggerDirtyFlagChanged()
        {
            if (null != DirtyFlagChanged)
            {
                DirtyFlagChanged(this, EventArgs.Empty);
            }
        }


        #region ModelChangedEvent

        /// <summary>
        /// True between StartCollectingModelChangedEvent and EndCollectingModelChangedEvent. During
        /// that span ModelChanged is only recorded in mLocalModelChangedFlag.
        /// </summary>
        private bool mCollectingModelChangedEvent = false;
        private bool mLocalModelChangedFlag = false;

        internal void StartCollectingModelChangedEvent()
        {
            // Collection cannot nest: a second start before an end would trip this assert.
            // SetIdleUpdateRequested is guarded by IsIdleUpdateRequested so it starts at most once
            // per idle cycle.
            Debug.Assert(!mCollectingModelChangedEvent);
            mCollectingModelChangedEvent = true;
            mLocalModelChangedFlag = false;
        }

        internal void EndCollectingModelChangedEvent()
        {
            Debug.Assert(mCollectingModelChangedEvent);
            mCollectingModelChangedEvent = false;
            if (mLocalModelChangedFlag)
            {
                TriggerModelChanged();
            }
        }


        private void HandleModelChangedEvent()
        {
            if (!mCollectingModelChangedEvent)
            {
                TriggerModelChanged();
            }
            else
            {
                mLocalModelChangedFlag = true;
            }
        }
        #endregion


        private void TriggerModelChanged()
        {
            if (null != ModelChanged)
            {
                ModelChanged(this, EventArgs.Empty);
            }
        }
        #endregion


        protected List<IModelObserver> mModelObservers;
        protected List<IModelObserver> mPriorModelObservers;
        protected List<IModelObserver> mPostModelObservers;
        protected List<IModelObserver> mModelMappers;
        protected List<IModelEvents> mModelEventObservers;
        protected List<IModelEvents> mPriorModelEventObservers;

        /// <summary>
        /// Flag, indicating whether an idle update should be requested.
        /// Set in the model observers, to reduce update calls when several
        /// changes occur.
        /// </summary>
        private bool mIdleUpdateRequested;
        /// <summary>
        /// Set by StopUpdatesUntilNextFullUpdate and cleared only by NotifyForceFullUpdate. While
        /// set, single notifications reach model mappers only.
        /// </summary>
        private bool mUpdatesDeferredUntilNextFullUpdate;
        private bool mIsIdleListening = false;

        /// <summary>
        /// Indicator set in the constructor after the model is ready for use
        /// </summary>
        private readonly bool mIsInitialized;
        public bool IsInitialized
        {
            get
            {
                return mIsInitialized;
            }
        }
        
        public Vector.Reusable.UndoFramework.Core.VActionManager ActionManager { get; internal set; }

        private Dictionary<ModelObject, Pair<SetPropertyGroupAction, int>> mModelObject2CurrentSetPropertyGroupAction = new Dictionary<ModelObject, Pair<SetPropertyGroupAction, int>>();

        /// <summary>
        /// Constructor
        /// </summary>
        protected Model()
        {
            this.Initialize();

            // Set only after Initialize, so notifications raised during construction mark the
            // model dirty but reach no observer.
            mIsInitialized = true;
        }

        abstract protected void DoDisposeModel();

        public abstract IModelHierarchyWalker ModelHierarchyWalker { get; }

        protected void Initialize()
        {
            mModelObservers = new List<IModelObserver>();
            mPriorModelObservers = new List<IModelObserver>();
            mPostModelObservers = new List<IModelObserver>();
            mModelMappers = new List<IModelObserver>();
            mModelEventObservers = new List<IModelEvents>();
            mPriorModelEventObservers = new List<IModelEvents>();
            mIdleUpdateRequested = false;
            mIsIdleListening = false;
            mUpdatesDeferredUntilNextFullUpdate = false;
            mIsDirty = false;
        }


        /// <summary>
        /// Create the ModelRoot, which is the starting point for any hierarchy of ModelObjects.
        /// There must only be exactly one ModelRoot declared in a Model Class.
        /// </summary>
        /// <typeparam name="T_ModelRoot">Type of Model Root object to create.</typeparam>
        /// <returns>
        /// The newly create Model Root.
        /// </returns>
        protected T_ModelRoot CreateModelRootObject<T_ModelRoot>() where T_ModelRoot : ModelObject, new()
        {
            // create ModelRoot instance
            var action = new CreateModelRootAction<T_ModelRoot>(this);
            action.Execute();
            // Without an action manager the root is still created, but the step cannot be undone.
            if (InternalModel.ActionManager != null)
            {
                InternalModel.ActionManager.RecordAction(action);
            }
            // The action stores the new root in the attributed field, so it is read back from
            // there rather than from the action.
            return GetRootObject() as T_ModelRoot;
        }

        /// <summary>
        /// Deletes all the contained objects
        /// </summary>
        public void ClearModel()
        {
            // Observers are warned before deletion starts, and told of the cleared state only
            // after the root is gone. An empty model skips the deletion but still raises both
            // events.
            TriggerNotifyModelBecomingInvalid();
            var rootObject = GetRootObject();
            if (null != rootObject)
            {
                MustDeleteMasterObject(rootObject);
            }
            TriggerNotifyModelCleared();
        }

        public void ClearModelWithoutUpdateEvents()
        {
            // Objects are disposed directly, with no delete notifications and no undo record, and
            // the root field is simply nulled.
            TriggerNotifyModelBecomingInvalid();
            InternalClearModelWithoutUpdateEvents();
            TriggerNotifyModelCleared();
        }

        private void InternalClearModelWithoutUpdateEvents()
        {
            // GetAllModelObjects returns a finished list, so disposing objects cannot disturb this
            // loop.
            foreach (var obj in this.GetAllModelObjects())
            {
                obj.ObjectDisposedCallback();
            }
            this.ResetRootObject();
        }

        protected virtual void ModelClearedCallback()
        {
            // no op
        }

        /// <summary>
        /// Clears the Model without update events and removes it from the list of registered Model Instances.
        /// Call this when closing the document with this model.
        /// </summary>
        public void DisposeModel()
        {
            TriggerNotifyModelBecomingInvalid();
            // The order matters: observers are warned first, then objects are disposed, then the
            // subclass releases its resources, and observers hear of disposal last. The idle
            // handler is detached too, so the static event no longer holds the model.
            InternalClearModelWithoutUpdateEvents();
            DoDisposeModel();
            TriggerNotifyModelDisposed();
            CancelIdleListening();
        }

        public virtual void MustDeleteMasterObject(ModelObject modelObject)
        {
            var rootObject = GetRootObject();
            // Only the root is handled here. Any other object passed in is ignored by this base
            // implementation.
            if (object.ReferenceEquals(modelObject, rootObject))
            {
                // remove ModelRoot instance
                var action = new DeleteModelRootAction(this);
                action.Execute();
                if (InternalModel.ActionManager != null)
                {
                    InternalModel.ActionManager.RecordAction(action);
                }
            }
        }


        public virtual Model InternalModel
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Registers a new ModelEventObserver. 
        /// Call <code>UnregisterModelEventObserver</code> upon dispose
        /// </summary>
        /// <param name="modelEvents"></param>
        public void RegisterModelEventObserver(IModelEvents modelEvents)
        {
            mModelEventObservers.Add(modelEvents);
        }

        /// <summary>
        /// Registers a new Model Event Observer that is an exception: It is
        /// called before all ordinary Model Event Observer.
        /// </summary>
        /// <param name="modelEvents"></param>
        public void RegisterPriorModelEventObserver(IModelEvents modelEvents)
        {
            mPriorModelEventObservers.Add(modelEvents);
        }

        /// <summary>
        /// Unregisters a previously registered ModelEventObserver (or PriorModelEventObserver).
        /// Call this method within the dispose method of the model event observer.
        /// </summary>
        /// <param name="modelEvents"></param>
        public void UnregisterModelEventObserver(IModelEvents modelEvents)
        {
            mModelEventObservers.Remove(modelEvents);
            mPriorModelEventObservers.Remove(modelEvents);
        }

        /// <summary>
        /// Registers a new implementation of a ModelObserver with the tree of ModelObjects.
        /// These observers are notified when objects change in the model.
        /// </summary>
        /// <param name="modelObserver">instance of ModelObserver to be registered. Must not be null.</param>
        public void RegisterModelObserver(IModelObserver modelObserver)
        {
            // Idle listening starts with the first observer, since only observers need the
            // deferred full update.
            StartIdleListening();
            mModelObservers.Add(modelObserver);
        }

        /// <summary>
        /// Registers a new implementation of a Model Observer, which is guaranteed to be
        /// called before all ordinary model observers.
        /// </summary>
        /// <param name="modelObserver">instance of ModelObserver to be registered. Must not be null.</param>
        public void RegisterPriorModelObserver(IModelObserver modelObserver)
        {
            StartIdleListening();
            mPriorModelObservers.Add(modelObserver);
        }

        /// <summary>
        /// Registers a new implementation of a Model observer, which is guaranteed to be called
        /// after all ordinary observers and prior observers have been called.
        /// </summary>
        /// <param name="modelObserver">instance of ModelObserver to be registered. Must not be null.</param>
        public void RegisterPostModelObserver(IModelObserver modelObserver)
        {
            StartIdleListening();
            mPostModelObservers.Add(modelObserver);
        }

        public void RegisterModelMapper(IModelObserver modelObserver)
        {
            StartIdleListening();
            mModelMappers.Add(modelObserver);
        }

        /// <summary>
        /// Deregisters an instance of an ModelObserver from the tree of ModelObjects.
        /// ModelObservers are required to do this upon being disposed.
        /// </summary>
        /// <param name="modelObserver"></param>
        public void UnregisterModelObserver(IModelObserver modelObserver)
        {
            mModelObservers.Remove(modelObserver);
            mPriorModelObservers.Remove(modelObserver);
            mPostModelObservers.Remove(modelObserver);
            mModelMappers.Remove(modelObserver);
            // The walker may hold its own per-observer state, so it is told as well. An observer
            // registered in several lists is removed from all of them.
            this.ModelHierarchyWalker.UnregisterModelObserver(modelObserver);
            // Idle listening stays active while any of the four observer lists is non-empty.
            // Removing the last observer detaches the Application.Idle handler so the model is no
            // longer kept alive by that static event.
            if (mModelObservers.Count == 0 && mPriorModelObservers.Count == 0 && mPostModelObservers.Count == 0 && mModelMappers.Count == 0)
            {
                CancelIdleListening();
            }
        }

        //------------------ Begin of Event Propagation Services

        /// <summary>
        /// Notifies the model that a property of an object has changed.
        /// </summary>
        /// <param name="modelObject">the object that has transition its property into a new state</param>
        public void NotifyPostPropChange(ModelObject modelObject)
        {
            NotifyPostPropChange(modelObject, false);
        }

        public void NotifyPostPropChange(ModelObject modelObject, bool modelMappersOnly)
        {
            // The dirty flag is set even before initialization completes. Only the observer calls
            // are skipped while the constructor is still running.
            SetDirtyFlag();
            if (!IsInitialized) return;

            // Model mappers are notified first and always, even while updates are deferred, so
            // they stay in step with every single change. The other observers may instead get one
            // full update later.
            mModelMappers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostPropChange(modelObserver, modelObject));

            if (modelMappersOnly)
            {
                // don't bother the other Observers
                return;
            }

            // While a full update is pending or updates are deferred, single notifications are
            // dropped. The observers learn of them through OnNotifyForceFullUpdate instead, so
            // nothing is queued for replay.
            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }

            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostPropChange(modelObserver, modelObject));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostPropChange(modelObserver, modelObject));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostPropChange(modelObserver, modelObject));
        }

        /// <summary>
        /// Notifies the Model that a ModelObject has been deleted.
        /// </summary>
        /// <param name="modelObject">the object that has been deleted (all sub objects have already been deleted as well
        /// and are therefore NOT available here)</param>
        public void NotifyObjectDeleted(ModelObject modelObject)
        {
            NotifyObjectDeleted(modelObject, false);
        }

        public void NotifyObjectDeleted(ModelObject modelObject, bool modelMappersOnly)
        {
            SetDirtyFlag();
            if (!IsInitialized) return;

            mModelMappers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostDelete(modelObserver, modelObject));

            if (modelMappersOnly)
            {
                // don't bother the other Observers
                return;
            }

            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }
            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostDelete(modelObserver, modelObject));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostDelete(modelObserver, modelObject));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallPostDelete(modelObserver, modelObject));
        }

        /// <summary>
        /// Notifies the model that an object has been created (it's currently being loaded from XML or another tool is adding it explicitly)
        /// </summary>
        /// <param name="modelObject">the new object</param>
        public void NotifyObjectCreatedAndInitialized(ModelObject modelObject)
        {
            SetDirtyFlag();
            if (!IsInitialized) return;

            // Model mappers are not called here, unlike the other creation overload.
            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }

            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
        }

        /// <summary>
        /// Notifies the model that an object has been created (it's currently being loaded from XML or another tool is adding it explicitly)
        /// </summary>
        /// <param name="modelObject">the new object</param>
        public void NotifyObjectCreated(ModelObject modelObject)
        {
            NotifyObjectCreated(modelObject, false);
        }

        public void NotifyObjectCreated(ModelObject modelObject, bool modelMappersOnly)
        {
            SetDirtyFlag();
            if (!IsInitialized) return;

            mModelMappers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));

            if (modelMappersOnly)
            {
                // don't bother the other Observers
                return;
            }

            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }

            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectCreated(modelObserver, modelObject));
        }

        public void NotifyObjectLinked(ModelObject linkSource, ModelObject linkDestination, int linkType)
        {
            NotifyObjectLinked(linkSource, linkDestination, linkType, false);
        }

        public void NotifyObjectLinked(ModelObject linkSource, ModelObject linkDestination, int linkType, bool modelMappersOnly)
        {
            SetDirtyFlag();
            if (!IsInitialized) return;

            mModelMappers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectLinked(modelObserver, linkSource, linkDestination, linkType));

            if (modelMappersOnly)
            {
                // don't bother the other Observers
                return;
            }

            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }

            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectLinked(modelObserver, linkSource, linkDestination, linkType));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectLinked(modelObserver, linkSource, linkDestination, linkType));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectLinked(modelObserver, linkSource, linkDestination, linkType));
        }

        public void NotifyObjectUnlinked(ModelObject linkSource, ModelObject linkDestination, int linkType)
        {
            NotifyObjectUnlinked(linkSource, linkDestination, linkType, false);
        }

        public void NotifyObjectUnlinked(ModelObject linkSource, ModelObject linkDestination, int linkType, bool modelMappersOnly)
        {
            SetDirtyFlag();
            if (!IsInitialized) return;

            mModelMappers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectUnlinked(modelObserver, linkSource, linkDestination, linkType));

            if (modelMappersOnly)
            {
                // don't bother the other Observers
                return;
            }

            if (IsIdleUpdateRequested || IsUpdateDeferredUntilNextFullUpdate)
            {
                // forget it, we'll post the notification when we're done with the full update
                return;
            }

            // don't distinguish between non-static and static observers here
            mPriorModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectUnlinked(modelObserver, linkSource, linkDestination, linkType));
            mModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectUnlinked(modelObserver, linkSource, linkDestination, linkType));
            mPostModelObservers.ForEach(modelObserver => this.ModelHierarchyWalker.CallObjectUnlinked(modelObserver, linkSource, linkDestination, linkType));
        }

        /// <summary>
        /// Forces all registered ModelObservers to do a full update of all your business.
        /// </summary>
        public void NotifyForceFullUpdate()
        {
            if (!IsInitialized) return;

            mModelMappers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mPriorModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mPostModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());

            // Only an explicit full update lifts the deferral set by
            // StopUpdatesUntilNextFullUpdate. The idle handler clears only the idle request flag.
            mUpdatesDeferredUntilNextFullUpdate = false;
        }

        /// <summary>
        /// Stops all update notifications until the next full update is called. At which
        /// point updates are accumulated and sent in burst (No Idle call back necessary)
        /// </summary>
        public void StopUpdatesAndForceFullUpdateOnNextIdle()
        {
            if (!IsInitialized) return;

            // A second call before the next idle is a no-op, so observers receive
            // OnNotifyFullUpdateIsDoneOnNextIdle at most once per cycle.
            if (IsIdleUpdateRequested)
            {
                // we already know, a full update is coming
                return;
            }

            // The flag is set before observers are told, so any notification they trigger from
            // their handler is already suppressed.
            SetIdleUpdateRequested();
            mModelMappers.ForEach(modelObserver => modelObserver.OnNotifyFullUpdateIsDoneOnNextIdle());
            mPriorModelObservers.ForEach(modelObserver => modelObserver.OnNotifyFullUpdateIsDoneOnNextIdle());
            mModelObservers.ForEach(modelObserver => modelObserver.OnNotifyFullUpdateIsDoneOnNextIdle());
            mPostModelObservers.ForEach(modelObserver => modelObserver.OnNotifyFullUpdateIsDoneOnNextIdle());
        }

        public void StopUpdatesUntilNextFullUpdate()
        {
            if (!IsInitialized) return;

            // Repeated calls notify observers only on the first transition into the deferred
            // state.
            if (IsUpdateDeferredUntilNextFullUpdate)
            {
                // we already know, update is coming, but not just yet
                return;
            }

            mUpdatesDeferredUntilNextFullUpdate = true;
            mModelMappers.ForEach(modelObserver => modelObserver.OnNotifyUpdatesDeferredUntilNextFullUpdate());
            mPriorModelObservers.ForEach(modelObserver => modelObserver.OnNotifyUpdatesDeferredUntilNextFullUpdate());
            mModelObservers.ForEach(modelObserver => modelObserver.OnNotifyUpdatesDeferredUntilNextFullUpdate());
            mPostModelObservers.ForEach(modelObserver => modelObserver.OnNotifyUpdatesDeferredUntilNextFullUpdate());
        }

        /// <summary>
        /// Inquery whether full update is coming on next idel.
        /// </summary>
        public bool FullUpdateComingOnNextIdle
        {
            get
            {
                return IsIdleUpdateRequested;
            }
        }

        /// <summary>
        /// Returns true if an full update has been requested on 
        /// next idle time
        /// </summary>
        private bool IsIdleUpdateRequested
        {
            get
            {
                return mIdleUpdateRequested;
            }
        }

        /// <summary>
        /// Returns true if any model change notifications must be deferred
        /// until the next full update has been done.
        /// </summary>
        private bool IsUpdateDeferredUntilNextFullUpdate
        {
            get
            {
                return mUpdatesDeferredUntilNextFullUpdate;
            }
        }

        /// <summary>
        /// Indicates that the updates now deferred until idle must be executed
        /// in next idle state. Starts a special idle time handling.
        /// </summary>
        private void SetIdleUpdateRequested()
        {
            // Starting collection here means each ModelChanged raised before the next idle is held
            // back. The matching end in OnApplicationIdle then raises it at most once for the
            // whole burst.
            mIdleUpdateRequested = true;
            StartCollectingModelChangedEvent();
        }


        /// <summary>
        /// Starts processing notification events during idle time.
        /// </summary>
        private void StartIdleListening()
        {
            // The guard keeps the handler from being attached twice, which would run the idle full
            // update twice per idle event.
            if (!mIsIdleListening)
            {
                mIsIdleListening = true;
                Application.Idle += OnApplicationIdle;
            }
        }

        /// <summary>
        /// Stops automatic update during idle time. Must be called upon dispose.
        /// </summary>
        private void CancelIdleListening()
        {
            if (mIsIdleListening)
            {
                mIsIdleListening = false;
                Application.Idle -= OnApplicationIdle;
            }
        }

        /// <summary>
        /// Event handler indicating that the idle state has been reached. If
        /// an update has been deferred using SetIdleUpdateRequested a full update
        /// of the model is performed and all Post events are fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // Idle fires often, so without a pending request this returns at once and does
            // nothing.
            if (!IsIdleUpdateRequested)
            {
                return;
            }
            mModelMappers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mPriorModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());
            mPostModelObservers.ForEach(modelObserver => modelObserver.OnNotifyForceFullUpdate());

            // The flag is cleared after the observers run, so notifications raised during the full
            // update are still suppressed. Ending collection last raises a single ModelChanged if
            // anything changed since the request.
            mIdleUpdateRequested = false;
            EndCollectingModelChangedEvent();
        }

        //------------------ End of Event Propagation Services

        private void TriggerNotifyModelBecomingInvalid()
        {
            // ToList takes a snapshot so an observer may unregister itself from inside the
            // callback without breaking the iteration. Prior observers always go first.
            mPriorModelEventObservers.ToList().ForEach(obj => obj.ModelBecomingInvalid());
            mModelEventObservers.ToList().ForEach(obj => obj.ModelBecomingInvalid());
        }

        private void TriggerNotifyModelDisposed()
        {
            mPriorModelEventObservers.ToList().ForEach(obj => obj.ModelDisposed());
            mModelEventObservers.ToList().ForEach(obj => obj.ModelDisposed());
        }

        public void TriggerNotifyModelLoaded()
        {
            // All ModelObject instances are called first...
            foreach (var obj in this.GetAllModelObjects())
            {
                // ModelObject callbacks run before any observer, so observers see objects that
                // have already finished their own load handling.
                obj.ModelLoadedCallback();
            }

            // ... then the Model event observers are called.
            mPriorModelEventObservers.ToList().ForEach(obj => obj.ModelLoaded());
            mModelEventObservers.ToList().ForEach(obj => obj.ModelLoaded());
        }

        private void TriggerNotifyModelCleared()
        {
            // The model's own hook runs before the observers so they see the state it leaves
            // behind.
            ModelClearedCallback();
            mPriorModelEventObservers.ToList().ForEach(obj => obj.ModelCleared());
            mModelEventObservers.ToList().ForEach(obj => obj.ModelCleared());
        }

        internal FieldInfo GetRootObjectField()
        {
            var type = this.GetType();
            // Reflection runs on every call. GetRootObject, ResetRootObject and GetAllModelObjects
            // all pay this lookup each time.
            var members = type.FindMembers(MemberTypes.Field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
               (m, filterCriteria) => { return m.GetCustomAttributes(false).OfType<ModelRootAttribute>().Any(); }, null);
            // Exactly one field must carry ModelRootAttribute. With none or several, this returns
            // null, and the model then behaves as if it had no root: clear, dump and enumerate
            // find nothing.
            if (members.Length == 1)
            {
                return members[0] as FieldInfo;
            }
            return null;
        }


        internal ModelObject GetRootObject()
        {
            var rootField = GetRootObjectField();
            if (null != rootField)
            {
                return rootField.GetValue(this) as ModelObject;
            }
            return null;
        }

        internal void ResetRootObject()
        {
            var rootField = GetRootObjectField();
            if (null != rootField)
            {
                rootField.SetValue(this, null);
            }
        }

        #region Dumping
        protected internal string GetDumpString(ModelObject modelObject)
        {
            var type = modelObject.GetType();
            var members = type.FindMembers(MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
               (m, filterCriteria) => { return m.GetCustomAttributes(false).OfType<DumpIdentifierAttribute>().Any(); }, null);
            StringBuilder builder = new StringBuilder();
            foreach (var memberInfo in members)
            {
                var fieldInfo = memberInfo as FieldInfo;
                if (null != fieldInfo)
                {
                    object val = fieldInfo.GetValue(modelObject);
                    if (null != val)
                    {
                        builder.Append(val);
                        builder.Append(" ");
                        continue;
                    }
                }
                var propertyInfo = memberInfo as PropertyInfo;
                if (null != propertyInfo)
                {
                    // GetGetMethod without arguments returns only a public getter, so a non-public
                    // getter yields the object's ToString instead.
                    var getMethod = propertyInfo.GetGetMethod();
                    if (null != getMethod)
                    {
                        var val = getMethod.Invoke(modelObject, null);
                        if (null != val)
                        {
                            builder.Append(val);
                            builder.Append(" ");
                            continue;
                        }
                    }
                }

                builder.Append(modelObject);
            }
            // Each token is followed by a space, so the last trailing space is removed here. With
            // no dump members the result is empty.
            return builder.ToString().TrimEnd();
        }

        internal string GetDumpStringWithFullObjectPath(ModelObject modelObject)
        {
            var objectDumpString = modelObject.GetDumpString();
            AppendParent(modelObject, ref objectDumpString);
            return objectDumpString;
        }

        private bool AppendParent(ModelObject modelObject, ref string dumpStringToAddTo)
        {
            if (modelObject.LogicalParent != null)
            {
                // The path is built from the innermost object outward, giving
                // "Root::Parent::Child".
                dumpStringToAddTo = modelObject.LogicalParent.GetDumpString() + "::" + dumpStringToAddTo;
                return AppendParent(modelObject.LogicalParent, ref dumpStringToAddTo);
            }
            return false;
        }


        public void Dump()
        {
            Dump(new TraceModelDumpSink());
        }

        public string DumpToString()
        {
            CollectToStringDumpSink sink = new CollectToStringDumpSink();
            Dump(sink);
            return sink.GetString();
        }

        /// <summary>
        /// dumps the objects of this model for debug reasons
        /// </summary>
        public void Dump(IModelDumpSink sink)
        {
            var rootObject = GetRootObject();
            if (null == rootObject)
            {
                sink.DumpLine("No Root Object!");
                return;
            }
            StringBuilder builder = new StringBuilder();
            builder.Append("[Root] ");
            builder.Append(GetDumpString(rootObject));
            sink.DumpLine(builder.ToString());
            // The root is written at depth 0 with a "[Root]" prefix, and its children start at
            // depth 1.
            rootObject.DumpSubObjects(sink, 1);
        }

        public bool IsModelConsistent()
        {
            var rootObject = GetRootObject();
            if (null != rootObject)
            {
                // A root whose UniqueKey is 0 counts as inconsistent. A model with no root counts
                // as consistent.
                if (rootObject.UniqueKey == 0)
                {
                    return false;
                }
                return rootObject.AreSubObjectsConsistent();
            }
            return true;
        }

        public IEnumerable<ModelObject> GetAllModelObjects()
        {
            var allModelObjects = new List<ModelObject>();
            var rootObject = GetRootObject();
            if (null != rootObject)
            {
                // The list holds the root first, followed by whatever AddChilds collects. It is
                // empty when there is no root.
                allModelObjects.Add(rootObject);
                rootObject.AddChilds(allModelObjects);
            }
            return allModelObjects;
        }

        public IEnumerable<T_ModelObject> GetAllModelObjects<T_ModelObject>()
        {
            return GetAllModelObjects().OfType<T_ModelObject>();
        }

        #endregion

        internal SetPropertyGroupAction InitOrGetSetPropertyGroupAction(ModelObject modelObject)
        {
            Pair<SetPropertyGroupAction, int> pair;
            if (!mModelObject2CurrentSetPropertyGroupAction.TryGetValue(modelObject, out pair))
            {
                // The first group call for an object creates the group action with a depth of 1.
                // Later calls for the same object reuse that action and only raise the depth.
                pair = new Pair<SetPropertyGroupAction, int>(new SetPropertyGroupAction(modelObject), 1);
                mModelObject2CurrentSetPropertyGroupAction.Add(modelObject, pair);
            }
            else
            {
                // Nested group calls share the outer action, so property sets inside them join one
                // group instead of starting a new one.
                pair.Second += 1;
            }
            return pair.First;
        }

        internal bool IsSetPropertyGroupActionRunning(ModelObject modelObject)
        {
            // The presence of an entry is the whole test: an entry exists only between the
            // outermost init and its matching finish.
            return mModelObject2CurrentSetPropertyGroupAction.ContainsKey(modelObject);
        }

        internal SetPropertyGroupAction GetSetPropertyGroupAction(ModelObject modelObject)
        {
            Pair<SetPropertyGroupAction, int> pair;
            if (!mModelObject2CurrentSetPropertyGroupAction.TryGetValue(modelObject, out pair))
            {
                Trace.Fail("Must call InitSetPropertyGroupAction via GroupSetPropertyActions first");
            }

            return pair.First;
        }

        internal void FinishSetPropertyGroupAction(ModelObject modelObject)
        {
            Pair<SetPropertyGroupAction, int> pair;
            if (!mModelObject2CurrentSetPropertyGroupAction.TryGetValue(modelObject, out pair))
            {
                Trace.Fail("Must call InitSetPropertyGroupAction via GroupSetPropertyActions first");
            }
            // The counter is the nesting depth of group calls for this object, so only the
            // outermost finish removes the entry and sends a single property-change notification.
            // Example: two nested inits raise the count to 2, the first finish drops it to 1 and
            // does nothing, and the second finish drops it to 0, removes the entry and notifies
            // once.
            if ((--pair.Second) == 0)
            {
                mModelObject2CurrentSetPropertyGroupAction.Remove(modelObject);
                modelObject.NotifyPostPropChange();
            }
        }
    }
}
