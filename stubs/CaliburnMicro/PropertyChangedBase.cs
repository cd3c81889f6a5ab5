// Stand-in for Caliburn.Micro 2.x/3.x PropertyChangedBase. Changes are raised synchronously on the calling
// thread. NotifyOfPropertyChange, OnPropertyChanged and the event are virtual so that a subclass that is also
// a ReactiveUI object can route the notifications through its own machinery.
using System.ComponentModel;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChangedEx
    {
        public PropertyChangedBase()
        {
            IsNotifying = true;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public bool IsNotifying { get; set; }

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            if (IsNotifying)
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
