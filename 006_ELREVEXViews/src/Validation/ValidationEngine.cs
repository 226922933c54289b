/*
 * Rules are registered per property name. ValidateProperty replaces that property's message list
 * with the failures of a fresh run and raises ErrorsChanged when errors existed before or exist
 * now; GetErrors reads the stored lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationSystem
{
    /// <summary>
    /// Runs the validation rules listed under each property name and keeps the error messages
    /// per property, for a view model's INotifyDataErrorInfo.
    /// </summary>
    public class ValidationEngine
    {
        public Dictionary<string, List<ValidationRule>> ValidationRules { get; } =
            new Dictionary<string, List<ValidationRule>>();

        public Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        public bool HasErrors => Errors.Any();

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void ValidateProperty(object value, string propertyName)
        {
            // A property with no registered rules is left alone and keeps any errors already
            // stored for it.
            if (!ValidationRules.TryGetValue(propertyName, out var rules))
                return;

            var messages = rules.Select(rule => rule.Validate(value, CultureInfo.CurrentCulture))
                .Where(result => !result.IsValid)
                .Select(result => result.ErrorContent?.ToString())
                .ToList();

            // An empty list is never stored, so HasErrors is true only while some property has a
            // message. For example, a property that failed before and now passes is removed and
            // raises one event, while one that passed both times raises none.
            bool hadErrors = Errors.Remove(propertyName);
            if (messages.Any())
                Errors[propertyName] = messages;
            if (hadErrors || messages.Any())
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns a new flat list of every property's messages; an
            // unknown name returns null.
            if (string.IsNullOrEmpty(propertyName))
                return Errors.Values.SelectMany(x => x).ToList();
            return Errors.TryGetValue(propertyName, out var messages) ? messages : null;
        }
    }
}
