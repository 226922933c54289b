// Stands in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the DragDrop attached properties
// IsDragSource, IsDropTarget and DropHandler. A drag source ItemsControl starts a WPF drag with its
// selected item(s); a drop target hands DragOver/Drop to its IDropTarget and takes back the Effects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        const string DataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        static ItemsControl _dragSource;
        static object _dragItem;
        static Point _dragStart;

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= DropTarget_DragOver;
            element.DragOver -= DropTarget_DragOver;
            element.Drop -= DropTarget_Drop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += DropTarget_DragOver;
                element.DragOver += DropTarget_DragOver;
                element.Drop += DropTarget_Drop;
            }
        }

        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            _dragItem = ItemAt(itemsControl, e.OriginalSource as DependencyObject);
            _dragSource = _dragItem == null ? null : itemsControl;
            _dragStart = e.GetPosition(itemsControl);

            // Pressing an item of a multi-selection keeps the selection so it can all be dragged;
            // a press that starts no drag selects that item alone on mouse up.
            if (itemsControl is ListBox listBox && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(_dragItem)
                && Keyboard.Modifiers == ModifierKeys.None)
            {
                e.Handled = true;
            }
        }

        static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragSource == sender && sender is ListBox listBox && listBox.SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                listBox.SelectedItem = _dragItem;
            }
            _dragSource = null;
        }

        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            if (_dragSource != itemsControl || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var delta = e.GetPosition(itemsControl) - _dragStart;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _dragSource = null;

            var items = itemsControl is ListBox listBox && listBox.SelectedItems.Contains(_dragItem)
                ? listBox.SelectedItems.Cast<object>().ToList()
                : new List<object> { _dragItem };
            object data = items.Count == 1 ? items[0] : items;
            // Only Move is offered as an allowed effect, and the data is the single item itself or
            // a List<object>. The default drag handler of gong-wpf-dragdrop offers Copy and Move.
            System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(DataFormat, data), DragDropEffects.Move);
        }

        static void DropTarget_DragOver(object sender, DragEventArgs e) => HandleDrop(sender, e, false);

        static void DropTarget_Drop(object sender, DragEventArgs e) => HandleDrop(sender, e, true);

        static void HandleDrop(object sender, DragEventArgs e, bool drop)
        {
            var element = (FrameworkElement)sender;
            // With no DropHandler set, this stub takes the element's DataContext if it is an
            // IDropTarget, and with neither it returns and leaves the event unhandled.
            // gong-wpf-dragdrop does not look at the DataContext; it falls back to its default
            // drop handler.
            var handler = GetDropHandler(element) ?? element.DataContext as IDropTarget;
            if (handler == null)
            {
                return;
            }
            var dropInfo = new DropInfo
            {
                Data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : null,
                TargetItem = element is ItemsControl itemsControl ? ItemAt(itemsControl, e.OriginalSource as DependencyObject) : null
            };
            if (drop)
            {
                handler.Drop(dropInfo);
            }
            else
            {
                handler.DragOver(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>The data of this ItemsControl's item container holding the element, or null.</summary>
        static object ItemAt(ItemsControl itemsControl, DependencyObject element)
        {
            var container = element == null ? null : ItemsControl.ContainerFromElement(itemsControl, element);
            return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        }

        class DropInfo : IDropInfo
        {
            public object Data { get; set; }
            public object TargetItem { get; set; }
            /// <summary>
            /// A handler may set this, but nothing in this stub reads it, so no adorner is drawn.
            /// gong-wpf-dragdrop shows the adorner type over the drop target.
            /// </summary>
            public Type DropTargetAdorner { get; set; }
            public DragDropEffects Effects { get; set; }
        }
    }
}
