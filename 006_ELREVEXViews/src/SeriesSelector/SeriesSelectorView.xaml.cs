/*
 * Code-behind for a WPF panel that lists plot series in six sublists, lets the user select series,
 * and scales, offsets, derives, edits and deletes them. Control handlers forward their work to the
 * presentation model held as DataContext. The view itself sizes its MaxWidth, shows or hides
 * sublists and the scale header, and raises bubbling Collapsed, Expanded and SublistSizeChanged
 * events so ancestors can re-lay out. The scale slider springs back: each move is applied as a
 * delta, then the thumb is snapped to zero, and the droppingThumb flag stops that snap from being
 * applied as a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Analysis;

namespace ELREVEX.Views.SeriesSelector {
  /// <summary>
  ///   View for the series selector, which allows the user to select which series
  ///   appear on the plot and adjust the scale and offset of the displayed series.
  /// </summary>

  public partial class SeriesSelectorView : UserControl, ISeriesSelectorView {
    /// <summary>
    ///   Identifies the <see cref="ShowMarkerSublist" />
    ///   dependency property
    /// </summary>

    public static readonly DependencyProperty ShowMarkerSublistProperty =
      DependencyProperty.Register(
        "ShowMarkerSublist",
        typeof(bool),
        typeof(SeriesSelectorView),
        new FrameworkPropertyMetadata(true, OnShowMarkerSublistChanged));

    public SeriesSelectorView() {
      // Defaults that feed the MaxWidth sums in the expand handlers; they are plain properties and
      // can be changed after construction.
      ExpandedWidth  = 300;
      CollapsedWidth = 115;

      InitializeComponent();

      Loaded += SeriesSelectorView_Loaded;
    }

    private void SeriesSelectorView_Loaded(object sender, RoutedEventArgs e) {
      // Runs on Loaded so the named sublists from XAML exist before SelectorList is built from
      // them.
      SetSelectorVisibility(); 
    }

    public bool ShowMarkerSublist {
      get {
        return (bool)GetValue(ShowMarkerSublistProperty);
      }

      set {
        SetValue(ShowMarkerSublistProperty, value);
      }
    }

    /// <summary>
    /// Static metadata callback: forwards the old value and the current value to the virtual
    /// instance hook.
    /// </summary>
    private static void OnShowMarkerSublistChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var selectorView = (SeriesSelectorView)d;
      bool oldShowMarkerSublist = (bool)e.OldValue;
      bool newShowMarkerSublist = selectorView.ShowMarkerSublist;
      selectorView.OnShowMarkerSublistChanged(oldShowMarkerSublist, newShowMarkerSublist);
    }

    /// <summary>
    /// Empty by default; a subclass can override it to react to ShowMarkerSublist changes.
    /// </summary>
    protected virtual void OnShowMarkerSublistChanged(bool oldShowMarkerSublist, bool newShowMarkerSublist) {
    }

    public double ExpandedWidth { get; set; }
    public double CollapsedWidth { get; set; }

    /// <summary>
    /// Built lazily by InitializeSelectorList, normally on Loaded; the selection and expansion
    /// handlers read it without a null check.
    /// </summary>
    private List<SeriesSubList> SelectorList { get; set; }

    public ISeriesSelectorPresentationModel Model {
      // The model is the DataContext itself, so assigning Model replaces what every binding in the
      // view reads.
      get { return (ISeriesSelectorPresentationModel)DataContext; }
      set { DataContext = value; }
    }

    public void SetSelectorVisibility() {
      if (SelectorList == null) {
        InitializeSelectorList();
      }

      // A sublist with a null or empty ItemsSource is collapsed, for example DerivedSeriesSelector
      // before any derived series exists.
      foreach (var selector in SelectorList) {
        if (selector.ItemsSource == null || selector.ItemsSource.Count == 0) {
          selector.Visibility = Visibility.Collapsed;
        }
        else {
          selector.Visibility = Visibility.Visible;
        }
      }
    }

    public event RoutedEventHandler Collapsed {
      add {
        AddHandler(CollapsedEvent, value);
      }
      remove {
        RemoveHandler(CollapsedEvent, value);
      }
    }

    // This method raises the Collapsed event
    protected RoutedEventArgs RaiseCollapsedEvent() {
      return RaiseCollapsedEvent(this);
    }

    // For a given instance of the SeriesSelectorView this method raises the Collapsed event. 
    internal static RoutedEventArgs RaiseCollapsedEvent(DependencyObject target) {
      // With a null target nothing is raised and null is returned; otherwise the returned args let
      // the caller inspect Handled.
      if (target == null) {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = SeriesSelectorView.CollapsedEvent;

      RoutedEventHelper.RaiseEvent(target, args);
      return args;
    }

    /// <summary>
    /// Event for the thumb expansion state changed.
    /// </summary>
    public event RoutedEventHandler Expanded {
      add {
        AddHandler(ExpandedEvent, value);
      }
      remove {
        RemoveHandler(ExpandedEvent, value);
      }
    }

    /// <summary>
    /// Helper to raise the Expanded event.
    /// </summary>
    protected RoutedEventArgs RaiseExpandedEvent() {
      return RaiseExpandedEvent(this);
    }

    internal static RoutedEventArgs RaiseExpandedEvent(DependencyObject target) {
      if (target == null) {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = ExpandedEvent;

      RoutedEventHelper.RaiseEvent(target, args);
      return args;
    }

    public event RoutedEventHandler SublistSizeChanged {
      add {
        AddHandler(SublistSizeChangedEvent, value);
      }
      remove {
        RemoveHandler(SublistSizeChangedEvent, value);
      }
    }

    protected RoutedEventArgs RaiseSublistSizeChangedEvent() {
      return RaiseSublistSizeChangedEvent(this);
    }

    internal static RoutedEventArgs RaiseSublistSizeChangedEvent(DependencyObject target) {
      if (target == null) {
        return null;
      }

      RoutedEventArgs args = new RoutedEventArgs();
      args.RoutedEvent = SublistSizeChangedEvent;

      RoutedEventHelper.RaiseEvent(target, args);
      return args;
    }

    /// <summary>
    /// Bubble routing: raised on this view, each event travels up to its ancestors.
    /// </summary>
    public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeriesSelectorView));
    public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeriesSelectorView));
    public static readonly RoutedEvent SublistSizeChangedEvent = EventManager.RegisterRoutedEvent("SublistSizeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeriesSelectorView));

    private void InitializeSelectorList() {
      // The order sets which sublist each loop visits first; all six must be named elements in the
      // XAML.
      SelectorList = new List<SeriesSubList> { GradientsSelector, FieldsSelector, PositionSelector, AttitudeSelector, MetaDataSelector, DerivedSeriesSelector};
    }

    private void SeriesSelector_VisibilityChanged(
      object                            sender,
      RoutedEventArgs                   e) {
      Model.OnSeriesVisibilityChanged();
    }

    private void SeriesSelector_SelectionChanged(
      object                            sender,
      RoutedEventArgs                   e) {
      // The cast assumes this handler is wired only to SeriesSubList instances.
      var theSelector = (SeriesSubList)sender;

      // The comparison is exact: only Shift alone or Control alone keeps selections in other
      // sublists; Shift+Control together, or no modifier, clears them.
      if (Keyboard.Modifiers != ModifierKeys.Shift &&
          Keyboard.Modifiers != ModifierKeys.Control)
        DeselectOtherSublists(theSelector);
    }

    private void DeselectOtherSublists(
      SeriesSubList                     theSelector) {
      // A selection change that leaves this list empty must not clear the others as well.
      if (theSelector.TheListBox.SelectedItems.Count == 0)
        return;

      foreach (var selector in
               SelectorList.Where(s => theSelector != s))
        selector.Unselect();
    }

    private void ScaleSlider_ValueChanged(
      object                              sender,
      RoutedPropertyChangedEventArgs<double>  e) {
      // The slider is a relative control: a drag from 0 to 0.3 applies +0.3, and a move from 0.3
      // to 0.5 then applies +0.2.
      var change = e.NewValue - e.OldValue;

      // SnapScaleThumbToZero sets Value to 0, which raises this event again; the flag swallows
      // that one event so the return to zero is not applied as a negative change.
      if (droppingThumb) {
        droppingThumb = false;
        return;
      }

      // In the expanded panel only selected series are rescaled; collapsed, all series are.
      if (Model.IsExpanded)
        Model.DeltaScaleSelectedSeries(change);
      else
        Model.DeltaScaleAllSeries(change);
    }

    private void ScaleSlider_DragCompleted(
      object                              sender,
      DragCompletedEventArgs e) {
      // Snapping after the drag returns the thumb to its centre for the next relative move.
      SnapScaleThumbToZero();
    }

    private void ScaleSlider_PreviewMouseUp(object                  sender,
                                            MouseButtonEventArgs    e) {
      // Mouse-up snaps too, then saves the scales through the series controller.
      SnapScaleThumbToZero();
      Model.SeriesController.SaveToDb();
    }

    private void SnapScaleThumbToZero() {
      droppingThumb     = true;
      ScaleSlider.Value = 0;
    }

    private void ResetScalesButton_Click(
      object                            sender,
      RoutedEventArgs                   e) {
      Model.ResetSelectedSeries();
    }

    private void ZoomInButton_Click(object          sender,
                                    RoutedEventArgs e) {
      // The buttons apply a fixed step of +1 or -1, chosen between selected and all series by the
      // same rule as the slider.
      if (Model.IsExpanded)
        Model.DeltaScaleSelectedSeries(1);
      else
        Model.DeltaScaleAllSeries(1);
    }

    private void ZoomOutButton_Click(object          sender,
                                     RoutedEventArgs e) {
      if (Model.IsExpanded)
        Model.DeltaScaleSelectedSeries(-1);
      else
        Model.DeltaScaleAllSeries(-1);
    }

    private void ScaleMenuItem_Click(object          sender,
                                     RoutedEventArgs e) {
      var theMenuItem = sender as MenuItem;

      // The menu item's Tag holds the full scale as text; a Tag that does not parse as a double
      // changes nothing.
      if (theMenuItem != null && double.TryParse(theMenuItem.Tag.ToString(), out var scale))
        Model.SetSelectedSeriesFullScale(scale);
    }

    private void ZeroOffsetMenutItem_Click(object          sender,
                                           RoutedEventArgs e) {
      Model.ResetSelectedOffsets();
    }

    private void ResetMenutItem_Click(object          sender,
                                      RoutedEventArgs e) {
      Model.ResetSelectedSeries();
    }

    /// <summary>
    /// Set only by SnapScaleThumbToZero and cleared by the next ScaleSlider_ValueChanged.
    /// </summary>
    private bool droppingThumb;

    private void SeriesSublist_IsExpandedChanged(object          sender,
                                                 RoutedEventArgs   e) {
      if (SelectorList.Any(s => s.IsExpanded.GetValueOrDefault())) {
        // With ZoomPanel.MaxWidth 40 and ExpanderButton.MaxWidth 20, an expanded sublist gives 300
        // + 40 - 1 + 20 = 359; with all sublists collapsed the sum below gives 115 + 40 - 1 + 20 =
        // 174.
        MaxWidth = ExpandedWidth +
                   ZoomPanel.MaxWidth    -
                   1 +
                   ExpanderButton.MaxWidth;  // 1 accounts for the ScrollBar width

        UpdateScaleHeader();
      }
      else {
        MaxWidth = CollapsedWidth +
                   ZoomPanel.MaxWidth    -
                   1 +
                   ExpanderButton.MaxWidth;  // 1 accounts for the ScrollBar width

        UpdateScaleHeader();
      }

      // Raised after MaxWidth changes so listeners see the new size.
      RaiseSublistSizeChangedEvent();
    }

    private void UpdateScaleHeader() {
      // The header shows only when the whole panel is expanded and at least one sublist is too.
      if (Model.IsExpanded) {
        if (SelectorList.Any(s => s.IsExpanded.GetValueOrDefault())) {
          ScaleHeader.Visibility = Visibility.Visible;
          return;
        }
      }

      ScaleHeader.Visibility = Visibility.Collapsed;
    }

    private void ExpanderButton_OnClick(object          sender,
                                        RoutedEventArgs e) {
      // The toggle comes first so UpdateScaleHeader and the branch below read the new state.
      Model.IsExpanded = !Model.IsExpanded;
      UpdateScaleHeader();

      if (Model.IsExpanded) {
        // Same width sum as in SeriesSublist_IsExpandedChanged; when the panel collapses, MaxWidth
        // is left as it was.
        MaxWidth = ZoomPanel.MaxWidth -
                   1                  +
                   ExpanderButton.MaxWidth +
                   (SelectorList.Any(s => s.IsExpanded.GetValueOrDefault())
                     ? ExpandedWidth
                     : CollapsedWidth);

        ExpanderContentPanel.Visibility = Visibility.Visible;
        RaiseExpandedEvent();
      }
      else {
        ExpanderContentPanel.Visibility = Visibility.Collapsed;
        RaiseCollapsedEvent();
      }
    }

    /// <summary>
    /// Check if Base Station data is applied.  If not, ask the user if he wants
    /// to apply Base Station data.  If so, run base station review. Set IsCorrected to false.
    /// </summary>
    private void ShowCorrectedCheckBox_OnChecked(object          sender,
                                                 RoutedEventArgs e) {
      // Already applied base station data lets the check stand without asking.
      if (Model.IsBaseStationDataApplied)
        return;

      if (Model.IsCorrected) {
        // On OK the base station review runs and IsCorrected keeps its value.
        if (User.Ask(Question.ApplyBaseStationData) == ModalMessageBox.Ok) {
          ViewCommands.ShowBaseStationReviewCommand.Execute(null);
          return;
        }

        // On refusal the event is marked handled and IsCorrected is set back to false.
        e.Handled         = true;
        Model.IsCorrected = false;
      }
    }

    private void AddSeriesMenuItem_OnClick(object sender, RoutedEventArgs e) {
      if (!(sender is MenuItem)) return;

      // At least one selected series is required before the dialog opens.
      if (Model.SeriesList.Count(s => s.IsSelected) == 0) {
        User.Tell("Select a series.", false);
        return;
      }

      // The first selected series is the template; origSeries is passed on as OriginalSeries while
      // newSeries is edited by the dialog, its name suffixed, so "Bx" becomes "Bx*".
      var selectedSeries = Model.SeriesList.FirstOrDefault(s => s.IsSelected);
      var origSeries     = new AnalysisSeries().Copy(selectedSeries);
      var newSeries      = new AnalysisSeries().Copy(selectedSeries);
      newSeries.DisplayName += "*";

      // Every selected series is an operand, and smoothing is offered only when the model allows
      // it.
      var dlg = new CombineSeriesDialog
      {
        Series             = newSeries,
        Operands           = Model.SeriesList.Where(s => s.IsSelected).ToList(),
        DerivationVisibility = System.Windows.Visibility.Collapsed,
        Slots              = Model.Mag.Structure.Frame.Slots,
        WantSmoothing      = Model.AllowSmoothing
      };

      // Smoothing is licensed: without the licence its choice is hidden and left off.
      if (!Model.AllowSmoothing)
        dlg.FilterEditor.IsSmoothedCB.Visibility = System.Windows.Visibility.Collapsed;

      // Cancelling the dialog derives nothing.
      if (dlg.ShowDialog() == false) return;

      var args = new DeriveSeriesArgs
      {
        Addend        = dlg.Addend,
        DespikeThreshold = dlg.DespikeThreshold,
        DespikeWindow    = dlg.DespikeWindow,
        Multiplier    = dlg.Multiplier,
        Name          = dlg.SeriesNameTB.Text,
        Offset        = dlg.GetOffset(),
        Operands      = dlg.Operands,
        Operator      = dlg.Operator,
        Order         = dlg.Order,
        OriginalSeries = origSeries,
        Series        = newSeries,
        SmoothingMethod = dlg.SelectedFilter,
        WantDespike = dlg.WantDespike,
        WantSmoothing = dlg.WantSmoothing,
        WantSpikeSamplesInterpolated = dlg.WantSpikeSamplesInterpolated,
        Window        = dlg.Window
      };

      // An unchecked smoothing box forces the method to "None", whatever filter the dialog shows.
      if (!dlg.WantSmoothing)
        args.SmoothingMethod = "None";

      // The derived series is added through the command, not by this view.
      AnalysisCommands.AddDerivedSeries.Execute(args);
    }

    private void PropertiesMenuItem_OnClick(object          sender,
                                            RoutedEventArgs e) {
      // More than one selected series is refused; none selected is reported below.
      if (Model.SeriesList.Count(s => s.IsSelected) > 1) {
        User.ShowMessageBox("You can only change one series at a time.",
                            "Select One Series");
        return;
      }

      var theSeries = Model.SeriesList.FirstOrDefault(s => s.IsSelected);

      if (theSeries == null) {
        User.Tell("Select a series to update.", false);
        return;
      }

      // The dialog edits tempSeries, not the selected series, so a cancel leaves the selected
      // series unchanged.
      var tempSeries     = new AnalysisSeries(theSeries);

      var dlg = new ChangeSeriesDialog
      {
        Series            = tempSeries,
        HasFilterParameters = false,
        HasOffset         = tempSeries.SlotId != SlotId.None,
        DerivationVisibility  = tempSeries.IsDerived ? Visibility.Visible : Visibility.Collapsed,
        Slots              = Model.Mag.Structure.Frame.Slots
      };

      // The offset editor is loaded only for a series bound to a slot, matching HasOffset.
      if (tempSeries.SlotId != SlotId.None)
        dlg.OffsetEditor.SetOffset(theSeries.Offset);

      if (dlg.ShowDialog() == false)
        return;

      // After OK, attributes are copied back, the offset is read from the dialog, and the model
      // refreshes its list.
      theSeries.CopyAttributes(tempSeries);
      theSeries.Offset = dlg.GetOffset();
      Model.UpdateSeriesList();
    }

    private void DeleteSeriesMenuItem_OnClick(object          sender,
                                              RoutedEventArgs e) {
      // Deletion of the selected series is left to the model.
      Model.DeleteSelected();
    }
  }
}
