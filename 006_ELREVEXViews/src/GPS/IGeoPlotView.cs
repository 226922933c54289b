/*
 * View side of the geo plot. It exposes the plot region, its parent and its drawing-surface size,
 * along with layers for guide lines, line markers and markers. A background image has a layer and
 * a thumbnail panel, while the field, gradient, partial gradient and custom-series surface plots
 * each add a scale layer as well. ShiftX, ShiftY and a rotation binding position the plot. Draw
 * methods redraw single parts or everything, and new lines have start, finish and cancel steps.
 * The style can switch between export and normal.
 */
using ELREVEX.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.GPS.GeoPlot;


namespace ELREVEX.Views.GPS
{
    public interface IGeoPlotView
    {
        Panel PlotRegion { get; }

        //This is not same as parent!
        //It is just the drawing surface size.
        double PlotWidth { get; }

        double PlotHeight { get; }

        IGuideLineLayer GuideLineLayer { get; }

        LineMarkerCanvas LineMarkerLayer { get; }

        GeoMarkerCanvas MarkerLayer { get; }

        Panel BackgroundImageLayer { get; }
        Panel BackgroundImageThumbnailPanel { get; }

        Panel FieldSurfacePlotLayer { get; }
        Panel FieldSurfacePlotThumbnailPanel { get; }
        Panel FieldSurfacePlotScaleLayer { get; }

        // GRADIENT GEO-IMAGE PLOT
        Panel GradientSurfacePlotLayer { get; }
        Panel GradientPlotThumbnailPanel { get; }
        Panel GradientSurfacePlotScaleLayer { get; }

        IGeoPlotPresentationModel Model { get; set; }

        double ShiftX { get; set; }

        double ShiftY { get; set; }

        IGeoPlotTool Tool { get; set; }

        Binding RotationTransformBinding { get; set; }

        /// <summary>
        /// PlotRegionParent is the parent element, kept apart from the drawing-surface size given
        /// by PlotWidth and PlotHeight.
        /// </summary>
        Panel PlotRegionParent { get; }

        // PARTIAL GRADIENT GEO-IMAGE PLOT
        Panel PartialGradientSurfacePlotLayer { get; }
        Panel PartialGradientPlotThumbnailPanel { get; }
        Panel PartialGradientSurfacePlotScaleLayer { get; }

        Panel CustomSeriesSurfacePlotLayer { get; }
        Panel CustomSeriesPlotThumbnailPanel { get; }
        Panel CustomSeriesSurfacePlotScaleLayer { get; }

        void DrawAllLayers();

        void InvalidatePlot();

        void DrawBoat();

        void DrawFish();

        void UpdateBoatAndFish();

        void ClearSelectedRange();

        void UpdateScaleView();

        void NowModeReset();

        void DrawGrid();

        void DrawBoatPath();

        void DrawMagPath();

        void DrawCable();

        void DrawSelectedPointCursor(GeoPoint geoPosition);

        /// <summary>
        /// Mouse capture and release are exposed so the model and tools can hold and free mouse
        /// input through the view.
        /// </summary>
        void ControlCaptureMouse();

        void ControlReleaseMouseCapture();

        void DrawMissingDataPaths();

        void DrawAll();

        void DrawTargets();

        void DrawLineMarkers();

        void DrawGuideLines(bool isFastDraw = false);

        void StartNewLine(Point currentPoint);
        void CancelNewLine();
        void FinishNewLine(Point position);

        void ExtendLineHighlightToTime(System.DateTime endTime);

        void DrawMarkers();

        void SetExportStyle();

        void SetNormalStyle();

        /// <summary>
        /// Draws a selection path from a start point over an index range of the given point list,
        /// ending at the last point.
        /// </summary>
        void DrawSelectionPath(Point point0, int startIndex, int endIndex, List<GeoPlotPoint> points, Point lastPoint);
    }
}
