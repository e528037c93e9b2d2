using System;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// An observer of a model, told of full updates; the typed IModelObserver&lt;T&gt; adds the
    /// single notifications.
    /// </summary>
    internal interface IModelObserver
    {
        void OnNotifyForceFullUpdate();
        void OnNotifyFullUpdateIsDoneOnNextIdle();
        void OnNotifyUpdatesDeferredUntilNextFullUpdate();
    }

    /// <summary>
    /// An observer of the model objects of type T_ModelObject (and types derived from it).
    /// </summary>
    internal interface IModelObserver<T_ModelObject> : IModelObserver
    {
        void OnNotifyPostPropChange(T_ModelObject modelObject);
        void OnNotifyObjectDeleted(T_ModelObject modelObject);
        void OnNotifyObjectCreated(T_ModelObject modelObject);
        void OnNotifyObjectLinked(T_ModelObject linkSource, ModelObject linkDestination, int linkType);
        void OnNotifyObjectUnlinked(T_ModelObject linkSource, ModelObject linkDestination, int linkType);
    }

    /// <summary>
    /// An observer of the model as a whole.
    /// </summary>
    internal interface IModelEvents
    {
        void ModelBecomingInvalid();
        void ModelCleared();
        void ModelDisposed();
        void ModelLoaded();
    }

    /// <summary>
    /// Passes the model's notifications on to the typed observers.
    /// </summary>
    internal interface IModelHierarchyWalker
    {
        void UnregisterModelObserver(IModelObserver modelObserver);
        void CallPostPropChange(IModelObserver modelObserver, ModelObject modelObject);
        void CallPostDelete(IModelObserver modelObserver, ModelObject modelObject);
        void CallObjectCreated(IModelObserver modelObserver, ModelObject modelObject);
        void CallObjectLinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination, int linkType);
        void CallObjectUnlinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination, int linkType);
    }

    /// <summary>
    /// Registration of model observers and model event observers.
    /// </summary>
    internal interface IModelObserverSupport
    {
        void RegisterModelObserver(IModelObserver modelObserver);
        void RegisterPriorModelObserver(IModelObserver modelObserver);
        void RegisterPostModelObserver(IModelObserver modelObserver);
        void RegisterModelMapper(IModelObserver modelObserver);
        void UnregisterModelObserver(IModelObserver modelObserver);
        void RegisterModelEventObserver(IModelEvents modelEvents);
        void RegisterPriorModelEventObserver(IModelEvents modelEvents);
        void UnregisterModelEventObserver(IModelEvents modelEvents);
    }

    /// <summary>
    /// Tells whether a model has changes that are not saved yet.
    /// </summary>
    internal interface IDirtyFlagAspect
    {
        event EventHandler DirtyFlagChanged;
        bool IsDirty { get; }
        void SetDirtyFlag();
        void ResetDirtyFlag();
    }
}
