/*
 * Contract for analyses over a date range: one produces a full AnalysisResult, and the other
 * returns a list of values for a single series.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;
using System.Collections.Generic;

namespace ELREVEX.Model {
    public interface IAnalysis
    {
        AnalysisResult CalculateByDate(DateRange selectionRange);
        List<double> CalculateSingleSeries(AnalysisSeries series, DateRange selectedRange);
    }
}
