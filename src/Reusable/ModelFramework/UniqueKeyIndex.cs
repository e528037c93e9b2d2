/*
 * Builds a lookup from unique key to model object once, from the given sequence; later changes to
 * the objects or their keys are not reflected.
 */
using System.Collections.Generic;

namespace Vector.Reusable.ModelFramework
{
	internal class UniqueKeyIndex<T_ModelObject>
		where T_ModelObject : ModelObject
	{
		readonly Dictionary<int, T_ModelObject> mUniqueKeyIndex = new Dictionary<int, T_ModelObject>();

		public UniqueKeyIndex(IEnumerable<T_ModelObject> objectsForIndex)
		{
			foreach (var modelObject in objectsForIndex)
			{
				// Dictionary.Add throws on a duplicate key, so two objects sharing a unique key
				// make construction fail.
				mUniqueKeyIndex.Add(modelObject.State.UniqueKey, modelObject);
			}
		}

		public T_ModelObject GetObjectByUniqueKey(int uniqueKey)
		{
			T_ModelObject modelObject;
			mUniqueKeyIndex.TryGetValue(uniqueKey, out modelObject);
			// An absent key leaves the out value at its default, so null is returned.
			return modelObject;
		}

	}
}
