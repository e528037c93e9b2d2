#region USINGS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Vector.OBVETEC.WaveformEditor.Model.Segments;

#endregion

namespace Vector.OBVETEC.WaveformEditor.Model.Common
{
    /// <summary>
    /// Verwaltung der Kurvensegmente.
    /// </summary>
    public class SegmentCollection : ObservableCollection<ISegment>
    {
        /// <summary>
        /// Handlers get the collection as sender and a SegmentChangedEventArgs naming added,
        /// removed, selected, deselected or changed segments.
        /// </summary>
        public delegate void ElementsChangedEventHandler(object sender, SegmentChangedEventArgs e);

        /// <summary>
        /// Wird ausgelöst, wenn sich die Elemente oder ihre Auswahl ändern.
        /// </summary>
        public ElementsChangedEventHandler ElementsChanged;

        /// <summary>
        /// May be null when created through a subclass path; every write to mModel.Segments is
        /// guarded by a null check.
        /// </summary>
        private readonly IPartialWaveformEditorModel mModel;
        /// <summary>
        /// Selection is kept as a separate list and must only hold segments that are also in this
        /// collection.
        /// </summary>
        private readonly List<ISegment> mSelectedElements;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="model">The model.</param>
        public SegmentCollection(IPartialWaveformEditorModel model)
            : base(model.Segments)
        {
            // Starts empty even when the model already has segments, so a freshly built collection
            // has no selection.
            mSelectedElements = new List<ISegment>();

            // Add listener for propertychanged events
            foreach (ISegment s in Items)
            {
                // Segments taken from the model get the change listener too, otherwise their edits
                // would never raise ElementsChanged.
                s.PropertyChanged += OnItemPropertyChanged;
            }
            // Assigned after the base constructor has copied model.Segments, so the initial items
            // are not inserted into the model a second time.
            mModel = model;
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        public SegmentCollection(IPartialWaveformEditorModel model, object parent)
            : this(model)
        {
            // Set after the chained constructor, so Parent is still null while the listeners are
            // attached.
            Parent = parent;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public object Parent { get; private set; }


        /// <summary>
        /// Gets the selected elements.
        /// </summary>
        /// <value>
        /// The selected elements.
        /// </value>
        public ReadOnlyCollection<ISegment> SelectedElements
        {
            get
            {
                // A new read-only wrapper per call; it reflects later selection changes but
                // callers cannot modify the selection through it.
                return
                    new ReadOnlyCollection<ISegment>(mSelectedElements);
            }
        }

        /// <summary>
        /// Entfernt einen Eintrag.
        /// </summary>
        /// <param name="index">Index des Eintrags.</param>
        protected override void RemoveItem(int index)
        {
            // Read before removal so the element is still reachable for unhooking, deselecting and
            // the event.
            ISegment element = Items[index];
            element.PropertyChanged -= OnItemPropertyChanged;
            // Placed after unhooking, so an element that is not contained still loses its listener
            // before the early return.
            if (!Contains(element))
            {
                return;
            }

            // wenn das Element noch markiert war, wird die Markierung gelöscht
            // noch vor base.RemoveItem (!!)
            if (mSelectedElements.Contains(element))
            {
                // Selection must be cleared before base.RemoveItem, so that handlers of the
                // collection change event never see a removed segment as selected.
                mSelectedElements.Remove(element);
            }

            // und entfernen des Segmentes aus PartialWaveformEditorModel
            if (mModel != null)
            {
                // Index-based removal keeps model.Segments in step with Items only while both
                // lists share the same order.
                mModel.Segments.RemoveAt(index);
            }

            base.RemoveItem(index);
            // The removed element and its former index are reported after the removal is complete.
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(element, index));
        }

        /// <summary>
        /// Löscht alle Einträge.
        /// </summary>
        protected override void ClearItems()
        {
            // Es werden alle Marker gelöscht, ...
            foreach (ISegment element in Items)
            {
                // Unhook all items first; after base.ClearItems they are no longer reachable.
                element.PropertyChanged -= OnItemPropertyChanged;
            }
            // Unlike RemoveItem, clearing raises no ElementsChanged event, only the base
            // collection reset.
            mSelectedElements.Clear();
            if (mModel != null)
            {
                // The model list is emptied too, keeping it identical to Items.
                mModel.Segments.Clear();
            }

            base.ClearItems();
        }

        /// <summary>
        /// Fügt einen Eintrag ein.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="item">Element.</param>
        protected override void InsertItem(int index, ISegment item)
        {
            // Hooked before insertion so changes made by handlers of the insert notification are
            // already reported.
            item.PropertyChanged += OnItemPropertyChanged;

            // Add segment to partial waveform model
            if (mModel != null)
            {
                // Insert at the same index as the collection so both lists keep the same order.
                mModel.Segments.Insert(index, item);
            }
            base.InsertItem(index, item);
            EventSupport.FireEvent(ElementsChanged, this,
                new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Added, new[] {item}));
        }

        /// <summary>
        /// Reagiert darauf, wenn sich eines der Elemente geändert hat
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameter für den Event.</param>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A sender that is not an ISegment is passed on as null.
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(sender as ISegment, e.PropertyName));
        }

        /// <summary>
        /// Selektiert das Element.
        /// Eventuelle alte Selektionen werden dadurch aufgehoben.
        /// </summary>
        /// <param name="element">Element.</param>
        public void Select(ISegment element)
        {
            // The old selection is dropped even if the element is not contained; then no event is
            // raised.
            mSelectedElements.Clear();
            if (!Contains(element))
            {
                return;
            }
            mSelectedElements.Add(element);
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Selected, new[] {element}));
        }

        /// <summary>
        /// Elemente selektieren.
        /// Eventuelle alte Selektionen werden dadurch aufgehoben.
        /// </summary>
        /// <param name="elements">Elemente.</param>
        public void Select(IList<ISegment> elements)
        {
            // Elements not in the collection are skipped, but the event still reports the full
            // passed list, including skipped ones.
            mSelectedElements.Clear();
            foreach (ISegment element in elements)
            {
                if (Contains(element))
                {
                    mSelectedElements.Add(element);
                }
            }
            // Fires even when nothing was selected.
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Selected, elements));
        }

        /// <summary>
        /// Fügt das Element in die Auswahl ein.
        /// </summary>
        /// <param name="element">Element.</param>
        public void AddSelect(ISegment element)
        {
            // Duplicates and foreign segments are ignored without an event.
            if (!Contains(element) || mSelectedElements.Contains(element))
            {
                return;
            }
            mSelectedElements.Add(element);
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Selected, new[] {element}));
        }

        /// <summary>
        /// Entfernt das Element aus der Auswahl.
        /// </summary>
        /// <param name="element">Element.</param>
        public void DeSelect(ISegment element)
        {
            if (!Contains(element) || !mSelectedElements.Contains(element))
            {
                return;
            }
            mSelectedElements.Remove(element);
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Deselected, new[] {element}));
        }

        /// <summary>
        /// Aufhebung der Selektion.
        /// </summary>
        public void DeSelectAll()
        { 
            // No event when the selection is already empty.
            if (mSelectedElements.Count <= 0)
            {
                return;
            }

            mSelectedElements.Clear();
            // An empty array signals that everything was deselected.
            EventSupport.FireEvent(ElementsChanged, this, new SegmentChangedEventArgs(SegmentChangedEventArgs.EnumType.Deselected, new ISegment[0]));
        }

        /// <summary>
        /// Für die Änderung eines Intervalls muss von außen der Event gefeuert werden.
        /// Dies wird von den Rampen genutzt, wenn diese verändert werden.
        /// </summary>
        /// <param name="e">Event-Argument.</param>
        internal void FireElementsChanged(SegmentChangedEventArgs e)
        {
            // Lets segments report changes that do not come through PropertyChanged, such as
            // interval changes of ramps.
            EventSupport.FireEvent(ElementsChanged, this, e);
        }
    }
} // Vector.OBVETEC.WaveformEditor.Model.Common
