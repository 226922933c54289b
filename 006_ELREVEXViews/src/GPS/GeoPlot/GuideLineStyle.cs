/*
 * Holds the brushes and sizes a GuideLineControl styles itself with, each with a fixed default.
 * FromResources replaces the three line brushes with resources found from an owner element, then
 * copies the line brushes to the label backgrounds so the labels match their lines.
 */
using System.Windows;
using System.Windows.Media;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class GuideLineStyle
    {
        public Brush NormalLine { get; set; } = Brushes.LawnGreen;
        public Brush SelectedLine { get; set; } = Brushes.GreenYellow;
        public Brush Highlight { get; set; } = Brushes.SkyBlue;
        public Brush LabelBackground { get; set; } = Brushes.LawnGreen;
        public Brush SelectedLabelBackground { get; set; } = Brushes.GreenYellow;
        public Brush StartText { get; set; } = Brushes.DarkGreen;
        public Brush EndText { get; set; } = Brushes.DarkRed;
        public double LabelMinWidth { get; set; } = 10;
        public double GuideLineEndWidthSelected { get; set; } = 15;

        public static GuideLineStyle FromResources(FrameworkElement owner, double labelMinWidth = 10)
        {
			// Init from resources found in control's resource dictionary
            var style = new GuideLineStyle { LabelMinWidth = labelMinWidth };

            // A missing resource, or one that is not a Brush, keeps the default; the label
            // backgrounds are copied afterwards, so they follow whichever brush was chosen.
            style.NormalLine = owner.TryFindResource("GuideLineBrush") as Brush ?? style.NormalLine;
            style.SelectedLine = owner.TryFindResource("GuideLineSelectedBrush") as Brush ?? style.SelectedLine;
            style.Highlight = owner.TryFindResource("GuideLineHighlightBrush") as Brush ?? style.Highlight;
            style.LabelBackground = style.NormalLine;
            style.SelectedLabelBackground = style.SelectedLine;

            return style;
        }
    }
}
