/*
 * Wraps each AnalysisSeries in a SeriesVM for display. The constructor and Refresh fill the list
 * the same way.
 */
using ELREVEX.Model.Analysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Views.SeriesSelector
{
	public class GraphSeriesListVM
	{
		public GraphSeriesListVM(IEnumerable<AnalysisSeries> seriesList)
		{
			this.Refresh(seriesList);
		}

		public ObservableCollection<SeriesVM> SeriesList { get; set; }

		public void Refresh(IEnumerable<AnalysisSeries> seriesList)
		{
			// This replaces the collection instance rather than editing it, so anything still
			// holding the old collection keeps the old items. An empty input gives an empty list.
			this.SeriesList = new ObservableCollection<SeriesVM>(seriesList
				.Select(series => new SeriesVM(series))
				.ToList());
		}
	}
}
