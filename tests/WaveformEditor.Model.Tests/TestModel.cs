// mRoot is set by the framework through reflection; mTitle is only read by the dump.
#pragma warning disable CS0649, CS0414

using System.Collections.Generic;
using System.Runtime.Serialization;
using Vector.Reusable.ModelFramework;

namespace WaveformEditor.Model.Tests.ModelFrameworkModel
{
    /// <summary>
    /// A tool's model on the model framework: a root with a child set of items, a link set of
    /// favourites and a single child (settings) holding a single link to an item.
    /// </summary>
    [DataContract]
    internal class TestModel : SerializableModel
    {
        /// <summary>
        /// Root returns this field as it stands; CreateRoot only returns a new root object and
        /// never assigns it here.
        /// </summary>
        [DataMember, ModelRoot]
        private TestRoot mRoot;

        private IModelHierarchyWalker mWalker;

        /// <summary>
        /// The converter for each older file format version; empty means none.
        /// </summary>
        internal readonly Dictionary<int, IConvertVersion> mConverters = new Dictionary<int, IConvertVersion>();

        public TestRoot Root
        {
            get { return mRoot; }
        }

        public TestRoot CreateRoot()
        {
            return CreateModelRootObject<TestRoot>();
        }

        protected override int CurrentVersion
        {
            // A file saved under an older version is converted with the entry for that version in
            // mConverters.
            get { return 3; }
        }

        protected override IConvertVersion GetVersionConverterForVersion(int version)
        {
            IConvertVersion converter;
            // A version with no registered converter yields null rather than throwing.
            return mConverters.TryGetValue(version, out converter) ? converter : null;
        }

        protected override void DoDisposeModel()
        {
        }

        public override IModelHierarchyWalker ModelHierarchyWalker
        {
            // Created on first read and then reused for the life of the model.
            get { return mWalker ?? (mWalker = new ModelHierarchyWalkerStdImpl()); }
        }
    }

    [DataContract]
    internal class TestRoot : ModelObject, IMasterObjectContainer
    {
        [DataMember, DumpIdentifier]
        private string mName = "root";

        [DataMember, Child]
        private ItemSet mItems;

        [DataMember, Link(Type = 1)]
        private ItemLinkSet mFavourites;

        [DataMember, Child]
        private TestSettings mSettings;

        public string Name
        {
            get { return mName; }
            set { SetProperty(mName, value, v => mName = v); }
        }

        public ItemSet Items
        {
            // The set is created on first access, with this root as its holder.
            get { return CreateOrGetObjectSet(ref mItems, () => new ItemSet(this)); }
        }

        public ItemLinkSet Favourites
        {
            get { return CreateOrGetObjectSet(ref mFavourites, () => new ItemLinkSet(this)); }
        }

        public TestSettings Settings
        {
            // Settings is created on first read, so the getter never returns null.
            get { return CreateOrGetSingleChild(mSettings, () => new TestSettings(), c => mSettings = c); }
        }

        /// <summary>
        /// Items whose name starts with "x" cannot be favourites.
        /// </summary>
        protected internal override bool IsValidLink(ModelObject linkDestination, int linkType)
        {
            // Every destination is cast to TestItem whatever the link type, so only items can be
            // linked from the root.
            return !((TestItem)linkDestination).Name.StartsWith("x");
        }

        public void MustDeleteMasterObject(ModelObject modelObject)
        {
            // The argument is not looked at: any master object deletion drops the settings child.
            SetSingleRef(ref mSettings, null, c => mSettings = c);
        }
    }

    [DataContract]
    internal class TestItem : ModelObject
    {
        [DataMember, DumpIdentifier]
        private string mName = "";

        [DataMember]
        private int mValue;

        [DataMember, Child]
        private ItemSet mParts;

        [DataMember, Link(Type = 3)]
        private ItemLinkSet mRelated;

        public string Name
        {
            get { return mName; }
            set { SetProperty(mName, value, v => mName = v); }
        }

        public int Value
        {
            get { return mValue; }
            set { SetProperty(mValue, value, v => mValue = v); }
        }

        public ItemSet Parts
        {
            get { return CreateOrGetObjectSet(ref mParts, () => new ItemSet(this)); }
        }

        public ItemLinkSet Related
        {
            get { return CreateOrGetObjectSet(ref mRelated, () => new ItemLinkSet(this)); }
        }
    }

    [DataContract]
    internal class TestSettings : ModelObject, IModelObjectLinkSource
    {
        [DataMember, DumpIdentifier]
        private string mTitle = "settings";

        [DataMember, Link(Type = 2)]
        private TestItem mSelected;

        [DataMember, Child]
        private ItemSet mEntries;

        public ItemSet Entries
        {
            get { return CreateOrGetObjectSet(ref mEntries, () => new ItemSet(this)); }
        }

        public TestItem Selected
        {
            get { return mSelected; }
            set { SetSingleRef(ref mSelected, value, v => mSelected = v); }
        }

        public void LinkedObjectDeleted(ModelObject linkDestination)
        {
            // Reference identity, not equality: only the very object held as Selected is cleared,
            // and other deletions leave it.
            if (ReferenceEquals(linkDestination, mSelected))
            {
                // Goes through the setter, so the clear takes the same SetSingleRef path as any
                // assignment.
                Selected = null;
            }
        }
    }

    /// <summary>
    /// Also a dictionary from an item's name to its value.
    /// </summary>
    [DataContract]
    internal class ItemSet : ModelObjectSetWithFactory<TestItem>, ISetAsDictionary<string, string>
    {
        public ItemSet(ModelObject holder) : base(holder)
        {
        }

        /// <summary>
        /// The item's name is the dictionary key.
        /// </summary>
        public string GetKey(ModelObject modelObject)
        {
            return ((TestItem)modelObject).Name;
        }

        public void SetKey(ModelObject modelObject, string key)
        {
            ((TestItem)modelObject).Name = key;
        }

        public string GetValue(ModelObject modelObject)
        {
            // The value is written with int.ToString, which uses the current culture.
            return ((TestItem)modelObject).Value.ToString();
        }

        /// <summary>
        /// int.Parse throws on null, non-integer or out-of-range text, and reads with the current
        /// culture.
        /// </summary>
        public void SetValue(ModelObject modelObject, string value)
        {
            ((TestItem)modelObject).Value = int.Parse(value);
        }
    }

    [DataContract]
    internal class ItemLinkSet : AbstractObjectSet<TestItem>
    {
        public ItemLinkSet(ModelObject holder) : base(holder)
        {
        }
    }
}
