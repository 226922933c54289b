/*
 * Contract for the series selector model. It sorts AnalysisSeries into observable SeriesVM groups
 * for fields, gradients, positions, attitude and metadata. It can scale, shift, offset, filter or
 * delete either the selected series or all of them. Current values arrive either as a MagReadingVO
 * or as a Chunk, and base-station correction flags sit beside the series groups.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.MagPlot;

namespace ELREVEX.Views.SeriesSelector;

public interface ISeriesSelectorPresentationModel
{
    ISeriesSelectorView View { get; set; }
    AnalysisSeriesList SeriesList { get; set; }
    bool IsExpanded { get; set; }
    bool AllowSmoothing { get; }
    ObservableCollection<SeriesVM> Fields { get; set; }
    ObservableCollection<SeriesVM> Gradients { get; set; }
    ObservableCollection<SeriesVM> Positions { get; set; }
    ObservableCollection<SeriesVM> Attitude { get; set; }
    void OnSeriesVisibilityChanged();

    void SetCurrentValues(MagReadingVO magReadingVO);
    void SetCurrentValues(Chunk chunk);

    void ResetSelectedSeries();
    void ZeroSelectedOffsets();
    /// <summary>
    /// The Delta methods take an increment, while ScaleSelectedSeries and ScaleAllSeries take
    /// newScale and scaleFactor.
    /// </summary>
    void DeltaScaleSelectedSeries(double delta);
    void DeltaScaleAllSeries(double delta);
    void ScaleSelectedSeries(double newScale);
    void ResetSelectedOffsets();
    void ScaleAllSeries(double scaleFactor);
    /// <summary>
    /// Vertical shifts take the view height together with the delta.
    /// </summary>
    void DeltaShiftYAllSeries(double delta, double viewHeight);
    void DeltaShiftYSelectedSeries(double delta, double viewHeight);
    void ScaleAllSeriesToFullScale();
    void SetSelectedSeriesFullScale(double fullScale);
    void AddFilteredSeries(SmoothedSeriesArgs args);
    void LoadSeries();
    /// <summary>
    /// UpdateViewModel accepts any sequence of AnalysisSeries, separate from the SeriesList
    /// property.
    /// </summary>
    void UpdateViewModel(IEnumerable<AnalysisSeries> seriesList);
    void DeleteSelected();
    double FullScaleHeight { get; set; }
    /// <summary>
    /// These toggles are nullable, so each can hold an unset third state besides on and off.
    /// </summary>
    bool? ShowAll { get; set; }
    bool? ShowFields { get; set; }
    bool? ShowGaps { get; set; }
    bool? ShowGradients { get; set; }
    bool? ShowMarkers { get; set; }
    bool? ShowLineMarkers { get; set; }
    bool? ShowPositions { get; set; }
    bool IgnoreSeriesSelection { get; set; }
    IViewSelectionModel ViewSelectionModel { get; set; }
    IBaseStation BaseStation { get; set; }
    bool IsCorrected { get; set; }
    bool AllowCorrection { get; set; }
    bool IsBaseStationDataApplied { get; set; }
    bool ShowTargets { get; set; }
    string TraceName { get; set; }
    ObservableCollection<SeriesVM> MetaDataSeries { get; set; }
    ISeriesController SeriesController { get; }
    IMag Mag { get; set; }
    void UpdateSeriesList();
}
