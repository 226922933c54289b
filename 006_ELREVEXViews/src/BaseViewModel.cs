using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ELREVEX.Views
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a setter changes its backing field.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Stores the value and raises the change only when it differs from the field.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propName);
            return true;
        }
    }
}
