/*
 * Turns one user setting into a bindable value. The constructor reads the value from
 * UserSettings.Default by the setting's name. Each later assignment to Value goes through
 * SetValue. When the value really changes, SetValue raises PropertyChanged, writes the value back
 * under the same key and saves the whole settings store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Runtime.CompilerServices;
using Prism.Events;
using ELREVEX.Infrastructure.Properties;

namespace ELREVEX.Views.Settings
{
    /// <summary>
    /// Wraps one user setting; its current value is read from and written to UserSettings.Default
    /// and saved on every change.
    /// </summary>
    public class BindableSettingsProperty : INotifyPropertyChanged
    {
        private SettingsProperty _backingProperty;
        private IEventAggregator _eventAggregator;
        private object _value;

        public string DisplayName { get; }

        /// <summary>
        /// The backing setting's name, used both for the read in the constructor and for the write
        /// in SaveProperty.
        /// </summary>
        public string Key => _backingProperty.Name;
        public Type PropertyType => _backingProperty.PropertyType;
        public object Value
        {
            get => _value;
            set => SetValue(ref _value, value);
        }

        public BindableSettingsProperty(SettingsProperty baseProperty)
        {
            _backingProperty = baseProperty;
            // Goes through SetValue, so the stored value is written back and saved straight away
            // during construction.
            Value = UserSettings.Default[baseProperty.Name];
        }

        public object GetTypedValue()
        {
            return (ValueType)Value;
        }

        private void SaveProperty()
        {
            UserSettings.Default[Key] = Value;
            UserSettings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public void SetValue<T>(ref T backingField,
            T value, [CallerMemberName] string propName = null)
        {
            // Equal values return early with no event and no save. For example, a stored null
            // matches the initial null of _value, so constructing with it saves nothing.
            if (EqualityComparer<T>.Default.Equals(backingField, value))
            {
                return;
            }

            backingField = value;
            // Listeners hear of the new value before the store is written and saved.
            OnPropertyChanged(propName);
            SaveProperty();
        }
    }
}
