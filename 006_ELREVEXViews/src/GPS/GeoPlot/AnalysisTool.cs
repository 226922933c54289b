using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Views.GPS.GeoPlot.Tools;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <inheritdoc />
    /// <summary>
    ///     GeoPlotTool to analyze a section of map.
    /// </summary>
    public class AnalysisTool : GeoPlotTool, IGeoPlotTool
    {
        public AnalysisTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
        {
            Avatar = new AnalysisControl();
            // The tool layer ignores hit tests so pointer events reach the map under the dragged
            // avatar.
            ToolLayer.IsHitTestVisible = false;
            DefaultCursor = Cursors.Cross;
        }


        protected override void CreateAvatar()
        {
            if (Avatar == null)
            {
                Avatar = new AnalysisControl();
            }
        }

        protected override void StopDragging(Point pos)
        {
            // Drags shorter than 5 pixels, compared as 25 squared, are treated as clicks: no
            // analysis opens, but the base still ends the drag.
            if (View.StartDragPosition.DistanceSquared(pos) < 25)
            {
                base.StopDragging(pos);
                return;
            }

            Analyze(View.StartDragPosition, pos);
            base.StopDragging(pos);
        }

        private void Analyze(Point startPoint, Point endPoint)
        {
            // Create an analysis
            var start = Model.Projection.ToGeoPoint(startPoint);
            var end = Model.Projection.ToGeoPoint(endPoint);
            // The two dragged corners become geographic bounds, so the analysis covers the same
            // area whichever way the box was dragged only if GeoBounds orders its corners.
            var bounds = new GeoBounds(start, end);

            ShowAnalysisDialogCommand.Execute(bounds);
        }
    }
}
