// Stands in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the drop handler interface, the
// drop information a handler reads and answers, and the two drop target adorners.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// A drop handler: DragOver sets Effects (and an adorner) to accept the data, Drop does the move.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged data: one item, or a List&lt;object&gt; when several were dragged.</summary>
        object Data { get; }

        /// <summary>The item under the mouse in the target ItemsControl.</summary>
        object TargetItem { get; }

        /// <summary>The adorner type shown over the target (see DropTargetAdorners).</summary>
        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }
}
