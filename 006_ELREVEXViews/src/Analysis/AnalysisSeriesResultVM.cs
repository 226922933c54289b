/*
 * Wraps one series result for binding by passing it to the base constructor.
 */
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.Analysis
{
    public class AnalysisSeriesResultVM : AnalysisSeriesResult 
    {
        public AnalysisSeriesResultVM(AnalysisSeriesResult seriesResult) : base(seriesResult)
        {
        }
    }
}
