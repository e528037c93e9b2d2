/*
 * Carries the details of a segment change to event listeners: what kind of change happened, which
 * segments it affected and, depending on the constructor, the name of an edited property or the
 * position of a removed segment. Every constructor chains to the parameterless one, so
 * PropertyName starts empty and Index starts at -1 unless a constructor sets them.
 */
using System;
using System.Collections.Generic;
using Vector.OBVETEC.WaveformEditor.Model.Segments;

namespace Vector.OBVETEC.WaveformEditor.Model.Common
{
    /// <summary>
    /// EventArgs for informing about changes to segments.
    /// </summary>
    public class SegmentChangedEventArgs : EventArgs
    {
        public enum EnumType
        {
            Added,
            Removed,
            Edited,
            Selected,
            Deselected,
            TypeChanged
        }
        /// <summary>
        /// Leaves ChangeType at its default, Added, and Elements null; an Index of -1 means no
        /// position is given.
        /// </summary>
        public SegmentChangedEventArgs()
        {
            PropertyName = string.Empty;
            Index = -1;
        }

        public SegmentChangedEventArgs(EnumType type, IList<ISegment> elements)
            :this()
        {
            ChangeType = type;
            // A null list becomes an empty one. Any other list is stored as it is, not copied.
            Elements = elements ?? new List<ISegment>();
        }

        public SegmentChangedEventArgs(ISegment element, string propertyName)
            :this()
        {
            ChangeType = EnumType.Edited;
            Elements = new List<ISegment>{element};
            PropertyName = propertyName;
        }

        public SegmentChangedEventArgs(EnumType type, params ISegment[] elements )
            :this()
        {
            ChangeType = type;
            Elements = new List<ISegment>();

            // A null or empty params array leaves Elements as an empty list.
            if (elements != null && elements.Length > 0)
            {
                foreach (var element in elements)
                {
                    Elements.Add(element);
                }
            }
        }

        /// <summary>
        /// Only this constructor sets Index, to the given position of the removed segment.
        /// </summary>
        public SegmentChangedEventArgs(ISegment removedSegment, int index)
            :this()
        {
            ChangeType = EnumType.Removed;
            Elements = new List<ISegment>{removedSegment};
            Index = index;
        }
        public EnumType ChangeType { get; private set; }
        public IList<ISegment> Elements { get; private set; }
        public string PropertyName { get; private set; }
        public int Index { get; private set; }
    }
}
