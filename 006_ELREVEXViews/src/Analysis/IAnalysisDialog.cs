/*
 * Contract for an analysis dialog that holds its presentation model and caption, and can be shown
 * either modally or modelessly.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.Analysis
{
    public interface IAnalysisDialog
    {
        IAnalysisPresentationModel Model { get; set; }
        string Caption { get; set; }
        bool? ShowDialog();
        void Show();
    }
}
