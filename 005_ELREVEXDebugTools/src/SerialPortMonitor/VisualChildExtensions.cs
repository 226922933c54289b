using System.Windows;
using System.Windows.Media;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// Finds parts of a control's applied template, such as the ScrollViewer inside a ListBox.
    /// </summary>
    public static class VisualChildExtensions
    {
        /// <summary>
        /// The first visual descendant of type T, searched depth first; null when there is none
        /// (e.g. before the template is applied).
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                var descendant = child.GetVisualChild<T>();
                if (descendant != null)
                    return descendant;
            }

            return null;
        }
    }
}
