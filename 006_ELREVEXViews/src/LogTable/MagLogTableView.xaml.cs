/*
 * Shows magnetometer readings in two WPF grids: a scrolling review grid holding every reading in
 * time order and a "now" grid holding only the latest few. The columns come from the model's
 * series list and are filtered by the instrument structure. The same definitions build a separate
 * column object for each grid, and reordering a column in one grid is mirrored in the other by
 * binding path. Readings arrive through LoadReadings for a full reload or AddReading for live
 * data. currentRowCount, recomputed whenever the lower pane's height changes, decides how many
 * rows the now grid keeps. ResetColumns needs Model to be set first, so it runs on Loaded and
 * whenever Model is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Brushes = System.Windows.Media.Brushes;
using Thumb = System.Windows.Controls.Primitives.Thumb;

namespace ELREVEX.Views.LogTable
{
    public partial class MagLogTableView : IMagLogTableView
    {
        #region Member Variables

        /// <summary>
        /// Looked up once in SetStyles; EnterNowMode and ExitNowMode swap the review grid between
        /// these pairs.
        /// </summary>
        private Style logCellNowStyle;
        private Style logRowNowStyle;
        private Style logRowStyle;
        private Style rightCellStyle;

        private const double LargeFontSize = 18;
        private const double SmallFontSize = 12;
        private const double DefaultRowHeight = 24;
        private MenuItem useSmallFontMenuItem;
        private MenuItem showDeletedMenuItem;
        private MenuItem delMenuItem;
        private MenuItem undeleteMenuItem;
        private MenuItem undeleteAllMenuItem;
        private MenuItem resetColumnsMenuItem;

        /// <summary>
        /// Read by ApplyTextSize after every column rebuild, so the chosen size survives
        /// ResetColumns.
        /// </summary>
        public TableTextSize TableTextSize { get; private set; } = TableTextSize.Small;
        /// <summary>
        /// Upper bound for currentRowCount when LowerGrid_SizeChanged recomputes it.
        /// </summary>
        public double MaxNowReadings {get;set;} = 25;
        #endregion Member Variables
        #region Constructors

        /// <summary>
        /// SetStyles uses FindResource, so the four styles must be resolvable once
        /// InitializeComponent has run. Columns and the context menu wait for Loaded because both
        /// depend on Model.
        /// </summary>
        public MagLogTableView()
        {
            InitializeComponent();
            SetStyles();
            this.Loaded += MagLogTableView_Loaded;
        }

        /// <summary>
        /// Large text keeps the widths the column definitions produced and only changes the font
        /// and row height.
        /// </summary>
        private void UseLargeText()
        {
            TableTextSize = TableTextSize.Large;
            SetTextSize(LargeFontSize);
            RowHeight = DefaultRowHeight;
        }

        private void UseSmallText()
        {
            TableTextSize = TableTextSize.Small;
            SetTextSize(SmallFontSize);
            // Scales widths by two thirds. ResetColumns always rebuilds the columns first, so the
            // scaling starts from fresh widths and does not compound across toggles.
            ScaleColumnWidths(0.6666666666666666);
            RowHeight = 16;
        }

        private void SetTextSize(double size)
        {
            CurrentReadingsDataGrid.FontSize = size;
            ReadingsDataGrid.FontSize = size;
        }

        private void ScaleColumnWidths(double scale)
        {
            foreach (DataGridColumn c in ReadingsDataGrid.Columns)
            {
                // A column is never narrower than 7 pixels per header character. For example, a
                // 120-pixel column headed "Time" becomes max(28, 80) = 80.
                c.Width = new DataGridLength(Math.Max(c.Header.ToString().Length*7,c.Width.Value*scale));
            }
            foreach (DataGridColumn c in CurrentReadingsDataGrid.Columns)
            {
                c.Width = new DataGridLength(Math.Max(c.Header.ToString().Length * 7, c.Width.Value * scale));
            }
            return;
        }

        /// <summary>
        /// Order matters: both grids are emptied, rebuilt from the current series list, and only
        /// then resized, because ScaleColumnWidths works on the new columns.
        /// </summary>
        public void ResetColumns()
        {
            ClearColumns(ReadingsDataGrid);
            ClearColumns(CurrentReadingsDataGrid);
            var colDefs = GetUpdatedColumnDefinitions();
            AddColumnsToDataGrid(colDefs);
            ApplyTextSize();
        }
        private void ApplyTextSize()
        {
            if (TableTextSize == TableTextSize.Small)
                UseSmallText();
            else
                UseLargeText();
        }

        /// <summary>
        /// Builds the columns and attaches a context menu to the review grid only. The now grid
        /// gets no menu.
        /// </summary>
        private void MagLogTableView_Loaded(object sender, RoutedEventArgs e)
        {
            ResetColumns();
            useSmallFontMenuItem = new MenuItem
            {
                Header = "Use Large Font",
                ToolTip = "Use a large font to show table data"
            };
            useSmallFontMenuItem.Click += UseSmallFontMenuItem_Click;

            resetColumnsMenuItem = new MenuItem
            {
                Header = "Reset Column Order",
                ToolTip = "Reset to use the default column order."
            };
            resetColumnsMenuItem.Click += ResetColumnsMenuItem_Click;

            showDeletedMenuItem = new MenuItem {Header= Model.ShowDeleted ? "Hide deleted" : "ShowDeleted", ToolTip = "Show deleted readings in gray." };
            showDeletedMenuItem.Click += ShowDeletedMenuItemClick;

            delMenuItem = new MenuItem { Header = "Delete", ToolTip = "Delete the selected readings." };
            delMenuItem.Click += DeleteMenuItemOnClick;
            undeleteMenuItem = new MenuItem { Header = "Undelete", ToolTip = "Restore the selected readings." };
            undeleteMenuItem.Click += UndeleteMenuItemOnClick;
            undeleteAllMenuItem = new MenuItem { Header = "Undelete All", ToolTip = "Restore deleted readings in the whole survey." };
            undeleteAllMenuItem.Click += UndeleteAllMenuItemOnClick;
            var contextMenu = new ContextMenu();
            contextMenu.Opened += ContextMenu_Opened;
            contextMenu.Items.Add(useSmallFontMenuItem);
            contextMenu.Items.Add(resetColumnsMenuItem);
            contextMenu.Items.Add(showDeletedMenuItem);
            contextMenu.Items.Add(delMenuItem);
            contextMenu.Items.Add(undeleteMenuItem);
            contextMenu.Items.Add(undeleteAllMenuItem);
            ReadingsDataGrid.ContextMenu = contextMenu;
        }

        private void ResetColumnsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ResetColumns();
        }

        /// <summary>
        /// The header is built from the size in force before the switch. ResetColumns then applies
        /// the new size through ApplyTextSize.
        /// </summary>
        private void UseSmallFontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (TableTextSize == TableTextSize.Large)
            {
                useSmallFontMenuItem.Header = "Use " + Enum.GetName(typeof(TableTextSize), TableTextSize) + " font";
                useSmallFontMenuItem.ToolTip = "Use a large font to show table data";
                TableTextSize = TableTextSize.Small;
                ResetColumns();
            }
            else
            {
                useSmallFontMenuItem.Header = "Use " + Enum.GetName(typeof(TableTextSize), TableTextSize) + " font";
                useSmallFontMenuItem.ToolTip = "Use a small font to show table data";
                TableTextSize = TableTextSize.Large;
                ResetColumns();
            }
        }

        /// <summary>
        /// Recomputes the enabled state on every opening. Delete needs at least one selected
        /// reading that is not deleted. Undelete needs deleted rows to be visible and at least one
        /// selected deleted reading.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            delMenuItem.IsEnabled = false;
            undeleteMenuItem.IsEnabled = false;
            if (ReadingsDataGrid.SelectedItems != null)
            {
                foreach (var o in ReadingsDataGrid.SelectedItems)
                {
                    if (o is MagReadingVO magReading && magReading.Deleted == null)
                    {
                        delMenuItem.IsEnabled = true;
                        break;
                    }
                }
                if (Model.ShowDeleted)
                    foreach (var o in ReadingsDataGrid.SelectedItems)
                    {
                        if (o is MagReadingVO magReading && magReading.Deleted!=null)
                        {
                            undeleteMenuItem.IsEnabled = true;
                            break;
                        }

                    }
                else
                    undeleteMenuItem.IsEnabled = false;

            }
        }

        /// <summary>
        /// Only flips the model flag and the menu state. Refreshing the rows is left to the model.
        /// </summary>
        private void ShowDeletedMenuItemClick(object sender, RoutedEventArgs e)
        {
            Model.ShowDeleted = !Model.ShowDeleted;
            showDeletedMenuItem.Header = Model.ShowDeleted ? "Hide deleted" : "Show Deleted";
            undeleteMenuItem.IsEnabled = Model.ShowDeleted;
        }

        public double RowHeight
        {
            get => (double)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        /// <summary>
        /// Defaults to DefaultRowHeight. The double-click and maximize logic use it as the size of
        /// one row.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight",
            typeof(double), typeof(MagLogTableView), new FrameworkPropertyMetadata(DefaultRowHeight, FrameworkPropertyMetadataOptions.None, OnRowHeightChanged));

        /// <summary>
        /// Forwards the static change callback to the instance hook below, which does nothing here
        /// and can be overridden.
        /// </summary>
        private static void OnRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagLogTableView)d).OnRowHeightChanged(e);
        }

        protected virtual void OnRowHeightChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Reads and writes DataContext directly. Assigning a model rebuilds the columns, so the
        /// model must already expose SeriesController and Mag.
        /// </summary>
        public IMagLogTablePresentationModel Model
        {
            get { return (IMagLogTablePresentationModel)this.DataContext; }
            set
            {
                this.DataContext = value;
                ResetColumns();
            }
        }

        #endregion Constructors

        #region Log Table

        /// <summary>
        /// The grids are filled through Items rather than an ItemsSource, which is why the rows can
        /// be added and cleared by hand here.
        /// </summary>
        public void Clear()
        {
            ReadingsDataGrid.Items.Clear();
            CurrentReadingsDataGrid.Items.Clear();
        }

        public void LoadReadings(IList<MagReadingVO> readings)
        {
            Clear();
            // The now pane receives only the rows whose position in the filtered sequence is
            // greater than the filtered count minus currentRowCount. For example, 100 readings with 10
            // now rows gives a start of 90, so positions 91 to 99 are added. The start is computed
            // from the filtered count.
            var filteredReadings = readings.Where(mr=>Model.ShowDeleted || !mr.Deleted.HasValue).ToList();
            // Uses the field currentRowCount, which was last set by LowerGrid_SizeChanged, or 10
            // before any resize.
            var nowReadingStart = filteredReadings.Count - currentRowCount;

            var c = 0;
            foreach (var r in filteredReadings)
            {
                ReadingsDataGrid.Items.Add(r);
                if (c > nowReadingStart)
                    CurrentReadingsDataGrid.Items.Add(r);
                c++;
            }
        }

        /// <summary>
        /// Deleted readings are dropped unless they are being shown. Accepted readings go into the
        /// review grid by time but are appended to the now grid in arrival order.
        /// </summary>
        public void AddReading(MagReadingVO magReading)
        {
            if (!Model.ShowDeleted && magReading.Deleted!=null)
                return;
            InsertIntoReadings(magReading);
            CurrentReadingsDataGrid.Items.Add(magReading);

            // Trims the oldest entries from the front so the now grid holds at most
            // currentRowCount rows.
            while (CurrentReadingsDataGrid.Items.Count > currentRowCount)
                CurrentReadingsDataGrid.Items.RemoveAt(0);
        }

        /// <summary>
        /// Keeps the review grid sorted by ReadingTime. It assumes the rows already present are
        /// sorted and scans backwards from the end, which is cheap when live readings arrive in
        /// order.
        /// </summary>
        public void InsertIntoReadings(ReadingVO mr)
        {

            if (ReadingsDataGrid.Items.Count == 0)
            {
                ReadingsDataGrid.Items.Add(mr);
                return;
            }

            // Fast path for the usual case of a reading newer than the last row. An equal time
            // falls through to the scan.
            if (mr.ReadingTime > (ReadingsDataGrid.Items[ReadingsDataGrid.Items.Count - 1] as ReadingVO)?.ReadingTime)
            {
                ReadingsDataGrid.Items.Add(mr);
                return;
            }

            var i = ReadingsDataGrid.Items.Count - 1;
            // Stops at the first row, counted from the end, whose time is not later than the new
            // one. A reading with an equal time is therefore placed after the existing ones. A row
            // that is not a ReadingVO yields a null comparison, which is false and also stops the
            // scan.
            while (i >= 0 && mr.ReadingTime < (ReadingsDataGrid.Items[i] as ReadingVO)?.ReadingTime)
            {
                i--;
            }

            if (i >= 0)
            {
                ReadingsDataGrid.Items.Insert(i + 1, mr);
            }
            else
            {
                ReadingsDataGrid.Items.Insert(0, mr);
            }
        }

        /// <summary>
        /// Every reading goes through AddReading, so the deleted filter and the now-grid trim apply
        /// to each one in turn.
        /// </summary>
        public void AddReadingBuffer(List<MagReadingVO> readingBuffer)
        {
            foreach (MagReadingVO readingVo in readingBuffer)
            {
                AddReading(readingVo);
            }
        }

        public void GotoRow(int rowIndex)
        {
            GotoRow(ReadingsDataGrid, rowIndex);
        }
        /// <summary>
        /// Hides the now grid and lets the review grid take over its styles and its horizontal
        /// scroll bar.
        /// </summary>
        public void EnterNowMode()
        {
            CurrentReadingsDataGrid.Visibility = Visibility.Collapsed;
            ReadingsDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            ReadingsDataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ReadingsDataGrid.CellStyle = logCellNowStyle;
            ReadingsDataGrid.RowStyle = logRowNowStyle;
        }

        /// <summary>
        /// Reverses EnterNowMode: the now grid becomes visible again and the review grid returns to
        /// right-aligned cells with a vertical scroll bar.
        /// </summary>
        public void ExitNowMode()
        {

            CurrentReadingsDataGrid.Visibility = Visibility.Visible;
            ReadingsDataGrid.CellStyle = rightCellStyle;
            ReadingsDataGrid.RowStyle = logRowStyle;
            ReadingsDataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            ReadingsDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Plain series columns are added before derived series columns, which gives the default
        /// column order that Reset Column Order returns to.
        /// </summary>
        private ColumnDefinitions GetUpdatedColumnDefinitions()
        {
            var retval = new ColumnDefinitions();
            retval.AddAllColumnDefinitions(Model.SeriesController.SeriesList);
           
            retval.AddDerivedSeriesColumns(Model.SeriesController.SeriesList);
            return retval;
        }

        private void AddColumnsToDataGrid(ColumnDefinitions colDefs)
        {
            foreach (var colDef in colDefs.Columns)
            {
                    // Each definition's filter decides against the instrument structure whether
                    // the column applies.
                    if (colDef.Filter.Invoke(Model.Mag.Structure))
                    {
                        var column = colDef.CreateDataGridColumn(this);
                        ReadingsDataGrid.Columns.Add(column);

                        // A second column object is created because a WPF column can belong to
                        // only one DataGrid.
                        var column2 = colDef.CreateDataGridColumn(this);
                        CurrentReadingsDataGrid.Columns.Add(column2);
                    }
            }
        }

        /// <summary>
        /// Resources are looked up on every call. TryFindResource returns null for a missing key,
        /// which clears the style instead of throwing.
        /// </summary>
        public void UpdateSamplingMode(bool isSampling)
        {
            if (isSampling)
            {
                CurrentReadingsDataGrid.CellStyle = (Style) TryFindResource("LogCellNowStyle");
                CurrentReadingsDataGrid.RowStyle = (Style) TryFindResource("LogRowNowStyle");
            }
            else
            {
                CurrentReadingsDataGrid.RowStyle = (Style)TryFindResource("LogRowNowNotSamplingStyle");
                CurrentReadingsDataGrid.CellStyle = (Style)TryFindResource("LogCellNowNotSamplingStyle");

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies the now grid's horizontal offset into the review grid so that the columns of both
        /// grids stay aligned.
        /// </summary>
        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            ReadingsDataGrid.Scroller.ScrollToHorizontalOffset(CurrentReadingsDataGrid.Scroller.HorizontalOffset);
        }

        private void SetStyles()
        {
            logCellNowStyle = (Style) FindResource("LogCellNowStyle");
            logRowNowStyle = (Style) FindResource("LogRowNowStyle");
            rightCellStyle = (Style) FindResource("RightCellStyle");
            logRowStyle = (Style) FindResource("LogRowStyle");
        }
        /// <summary>
        /// Exceptions from scrolling are swallowed, so the selection still changes even if the
        /// scroll fails.
        /// </summary>
        protected void GotoRow(DataGrid dg, int rowIndex)
        {
            dg.SelectedIndex = rowIndex;
            try
            {
                ScrollItemsIntoView(dg, dg.SelectedItem);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Scrolls only when the grid has rows and is visible.
        /// </summary>
        private static object ScrollItemsIntoView(DataGrid dg, object item)
        {
            if (null == item)
                return item;
            if (dg.Items.Count > 0 && dg.IsVisible)
                dg.ScrollIntoView(item); 
            return null;
        }

        /// <summary>
        /// Only a selected MagReadingVO is reported, by its reading time. Other selections are
        /// ignored.
        /// </summary>
        private void ReadingsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReadingsDataGrid.SelectedItem is MagReadingVO selectedReq)
                Model.NotifyPointSelectionChanged(selectedReq.ReadingTime);
        }

        #endregion Methods

        #region column related methods
        /// <summary>
        /// Clears each bound column's binding before removal, so the discarded columns no longer
        /// hold bindings.
        /// </summary>
        static void ClearColumns(DataGrid dg)
        {
            foreach (var c in dg.Columns)
            {
                if (c is DataGridBoundColumn bc)
                {
                    bc.Binding = null;
                    BindingOperations.ClearAllBindings(bc);
                }
            }
            dg.Columns.Clear();
        }
        #endregion

        private void CurrentReadingsDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void CurrentReadingsDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This prevents the 'now' table from being scrolled.
            e.Handled = true;
        }

        private void CurrentReadingsDataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Cancels the whole drag, not just this step, once the splitter would push either pane
        /// past its minimum.
        /// </summary>
        private void TableSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The height of SplitTablesGrid not taken by LowerGrid.
            var spaceAvailableForTwoGrids = SplitTablesGrid.ActualHeight - LowerGrid.ActualHeight;
            // Upward drag: it stops once the remaining space would reach the review row's
            // MinHeight.
            if (e.VerticalChange < 0 && spaceAvailableForTwoGrids + e.VerticalChange <= ReadingsDataGridRow.MinHeight)
            {
                (sender as GridSplitter)?.CancelDrag();
            }
            // Downward drag: it stops once that space plus the now grid's minimum would reach the
            // layout height left after LowerGrid's minimum.
            if (e.VerticalChange > 0 && spaceAvailableForTwoGrids + e.VerticalChange + CurrentReadingsDataGrid.MinHeight >= LayoutRoot.ActualHeight- LowerGrid.MinHeight)
            {
                (sender as GridSplitter)?.CancelDrag();
            }
        }

        /// <summary>
        /// Turns the current pixel heights into star weights so that a resize keeps the ratio. For
        /// example, rows of 300 and 100 pixels become 300* and 100*, which keeps 3:1. This also
        /// replaces the fixed pixel heights set by the maximize methods.
        /// </summary>
        private void SplitTablesGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CurrentReadingsDataGridRow.Height = new GridLength(CurrentReadingsDataGridRow.ActualHeight, GridUnitType.Star);
            ReadingsDataGridRow.Height = new GridLength(ReadingsDataGridRow.ActualHeight, GridUnitType.Star);
        }

        /// <summary>
        /// Number of rows the now grid keeps. It is used by LoadReadings and AddReading.
        /// </summary>
        int currentRowCount = 10;

        /// <summary>
        /// Only height changes matter. Rows already in the now grid are not trimmed here; the next
        /// AddReading or LoadReadings applies the new count.
        /// </summary>
        private void LowerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (e.HeightChanged)
            {
                if (CurrentReadingsDataGrid.Items.Count > 0)
                {
                    // Keeps the newest now-grid row in view after the resize.
                    var item = CurrentReadingsDataGrid.Items[CurrentReadingsDataGrid.Items.Count-1];
                    ScrollItemsIntoView(CurrentReadingsDataGrid,item);
                }
                // Row count that fits, using the now grid's own RowHeight, limited with Clamp to
                // 1..MaxNowReadings. For example, a 200-pixel pane with 16-pixel rows gives 12.5,
                // truncated to 12.
                currentRowCount = (int)(e.NewSize.Height / CurrentReadingsDataGrid.RowHeight).Clamp(1,MaxNowReadings);
            }
        }

        /// <summary>
        /// A pane counts as collapsed when it is no taller than 1.5 rows plus its minimum. A
        /// collapsed review pane leads to an even split. Otherwise a collapsed now pane gets
        /// maximized, and in all other cases the review pane is maximized.
        /// </summary>
        private void TableSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SplitTablesGrid.ActualHeight-LowerGrid.ActualHeight <= RowHeight*1.5 + ReadingsDataGridRow.MinHeight)
            {
                SplitPanesEqually();
                return;
            }

            if (CurrentReadingsDataGrid.ActualHeight <= RowHeight*1.5+CurrentReadingsDataGridRow.MinHeight)
                MaximizeNowPane();
            else
                MaximizeReviewPane();
        }

        public void SplitPanesEqually()
        {
            CurrentReadingsDataGridRow.Height = new GridLength(1, GridUnitType.Star);
            ReadingsDataGridRow.Height = new GridLength(1, GridUnitType.Star);
        }
        /// <summary>
        /// The review row is fixed at its minimum in pixels and the now row takes all remaining
        /// space.
        /// </summary>
        public void MaximizeNowPane()
        {
            var AutoHeight = ReadingsDataGridRow.MinHeight;
            CurrentReadingsDataGridRow.Height = new GridLength(1, GridUnitType.Star);
            ReadingsDataGridRow.Height = new GridLength(AutoHeight, GridUnitType.Pixel);
        }

        /// <summary>
        /// The now row is fixed at one row plus its minimum, and the review row takes the rest.
        /// </summary>
        public void MaximizeReviewPane()
        {
            var autoHeight = RowHeight+ CurrentReadingsDataGridRow.MinHeight;
            CurrentReadingsDataGridRow.Height = new GridLength(autoHeight, GridUnitType.Pixel);
            ReadingsDataGridRow.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Marks the button release as handled before the now grid's own handlers see it, as with
        /// the right button below.
        /// </summary>
        private void CurrentReadingsDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void CurrentReadingsDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same offset copy as HorizontalScrollBar_Scroll, so value changes not caused by a scroll
        /// event also keep the grids aligned.
        /// </summary>
        private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ReadingsDataGrid.Scroller.ScrollToHorizontalOffset(CurrentReadingsDataGrid.Scroller.HorizontalOffset);

        }

        /// <summary>
        /// Delete or Backspace deletes the selection, Ctrl+Shift+Z restores every deleted reading,
        /// and Ctrl+Z undoes a delete. The modifiers are compared for exact equality, so extra
        /// modifier keys match none of the branches.
        /// </summary>
        private void ReadingsDataGrid_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Shows a wait cursor while the model works and sets the hand cursor afterwards.
            Cursor = Cursors.Wait;
            if (e.Key == Key.Delete || e.Key==Key.Back)
            {
                if (ReadingsDataGrid.SelectedItems.Count>0)
                {
                    Model.DeleteReadings(ReadingsDataGrid.SelectedItems);
                }
            }
            else
            if (e.Key == Key.Z && Keyboard.Modifiers==(ModifierKeys.Control|ModifierKeys.Shift))
            {
               Model.UndeleteAll();
            }
            else
            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Model.UndoDelete();
            }
            Cursor = Cursors.Hand;
        }

        private void DeleteMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            Model.DeleteReadings(ReadingsDataGrid.SelectedItems);
        }
        private void UndeleteMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            Model.UndeleteSelected(ReadingsDataGrid.SelectedItems);
        }
        private void UndeleteAllMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            Model.UndeleteAll();
        }

        /// <summary>
        /// Whichever grid the user reorders, the same column is moved in the other grid.
        /// </summary>
        private void ReadingsDataGrid_OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (sender is MyDataGrid dg)
            {
                var otherDg = dg==CurrentReadingsDataGrid ? ReadingsDataGrid : CurrentReadingsDataGrid;
                CopyColumnOrder(e.Column as DataGridBoundColumn, otherDg);
            }
        }

        /// <summary>
        /// Columns are matched by binding path. Columns without a Binding path are not mirrored.
        /// </summary>
        void CopyColumnOrder(DataGridBoundColumn theCol, MyDataGrid toGrid)
        {
            if (theCol == null || toGrid == null)
                return;
            var colPath = (theCol.Binding as Binding)?.Path.Path;
            if (colPath == null) return;

            var matchingCol = toGrid.Columns.FirstOrDefault(col =>
                ((col as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path == colPath);

            if (matchingCol != null)
            {
                // Copies only this column's DisplayIndex. The other grid then shifts its remaining
                // columns to make room.
                matchingCol.DisplayIndex = theCol.DisplayIndex; // Sync column order
                toGrid.InvalidateVisual();
                toGrid.UpdateLayout();
            }
        }

    }
}
