/*
 * A set of model objects that can build its own elements. Each CreateAndAdd overload creates a new
 * object, either of the set's element type or of a concrete subtype. It then makes this set the
 * object's master container and adds it through a recorded action. The plain overloads record and
 * execute the add in one helper call. The overloads that take an init function record the action
 * first, run the initializer, and only then execute the add. The dictionary helpers read and write
 * the set as key/value entries through ISetAsDictionary.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Vector.Reusable.UndoFramework.Core;

namespace Vector.Reusable.ModelFramework
{
	[DataContract(Name = "_MOSF")]
	internal abstract class ModelObjectSetWithFactory<T_ModelObject> : ModelObjectSet<T_ModelObject> where T_ModelObject : ModelObject, new()
	{
		protected ModelObjectSetWithFactory(ModelObject holderModelObject) :
			base(holderModelObject)
		{
		}

		public T_ModelObject CreateAndAdd(int insertAtIndex)
		{
			T_ModelObject modelObject = new T_ModelObject();
			((IMasterObject)modelObject).SetMasterContainer(this);
			this.DoCreateAddAndNotifyActionAndRecordAction(insertAtIndex, modelObject);
			return modelObject;
		}

		public T_ModelObject CreateAndAdd()
		{
			// Inserting at Count appends, so with 3 entries the new object goes to index 3.
			return this.CreateAndAdd(this.PrimaryObjectContainer.Count);
		}

		// Same as CreateAndAdd, but with new method of init
		public T_ModelObject CreateAndAdd(int insertAtIndex, InitObject<T_ModelObject> initFunction)
		{
			T_ModelObject modelObject = new T_ModelObject();
			((IMasterObject)modelObject).SetMasterContainer(this);
			// The action is created but not yet executed, so the object is not in the set at this
			// point.
			IVAction createObjectsAction = this.DoCreateAddAndNotifyAction(insertAtIndex, modelObject);
			this.DoRecordAction(createObjectsAction);
			// The initializer runs between recording and executing, so the object is filled in
			// before the add takes effect.
			initFunction(modelObject);
			// Executing the add last makes the object enter the set already initialized.
			this.DoExecuteAddAndNotifyAction(createObjectsAction);
			return modelObject;
		}

		public T_ModelObject CreateAndAdd(InitObject<T_ModelObject> initFunction)
		{
			return this.CreateAndAdd(this.PrimaryObjectContainer.Count, initFunction);
		}

		//-----------------------------------------------------------------

		public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(int insertAtIndex) where T_ConcreteModelObject : T_ModelObject, new()
		{
			T_ConcreteModelObject modelObject = new T_ConcreteModelObject();
			((IMasterObject)modelObject).SetMasterContainer(this);
			this.DoCreateAddAndNotifyActionAndRecordAction(insertAtIndex, modelObject);
			return modelObject;
		}

		public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>() where T_ConcreteModelObject : T_ModelObject, new()
		{
			return this.CreateAndAdd<T_ConcreteModelObject>(this.PrimaryObjectContainer.Count);
		}

		// Same as CreateAndAdd, but with new method of init
		public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(int insertAtIndex, InitObject<T_ConcreteModelObject> initFunction) where T_ConcreteModelObject : T_ModelObject, new()
		{
			T_ConcreteModelObject modelObject = new T_ConcreteModelObject();
			((IMasterObject)modelObject).SetMasterContainer(this);
			IVAction createObjectsAction = this.DoCreateAddAndNotifyAction(insertAtIndex, modelObject);
			this.DoRecordAction(createObjectsAction);
			initFunction(modelObject);
			this.DoExecuteAddAndNotifyAction(createObjectsAction);
			return modelObject;
		}

		public T_ConcreteModelObject CreateAndAdd<T_ConcreteModelObject>(InitObject<T_ConcreteModelObject> initFunction) where T_ConcreteModelObject : T_ModelObject, new()
		{
			return this.CreateAndAdd<T_ConcreteModelObject>(this.PrimaryObjectContainer.Count, initFunction);
		}

		//-----------------------------------------------------------------

		public T_ModelObject SetInDictionary<T_Key, T_Value>(T_Key key, T_Value value) 
			where T_Key : class 
			where T_Value : class
		{
			var thisAsDictionary = this as ISetAsDictionary<T_Key, T_Value>;

			// Keys are compared by value (Equals), so an equal but distinct key instance is found.
			T_ModelObject modelObject = this.PrimaryObjectContainer.Find(entry => object.Equals(thisAsDictionary.GetKey(entry), key));

			// A missing entry is created; the value is stored in a new or an existing entry.
			if (null == modelObject)
			{
				// A missing key gets a new entry appended at the end, and its key is set before
				// the value below.
				modelObject = this.CreateAndAdd();
				thisAsDictionary.SetKey(modelObject, key);
			}
			// An existing entry has its value overwritten, so each key keeps a single entry.
			thisAsDictionary.SetValue(modelObject, value);

			return modelObject;
		}

		public bool TryGetFromDictionary<T_Key, T_Value>(T_Key key, out T_Value valueOut)
			where T_Key : class
			where T_Value : class
		{
			var thisAsDictionary = this as ISetAsDictionary<T_Key, T_Value>;
			// The out value stays null whenever no entry matches the key.
			valueOut = null;

			// Matching is by key value, as in SetInDictionary.
			T_ModelObject modelObject = this.PrimaryObjectContainer.Find(entry => object.Equals(thisAsDictionary.GetKey(entry), key));

			if (null != modelObject)
			{
				valueOut = thisAsDictionary.GetValue(modelObject);
			}

			// A true result only means an entry with the key exists, so the returned value can
			// still be null if a null value was stored.
			return (null != modelObject);
		}
	}
}
