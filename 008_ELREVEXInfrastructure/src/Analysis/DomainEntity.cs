/*
 * Gives derived entities change notification: SetProperty stores a new value and raises
 * PropertyChanged with the calling property's name, but only when the value differs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ELREVEX.Infrastructure.Analysis;

public abstract class DomainEntity : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Equal values under the type's default comparer skip both the assignment and the event.
        if (!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
