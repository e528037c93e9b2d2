using System.Collections.Generic;

namespace Vector.Reusable.ModelFramework
{
    /// <summary>
    /// A set of model objects held by a model object in a [Child] or [Link] field.
    /// </summary>
    internal interface IModelObjectSet : IEnumerable<ModelObject>
    {
        /// <summary>
        /// The model object that holds this set.
        /// </summary>
        ModelObject ObjectSetHolder { get; }

        /// <summary>
        /// True for a set of children, false for a set of links.
        /// </summary>
        bool IsMasterObjectSet { get; }

        int Count { get; }

        /// <summary>
        /// Deletes every child, or removes every link.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// The framework's own access to a set.
    /// </summary>
    internal interface IModelObjectSetInternal
    {
        void SetLinkInfos(int linkType);

        /// <summary>
        /// Hooks a link set up again after a load, so it drops objects that are deleted.
        /// </summary>
        void InitLinkDeletedCallbacksOfContainedObjectsAfterDeserialization();
    }
}
