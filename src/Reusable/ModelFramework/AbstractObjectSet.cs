/*
 * Abstract bases for model object sets. The factory variant builds a concrete object with its
 * parameterless constructor and attaches this set as its master container. It can run a caller's
 * init callback next, then passes the object to DoCreateAddAndNotifyActionAndRecordAction at the
 * requested index. The overloads without an index append at PrimaryObjectContainer.Count.
 */
using System.Runtime.Serialization;

namespace Vector.Reusable.ModelFramework {
    [DataContract(Name="_AOS")]
    internal abstract class AbstractObjectSet<T_ModelObject> : ModelObjectSet<T_ModelObject> where T_ModelObject : ModelObject {
        protected AbstractObjectSet(ModelObject holderModelObject) : base(holderModelObject) {
        }
    }

    [DataContract(Name="_AOSF")]
    internal abstract class AbstractObjectSetWithFactory<T_ModelObject> : ModelObjectSet<T_ModelObject> where T_ModelObject : ModelObject
    {
        protected AbstractObjectSetWithFactory(ModelObject holderModelObject) : base(holderModelObject) {
        }

        public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(int insertAtIndex) where T_ConcreteModelObject : T_ModelObject, new() {
            T_ConcreteModelObject myObject = new T_ConcreteModelObject();
            ((IMasterObject)myObject).SetMasterContainer(this);
            DoCreateAddAndNotifyActionAndRecordAction(insertAtIndex, myObject);
            return myObject;
        }

        public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>() where T_ConcreteModelObject : T_ModelObject, new() {
            // Appending uses the current count as the index: with three objects, the new one goes
            // in at index 3, after the last.
            return CreateAndAdd<T_ConcreteModelObject>(PrimaryObjectContainer.Count);
        }

        public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(int insertAtIndex, InitObject<T_ConcreteModelObject> initFunction)
            where T_ConcreteModelObject : T_ModelObject, new() {
            T_ConcreteModelObject myObject = new T_ConcreteModelObject();
            ((IMasterObject)myObject).SetMasterContainer(this);
            // The init callback runs before the add call, so the object's values are in place when
            // it is handed over.
            initFunction(myObject);
            DoCreateAddAndNotifyActionAndRecordAction(insertAtIndex, myObject);
            return myObject;
        }

        public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(InitObject<T_ConcreteModelObject> initFunction)
            where T_ConcreteModelObject : T_ModelObject, new() {
            return CreateAndAdd(PrimaryObjectContainer.Count, initFunction);
        }
    }
}
