/*
 * Chooses the WPF item template for each log line by looking for the direction prefixes that
 * SerialPortMonitorBase defines. Lines with none of those prefixes get LastTemplate, or the note
 * template when LastTemplate is null.
 */
using System.Windows.Controls;
using System.Windows;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    public class LogListItemTemplateSelector : DataTemplateSelector
    {
        protected DataTemplate LastTemplate;

        /// <summary>
        /// Items are expected to be strings and the container a FrameworkElement, since both casts
        /// are used without null checks; FindResource looks the template up from the container
        /// outward.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            var stringItem = item as string;
            // This test must come before the ToPrefix test, because "Log<--|" contains "<--|" and
            // would otherwise get the "to" template.
            if (stringItem.Contains(SerialPortMonitorBase.ToLogPrefix))
            {
                // time-stamp item
                return element.FindResource("LogListNoteItemTemplate") as DataTemplate;
            }
            if (stringItem.Contains(SerialPortMonitorBase.FromPrefix))
            {
                return element.FindResource("LogListFromItemTemplate") as DataTemplate;
            }
            if (stringItem.Contains(SerialPortMonitorBase.ToPrefix))
            {
                return element.FindResource("LogListToItemTemplate") as DataTemplate;
            }
            // Reached only by lines with no known prefix, such as continuation text.
            if (LastTemplate == null)
            {
                return element.FindResource("LogListNoteItemTemplate") as DataTemplate;
            }
            return LastTemplate;
        }
    }
}
