/*
 * A dialog that gathers options for a surface plot of survey data, keeping them in a view model
 * and turning them into SurfacePlotArgs when the user submits. The constructor fills the view
 * model with the last saved args for each image type from the survey file, the magnetometer slot
 * ids and the analysis series, then loads the args it was given. OK and Replace both go through
 * DoIt, which validates the input, copies view-model and control state into the shared
 * _surfacePlotArgs, saves them for the chosen image type and closes with a true DialogResult. A
 * base-station event subscription keeps the correction checkbox state and tooltip current while
 * the dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using MathNet.Numerics.Providers.FourierTransform;

namespace ELREVEX.Views.Analysis;

/// <summary>
///     Interaction logic for SurfacePlotDialog.xaml
/// </summary>
public partial class SurfacePlotDialog
{
    private bool _isInitialized;
    /// <summary>
    /// Backing field for SurfacePlotArgs. It is set from the constructor argument, built lazily by
    /// the getter when null, and replaced in DoIt by the filled-in args.
    /// </summary>
    private SurfacePlotArgs _surfacePlotArgs;
    /// <summary>
    /// Fetched from resources in the constructor and begun whenever the view model raises
    /// GridIntervalAutoChanged.
    /// </summary>
    protected Storyboard GridIntervalStoryboard;
    protected Storyboard SearchRadiusStoryboard;

    public SurfacePlotDialogViewModel ViewModel
    {
        get => DataContext as SurfacePlotDialogViewModel;
        set => DataContext = value;
    }

    public bool IsReplacement { get; set; }
    protected IMag Mag { get; set; }
    public IBaseStation BaseStation { get; }
    public IEventAggregator EventAggregator { get; set; }
    public ISurvey Survey { get; }
    public ISeriesController SeriesController { get; }
    public string SurveyFileName { get; }

    /// <summary>
    /// The getter builds args from the current dialog state only when none exist yet. The setter
    /// also reloads the view model, so the dialog shows the new values.
    /// </summary>
    public SurfacePlotArgs SurfacePlotArgs
    {
        get
        {
            if (_surfacePlotArgs == null)
            {
                _surfacePlotArgs = new SurfacePlotArgs();
                // CopyFromDialogToArgs returns the args untouched while the view model's fields
                // are uninitialized, so this can yield plain defaults.
                _surfacePlotArgs = CopyFromDialogToArgs(_surfacePlotArgs);
            }

            return _surfacePlotArgs;
        }
        set
        {
            _surfacePlotArgs = value;
            ViewModel.LoadFrom(_surfacePlotArgs);
        }
    }

    public SurfacePlotDialog(IMag mag, IBaseStation baseStation, IEventAggregator eventAggregator, ISurvey survey,
        ISeriesController seriesController,
        SurfacePlotArgs args, string surveyFileName, bool allowSurveyLineSelection = true)
    {
        InitializeComponent();
        Mag = mag;
        BaseStation = baseStation;
        EventAggregator = eventAggregator;
        Survey = survey;
        SeriesController = seriesController;
        ViewModel = new SurfacePlotDialogViewModel();
        // The handlers read the storyboard fields only when they run, so assigning those fields a
        // few lines later still works.
        ViewModel.SearchRadiusAutoChanged += (_, _) =>
        {
            SearchRadiusStoryboard.Begin();
        };
        ViewModel.GridIntervalAutoChanged += (_, _) =>
        {
            GridIntervalStoryboard.Begin();
        };
        GridIntervalStoryboard = (Storyboard)FindResource("GridIntervalGlowingBackgroundStoryboard");
        SearchRadiusStoryboard = (Storyboard)FindResource("SearchRadiusGlowingBackgroundStoryboard2");

        // Null args are replaced with defaults so that args.ImageType can be read safely below.
        if (args == null)
        {
            args = new SurfacePlotArgs();
        }

        SurveyFileName = surveyFileName;
        ViewModel.AllowSurveyLineSelection = allowSurveyLineSelection;
        foreach (var type in GeoImageTypes.WithData)
        {
            ViewModel.RecentArgs[type] = SurfacePlotArgs.CreateFromFile(surveyFileName, type, null);
        }

        ViewModel.SelectedGeoImageType = args.ImageType;
        ViewModel.PlotUnits = args.ImageType.Units;
        _surfacePlotArgs = args;
        ViewModel.RecentArgs[args.ImageType] = args;
        // The combo boxes list mag-sensor slot ids as strings; CopyViewStateToArgs parses the
        // selected ones back with SlotId.FromString.
        ViewModel.MagSlotIds.AddRange(Mag.Structure.SensorList.Where(s => s.Type == SensorType.Mag).Select(s => SlotId.ToString(s.SlotId)));
        ViewModel.SeriesList = new ObservableCollection<AnalysisSeries>(SeriesController.SeriesList);

        SetBaseStationCorrectionApplied(baseStation.IsBaseStationDataApplied);
        CopyFromArgsToDialog(_surfacePlotArgs);
        Loaded += SurfacePlotDialog_Loaded;
        PreviewKeyDown += HandleEsc;
        // Delivered on the UI thread because the handler changes a control's tooltip.
        EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Subscribe(OnBaseStationCorrectionApplied, ThreadOption.UIThread);
        _isInitialized = true;
    }

    private void OnBaseStationCorrectionApplied(EventArgs args)
    {
        SetBaseStationCorrectionApplied(BaseStation.IsBaseStationDataApplied);
    }

    private void SetBaseStationCorrectionApplied(bool isApplied)
    {
        ViewModel.IsBaseStationCorrectionApplied = isApplied;
        ApplyBaseStationCorrectionCheckbox.ToolTip = isApplied
            ? "Correct field with base station data"
            : "No base station data has been applied to survey";
    }

    private void HandleEsc(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }

    private void SurfacePlotDialog_Loaded(object sender, RoutedEventArgs e)
    {
        ImageNameTB.Focus();
        // Gradients need at least two mag sensors; with one mag sensor, for example, the tab is
        // collapsed.
        if (Mag.Structure.SensorList.Where(s => s.Type == SensorType.Mag).Count() < 2)
        {
            GradientTab.Visibility = Visibility.Collapsed;
        }
        else
        {
            GradientTab.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Sets the radio buttons from the view model's filter. Within-lines is checked only when line
    /// selection is also allowed.
    /// </summary>
    private void UpdateSelectAllCheckbox()
    {
        AllReadingsRadioButton.IsChecked = ViewModel.ReadingFilter == ReadingFilter.All;
        WithinLinesRadioButton.IsChecked = ViewModel.ReadingFilter == ReadingFilter.LinesOnly &&
                                           ViewModel.AllowSurveyLineSelection;
    }

    /// <summary>
    /// Keeps the view model's filter, which its line check and levelling read, on the chosen radio
    /// button. As when loading, lines count only while line selection is allowed.
    /// </summary>
    private void ReadingFilterRadioButton_OnChecked(object sender, RoutedEventArgs e)
    {
        ViewModel.ReadingFilter = sender == WithinLinesRadioButton && ViewModel.AllowSurveyLineSelection
            ? ReadingFilter.LinesOnly
            : ReadingFilter.All;
    }

    private void CopyFromArgsToDialog(SurfacePlotArgs args)
    {
        if (args == null) return;
        ViewModel.LoadFrom(args);
    }

    /// <summary>
    /// Returns the same args instance, filled from the view model and the controls, or unchanged if
    /// the view model is not initialized.
    /// </summary>
    private SurfacePlotArgs CopyFromDialogToArgs(SurfacePlotArgs args)
    {
        if (!ViewModel.AreFieldsInitialized) return args;
        ViewModel.SaveTo(args);
        CopyViewStateToArgs(args);
        return args;
    }

    private void CopyViewStateToArgs(SurfacePlotArgs args)
    {
        // GradientSlotIds is replaced only when both combos have a selection; otherwise the
        // earlier ids remain.
        if (Mag1ComboBox.SelectedItem != null && Mag2ComboBox.SelectedItem != null)
        {
            var id0 = SlotId.FromString((string)Mag1ComboBox.SelectionBoxItem);
            var id1 = SlotId.FromString((string)Mag2ComboBox.SelectionBoxItem);
            args.GradientSlotIds = new[] { id0, id1 };
        }

        args.IsReplacement = IsReplacement;
        // Levelling is kept only when the view model asks for it and the within-lines button is
        // checked; a null choice counts as false.
        args.IsMagLineLevellingWanted = (ViewModel.IsMagLineLevellingWanted ?? false) &&
                                        WithinLinesRadioButton.IsChecked.GetValueOrDefault(false);
        // All survey lines are stored whatever the selection; SelectedLines below holds the chosen
        // subset.
        args.SurveyLines = ViewModel.SurveyLineVMs.Select(line => line.SurveyLineVO).ToList();
        if (ViewModel.ShowSurveyLineSelect)
        {
            if (WithinLinesRadioButton.IsChecked.GetValueOrDefault(false))
            {
                // With no line ticked, every line counts as selected: three lines and none ticked
                // gives all three.
                if (!ViewModel.SurveyLineVMs.Any(line => line.IsSelected))
                {
                    args.SelectedLines = ViewModel.SurveyLineVMs.Select(line => line.SurveyLineVO).ToList();
                }
                else
                {
                    args.SelectedLines = ViewModel.SurveyLineVMs.Where(line => line.IsSelected).Select(line => line.SurveyLineVO).ToList();
                }
            }
        }
        // LinesOnly needs three things: within-lines checked, line selection shown and at least
        // one selected line. If line selection is hidden, SelectedLines keeps its earlier contents
        // but the filter becomes All.
        args.ReadingFilter = WithinLinesRadioButton.IsChecked.GetValueOrDefault(false) && ViewModel.ShowSurveyLineSelect &&
                             args.SelectedLines.Count > 0
            ? ReadingFilter.LinesOnly
            : ReadingFilter.All;
    }

    /// <summary>
    /// OK and Replace differ only in IsReplacement, which CopyViewStateToArgs copies into the args.
    /// </summary>
    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        IsReplacement = false;
        DoIt();
    }

    private void ReplaceButton_OnClick(object sender, RoutedEventArgs e)
    {
        IsReplacement = true;
        DoIt();
    }

    private void DoIt()
    {
        var geoImageType = ViewModel.SelectedGeoImageType;
        // Analytic signal needs the native MKL FFT provider, so this is checked before any
        // validation and the dialog stays open if it fails.
        if (geoImageType.Equals(GeoImageTypes.AnalyticSignal) &&
            !FourierTransformControl.TryUseNativeMKL())
        {
            MessageBox.Show(
                "Native Intel MKL math library not available. Analytic signal surface plot not available.");
            return;
        }

        ViewModel.Validate();
        if (ViewModel.HasErrors)
        {
            User.ShowMessageBox("Correct errors before submitting", "Options Invalid");
            return;
        }

        // The copy runs only after view-model validation passes, so GetSubmitErrors below checks
        // the current state.
        _surfacePlotArgs = CopyFromDialogToArgs(_surfacePlotArgs);
        if (ValidateInput())
        {
            Cursor = Cursors.Wait;

            // SurfacePlotArgs returns _surfacePlotArgs here, so the saved args carry selected
            // lines only when filtering by lines.
            if (_surfacePlotArgs.ReadingFilter != ReadingFilter.LinesOnly)
                SurfacePlotArgs.SelectedLines.Clear();

            _surfacePlotArgs.Save(SurveyFileName, geoImageType);
            ViewModel.RecentArgs[_surfacePlotArgs.ImageType] = _surfacePlotArgs;

            // && binds tighter than ||: correction is switched off for partial gradient, or for
            // analytic signal on a 4-sensor SeaQuest. This runs after Save, so the saved file
            // keeps the user's choice while the returned args do not.
            if (geoImageType == GeoImageTypes.PartialGradient && SurfacePlotArgs.IsBaseStationCorrectionWanted ||
                (Mag.Structure.Is4SensorSeaQuest && geoImageType == GeoImageTypes.AnalyticSignal))
                SurfacePlotArgs.IsBaseStationCorrectionWanted = false;
            // Setting DialogResult on a modal window closes it; the wait cursor is not reset
            // first.
            DialogResult = true;
        }
    }

    /// <summary>
    /// Shows each submit error in its own message box and returns false if there was at least one.
    /// </summary>
    private bool ValidateInput()
    {
        var isValid = true;
        var errors = ViewModel.GetSubmitErrors();
        foreach (var error in errors)
        {
            MessageBox.Show(error, "Input Validation", MessageBoxButton.OK, MessageBoxImage.Error);
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Only when the scale is constrained, asks whether to drop the limits, with No as the default
    /// button. It returns whether the constraint still holds afterwards.
    /// </summary>
    private bool UserWantsLimits(string msg)
    {
        if (ViewModel.IsScaleConstrained == true &&
            (MessageBox.Show(msg + "\nContinue without limits?",
                 "Limit Warning",
                 MessageBoxButton.YesNo,
                 MessageBoxImage.Warning,
                 MessageBoxResult.No)
             == MessageBoxResult.Yes))
            ViewModel.IsScaleConstrained = false;
        return ViewModel.IsScaleConstrained == true;
    }

    /// <summary>
    /// Mirrors the list view's selection into each SurveyLineVM.IsSelected, which
    /// CopyViewStateToArgs reads, then resyncs the radio buttons.
    /// </summary>
    private void TheListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Handle removed items
        if (e.RemovedItems != null)
        {
            foreach (var obj in e.RemovedItems)
            {
                if (obj is SurveyLineVM surveyLineVm)
                {
                    surveyLineVm.IsSelected = false;
                }
            }
        }
        // Handle added items
        if (e.AddedItems != null)
        {
            foreach (var obj in e.AddedItems)
            {
                if (obj is SurveyLineVM surveyLineVm)
                {
                    surveyLineVm.IsSelected = true;
                }
            }
        }
        UpdateSelectAllCheckbox();
    }

    private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Uses the image type of the current args, built from the dialog first if none exist yet.
        DeleteGeoImagesCommand.Execute(SurfacePlotArgs.ImageType);
    }

    private void WithinLinesRadioButton_OnClick(object sender, RoutedEventArgs e)
    {
        TheListView.Focus();
    }

    /// <summary>
    /// Keeps ViewModel.SelectedSeries in step with the list box, removing deselected series before
    /// adding new ones.
    /// </summary>
    private void SeriesListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.RemovedItems != null)
            foreach (var obj in e.RemovedItems)
                if (obj is AnalysisSeries selectedSeries)
                    ViewModel.SelectedSeries.Remove(selectedSeries);
        if (e.AddedItems != null)
            foreach (var obj in e.AddedItems)
                if (obj is AnalysisSeries selectedSeries)
                    ViewModel.SelectedSeries.Add(selectedSeries);
    }

    private void ClearButton_OnClick(object sender, RoutedEventArgs e)
    {
        foreach (var category in ViewModel.Categories)
        {
            // Passing through true makes the final false a change from true for every category,
            // including those already false.
            category.IsSelected = true;
            category.IsSelected = false;
        }
    }

    private void SeriesSelectedCheckBox_OnClick(object sender, RoutedEventArgs e)
    {
        // Recomputes category selection after a series checkbox is clicked.
        ViewModel.UpdateCategorySelection();
    }
}
