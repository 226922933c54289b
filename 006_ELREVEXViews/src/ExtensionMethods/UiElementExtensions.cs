/*
 * Blocks until the element's dispatcher runs an empty delegate at Render priority, so queued work
 * at that priority or higher runs first.
 */
using System;
using System.Windows;

namespace ELREVEX.Views.ExtensionMethods
{
    public static class UiElementExtensions
    {
        private static Action EmptyDelegate = delegate () { return; };
        public static void ForceRender(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
