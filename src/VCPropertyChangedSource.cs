/*
 * Base class whose subclasses raise INotifyPropertyChanged notifications by passing a property
 * name to ChangedProperty; with no subscribers the call does nothing.
 */
using System.ComponentModel;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCPropertyChangedSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void ChangedProperty(string propertyChanged)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyChanged));
        }
    }
}
