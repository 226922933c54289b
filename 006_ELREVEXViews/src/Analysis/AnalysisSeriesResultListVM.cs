/*
 * A list of per-series result view models, built from the analysis results that Calculate
 * receives; it can also be created empty, for when no time range is selected.
 */
using ELREVEX.Model.Analysis;
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Views.Analysis
{
    public class AnalysisSeriesResultListVM : List<AnalysisSeriesResultVM>
    {
        public AnalysisSeriesResultListVM() : base()
        {
        }


        public AnalysisSeriesResultListVM(List<AnalysisSeriesResult> seriesResultList)
        {
            var list = seriesResultList.Select(s => new AnalysisSeriesResultVM(s)).ToList();
            this.AddRange(list);
        }
    }
}
