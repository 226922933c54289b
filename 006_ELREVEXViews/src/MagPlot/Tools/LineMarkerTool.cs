/*
 * An analysis tool whose button release adds a survey line through the model when a highlight is
 * visible, instead of running analysis; all other behaviour comes from AnalysisTool.
 */
using System.Windows.Input;

namespace ELREVEX.Views.MagPlot.Tools
{
    public class LineMarkerTool : AnalysisTool
    {
        public override IMagPlotTool Clone()
        {
            return new LineMarkerTool
            {
                View = View
            };
        }

        public override void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(View).X;
            View.SelectPoint(pos);
            if (View.IsSelectionHighlighted())
            {
                Model.AddSurveyLine();
            }
            UpdateCursor();
        }
    }
}
