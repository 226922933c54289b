/*
 * Model behind the geo plot, extending the geo plot file and projection contracts. It holds the
 * layback history, base station, licence and measurement tool, together with five geo-image models
 * for the background and four surface plots. It also keeps the selected time, map angle,
 * target-name and clipping flags, and an undecimated cache. Its methods take screen Points for
 * tool and context-menu locations, hit tests and placing geo or layback markers. A further method
 * looks up the fish position at any time.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.GPS.GeoPlot;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ELREVEX.Views.GPS
{
    public interface IGeoPlotPresentationModel: IGeoPlotFileModel, IProjectionContext
    {
        ILaybackHistory LaybackHistory { get; set; }

        IMapMeasurement Measurement { get; }

        IBaseStation BaseStation { get; set; }

        ILicence Licence { get; }

        IGeoImagePresentationModel BackgroundImagePm { get; set; }

        IGeoImagePresentationModel FieldSurfacePlotPm { get; set; }

        IGeoImagePresentationModel GradientSurfacePlotPm { get; set; }

        IGeoImagePresentationModel PartialGradientSurfacePlotPm { get; set; }

        IGeoImagePresentationModel CustomSeriesSurfacePlotPm { get; set; }

        System.DateTime SelectedTime { get; set; }

        bool ClipToSurveyLines { get; set; }
        /// <summary>
        /// CutLines works from an outline shape and start and end points; ClipToSurveyLines is a
        /// separate flag.
        /// </summary>
        void CutLines(Shape outline, Point start, Point end);

        bool ShowTargetNames { get; set; }

        double MapAngle { get; set; }

        IGeoPlotCache UndecimatedCache { get; }

        GeoPoint ToolLocation { get; set; }

        void UpdateToolLocation(Point toolPos);
        void Load();
        string CopyContextMenuLocationToClipboard();
        void SelectTool(Key key);
        void SelectAll();
        GeoPoint GetFishPositionAtTime(System.DateTime time);
        void UpdateContextMenuLocation(Point menuPos);
        bool IsFarFromPlot(Point pointHit);
        void DrawSelectedRange();
        /// <summary>
        /// Both marker methods take instantAdd with a default of false.
        /// </summary>
        void AddGeoMarkerNearPoint(Point pointHit, bool instantAdd = false);
        void AddLaybackMarkerNearPoint(Point pointHit, bool instantAdd = false);
    }
}
