/*
 * Event-argument classes that hand a model object to event handlers, and for index changes also
 * the object's new position, with each value fixed once by the constructor.
 */
using System;

namespace Vector.Reusable.ModelFramework
{
    internal class ModelEventArgs<T_ModelObject> : EventArgs
    {
        public T_ModelObject ModelObject { get; private set; }

        public ModelEventArgs(T_ModelObject modelObject)
        {
            ModelObject = modelObject;
        }
    }

    internal class IndexChangedEventArgs<T_ModelObject> : EventArgs
    {
        public T_ModelObject ModelObject { get; private set; }
        public int NewIndex { get; private set; }

        public IndexChangedEventArgs(T_ModelObject modelObject, int newIndex)
        {
            ModelObject = modelObject;
            NewIndex = newIndex;
        }
    }
}
