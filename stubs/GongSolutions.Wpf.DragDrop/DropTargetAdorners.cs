// Stands in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): DropTargetAdorners and the
// adorners it names.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        /// <summary>Highlights the whole target item (dropping into it).</summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>Draws a line where the dropped item will be inserted.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    public class DropTargetHighlightAdorner : Adorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF)),
                new Pen(Brushes.DodgerBlue, 1), rect);
        }
    }

    public class DropTargetInsertionAdorner : Adorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var width = AdornedElement.RenderSize.Width;
            // This stub always draws the line along the top edge of the adorned element, while the
            // library draws it at the insertion point of the drop.
            drawingContext.DrawLine(new Pen(Brushes.Gray, 2), new Point(0, 0), new Point(width, 0));
        }
    }
}
