using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace alroVel
{
    /// <summary>
    /// Base of the classes that tell of their property changes. Handlers are held weakly, as in
    /// every dravivioWeakEvent.
    /// </summary>
    public class dravivioPropertyChangeNotificator : dravivioEventRaiser, INotifyPropertyChanged
    {
        private dravivioWeakEvent<PropertyChangedEventHandler> _PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            CallEvent(_PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
