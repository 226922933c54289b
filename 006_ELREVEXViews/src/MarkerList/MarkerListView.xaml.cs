/*
 * Code-behind for the marker list: it turns mouse, keyboard and context-menu input into calls on
 * the MarkerListViewModel in DataContext, and keeps the undo and redo buttons in step with
 * CommandHistory. Selection changes from either list go through ChangeSelectionCommand while
 * GroupListView's handler is detached. The wheel and drag handlers scroll ScrollView by hand and
 * share _verticalOffset: a left press records it, and each drag-over step moves from it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;

namespace ELREVEX.Views.MarkerList;

public partial class MarkerListView : UserControl, IMarkerListView
{
    /// <summary>
    /// Wraps DataContext; the getter yields null when DataContext holds anything other than a
    /// MarkerListViewModel.
    /// </summary>
    public MarkerListViewModel ViewModel
    {
        get => DataContext as MarkerListViewModel;
        set => DataContext = value;
    }
    
    Point _scrollMousePoint;
    double _verticalOffset;

    public MarkerListView()
    {
        InitializeComponent();

        CommandHistory.UndoRedoHistoryChangedEvent += CommandHistoryOnUndoRedoHistoryChangedEvent;
    }
    
    private void MainContextMenu_OnOpened(object sender, RoutedEventArgs e)
    {
        // Checked each time the menu opens, so export is offered only while at least one group is
        // selected.
        ExportSelectedGroupsMenuItem.IsEnabled = ViewModel.GetSelectedMarkerGroupVMs().Count > 0;
    }

    void GroupListView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A press whose hit visual is not itself a ListViewItem clears every selection.
        if (VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit.GetType() != typeof(ListViewItem))
        {
            ViewModel.ClearSelectionsCommand.Execute();
        }
    }

    /// <summary>
    /// Occurs when any of the list objects are selected.  The most common way to detect the list view going from no selections
    /// to locations selected via keyboard command.  Keyboard can also go from selections to no selections via clearing
    /// however mouse click clearing is prevented by GroupListView_OnMouseLeftButtonDown().
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void GroupListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        //prevent the following SelectionChanged event.
        GroupListView.SelectionChanged -= GroupListView_SelectionChanged;
        // Detaching first keeps selection changes made by the command from re-entering this
        // handler; reattaching afterwards restores normal tracking.
        ViewModel.ChangeSelectionCommand.Execute(e);
        GroupListView.SelectionChanged += GroupListView_SelectionChanged;
    } 
    
    void GroupedItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        //prevent the following SelectionChanged event.
        GroupListView.SelectionChanged -= GroupListView_SelectionChanged;
        // The grouped items list uses the same command, with GroupListView's handler suspended so
        // selection the command pushes into that list is not forwarded again.
        ViewModel.ChangeSelectionCommand.Execute(e);
        GroupListView.SelectionChanged += GroupListView_SelectionChanged;
    }

    void GroupListView_KeyDown(object sender, KeyEventArgs e)
    {
        // Delete and F2 map to the view model's commands; other keys pass through unhandled.
        var vm = (sender as ListView).DataContext as MarkerListViewModel;
        switch (e.Key)
        {
            case Key.Delete:
                vm.DeleteCommand.Execute();
                break;
            case Key.F2:
                vm.EditCommand.Execute();
                break;
        }
    }
    
    void RootPanel_OnKeyUp(object sender, KeyEventArgs e)
    {
    }
    
    /// <summary>
    /// Replaces the default wheel step: Delta is an int, so a typical notch of 120 moves 12 units,
    /// and a positive Delta (wheel up) lowers the offset.
    /// </summary>
    private void ScrollView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        (sender as ScrollViewer).ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset - e.Delta / 10);
        e.Handled = true;
    }
    
    private void GroupedItemsListView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _verticalOffset = ScrollView.VerticalOffset;
    }
    
    void Scroll_OnPreviewDragOver(object sender, DragEventArgs e)
    {
        _scrollMousePoint = e.GetPosition(ScrollView);
        // Within 20 units of the top edge, each drag-over step scrolls up by 10 from the stored
        // offset (100 becomes 90), then reads the viewer's offset back as the next base; the
        // bottom band works the same way downward.
        if (_scrollMousePoint.Y < 20)
        {
            ScrollView.ScrollToVerticalOffset(_verticalOffset - 10);
            _verticalOffset = ScrollView.VerticalOffset;
        }

        if (_scrollMousePoint.Y > ScrollView.ActualHeight - 20)
        {
            ScrollView.ScrollToVerticalOffset(_verticalOffset + 10);
            _verticalOffset = ScrollView.VerticalOffset;
        }
    }

    void UndoButton_OnClick(object sender, RoutedEventArgs e)
    {
        SurveyCommands.UndoLastCommand.Execute(CommandScopes.All);
    }
    
    void RedoButton_OnClick(object sender, RoutedEventArgs e)
    {
        SurveyCommands.RedoLastCommand.Execute(CommandScopes.All);
    }

    void CommandHistoryOnUndoRedoHistoryChangedEvent(CommandHistoryChangedEventArgs args)
    {
        // Each button is enabled only when the history offers a command, and its tooltip names
        // that command by UiName.
        UndoButton.IsEnabled = args.CurrentUndoCommand != null;
        UndoButton.ToolTip = UndoButton.IsEnabled ? $"Undo {args.CurrentUndoCommand?.UiName}" : string.Empty;
        RedoButton.IsEnabled = args.CurrentRedoCommand != null;
        RedoButton.ToolTip = RedoButton.IsEnabled ? $"Redo {args.CurrentRedoCommand?.UiName}" : string.Empty;
    }
}
