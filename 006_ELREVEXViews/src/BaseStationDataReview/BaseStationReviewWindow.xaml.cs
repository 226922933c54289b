/*
 * Shows a table of MagReadingVO readings and forwards every edit to the presentation model held in
 * DataContext. Once the window is loaded, it attaches a context menu that hides the selected
 * readings, restores them, or restores all readings. The Delete key hides the time span from the
 * first to the last selected reading. Selecting a row reports its reading time to the model, and
 * the model drives the view back through Readings and SelectItem. The import, apply and clear
 * buttons each call a single model method.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

#endregion

namespace ELREVEX.Views.BaseStationDataReview;

public partial class BaseStationReviewWindow: IBaseStationReviewView
{
  /// <summary>
  /// Setting a new list clears the table selection through OnReadingsChanged; the default value is
  /// a null list.
  /// </summary>
  public static readonly DependencyProperty ReadingsProperty =
    DependencyProperty.Register("Readings", typeof (List<MagReadingVO>), typeof (BaseStationReviewWindow),
                                new FrameworkPropertyMetadata(default (List<MagReadingVO>), OnReadingsChanged));

  private MenuItem showDeletedMenuItem;
  private MenuItem delMenuItem;
  private MenuItem undeleteMenuItem;
  private MenuItem undeleteAllMenuItem;

  public BaseStationReviewWindow()
  {
    InitializeComponent();
    Loaded += BaseStationReviewWindow_Loaded;
  }

  /// <summary>
  /// Runs on every Loaded event, and each run builds new menu items and replaces the table's
  /// context menu.
  /// </summary>
  private void BaseStationReviewWindow_Loaded(object sender, RoutedEventArgs e)
  {
    this.delMenuItem = new MenuItem { Header = "Delete", ToolTip = "Delete the selected readings." };
    this.delMenuItem.Click += HideMenuItemOnClick;

    this.undeleteMenuItem = new MenuItem { Header = "Undelete", ToolTip = "Restore the selected readings." };
    this.undeleteMenuItem.Click += UndeleteMenuItemOnClick;

    this.undeleteAllMenuItem = new MenuItem { Header = "Undelete All", ToolTip = "Restore deleted readings in the whole survey." };
    this.undeleteAllMenuItem.Click += UndeleteAllMenuItemOnClick;

    var cm = new ContextMenu();
    cm.Items.Add(delMenuItem);
    cm.Items.Add(undeleteMenuItem);

    cm.Items.Add( undeleteAllMenuItem);
    this.CurrentReadingsTable.ContextMenu = cm;
  }

  private void UndeleteMenuItemOnClick(object sender, RoutedEventArgs e)
  {
    // Passes the selected rows in selection order; a selected item that is not a MagReadingVO
    // makes Cast throw InvalidCastException once the sequence is enumerated.
    this.Model.UnhideReadings(this.CurrentReadingsTable.SelectedItems.Cast<MagReadingVO>());
  }


  private void HideMenuItemOnClick(object sender, RoutedEventArgs e)
  {
    this.Model.HideReadings(this.CurrentReadingsTable.SelectedItems.Cast<MagReadingVO>());
  }

  private void UndeleteAllMenuItemOnClick(object sender, RoutedEventArgs e)
  {
    this.Model.UnhideAll();
  }

  public IBaseStationReviewPresentationModel Model
  {
    get { return (IBaseStationReviewPresentationModel)DataContext; }
    set { DataContext = value; }
  }

  public List<MagReadingVO> Readings
  {
    get { return (List<MagReadingVO>)GetValue(ReadingsProperty); }
    set { SetValue(ReadingsProperty, value); }
  }

  static void OnReadingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    var window = (BaseStationReviewWindow)d;
    var oldReadings = (List<MagReadingVO>)e.OldValue;
    // Reads the new list through the property, which already holds e.NewValue when the callback
    // runs.
    var newReadings = window.Readings;
    window.OnReadingsChanged(oldReadings, newReadings);
  }

  protected virtual void OnReadingsChanged(List<MagReadingVO> oldReadings, List<MagReadingVO> newReadings)
  {
    // Clears the selection so no rows from the previous list stay selected, and asks the table to
    // redraw.
    CurrentReadingsTable.UnselectAll();
    CurrentReadingsTable.InvalidateVisual();
  }

  public Panel PlotHolder
  {
    get { return plotHolder; }
  }

  public SeriesSelector.SeriesSelectorView SeriesSelector
  {
    get { return seriesSelector; }
  }

  public void SelectItem(int index)
  {
    // When the index selects no row, SelectedItem is null and the scroll is skipped.
    CurrentReadingsTable.SelectedIndex = index;
    if (CurrentReadingsTable.SelectedItem != null)
    {
      CurrentReadingsTable.ScrollIntoView(CurrentReadingsTable.SelectedItem);
    }
  }

  private void SeriesSelector_Expanded(object sender, RoutedEventArgs e)
  {
    // Auto width lets the column follow the selector as it expands, collapses or resizes its
    // sublist, capped at the selector's MaxWidth. The same two steps repeat in the next two
    // handlers.
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  private void SeriesSelector_Collapsed(object sender, RoutedEventArgs e)
  {
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  private void SeriesSelectorSublistSize_Changed(object sender, RoutedEventArgs e)
  {
    SelectorColumn.Width = new GridLength(1, GridUnitType.Auto);
    SelectorColumn.MaxWidth = SeriesSelector.MaxWidth;
  }

  private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
  {
    this.Model.ApplyCorrection();
  }

  private void ClearButton_OnClick(object sender, RoutedEventArgs e)
  {
    this.Model.ClearAll();
  }

  private void CurrentReadingsTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Only SelectedItem is reported; clearing the selection leaves it null and sends nothing.
    var selectedItem = CurrentReadingsTable.SelectedItem as MagReadingVO;
    if (selectedItem != null)
    {
      this.Model.NotifyPointSelectionChanged(selectedItem.ReadingTime);
    }
  }

  private void CurrentReadingsTable_OnPreviewKeyUp(object sender, KeyEventArgs e)
  {
    // The range runs from the first entry of SelectedItems to the last, and these follow the order
    // in which rows were picked, not their position in the table. A single selected row gives a
    // range whose start and end are the same reading time.
    if (e.Key == Key.Delete && this.CurrentReadingsTable.SelectedItems.Count > 0)
    {
      var mFirst = this.CurrentReadingsTable.SelectedItems[0] as MagReadingVO;
      var last = this.CurrentReadingsTable.SelectedItems.Count - 1;
      var mLast = this.CurrentReadingsTable.SelectedItems[last] as MagReadingVO;
      if (mFirst != null && mLast != null)
      {
        var range = new DateRange(mFirst.ReadingTime, mLast.ReadingTime);
        this.Model.HideRange(range);
      }
    }
  }

  private void BaseStationReviewWindow_OnClosing(object sender, CancelEventArgs e)
  {
  }

  private void ImportButton_OnClick(object sender, RoutedEventArgs e)
  {
    this.Model.ImportBaseStationData();
  }
}
