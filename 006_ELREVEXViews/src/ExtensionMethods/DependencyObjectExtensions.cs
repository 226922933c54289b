/*
 * Walks a visual tree depth-first and lazily yields every descendant of type T, each before its
 * own descendants. The starting object itself is not tested, and a null start gives an empty
 * sequence.
 */
namespace ELREVEX.Views.ExtensionMethods
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public static class DependencyObjectExtensions
    {
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                    if (ithChild is T t) { yield return t; }
                    foreach (T childOfChild in FindVisualChildren<T>(ithChild)) { yield return childOfChild; }
                }
            }
            else
            {
                yield break;
            }
        }
    }
}
