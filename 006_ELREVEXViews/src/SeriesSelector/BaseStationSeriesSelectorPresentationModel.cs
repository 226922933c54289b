/*
 * Sets up the series selector for a base station. The series list comes from AnalysisSeriesList's
 * base-station list, both in the constructor and on each LoadSeries call, and smoothing is turned
 * off.
 */
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.SeriesSelector
{
	public class BaseStationSeriesSelectorPresentationModel : SeriesSelectorPresentationModel, ISeriesSelectorPresentationModel
	{
		public BaseStationSeriesSelectorPresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IViewSelectionModel viewSelectionModel, IBaseStation baseStation, ISeriesController seriesController, IMag mag, ILicence licence)
			: base(container, eventAggregator, viewSelectionModel, baseStation, seriesController, mag, licence)
		{
			this.SeriesList = new AnalysisSeriesList().LoadBaseStationSeriesList();
			this.AllowSmoothing = false;
		}

		public override void LoadSeries()
		{
			// Each call builds a new AnalysisSeriesList instead of reusing the list made in the
			// constructor.
			this.SeriesList = new AnalysisSeriesList().LoadBaseStationSeriesList();
		}
	}
}
