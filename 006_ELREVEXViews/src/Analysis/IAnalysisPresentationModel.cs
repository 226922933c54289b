/*
 * Presentation model behind an analysis dialog, paired with it through View. It holds the selected
 * date range, geo bounds, frequency buckets and target. It calculates series results, renders an
 * FFT graph image, and raises RequestClose so its dialog can close.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System.Windows.Media;

namespace ELREVEX.Views.Analysis
{
    public interface IAnalysisPresentationModel
    {
        IAnalysisDialog View { get; set; }

        double[] FrequencyBuckets { get; set; }
        
        DateRange SelectionRange { get; set; }
        GeoBounds GeoBounds { get; set; }

        TargetVO Target { get; set; }
        bool AllowSaveTarget { get; set; }

        void ShowDialog();

        AnalysisSeriesResultListVM Calculate();

        void SaveTarget();

        void PlotSelection();

        string CopyLocationToClipboard();

        event System.EventHandler RequestClose;

        ImageSource GraphFftImage();
    }
}
