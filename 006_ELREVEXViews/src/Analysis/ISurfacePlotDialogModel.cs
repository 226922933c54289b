/*
 * Model for a surface-plot settings dialog that moves its whole state through SurfacePlotArgs:
 * LoadFrom fills the properties and GetArgs collects them back. It extends INotifyDataErrorInfo,
 * so problems found by Validate can reach bound controls as errors. Settings cover the series and
 * survey lines to grid, grid interval, blanking, tension and line spacing, scale limits,
 * illumination, base-station correction, heading bias and mag line levelling with two slot ids.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Model.Analysis;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ELREVEX.Views.Analysis
{
    public interface ISurfacePlotDialogModel: INotifyDataErrorInfo
    {

        void LoadFrom(SurfacePlotArgs args);
        SurfacePlotArgs GetArgs();
        void Validate();

        bool AllowSurveyLineSelection { get; }

        bool IsBaseStationCorrectionApplied { get; set; }

        ObservableCollection<AnalysisSeries> SeriesList { get; }
        string PlotUnits { get; }
        double GridWidth { get; }
        double GridHeight { get; }


        GeoImageType SelectedGeoImageType { get; set; }

        string ImageName { get; set; }

        string Notes { get; set; }

        ObservableCollection<AnalysisSeries> SelectedSeries { get; set; }

        double GridInterval { get; set; }

        double BlankingDistance { get; set; }

        double Tension { get; set; }

        double LineSpacing { get; set; }

        double PerformanceBalance { get; set; }

        bool IsLinearScale { get; set; }

        /// <summary>
        /// IsScaleConstrained, IsIlluminated and IsMagLineLevellingWanted are nullable, so each can
        /// hold a third, undetermined state besides true and false.
        /// </summary>
        bool? IsScaleConstrained { get; set; }

        double LowerLimit { get; set; }

        double UpperLimit { get; set; }

        bool? IsIlluminated { get; set; }

        double LightAngle { get; set; }

        double LightIntensity { get; set; }
         
        bool IsBaseStationCorrectionWanted { get; set; }

        bool? IsMagLineLevellingWanted { get; set; }

        bool CanLevelMags { get; set; }

        HeadingBiasPanelViewModel HeadingBiasViewModel { get; }

        int? Mag1SlotId { get; set; }

        int? Mag2SlotId { get; set; }

        ReadingFilter ReadingFilter { get; set; }

        ObservableCollection<SurveyLineVM> SurveyLineVMs { get; }
    }
}
