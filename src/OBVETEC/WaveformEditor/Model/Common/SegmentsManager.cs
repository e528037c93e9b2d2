namespace Vector.OBVETEC.WaveformEditor.Model.Common
{
    /// <summary>
    /// Verwaltung der Verlaufssegmente.
    /// </summary>
    public abstract class SegmentsManager
    {
        /// <summary>
        /// Kollektion der Verlaufssegmente.
        /// </summary>
        protected SegmentCollection mCollection;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="model">Referenz auf Daten.</param>
        protected SegmentsManager(IPartialWaveformEditorModel model)
        {
            // The manager passes itself as Parent, so segments can find their manager through the
            // collection.
            mCollection = new SegmentCollection(model, this);
        }

        /// <summary>
        /// Zugriffsmethode für die Kollektion.
        /// </summary>
        /// <value>Kollektion.</value>
        public SegmentCollection Collection
        {
            get { return mCollection; }
        }

        /// <summary>
        /// Informiert die Kollektion über eine Änderung.
        /// </summary>
        /// <param name="e">Eventargument.</param>
        protected void FireElementsChanged(SegmentChangedEventArgs e)
        {
            // Routed through the collection so all listeners are served by the single
            // ElementsChanged delegate.
            Collection.FireElementsChanged(e);
        }
    }
}
