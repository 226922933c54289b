/*
 * Prism event and payload recording one status change: when it happened, which property changed
 * and its new value as a string.
 */
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// pub/sub event dispatched when a model property is updated which affects the Dashboard.
    /// </summary>
    public class MagStatusChangedEvent : PubSubEvent<MagStatusChangedEventArgs> { }

    public class MagStatusChangedEventArgs
    {
        public MagStatusChangedEventArgs(DateTime changeTime, string propertyName, string value)
        {
            ChangeTime = changeTime;
            PropertyName = propertyName;
            Value = value;
        }

        public DateTime ChangeTime { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Joins the three values with commas, for example "ChangeTime,Battery,12.5". ChangeTime
        /// uses DateTime's default current-culture format, and no field is quoted or escaped.
        /// </summary>
        public override string ToString()
        {
            return $"{ChangeTime},{PropertyName},{Value}";
        }
    }
}
