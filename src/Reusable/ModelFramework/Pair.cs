using System.Collections.Generic;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// Two values kept together; both can be changed in place.
    /// </summary>
    internal class Pair<T_First, T_Second>
    {
        public T_First First { get; set; }
        public T_Second Second { get; set; }

        public Pair(T_First first, T_Second second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>
    /// A dictionary holding a list of values per key.
    /// </summary>
    internal class MultiMap<T_Key, T_Value>
    {
        private readonly Dictionary<T_Key, List<T_Value>> mDictionary = new Dictionary<T_Key, List<T_Value>>();

        public ICollection<T_Key> Keys
        {
            get { return mDictionary.Keys; }
        }

        /// <summary>
        /// The values added under the key; an empty list for a key never added.
        /// </summary>
        public IList<T_Value> this[T_Key key]
        {
            get
            {
                List<T_Value> values;
                return mDictionary.TryGetValue(key, out values) ? values : new List<T_Value>();
            }
        }

        public void Add(T_Key key, T_Value value)
        {
            List<T_Value> values;
            if (!mDictionary.TryGetValue(key, out values))
            {
                values = new List<T_Value>();
                mDictionary.Add(key, values);
            }
            values.Add(value);
        }

        /// <summary>
        /// Removes the key with all its values.
        /// </summary>
        public bool Remove(T_Key key)
        {
            return mDictionary.Remove(key);
        }
    }
}
