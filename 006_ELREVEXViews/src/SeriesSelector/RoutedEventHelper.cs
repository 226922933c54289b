using System.Windows;

namespace ELREVEX.Views.SeriesSelector
{
    /// <summary>
    /// Raises a routed event on any element that can carry one (a UIElement or a ContentElement).
    /// </summary>
    internal static class RoutedEventHelper
    {
        internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            if (target is UIElement element)
            {
                element.RaiseEvent(args);
            }
            else if (target is ContentElement contentElement)
            {
                contentElement.RaiseEvent(args);
            }
        }
    }
}
