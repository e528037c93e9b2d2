/*
 * Delivers model notifications (post property change, deletion, creation, linking and unlinking)
 * to an observer through the typed IModelObserver<T> interfaces it implements. The base class
 * finds the generic type arguments of the observer's interfaces by reflection and caches them per
 * observer. For each kind of notification it then resolves caller delegates from per-type maps
 * that a subclass fills in FillCallerMaps, and caches that list per observer.
 * ModelHierarchyWalkerStdImpl leaves those maps empty. Instead, for each cached type the notified
 * object is an instance of, it closes the matching generic DoCall method over that type and
 * invokes it by reflection. The per-observer caches are cleared only by UnregisterModelObserver.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vector.Reusable.ModelFramework
{
    internal abstract class ModelHierarchyWalkerBase : IModelHierarchyWalker
    {
        #region protected fields

        /// <summary>
        /// The five type-keyed caller maps are filled by a subclass's FillCallerMaps. They are
        /// searched by exact type, so a caller registered for a base type is not found for an
        /// observer that declares only a derived type argument.
        /// </summary>
        protected readonly Dictionary<Type, DoCallPostPropChangeCaller> mDictType2DoCallPostPropChangeCaller =
            new Dictionary<Type, DoCallPostPropChangeCaller>();

        protected readonly Dictionary<Type, DoCallPostDeleteCaller> mDictType2DoCallPostDeleteCaller =
            new Dictionary<Type, DoCallPostDeleteCaller>();

        protected readonly Dictionary<Type, DoCallObjectCreatedCaller> mDictType2DoCallObjectCreatedCaller =
            new Dictionary<Type, DoCallObjectCreatedCaller>();

        protected readonly Dictionary<Type, DoCallObjectLinkedCaller> mDictType2DoCallObjectLinkedCaller =
            new Dictionary<Type, DoCallObjectLinkedCaller>();

        protected readonly Dictionary<Type, DoCallObjectUnlinkedCaller> mDictType2DoCallObjectUnlinkedCaller =
            new Dictionary<Type, DoCallObjectUnlinkedCaller>();

        #endregion

        #region private fields

        /// <summary>
        /// Lazily built cache from observer to the distinct generic type arguments of all
        /// interfaces its runtime type implements, shared by the base and the StdImpl dispatch
        /// paths.
        /// </summary>
        private readonly MultiMap<IModelObserver, Type> mDictGenericTypeArgumentsOfModelObserver =
            new MultiMap<IModelObserver, Type>();

        /// <summary>
        /// These five per-observer caches hold the callers resolved from the type-keyed maps for
        /// that observer. Once an observer has an entry, later changes to the type-keyed maps no
        /// longer affect it until UnregisterModelObserver drops the entry.
        /// </summary>
        private readonly MultiMap<IModelObserver, DoCallPostPropChangeCaller> mDictModelObserver2DoCallPostPropChangeCallers =
            new MultiMap<IModelObserver, DoCallPostPropChangeCaller>();

        private readonly MultiMap<IModelObserver, DoCallPostDeleteCaller> mDictModelObserver2DoCallPostDeleteCallers =
            new MultiMap<IModelObserver, DoCallPostDeleteCaller>();

        private readonly MultiMap<IModelObserver, DoCallObjectCreatedCaller> mDictModelObserver2DoCallObjectCreatedCallers =
            new MultiMap<IModelObserver, DoCallObjectCreatedCaller>();

        private readonly MultiMap<IModelObserver, DoCallObjectLinkedCaller> mDictModelObserver2DoCallObjectLinkedCallers =
            new MultiMap<IModelObserver, DoCallObjectLinkedCaller>();

        private readonly MultiMap<IModelObserver, DoCallObjectUnlinkedCaller> mDictModelObserver2DoCallObjectUnlinkedCallers =
            new MultiMap<IModelObserver, DoCallObjectUnlinkedCaller>();

        #endregion

        #region protected methods

        /// <summary>
        /// FillCallerMaps is called from the base constructor, so an override runs before the
        /// derived constructor body and cannot rely on fields assigned there.
        /// ModelHierarchyWalkerStdImpl's reflected method fields are still null at that point.
        /// </summary>
        protected ModelHierarchyWalkerBase()
        {
            FillCallerMaps();
        }

        protected abstract void FillCallerMaps();

        #endregion

        #region protected delegates

        /// <summary>
        /// The delegates take the observer untyped and the object as ModelObject, so one list can
        /// hold callers for different T.
        /// </summary>
        protected delegate void DoCallPostPropChangeCaller(IModelObserver modelObserver, ModelObject modelObject);
        protected delegate void DoCallPostDeleteCaller(IModelObserver modelObserver, ModelObject modelObject);
        protected delegate void DoCallObjectCreatedCaller(IModelObserver modelObserver, ModelObject modelObject);

        protected delegate void DoCallObjectLinkedCaller(IModelObserver modelObserver, ModelObject linkSource,
                                                         ModelObject linkDestination, int linkType);

        protected delegate void DoCallObjectUnlinkedCaller(IModelObserver modelObserver, ModelObject linkSource,
                                                           ModelObject linkDestination, int linkType);

        #endregion

        #region protected generic methods designed for late type specialization

        /// <summary>
        /// Generic target that is closed over one observer type argument T. A null object stops
        /// here before any observer code runs. Otherwise the observer is notified only if it
        /// implements IModelObserver&lt;T&gt; for exactly this T.
        /// </summary>
        protected void DoCallPostPropChange<T_ModelObject>(IModelObserver modelObserver, T_ModelObject modelObject)
            where T_ModelObject : class
        {
            if (ReferenceEquals(modelObject, null)) return;
            // The as-cast yields null for a T taken from an unrelated generic interface of the
            // observer, so such types cause no call instead of an exception.
            var typedModelObserver = modelObserver as IModelObserver<T_ModelObject>;
            if (typedModelObserver != null) typedModelObserver.OnNotifyPostPropChange(modelObject);
        }

        /// <summary>
        /// Same pattern as DoCallPostPropChange: skips a null object and calls
        /// OnNotifyObjectDeleted only through IModelObserver&lt;T&gt;.
        /// </summary>
        protected void DoCallPostDelete<T_ModelObject>(IModelObserver modelObserver, T_ModelObject modelObject)
            where T_ModelObject : class
        {
            if (ReferenceEquals(modelObject, null)) return;
            var typedModelObserver = modelObserver as IModelObserver<T_ModelObject>;
            if (typedModelObserver != null) typedModelObserver.OnNotifyObjectDeleted(modelObject);
        }

        /// <summary>
        /// Same pattern again, ending in OnNotifyObjectCreated.
        /// </summary>
        protected void DoCallObjectCreated<T_ModelObject>(IModelObserver modelObserver, T_ModelObject modelObject)
            where T_ModelObject : class
        {
            if (ReferenceEquals(modelObject, null)) return;
            var typedModelObserver = modelObserver as IModelObserver<T_ModelObject>;
            if (typedModelObserver != null) typedModelObserver.OnNotifyObjectCreated(modelObject);
        }

        /// <summary>
        /// Only the link source is typed and null-checked. The destination and link type are passed
        /// on unchanged, so the destination may be null and of any ModelObject type.
        /// </summary>
        protected void DoCallObjectLinked<T_ModelObject>(IModelObserver modelObserver, T_ModelObject linkSource,
                                                         ModelObject linkDestination, int linkType)
            where T_ModelObject : class
        {
            if (ReferenceEquals(linkSource, null)) return;
            var typedModelObserver = modelObserver as IModelObserver<T_ModelObject>;
            if (typedModelObserver != null) typedModelObserver.OnNotifyObjectLinked(linkSource, linkDestination, linkType);
        }

        /// <summary>
        /// Mirrors DoCallObjectLinked and calls OnNotifyObjectUnlinked when the source is non-null
        /// and the observer implements IModelObserver&lt;T&gt;.
        /// </summary>
        protected void DoCallObjectUnlinked<T_ModelObject>(IModelObserver modelObserver, T_ModelObject linkSource, ModelObject linkDestination,
                                                           int linkType)
            where T_ModelObject : class
        {
            if (ReferenceEquals(linkSource, null)) return;
            var typedModelObserver = modelObserver as IModelObserver<T_ModelObject>;
            if (typedModelObserver != null)
                typedModelObserver.OnNotifyObjectUnlinked(linkSource, linkDestination, linkType);
        }

        #endregion

        #region IModelHierarchyWalker

        /// <summary>
        /// Drops every per-observer cache entry, so a later notification for the same observer
        /// rebuilds its type list and caller lists from scratch. The type-keyed caller maps and the
        /// StdImpl specialized-method caches are per type and stay in place.
        /// </summary>
        public void UnregisterModelObserver(IModelObserver modelObserver)
        {
            mDictGenericTypeArgumentsOfModelObserver.Remove(modelObserver);
            mDictModelObserver2DoCallPostPropChangeCallers.Remove(modelObserver);
            mDictModelObserver2DoCallPostDeleteCallers.Remove(modelObserver);
            mDictModelObserver2DoCallObjectCreatedCallers.Remove(modelObserver);
            mDictModelObserver2DoCallObjectLinkedCallers.Remove(modelObserver);
            mDictModelObserver2DoCallObjectUnlinkedCallers.Remove(modelObserver);
        }

        /// <summary>
        /// Gets the cached or newly resolved callers for the observer and runs each of them in list
        /// order. The object's runtime type is not checked here, so any filtering is left to the
        /// callers themselves. An observer with no matching callers receives nothing.
        /// </summary>
        public virtual void CallPostPropChange(IModelObserver modelObserver, ModelObject modelObject)
        {
            var callers = GetPostPropChangeCallers(modelObserver);
            foreach (var caller in callers) caller(modelObserver, modelObject);
        }

        /// <summary>
        /// Same flow as CallPostPropChange, using the post-delete caller maps.
        /// </summary>
        public virtual void CallPostDelete(IModelObserver modelObserver, ModelObject modelObject)
        {
            var callers = GetPostDeleteCallers(modelObserver);
            foreach (var caller in callers) caller(modelObserver, modelObject);
        }

        /// <summary>
        /// Same flow, using the object-created caller maps.
        /// </summary>
        public virtual void CallObjectCreated(IModelObserver modelObserver, ModelObject modelObject)
        {
            var callers = GetObjectCreatedCallers(modelObserver);
            foreach (var caller in callers) caller(modelObserver, modelObject);
        }

        /// <summary>
        /// Same flow for links. Every caller receives the source, the destination and the link type
        /// unchanged.
        /// </summary>
        public virtual void CallObjectLinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination,
                                             int linkType)
        {
            var callers = GetObjectLinkedCallers(modelObserver);
            foreach (var caller in callers) caller(modelObserver, linkSource, linkDestination, linkType);
        }

        /// <summary>
        /// Same flow for unlinks, using the object-unlinked caller maps.
        /// </summary>
        public virtual void CallObjectUnlinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination,
                                               int linkType)
        {
            var callers = GetObjectUnlinkedCallers(modelObserver);
            foreach (var caller in callers) caller(modelObserver, linkSource, linkDestination, linkType);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Collects the generic arguments of all interfaces, not only IModelObserver&lt;T&gt;. A
        /// type argument from an unrelated generic interface therefore also lands in this list.
        /// Types shared by several interfaces are added once, so each is notified once.
        /// </summary>
        protected IList<Type> GetGenericObserverArgumentTypesOfObserver(IModelObserver modelObserver)
        {
            // The reflection scan runs only the first time an observer is seen. After that the
            // stored list is returned.
            if (!mDictGenericTypeArgumentsOfModelObserver.Keys.Contains(modelObserver))
            {
                // GetType gives the runtime class, so interfaces implemented by subclasses of the
                // observer and inherited interfaces are all included.
                var typeOfObserver = modelObserver.GetType();
                var interfaces = typeOfObserver.GetInterfaces();
                foreach(var currInterface in interfaces)
                {
                    var interfaceGenericArguments = currInterface.GetGenericArguments();
                    foreach(var argType in interfaceGenericArguments)
                    {
                        // Deduplication example: an observer implementing IModelObserver<A> and
                        // another generic interface over A stores A once, so one notification
                        // reaches the A handler once.
                        if (mDictGenericTypeArgumentsOfModelObserver[modelObserver].Contains(argType)) continue;
                        mDictGenericTypeArgumentsOfModelObserver.Add(modelObserver, argType);
                    }
                }
            }
            return mDictGenericTypeArgumentsOfModelObserver[modelObserver];
        }
        #endregion

        #region private methods
        
        /// <summary>
        /// Shared resolver for all five notification kinds. On first use for an observer it looks
        /// up each of the observer's generic argument types in the type-keyed map and appends every
        /// caller found, in type-list order, to the observer's cache. Later calls return the cached
        /// list directly.
        /// </summary>
        private IList<T_Caller> GetCallersForModelObserver<T_Caller>(IModelObserver modelObserver,
            MultiMap<IModelObserver, T_Caller> callerCache4Observer,
            Dictionary<Type, T_Caller> callersPerType) where T_Caller : class
        {
            if (!callerCache4Observer.Keys.Contains(modelObserver))
            {
                //Get the generic parameters of the ModelObserver
                var typesOfGenericParameters = GetGenericObserverArgumentTypesOfObserver(modelObserver);
                //Store the callers that are associated to the Types of generic parameters
                T_Caller caller;
                foreach (var type in typesOfGenericParameters)
                {
                    // On a miss TryGetValue sets caller to null, and the check below skips it. For
                    // example, with types [A, B] and only B mapped, the cache receives just B's
                    // caller.
                    callersPerType.TryGetValue(type, out caller);
                    if (!ReferenceEquals(caller, null)) callerCache4Observer.Add(modelObserver, caller);
                }
            }

            // The same list object is returned on every later call until the observer is
            // unregistered.
            return callerCache4Observer[modelObserver];
        }

        /// <summary>
        /// These five wrappers only pair each notification kind's per-observer cache with its
        /// type-keyed map.
        /// </summary>
        private IEnumerable<DoCallPostPropChangeCaller> GetPostPropChangeCallers(IModelObserver modelObserver)
        {
            return GetCallersForModelObserver(modelObserver, mDictModelObserver2DoCallPostPropChangeCallers,
                                              mDictType2DoCallPostPropChangeCaller);
        }

        private IEnumerable<DoCallPostDeleteCaller> GetPostDeleteCallers(IModelObserver modelObserver)
        {
            return GetCallersForModelObserver(modelObserver, mDictModelObserver2DoCallPostDeleteCallers,
                                              mDictType2DoCallPostDeleteCaller);
        }

        private IEnumerable<DoCallObjectCreatedCaller> GetObjectCreatedCallers(IModelObserver modelObserver)
        {
            return GetCallersForModelObserver(modelObserver, mDictModelObserver2DoCallObjectCreatedCallers,
                                              mDictType2DoCallObjectCreatedCaller);
        }

        private IEnumerable<DoCallObjectLinkedCaller> GetObjectLinkedCallers(IModelObserver modelObserver)
        {
            return GetCallersForModelObserver(modelObserver, mDictModelObserver2DoCallObjectLinkedCallers,
                                              mDictType2DoCallObjectLinkedCaller);
        }

        private IEnumerable<DoCallObjectUnlinkedCaller> GetObjectUnlinkedCallers(IModelObserver modelObserver)
        {
            return GetCallersForModelObserver(modelObserver, mDictModelObserver2DoCallObjectUnlinkedCallers,
                                              mDictType2DoCallObjectUnlinkedCaller);
        }
        #endregion
    }

    /// <summary>
    /// Reflection-based dispatcher that needs no per-type registration. It ignores the base caller
    /// maps and overrides every Call method to pick, at call time, the observer's type arguments
    /// that the object is an instance of.
    /// </summary>
    internal class ModelHierarchyWalkerStdImpl : ModelHierarchyWalkerBase
    {
        #region private fields

        /// <summary>
        /// Open generic DoCall methods of the base class, looked up once and later closed over a
        /// concrete type.
        /// </summary>
        private readonly System.Reflection.MethodInfo mGenericPostPropChangeMethod;
        private readonly System.Reflection.MethodInfo mGenericPostDeleteMethod;
        private readonly System.Reflection.MethodInfo mGenericObjectCreatedMethod;
        private readonly System.Reflection.MethodInfo mGenericObjectLinkedMethod;
        private readonly System.Reflection.MethodInfo mGenericObjectUnlinkedMethod;

        /// <summary>
        /// Per-kind caches of closed generic methods keyed by type argument, so MakeGenericMethod
        /// runs once per type and kind rather than once per notification.
        /// </summary>
        private readonly Dictionary<Type, System.Reflection.MethodInfo> mDictSpecializedPostPropChangeMethods =
            new Dictionary<Type, System.Reflection.MethodInfo>() ;

        private readonly Dictionary<Type, System.Reflection.MethodInfo> mDictSpecializedPostDeleteMethods = new Dictionary<Type, System.Reflection.MethodInfo>();
        private readonly Dictionary<Type, System.Reflection.MethodInfo> mDictSpecializedObjectCreatedMethods = new Dictionary<Type, System.Reflection.MethodInfo>();

        private readonly Dictionary<Type, System.Reflection.MethodInfo> mDictSpecializedObjectLinkedMethods =
            new Dictionary<Type, System.Reflection.MethodInfo>();

        private readonly Dictionary<Type, System.Reflection.MethodInfo> mDictSpecializedObjectUnlinkedMethods =
            new Dictionary<Type, System.Reflection.MethodInfo>();
        #endregion

        #region constructor

        /// <summary>
        /// GetMethod on the runtime type with NonPublic | Instance also finds the protected generic
        /// methods declared in the base class. The lookup is by name, so renaming one of those
        /// methods makes GetMethod return null, and the first matching notification then fails in
        /// MakeGenericMethod. Adding an overload with the same name makes GetMethod throw
        /// AmbiguousMatchException here.
        /// </summary>
        public ModelHierarchyWalkerStdImpl()
        {
            var typeOfThis = GetType();
            mGenericPostPropChangeMethod = typeOfThis.GetMethod("DoCallPostPropChange",
                                                            System.Reflection.BindingFlags.NonPublic
                                                            | System.Reflection.BindingFlags.Instance);
            mGenericPostDeleteMethod = typeOfThis.GetMethod("DoCallPostDelete",
                                                             System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance);
            mGenericObjectCreatedMethod = typeOfThis.GetMethod("DoCallObjectCreated",
                                                             System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance);
            mGenericObjectLinkedMethod = typeOfThis.GetMethod("DoCallObjectLinked",
                                                             System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance);
            mGenericObjectUnlinkedMethod = typeOfThis.GetMethod("DoCallObjectUnlinked",
                                                             System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Left empty because every Call method is overridden and none of them reads the type-keyed
        /// caller maps or the per-observer caller caches.
        /// </summary>
        protected override void FillCallerMaps()
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Every type argument that the object is assignable to is handled. For example, an
        /// observer of IModelObserver&lt;A&gt; and IModelObserver&lt;B&gt;, where B derives from A,
        /// gets both its A and its B handler for a B object, in the order the types were collected.
        /// </summary>
        public override void CallPostPropChange(IModelObserver modelObserver, ModelObject modelObject)
        {
            var genericArgumentTypes = GetGenericObserverArgumentTypesOfObserver(modelObserver);
            System.Reflection.MethodInfo method;
            foreach (var genericArgumentType in genericArgumentTypes)
            {
                // IsInstanceOfType is false for a null object, so a null object invokes nothing.
                // It is also false for type arguments the object does not match, which skips the
                // reflection call for them.
                if(genericArgumentType.IsInstanceOfType(modelObject))
                {
                    method = GetSpecializedGenericPostPropChangeMethod(genericArgumentType);
                    // Invoke runs the closed DoCallPostPropChange<T> on this instance. An
                    // exception thrown by the observer reaches the caller wrapped in a
                    // TargetInvocationException.
                    method.Invoke(this, new object[] {modelObserver, modelObject});
                }
            }
        }

        /// <summary>
        /// Same per-type matching and invocation, using the post-delete method cache.
        /// </summary>
        public override void CallPostDelete(IModelObserver modelObserver, ModelObject modelObject)
        {
            var genericArgumentTypes = GetGenericObserverArgumentTypesOfObserver(modelObserver);
            System.Reflection.MethodInfo method;
            foreach (var genericArgumentType in genericArgumentTypes)
            {
                if (genericArgumentType.IsInstanceOfType(modelObject))
                {
                    method = GetSpecializedGenericPostDeleteMethod(genericArgumentType);
                    method.Invoke(this, new object[] { modelObserver, modelObject });
                }
            }
        }

        /// <summary>
        /// Same per-type matching and invocation, using the object-created method cache.
        /// </summary>
        public override void CallObjectCreated(IModelObserver modelObserver, ModelObject modelObject)
        {
            var genericArgumentTypes = GetGenericObserverArgumentTypesOfObserver(modelObserver);
            System.Reflection.MethodInfo method;
            foreach (var genericArgumentType in genericArgumentTypes)
            {
                if (genericArgumentType.IsInstanceOfType(modelObject))
                {
                    method = GetSpecializedGenericObjectCreatedMethod(genericArgumentType);
                    method.Invoke(this, new object[] { modelObserver, modelObject });
                }
            }
        }

        /// <summary>
        /// For links, the type match is made on the source only. The destination is passed through
        /// without any check against the observer's types.
        /// </summary>
        public override void CallObjectLinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination,
                                              int linkType)
        {
            var genericArgumentTypes = GetGenericObserverArgumentTypesOfObserver(modelObserver);
            System.Reflection.MethodInfo method;
            foreach (var genericArgumentType in genericArgumentTypes)
            {
                // A null source matches no type, so nothing is invoked for it.
                if (genericArgumentType.IsInstanceOfType(linkSource))
                {
                    method = GetSpecializedGenericObjectLinkedMethod(genericArgumentType);
                    method.Invoke(this, new object[] { modelObserver, linkSource, linkDestination, linkType });
                }
            }
        }

        /// <summary>
        /// Mirrors CallObjectLinked for unlinking, matching on the source only.
        /// </summary>
        public override void CallObjectUnlinked(IModelObserver modelObserver, ModelObject linkSource, ModelObject linkDestination,
                                                int linkType)
        {
            var genericArgumentTypes = GetGenericObserverArgumentTypesOfObserver(modelObserver);
            System.Reflection.MethodInfo method;
            foreach (var genericArgumentType in genericArgumentTypes)
            {
                if (genericArgumentType.IsInstanceOfType(linkSource))
                {
                    method = GetSpecializedGenericObjectUnlinkedMethod(genericArgumentType);
                    method.Invoke(this, new object[] { modelObserver, linkSource, linkDestination, linkType });
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns the cached closed method for the type, or closes the open generic method over it
        /// and stores the result. Each type therefore costs one MakeGenericMethod call per
        /// notification kind for the lifetime of this instance.
        /// </summary>
        private System.Reflection.MethodInfo GetSpecializedMethod(
            Dictionary<Type, System.Reflection.MethodInfo> dictType2SpecializedMethod,
            System.Reflection.MethodInfo genericMethod, Type type)
        {
            System.Reflection.MethodInfo specializedMethod;
            if(!dictType2SpecializedMethod.TryGetValue(type, out specializedMethod))
            {
                // The DoCall methods constrain T to class. Closing them over a value type would
                // throw here, but the instance check before every call only admits types the
                // object belongs to.
                specializedMethod = genericMethod.MakeGenericMethod(new[] {type});
                dictType2SpecializedMethod.Add(type, specializedMethod);
            }
            return specializedMethod;
        }

        /// <summary>
        /// These five wrappers only pair each kind's cache with its open generic method.
        /// </summary>
        private System.Reflection.MethodInfo GetSpecializedGenericPostPropChangeMethod(Type type)
        {
            return GetSpecializedMethod(mDictSpecializedPostPropChangeMethods, mGenericPostPropChangeMethod, type);
        }

        private System.Reflection.MethodInfo GetSpecializedGenericPostDeleteMethod(Type type)
        {
            return GetSpecializedMethod(mDictSpecializedPostDeleteMethods, mGenericPostDeleteMethod, type);
        }

        private System.Reflection.MethodInfo GetSpecializedGenericObjectCreatedMethod(Type type)
        {
            return GetSpecializedMethod(mDictSpecializedObjectCreatedMethods, mGenericObjectCreatedMethod, type);
        }
        private System.Reflection.MethodInfo GetSpecializedGenericObjectLinkedMethod(Type type)
        {
            return GetSpecializedMethod(mDictSpecializedObjectLinkedMethods, mGenericObjectLinkedMethod, type);
        }
        private System.Reflection.MethodInfo GetSpecializedGenericObjectUnlinkedMethod(Type type)
        {
            return GetSpecializedMethod(mDictSpecializedObjectUnlinkedMethods, mGenericObjectUnlinkedMethod, type);
        }
        #endregion
    }
}
