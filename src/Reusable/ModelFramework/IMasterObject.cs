namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// An object owned by exactly one master container (the model, a child set or a holder of
    /// single children).
    /// </summary>
    internal interface IMasterObject
    {
        /// <summary>
        /// The container that owns this object.
        /// </summary>
        IMasterObjectContainer MasterContainer { get; }

        void SetMasterContainer(IMasterObjectContainer masterContainer);

        /// <summary>
        /// Asks the master container to delete this object.
        /// </summary>
        void DeleteFromMasterContainer();

        /// <summary>
        /// Called by the container once it has removed the object: the object releases its
        /// children, links and link sets.
        /// </summary>
        void ObjectDeletedFromMasterContainer();
    }

    /// <summary>
    /// Owner of master objects: the model itself, a child set, or a model object holding single
    /// children.
    /// </summary>
    internal interface IMasterObjectContainer
    {
        Model InternalModel { get; }

        /// <summary>
        /// Deletes the given object, which this container owns.
        /// </summary>
        void MustDeleteMasterObject(ModelObject modelObject);
    }

    /// <summary>
    /// Gives the position of an owned object within its container, -1 if it is not there.
    /// </summary>
    internal interface IMasterObjectIndexProvider
    {
        int IndexOfMasterObject(ModelObject modelObject);
    }

    /// <summary>
    /// Implemented by a model object that holds single links: told when a linked object is
    /// deleted, so it can drop the link.
    /// </summary>
    internal interface IModelObjectLinkSource
    {
        void LinkedObjectDeleted(ModelObject linkDestination);
    }

    /// <summary>
    /// Marks a model object that finishes its initialisation itself by calling
    /// SetObjectInitFinished; until then it raises no property change notifications.
    /// </summary>
    internal interface IComplexObjectInitialization
    {
    }

    /// <summary>
    /// How a model object holds a member: as an owned child, as a link, or neither.
    /// </summary>
    internal enum ReferenceType
    {
        Unspec,
        Child,
        Link
    }

    /// <summary>
    /// Initialises a newly created object before its creation is announced.
    /// </summary>
    internal delegate void InitObject<in T_ModelObject>(T_ModelObject modelObject);

    /// <summary>
    /// Lets a set with factory be used as a dictionary: each contained object holds one key and
    /// one value.
    /// </summary>
    internal interface ISetAsDictionary<T_Key, T_Value>
    {
        T_Key GetKey(ModelObject modelObject);
        void SetKey(ModelObject modelObject, T_Key key);
        T_Value GetValue(ModelObject modelObject);
        void SetValue(ModelObject modelObject, T_Value value);
    }
}
