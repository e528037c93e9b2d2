/*
 * Base for model classes that raise PropertyChanged, where each notification first sets
 * mHasChanges so subclasses can tell that cached data is stale, then passes the event to
 * EventSupport.FireEvent.
 */
using System.ComponentModel;
using System.Reflection;

namespace Vector.OBVETEC.WaveformEditor.Model
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// True if a property has changed
        /// </summary>
        protected bool mHasChanges;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            mHasChanges = true;
            PropertyChangedEventHandler handler = PropertyChanged;
            EventSupport.FireEvent(handler, this, new PropertyChangedEventArgs(name));
        }

        protected void OnPropertyChanged(MethodBase methodBase)
        {
            // Drops the first four characters of the method name, e.g. a setter named set_Duration
            // yields Duration; a name shorter than four characters throws.
            OnPropertyChanged(methodBase.Name.Substring(4));
        }

        protected NotifyPropertyChanged() {}
    }
}
