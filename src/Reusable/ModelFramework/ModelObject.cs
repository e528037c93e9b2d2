/*
 * ModelObject is the abstract base for objects held in a master container. Each instance gets a
 * key from a shared counter and keeps its child objects, outgoing links and object sets in an
 * InternalState. It decides whether a reference is a child or a link by finding, through
 * reflection, the field that holds it and reading that field's ChildAttribute or LinkAttribute.
 * Property and single-reference changes run as action objects and are recorded for undo when the
 * model has an ActionManager. On deletion it releases those references, after deserialization it
 * rebuilds them from the fields, and it can dump or check its subtree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// Only fields marked DataMember are written, so State and the key are not serialized;
    /// OnDeserialized rebuilds both after loading.
    /// </summary>
    [DataContract(Name = "_MO")]
    abstract class ModelObject : IMasterObject, IMasterObjectIndexProvider
    {        
        /// <summary>
        /// Set through IMasterObject.SetMasterContainer; InternalModel, LogicalParent and deletion
        /// all go through this container, so most members fail with a null reference until it is
        /// set.
        /// </summary>
        [DataMember(Name="_p")]
        IMasterObjectContainer mMasterObjectContainer;       

        /// <summary>
        /// Counter shared by every instance; the constructor and OnDeserialized each take the next
        /// value, starting at 1, so 0 stays free as the deleted marker written by
        /// ObjectDeletedFromMasterContainer.
        /// </summary>
        static int sNextUniqueKey = 1;
        /// <summary>
        /// Holds the reference bookkeeping (single children, outgoing links, object sets) that
        /// deletion, dumping and consistency checks walk.
        /// </summary>
        internal InternalState State { get; set; }

        /// <summary>
        /// Backing delegate of LinkedObjectDeletedEventHandler; every link source pointing at this
        /// object adds its LinkedObjectDeleted handler here.
        /// </summary>
        private OnLinkedObjectDeleted mLinkedObjectDeletedHandler;
        /// <summary>
        /// ChangeProperty and ChangeMember are setters that write the caller's backing field;
        /// SetProperty, SetSingleRef and CreateOrGetSingleChild pass them to the action objects.
        /// </summary>
        public delegate void ChangeProperty<in T_Property> (T_Property valueNew);
        public delegate void ChangeMember<in T_ModelObject>(T_ModelObject modelObject);
        protected delegate T_ObjectSet CreateNewObject<out T_ObjectSet>();
        internal delegate void OnLinkedObjectDeleted (ModelObject linkDestination);
        #region Creation
        protected ModelObject()
        {
            State = new InternalState();

            State.UniqueKey = sNextUniqueKey++;

            // Objects implementing IComplexObjectInitialization start unfinished and must call
            // SetObjectInitFinished; until then NotifyPostPropChange sends nothing.
            ObjectInitFinished = !(this is IComplexObjectInitialization);                     
        }
        #endregion

        public int UniqueKey
        {
            get { return State.UniqueKey; }
        }

        /// <summary>
        /// Reached through the master container, so reading it on an object that is not in a
        /// container throws a NullReferenceException.
        /// </summary>
        public virtual Model InternalModel
        {
            get { return (this as IMasterObject).MasterContainer.InternalModel; }
        }

        public bool ObjectInitFinished { get; private set; }

        public int IndexInMasterContainer
        {
            // If the container is another ModelObject, its IndexOfMasterObject returns only 0 or
            // -1; a container without IMasterObjectIndexProvider makes the cast yield null and the
            // call throw.
            get { return (MasterObjectContainer as IMasterObjectIndexProvider).IndexOfMasterObject(this); }
        }

        /// <summary>
        /// For a member of an object set, the parent is the object owning that set; otherwise it is
        /// the container itself when that is a ModelObject, and null for any other container.
        /// </summary>
        public ModelObject LogicalParent
        {
            get
            {                
                ModelObject parentModelObject;
                IMasterObjectContainer masterContainer = (this as IMasterObject).MasterContainer;

                IModelObjectSet objectSet = masterContainer as IModelObjectSet;
                if (objectSet == null)
                {
                    parentModelObject = masterContainer as ModelObject; // root- or link source
                }
                else
                {
                    parentModelObject = objectSet.ObjectSetHolder; 
                }

                return parentModelObject;
            }
        }

        #region IMasterObject implementation
        protected internal IMasterObjectContainer MasterObjectContainer
        {
            get { return mMasterObjectContainer; }
        }
        #endregion

        #region Object Sets
        // Es kann sein, dass die Setheigenschaft  gerade aufgerufen wird und deshalb kein A=B+C 
        //  möglich ist.   
        private T_ObjectSet CreateOrGetNeutralObjectSet<T_ObjectSet>(ref T_ObjectSet objectSet, CreateNewObject<T_ObjectSet> createNewObjectSet)
            where T_ObjectSet : class, IModelObjectSet
        {
            // Double-checked creation: the field is read once through Interlocked.Exchange, and
            // only when it is null is the lock taken, the field checked again and the new set
            // published. Monitor is reentrant, so this also works when CreateOrGetObjectSet
            // already holds the lock. The field, not the local, is returned.
            T_ObjectSet aTemp = null;

            Interlocked.Exchange<T_ObjectSet>(ref aTemp, objectSet);

            if (aTemp == null)
            {
                Monitor.Enter(this);

                if (objectSet == null)
                {
                    aTemp = createNewObjectSet();
                    Interlocked.Exchange<T_ObjectSet>(ref objectSet, aTemp);                    
                }

                Monitor.Exit(this);
            }

            return objectSet;
        }

        private void MakeChildObjectSet<T_ObjectSet> (ref T_ObjectSet objectSet)
            where T_ObjectSet : class, IModelObjectSet
        {
            // Child sets and link sets both end in OutgoingSetReferences; they are told apart
            // later through each set's IsMasterObjectSet.
            Monitor.Enter(this);
            RegisterObjectSetAsPrimaryObjectSet(objectSet);
            Monitor.Exit(this);
        }

        private void MakeLinkedObjectSet<T_ObjectSet>(ref T_ObjectSet objectSet, int linkType)
            where T_ObjectSet : class, IModelObjectSet
        {
            Monitor.Enter(this);
            // Besides registering, the set learns its link type from the field's LinkAttribute.
            RegisterObjectSetAsLinkSet(objectSet);
            ((IModelObjectSetInternal)objectSet).SetLinkInfos(linkType);         
            Monitor.Exit(this);
        }

        /// <summary>
        /// Lazily creates the set stored in the caller's field. On the call that creates it, the
        /// set is classified as child or link set and registered; a field with neither attribute
        /// gets a set that is never registered.
        /// </summary>
        protected T_ObjectSet CreateOrGetObjectSet<T_ObjectSet>(ref T_ObjectSet objectSet, CreateNewObject<T_ObjectSet> createNewObjectSet)
            where T_ObjectSet : class, IModelObjectSet
        {
            // Taken under the lock before CreateOrGetNeutralObjectSet fills the field, so
            // registration as child or link set happens only on the call that actually created
            // the set.
            Monitor.Enter(this);
            bool objectSetMustBeInitialized = (null == objectSet);

            T_ObjectSet objectSetInstance = CreateOrGetNeutralObjectSet<T_ObjectSet>(ref objectSet, createNewObjectSet);

            if (objectSetMustBeInitialized)
            {
                int linkType = -1;
                // This must come after the field is filled, because GetReferenceType finds the
                // field by comparing field values with objectSet; while the field is still null no
                // field matches.
                ReferenceType referenceType = GetReferenceType(objectSet, ref linkType);

                if (referenceType == ReferenceType.Child)
                {
                    MakeChildObjectSet<T_ObjectSet>(ref objectSet);
                }
                else if (referenceType == ReferenceType.Link)
                {
                    MakeLinkedObjectSet<T_ObjectSet>(ref objectSet, linkType);                    
                }
            }
            Monitor.Exit(this);
            return objectSetInstance;
        }
        #endregion

        #region Get Object
        private void SetSingleLink<T_LinkType>(T_LinkType currentLink, T_LinkType newLink, int linkType, ChangeMember<T_LinkType> changeLink) 
            where T_LinkType : ModelObject
        {
            // Runs at once; it becomes undoable only if an ActionManager exists, otherwise the
            // change simply stays applied.
            var singleRefAction = new SetSingleLinkAction<T_LinkType>(currentLink, newLink, linkType, changeLink, this);
            singleRefAction.Execute();

            if (InternalModel.ActionManager != null)
            {
                InternalModel.ActionManager.RecordAction(singleRefAction);
            }            
        }

        private void SetSingleChild<T_ChildType>(T_ChildType currentChild, T_ChildType newChild, ChangeMember<T_ChildType> changeChild)
            where T_ChildType : ModelObject
        {
            // Same pattern as SetSingleLink, but without a link type.
            var singleRefAction = new SetSingleChildAction<T_ChildType>(currentChild, newChild, changeChild, this);
            singleRefAction.Execute();

            if (InternalModel.ActionManager != null)
            {
                InternalModel.ActionManager.RecordAction(singleRefAction);
            }
        }

        /// <summary>
        /// Replaces a single reference and picks child or link handling from the attribute on the
        /// field behind refVariable. This relies on changeRef writing that same field.
        /// </summary>
        protected void SetSingleRef<T_RefType>(ref T_RefType refVariable, T_RefType newRef, ChangeMember<T_RefType> changeRef)
          where T_RefType : ModelObject
        {

            // Assigning the instance already held creates no action, so no undo step is recorded.
            if (object.ReferenceEquals(refVariable, newRef))
            {
                return;
            }

            // GetReferenceType finds a field by its current value, and a null field matches
            // nothing. A null field is therefore set to newRef for the lookup and reset to null
            // right after, so the action sees the real old value. For example, with the field null
            // and newRef X: the field becomes X, the lookup finds it, it returns to null, and then
            // the action stores X.
            bool refVariableIsNull = (null == refVariable);

            if (refVariableIsNull)
            {
                changeRef(newRef);
            }

            // Bestimmung des Referenztyps, da dieser objektweit nur einmal gemacht wird
            int linkType = -1;
            ReferenceType referenceType = GetReferenceType(refVariable, ref linkType);

            if (refVariableIsNull)
            {
                changeRef(null);
            }

            // If the field has neither attribute (Unspec), nothing happens and the field keeps its
            // old value.
            if (referenceType == ReferenceType.Child)
            {                
                SetSingleChild<T_RefType>(refVariable, newRef, changeRef);
            }
            else if (referenceType == ReferenceType.Link)
            {                
                SetSingleLink<T_RefType>(refVariable, newRef, linkType, changeRef);                
            }            
        }
        
        /// <summary>
        /// Returns the existing child, or creates one through the factory and installs it with
        /// SetSingleChild, so the creation is an undoable step when an ActionManager exists.
        /// </summary>
        protected T_ChildType CreateOrGetSingleChild<T_ChildType>(T_ChildType currentChild, CreateNewObject<T_ChildType> createNewChild, ChangeMember<T_ChildType> changeChild)
            where T_ChildType : ModelObject
        {
            if (currentChild == null)
            {
                T_ChildType newChild = createNewChild();
                SetSingleChild<T_ChildType>(null, newChild, changeChild);

                int linkType = -1;                
                GetReferenceType(newChild, ref linkType);

                return newChild;
            }
            else
            {
                return currentChild;
            }
        }
        #endregion

        #region Set Object
        /// <summary>
        /// For IComplexObjectInitialization objects once they are fully set up; needs the master
        /// container, since the model is reached through it.
        /// </summary>
        protected void SetObjectInitFinished()
        {
            ObjectInitFinished = true;
            MasterObjectContainer.InternalModel.NotifyObjectCreatedAndInitialized(this);
        }
        #endregion

        #region LinkedObjectDeleted
        /// <summary>
        /// Lock-free add: combine the handler with a snapshot of the field and store the result
        /// only if the field still holds that snapshot. Otherwise retry with the value another
        /// thread wrote, so no concurrent subscription is lost.
        /// </summary>
        internal event OnLinkedObjectDeleted LinkedObjectDeletedEventHandler
        {
            add
            {
                OnLinkedObjectDeleted original = this.mLinkedObjectDeletedHandler;
                OnLinkedObjectDeleted snapshot;
                do {
                    snapshot = original;
                    OnLinkedObjectDeleted newHandler = (OnLinkedObjectDeleted)Delegate.Combine(snapshot, value);
                    original = Interlocked.CompareExchange(ref this.mLinkedObjectDeletedHandler, newHandler, snapshot);
                } while (original != snapshot);                
            }
            // Same compare-exchange loop as add, with Delegate.Remove.
            remove
            {
                OnLinkedObjectDeleted original = this.mLinkedObjectDeletedHandler;
                OnLinkedObjectDeleted snapshot;
                do {
                    snapshot = original;
                    OnLinkedObjectDeleted newHandler = (OnLinkedObjectDeleted)Delegate.Remove(snapshot, value);
                    original = Interlocked.CompareExchange(ref this.mLinkedObjectDeletedHandler, newHandler, snapshot);
                } while (original != snapshot);
            }
        }
        #endregion

        #region Links

        /// <summary>
        /// Base accepts every destination and link type; subclasses override to restrict links.
        /// </summary>
        protected internal virtual bool IsValidLink (ModelObject linkDestination, int linkType)
        {
            return true;
        }

        /// <summary>
        /// Records a link from this object, which must be an IModelObjectLinkSource, and subscribes
        /// this object to the target's deletion event. Registering the same target twice adds two
        /// handlers and two list entries.
        /// </summary>
        protected internal void InternalRegisterOutgoingLink(ModelObject linkDestination)
        {      
            if (linkDestination == null) // Vorstellbarer Fall: Transaktion mit abgebrochenem Commit
            {
                return;
            }
            if (!(this is IModelObjectLinkSource))
            {
                MessageBox.Show(string.Format("Error in ModelObject.InternalRegisterOutgoingLink\nCan't register an outgoing link if I'm not a link source! \nImplement IModelObjectLinkSource for <{0}>!", GetType().FullName));
            }

            linkDestination.LinkedObjectDeletedEventHandler += new OnLinkedObjectDeleted(((IModelObjectLinkSource)this).LinkedObjectDeleted);           

            State.OutgoingLinks.Add(linkDestination);
        }

        /// <summary>
        /// Delegate equality compares target and method, so the fresh delegate here removes one
        /// earlier subscription; List.Remove likewise drops only the first matching entry.
        /// </summary>
        internal void InternalUnregisterOutgoingLink(ModelObject linkDestination)
        {
            if (linkDestination == null) // Natürlich möglich in ShutDown-Phase
            {
                return;
            }

            linkDestination.LinkedObjectDeletedEventHandler -= new OnLinkedObjectDeleted(((IModelObjectLinkSource)this).LinkedObjectDeleted);

            State.OutgoingLinks.Remove(linkDestination);
        }

        /// <summary>
        /// Only the handlers are detached; OutgoingLinks is left intact because
        /// ObjectDeletedFromMasterContainer still walks it afterwards to send unlink notifications.
        /// </summary>
        protected void InternalUnregisterAllOutgoingLinks()
        {
            if (OutgoingLinks_Count > 0)
            {
                foreach (ModelObject link in State.OutgoingLinks)
                {
                    link.LinkedObjectDeletedEventHandler -= new OnLinkedObjectDeleted(((IModelObjectLinkSource)this).LinkedObjectDeleted);
                }
            }
        }
        #endregion LinkedObjectDeleted

        /// <summary>
        /// Called with this object itself during deletion, so every subscribed link source receives
        /// the object being deleted.
        /// </summary>
        protected void InternalInformThatLinkedObjectDeleted(ModelObject linkDestination)
        {
            if (this.mLinkedObjectDeletedHandler != null)
            {
                mLinkedObjectDeletedHandler(linkDestination);
            }
        }
        #region IMasterObject implementation
        /// <summary>
        /// Deletion order: link sources are told first, own deletion handlers are detached, sets
        /// are cleared, single children are deleted recursively, the model gets an unlink notice
        /// per outgoing link, and the key is set to 0. Because of the key check, a second call does
        /// nothing.
        /// </summary>
        void IMasterObject.ObjectDeletedFromMasterContainer()
        {
            // Bereits gelöschtes Objekt
            if (0 == UniqueKey)
            {
                return;
            }

            InternalInformThatLinkedObjectDeleted(this);            // Links auf mich gelöst
                        
            InternalUnregisterAllOutgoingLinks();                   // Handler bei den ausgehenden Links abmelden

            if (OutgoingSetReferences_Count > 0)
            {
                foreach (var objSet in State.OutgoingSetReferences)
                {
                    objSet.Clear();                                 // Container leeren und Beziehung lösen
                }

                State.OutgoingSetReferences.Clear();
            }

            if (SingleChilds_Count > 0)
            {
                foreach (var child in State.SingleChilds.ToList()) // ToList, da das Löschen der Childs die Liste während der Enumeration verändert
                {
                    (child as IMasterObject).DeleteFromMasterContainer();
                }
                State.SingleChilds.Clear();
            }

            if (OutgoingLinks_Count > 0)
            {
                foreach (var link in State.OutgoingLinks.ToList())  // ToList, da die Liste während der Enumeration verändert werden kann
                {
                    // The link type comes from the field that still holds the link; if no
                    // LinkAttribute field matches, the 0 set here is passed on.
                    int linkType = 0;
                    GetReferenceType(link, ref linkType);
                    
                    (this as IMasterObject).MasterContainer.InternalModel.NotifyObjectUnlinked(this, link, linkType, !ObjectInitFinished);
                }

                State.OutgoingLinks.Clear();
            }

            State.UniqueKey = 0;            
        }

        /// <summary>
        /// Sends a link notification for each entry in OutgoingLinks, in reverse list order, and
        /// subscribes to each target's deletion event again. It works from whatever OutgoingLinks
        /// holds at call time.
        /// </summary>
        internal void NotifyObjectLinkedForSingleLinksAfterUndo()
        {
            List<ModelObject> outgoingLinks = State.OutgoingLinks.ToList();
            outgoingLinks.Reverse();
            {
                foreach (ModelObject link in outgoingLinks)
                {
                    // Single Links
                    int linkType = 0;
                    GetReferenceType(link, ref linkType);

                    (this as IMasterObject).MasterContainer.InternalModel.NotifyObjectLinked(this, link, linkType, !ObjectInitFinished);
                    // Deletion detached the handler; the restored link listens to its target again.
                    link.LinkedObjectDeletedEventHandler += new OnLinkedObjectDeleted(((IModelObjectLinkSource)this).LinkedObjectDeleted);
                }
            }
        }


        void IMasterObject.SetMasterContainer(IMasterObjectContainer masterContainer)
        {
            mMasterObjectContainer = masterContainer;
        }

        IMasterObjectContainer IMasterObject.MasterContainer
        {
            get { return mMasterObjectContainer; }
        }

        /// <summary>
        /// The container performs the removal; objects already marked deleted with key 0, or with
        /// no container, are ignored.
        /// </summary>
        void IMasterObject.DeleteFromMasterContainer()
        {
            // Bereits gelöschtes Objekt
            if (0 == UniqueKey)
            {
                return;
            }

            if (MasterObjectContainer != null)
            {
                MasterObjectContainer.MustDeleteMasterObject(this);
            }
        }
        #endregion
        /// <summary>
        /// False when the object has no container or the container has no model, so notifications
        /// are suppressed rather than failing.
        /// </summary>
        private bool ModelIsInitialized
        {
            get
            {
                IMasterObjectContainer container = (this as IMasterObject).MasterContainer;
                if (container != null)
                {
                    Model model = container.InternalModel;
                    if (model != null)
                    {
                        return model.IsInitialized;
                    }
                }
                return false;
            }
         }


        /// <summary>
        /// Sends nothing before object and model are both initialized. Otherwise this object's
        /// PropertyChangedCallback runs first, then the model is notified.
        /// </summary>
        internal void NotifyPostPropChange()
        {
            if (ObjectInitFinished && ModelIsInitialized)
            {                
                this.PropertyChangedCallback();
                (this as IMasterObject).MasterContainer.InternalModel.NotifyPostPropChange(this, !ObjectInitFinished);
            }
        }

        /// <summary>
        /// Wird automatisch über setter von SetProperty aufgerufen. Kann für besondere Aufgaben benutzt werden.
        /// </summary>
        protected void ExplicitNotifyPostPropChange()
        {
            NotifyPostPropChange();
        }

        /// <summary>
        /// Empty hook for subclasses; the base does nothing.
        /// </summary>
        protected internal virtual void ModelLoadedCallback()
        {
        }

        #region Member querying reflection helper functions


        /// <summary>
        /// Reads the raw list fields instead of the State properties, so counting never allocates
        /// an empty list.
        /// </summary>
        private int OutgoingLinks_Count
        {
            get
            {
                if (State.mOutgoingLinks != null)
                {
                    return State.mOutgoingLinks.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        private int OutgoingSetReferences_Count
        {
            get
            {
                if (State.mOutgoingSetReferences != null)
                {
                    return State.mOutgoingSetReferences.Count;
                }
                else
                {
                    return 0;
                }
            
            }
        }

        private int SingleChilds_Count
        {
            get
            {
                if (State.mSingleChilds != null)
                {
                    return State.mSingleChilds.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Walks from the runtime type up to, but not including, ModelObject, so only fields of
        /// derived classes are searched and ModelObject's own fields are left out. Each level is
        /// queried separately so private fields of every base class are found. It reflects anew on
        /// every call.
        /// </summary>
        private IEnumerable<FieldInfo> GetRelevantFieldsInClassHierarchy()
        {
            List<FieldInfo> fieldInfoList = new List<FieldInfo>();

            Type type = this.GetType();

            do
            {
                var fieldList = type.FindMembers(MemberTypes.Field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, delegate(MemberInfo member, object criteria) { return true; },null).Cast<FieldInfo>().ToList();
                fieldInfoList.AddRange(fieldList);

                type = type.BaseType;
            }
            while (type != typeof(ModelObject));

            // Ab hier nur noch die Membervariablen von ModelObject-abgeleiteten Klassen

            return fieldInfoList;
        }

        /// <summary>
        /// Returns the kind of the first field whose value is the same instance as modelObjectRef
        /// (reference comparison on object). Child wins over Link when a field has both; a matching
        /// field with neither attribute is skipped and the search continues. Example: a field
        /// marked with a LinkAttribute whose Type is 3 and holding X gives Link, with linkType 3.
        /// </summary>
        private ReferenceType GetReferenceType<T_RefType>(T_RefType modelObjectRef, ref int linkType)
            where T_RefType : class
        {
            IEnumerable<FieldInfo> fieldInfoList = GetRelevantFieldsInClassHierarchy();

            foreach (FieldInfo fi in fieldInfoList)
            {
                object val = fi.GetValue(this);

                if ((val != null) && (modelObjectRef != null) && (val == modelObjectRef))
                {
                    var attributes = fi.GetCustomAttributes(false);                    
                    bool childAttributeIsSet = attributes.OfType<ChildAttribute>().Any();
                    bool linkAttributeIsSet = attributes.OfType<LinkAttribute>().Any();

                    if (childAttributeIsSet)
                    {
                        return ReferenceType.Child;
                    }
                    else if (linkAttributeIsSet)
                    {
                        var linkAttributes = attributes.OfType<LinkAttribute>().ToList();
                        linkType = linkAttributes[0].Type;
                        return ReferenceType.Link;
                    }                    
                }
            }
            return ReferenceType.Unspec; // Fehlschlag fi.GetValue(this); war nie !=null oder == child
        }


        /// <summary>
        /// True only when the set sits in a field marked with ChildAttribute; link sets and
        /// unmarked or unknown sets all give false.
        /// </summary>
        internal bool IsMasterObjectSet(IModelObjectSet modelObjectSet)
        {
            int linkType = -1;
            ReferenceType referenceType = GetReferenceType(modelObjectSet, ref linkType);

            if(referenceType == ReferenceType.Child)
                return true;

            if(referenceType == ReferenceType.Link)
                return false;

            return false; //Unspezifiziert
        }

        #endregion

        #region Callback virtual functions    
        /// <summary>
        /// These hooks all return true in the base class; subclasses override them to react to
        /// link, child and lifecycle events.
        /// </summary>
        protected internal virtual bool LinkAddedCallback (ModelObject linkDestination, int linkType)
        {
            return true;
        }

        protected internal virtual bool LinkRemovedCallback (ModelObject linkDestination, int linkType)
        {
            return true;
        }

        protected internal virtual bool ChildObjectDeletedCallback(ModelObject modelObject)
        {
            return true;
        }

        public virtual bool ObjectDeletedCallback()
        {
            return true;
        }

        public virtual bool ObjectDisposedCallback()
        {
            return true;
        }

        protected internal virtual bool ChildObjectCreatedCallback(ModelObject modelObject)
        {
            return true;
        }

        public virtual bool ObjectCreatedCallback()
        {
            return true;
        }

        public virtual bool PropertyChangedCallback()
        {
            return true;
        }
        #endregion
        #region Registration

        /// <summary>
        /// Both registration methods add to the same list; whether a set is a child set or a link
        /// set is read from the set itself.
        /// </summary>
        private void RegisterObjectSetAsLinkSet(IModelObjectSet modelObjectSet)
        {
            State.OutgoingSetReferences.Add(modelObjectSet);
        }

        private void RegisterObjectSetAsPrimaryObjectSet(IModelObjectSet modelObjectSet)
        {
            State.OutgoingSetReferences.Add(modelObjectSet);
        }
        #endregion

        /// <summary>
        /// Shorthand for IMasterObject.DeleteFromMasterContainer.
        /// </summary>
        public void Delete() // Konvenienz
        {
            (this as IMasterObject).DeleteFromMasterContainer();
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {            
            // The serializer does not run the constructor, so State is null here and must be
            // created before any bookkeeping is filled.
            if (State == null)
            {
                State = new InternalState();
            }

            Type derivedType = this.GetType();

            List<FieldInfo> fieldList = new List<FieldInfo>();
            // Same hierarchy walk as GetRelevantFieldsInClassHierarchy, stopping before
            // ModelObject, with a guard against running past the root type.
            while (derivedType != typeof(ModelObject))
            {
                if (derivedType != null)
                { 
                    var fieldsOfType = derivedType.FindMembers(MemberTypes.Field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, delegate(MemberInfo member, object criteria) { return true; }, null).Cast<FieldInfo>().ToList();
                    fieldList.AddRange(fieldsOfType);
                }
                derivedType = derivedType.BaseType;
            }

            foreach (FieldInfo fi in fieldList)
            {
                object fieldValue = fi.GetValue(this);
                ModelObject modelObject = fieldValue as ModelObject;
                IModelObjectSet modelObjectSet = fieldValue as IModelObjectSet;

                // Rebuilds the lists from attribute-marked fields. Fields holding neither a
                // ModelObject nor an object set, or holding null, are ignored.
                if ((modelObject != null) || (modelObjectSet != null))
                {
                    var attributes = fi.GetCustomAttributes(false);
                    bool childAttributeIsSet = attributes.OfType<ChildAttribute>().Any();
                    bool linkAttributeIsSet = attributes.OfType<LinkAttribute>().Any();

                    if (childAttributeIsSet)
                    {
                        if (modelObject != null)
                        {
                            State.SingleChilds.Add(modelObject);
                        }
                        if (modelObjectSet != null)
                        {
                            State.OutgoingSetReferences.Add(modelObjectSet);
                        }
                    }

                    if (linkAttributeIsSet)
                    {
                        if (modelObject != null)
                        {
                            State.OutgoingLinks.Add(modelObject);
                        }
                        if (modelObjectSet != null)
                        {
                            State.OutgoingSetReferences.Add(modelObjectSet);
                        }
                    }
                }
            }

            // Keys are not serialized, so a loaded object gets a fresh key from the shared
            // counter.
            State.UniqueKey = sNextUniqueKey++;

            // Loaded objects count as fully initialized, including those implementing
            // IComplexObjectInitialization.
            ObjectInitFinished = true;

            // Deletion handlers are not serialized, so each link source subscribes to its targets
            // again.
            foreach (ModelObject link in State.OutgoingLinks)
            {
                link.LinkedObjectDeletedEventHandler += new OnLinkedObjectDeleted(((IModelObjectLinkSource)this).LinkedObjectDeleted);               
            }

            // Passes the loaded object to the static converter holder on SerializableModel.
            SerializableModel.sSerializableModelHoldingConverters.StoreDeSerializedModelObject(this);
                        
        }

        /// <summary>
        /// Appends the whole child subtree depth-first, each child before its own children: single
        /// children first, then members of child sets. Links and link sets are not followed.
        /// </summary>
        internal void AddChilds(List<ModelObject> modelObjects)
        {
            foreach (ModelObject child in State.SingleChilds)
            {
                modelObjects.Add(child);
                child.AddChilds(modelObjects);
            }

            var childsets = State.OutgoingSetReferences.Where(objectSet => objectSet.IsMasterObjectSet == true ).ToList();
            foreach (IModelObjectSet childset in childsets)
            {
                foreach (ModelObject child in childset)
                {
                    modelObjects.Add(child);
                    child.AddChilds(modelObjects);
                }
            }
        }

        /// <summary>
        /// Writes one line per child and link, indented two spaces per level, sorted by dump string
        /// so the output does not depend on insertion order. Set indices count only non-empty sets:
        /// with sets sorted as empty, [A,B], [C], the empty set's key is "" so it sorts first and
        /// is skipped, and the lines read [Child 0-0] A, [Child 0-1] B, [Child 1-0] C.
        /// </summary>
        public void DumpSubObjects(IModelDumpSink sink, int hierarchyLevel)
        {
            // Single Childs
            foreach (var singleChild in State.SingleChilds.OrderBy(obj => obj.GetDumpString()))
            {
                // Dumpen
                StringBuilder childDumpLine = new StringBuilder();
                childDumpLine.Append(GetPrefixWhitespaces(hierarchyLevel));
                childDumpLine.Append("[Child] ");
                childDumpLine.Append(singleChild.GetDumpString());
                sink.DumpLine(childDumpLine.ToString());

                // Rekursion
                singleChild.DumpSubObjects(sink, hierarchyLevel + 1);                
            }

            // Containerchilds - Set Members             
            var childsets = State.OutgoingSetReferences.Where(objectSet => objectSet.IsMasterObjectSet == true ).OrderBy(GetOrderKeyForObjectSet).ToList();
            {
                int objectSetIndex = 0;
                foreach (var childset in childsets)
                {
                    if (childset.Count > 0)
                    {
                        int objectIndex = 0;
                        foreach (var child in childset)
                        {
                            // Dumpen
                            StringBuilder childDumpLine = new StringBuilder();
                            childDumpLine.Append(GetPrefixWhitespaces(hierarchyLevel));
                            childDumpLine.Append(string.Format("[Child {0}-{1}] ", objectSetIndex, objectIndex));
                            childDumpLine.Append(child.GetDumpString());
                            sink.DumpLine(childDumpLine.ToString());

                            // Rekursion
                            child.DumpSubObjects(sink, hierarchyLevel + 1);

                            objectIndex++;
                        }
                        objectSetIndex++;
                    }
                }
            }

            // Links - Single Members
            foreach (var link in State.OutgoingLinks.OrderBy(obj => obj.GetDumpString()))
            {
                // Dumpen
                StringBuilder linkDumpLine = new StringBuilder();
                linkDumpLine.Append(GetPrefixWhitespaces(hierarchyLevel));
                linkDumpLine.Append("[Link] ");
                // Links are printed with their full object path, since they are not children of
                // this object.
                linkDumpLine.Append(InternalModel.GetDumpStringWithFullObjectPath(link));
                sink.DumpLine(linkDumpLine.ToString());
            }

            // Links - ObjectSets            
            var linkSets = State.OutgoingSetReferences.Where(objectSet => objectSet.IsMasterObjectSet == false).OrderBy(GetOrderKeyForObjectSet).ToList();
            {
                int objectSetIndex = 0;
                foreach (var linkset in linkSets)
                {
                    if (linkset.Count > 0)
                    {
                        int objectIndex = 0;
                        foreach (var link in linkset)
                        {
                            // Dumpen
                            StringBuilder linkDumpLine = new StringBuilder();
                            linkDumpLine.Append(GetPrefixWhitespaces(hierarchyLevel));
                            linkDumpLine.Append(string.Format("[Link {0}-{1}] ", objectSetIndex, objectIndex));
                            linkDumpLine.Append(InternalModel.GetDumpStringWithFullObjectPath(link));                            
                            sink.DumpLine(linkDumpLine.ToString());

                            // Keine Rekursion: Der Link ist kein Child!


                            objectIndex++;
                        }
                        objectSetIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any child or linked object has UniqueKey 0, that is, was
        /// deleted while still referenced. Links are recursed into too; each object is checked
        /// once per call, so a cycle of links ends.
        /// </summary>
        public bool AreSubObjectsConsistent(HashSet<ModelObject> checkedObjects = null)
        {
            // One set is shared through the whole recursion, so each object is checked at most
            // once per top-level call.
            checkedObjects = checkedObjects ?? new HashSet<ModelObject>();
            // An object already visited counts as consistent here; its actual result comes from
            // its first visit.
            if (!checkedObjects.Add(this))
            {
                return true;
            }
            foreach (var singleChild in State.SingleChilds.OrderBy(obj => obj.GetDumpString()))
            {
                // Rekursion
                if (singleChild.UniqueKey == 0)
                {
                    return false;
                }

                if (!singleChild.AreSubObjectsConsistent(checkedObjects))
                {
                    return false;
                }
            }

            // Containerchilds - Set Members             
            var childsets = State.OutgoingSetReferences.Where(objectSet => objectSet.IsMasterObjectSet == true).OrderBy(GetOrderKeyForObjectSet).ToList();
            {                
                foreach (var childset in childsets)
                {
                    foreach (var child in childset)
                    {
                        // Rekursion
                        if (child.UniqueKey == 0)
                        {
                            return false;
                        }

                        if (!child.AreSubObjectsConsistent(checkedObjects))
                        {
                            return false;
                        }
                    }
                }
            }

            // Links - Single Members
            foreach (var link in State.OutgoingLinks.OrderBy(obj => obj.GetDumpString()))
            {
                if (link.UniqueKey == 0)
                {
                    return false;
                }

                if (!link.AreSubObjectsConsistent(checkedObjects))
                {
                    return false;
                }
            }

            // Links - ObjectSets            
            var linkSets = State.OutgoingSetReferences.Where(objectSet => objectSet.IsMasterObjectSet == false).OrderBy(GetOrderKeyForObjectSet).ToList();
            {                
                foreach (var linkset in linkSets)
                {
                    foreach (var link in linkset)
                    {
                        if (link.UniqueKey == 0)
                        {
                            return false;
                        }

                        if (!link.AreSubObjectsConsistent(checkedObjects))
                        {
                            return false;
                        }
                    }
                }
            }            
            return true;
        }


        /// <summary>
        /// Sort key for object sets: the concatenated dump strings of the members, so an empty set
        /// gets "" and sorts first.
        /// </summary>
        private string GetOrderKeyForObjectSet(IModelObjectSet objectSet)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ModelObject modelObject in objectSet)
            {                
                sb.Append(modelObject.GetDumpString());                
            }           

            return sb.ToString();           
        }

         
        /// <summary>
        /// Two spaces per level; for example level 3 gives six spaces.
        /// </summary>
        private string GetPrefixWhitespaces(int hierarchyLevel)
        {
            StringBuilder prefix = new StringBuilder();

            for (int level = 0; level < hierarchyLevel; level++)
            {
                prefix.Append("  ");
            }
            return prefix.ToString();
        }

        /// <summary>
        /// Type name, plus the model's dump string in quotes when it is not empty; for example Node
        /// "n1", or just Node.
        /// </summary>
        internal string GetDumpString()
        {
            string dumpString = InternalModel.GetDumpString(this);

            StringBuilder dumpLine = new StringBuilder();
            dumpLine.Append(this.GetType().Name);
            if (!string.IsNullOrEmpty(dumpString))
            {
                dumpLine.Append(string.Format(" \"{0}\"", dumpString));
            }
            return dumpLine.ToString();
        }

        /// <summary>
        /// Applies a property change as a SetPropertyAction, runs it at once and stores it for undo
        /// when an ActionManager exists.
        /// </summary>
        protected void SetProperty<T_Property>(T_Property valueOld, T_Property valueNew, ChangeProperty<T_Property> changeProperty)
        {
            // Property hat sich nicht geändert => nichts zu machen
            if ((valueNew is IEquatable<T_Property>) && EqualityComparer<T_Property>.Default.Equals(valueOld, valueNew))
            {
                return;
            }
                                    
            // Prüfung ob gerade PropertyGroup-Action aktiv ist
            bool setPropertyGroupActionActive = InternalModel.IsSetPropertyGroupActionRunning(this);

            // PropertyAction anlegen
            var propertyAction = new SetPropertyAction<T_Property>(valueOld, valueNew, changeProperty, this, !setPropertyGroupActionActive);

            // PropertyAction sofort ausführen
            propertyAction.Execute();

            // PropertyAction in ActionManager aufnehmen (falls vorhanden)                                    
            if (InternalModel.ActionManager != null)
            {
                // Within GroupSetPropertyActions the action joins the group action instead of
                // being recorded on its own; inside a group it is also built with false as the
                // last argument.
                if (setPropertyGroupActionActive)
                {
                    SetPropertyGroupAction setPropertyGroupAction = InternalModel.GetSetPropertyGroupAction(this);
                    setPropertyGroupAction.AddAction(propertyAction);
                }
                else
                {
                    InternalModel.ActionManager.RecordAction(propertyAction);
                }                
            }            
        }

        /// <summary>
        /// The SetProperty calls made by setProperties, on this object, become one undo step and
        /// one property change notification. Without an ActionManager they just run.
        /// </summary>
        public void GroupSetPropertyActions(Action setProperties)
        {
            if (InternalModel.ActionManager == null)
            {
                setProperties();
                return;
            }
            // The finally block closes the group even if setProperties throws, so later
            // SetProperty calls on this object are not left in a stale group.
            InternalModel.InitOrGetSetPropertyGroupAction(this);
            try
            {
                setProperties();
            }
            finally
            {
                InternalModel.FinishSetPropertyGroupAction(this);
            }
        }

        protected void AssertUndoFeatureNotUsed()
        {
            // The assert fails whenever the model has an ActionManager, marking code paths that
            // must not run with undo enabled.
            Trace.Assert(null == InternalModel.ActionManager, "Transaction used but not allowed or unsafe here");
        }

        /// <summary>
        /// Used when this object is itself a master container: an object held directly as single
        /// child or link gets index 0. Anything else, including members of its object sets, gets
        /// -1.
        /// </summary>
        int IMasterObjectIndexProvider.IndexOfMasterObject(ModelObject modelObject)
        {            
            if (State.OutgoingLinks.Contains(modelObject) || State.SingleChilds.Contains(modelObject))
            {                
                return 0;
            }

            return -1;

        }

        /// <summary>
        /// The three lists are created on first access through the properties; the m-fields stay
        /// null until then, which the count properties rely on.
        /// </summary>
        internal class InternalState
        {
            internal List<ModelObject> mOutgoingLinks;
            internal List<IModelObjectSet> mOutgoingSetReferences;
            internal List<ModelObject> mSingleChilds;

            internal int UniqueKey { get; set; }

            internal List<ModelObject> OutgoingLinks
            {
                get { return mOutgoingLinks ?? (mOutgoingLinks = new List<ModelObject>()); }
            }

            internal List<IModelObjectSet> OutgoingSetReferences
            {
                get { return mOutgoingSetReferences ?? (mOutgoingSetReferences = new List<IModelObjectSet>()); }
            }

            internal List<ModelObject> SingleChilds
            {
                get { return mSingleChilds ?? (mSingleChilds = new List<ModelObject>()); }
            }

            /// <summary>
            /// Shallow copy: new lists that share the same elements. Lists never created stay null,
            /// and the key is copied.
            /// </summary>
            internal InternalState Clone()
            {
                InternalState clone = new InternalState
                {
                    mOutgoingLinks = mOutgoingLinks != null ? new List<ModelObject>(mOutgoingLinks) : null,
                    mOutgoingSetReferences = mOutgoingSetReferences != null ? new List<IModelObjectSet>(mOutgoingSetReferences) : null,
                    mSingleChilds = mSingleChilds != null ? new List<ModelObject>(mSingleChilds) : null,
                    UniqueKey = UniqueKey
                };
                return clone;
            }
        }
    }

}
