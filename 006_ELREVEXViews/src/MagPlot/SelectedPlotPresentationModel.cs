/*
 * Specialises the magnifier plot presentation model by passing all of its collaborators straight
 * to the base class and changing only the redraw timer tick. On each tick it does nothing while
 * the survey is not loaded. Otherwise it stops redrawing, draws once, and starts redrawing again.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Model;
using ELREVEX.Views.TimeScale;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.MagPlot
{
    public class SelectedPlotPresentationModel : MagPlotPresentationModel
    {
        public SelectedPlotPresentationModel(IUnityContainer container,
                                         IEventAggregator eventAggregator,
                                         IMagPlotView magPlotView,
                                         IMagPlotControlLayer magPlotControlLayer,
                                         IMagGraphPresentationModel graphPm,
                                         IViewSelectionModel viewSelectionModel,
                                         ITimelineViewPresentationModel timelineViewPM,
    
                                         ITimelineViewPresentationModel gapMarkerViewPM,
        
                                         MarkerPlot.IMarkerPlotPresentationModel markerPlotPM,
                                         SeriesSelector.ISeriesSelectorPresentationModel sspm,
                                         IMag mag,
                                         ISurvey survey,
                                         ILicence licence) : base(container, eventAggregator, magPlotView, magPlotControlLayer, graphPm, viewSelectionModel, 
            timelineViewPM, gapMarkerViewPM, markerPlotPM, sspm, mag, survey, licence)
        {

        }

        protected override void RedrawTimer_Tick(object sender, EventArgs e)
        {
            // This returns before StopRedrawing, so an unloaded survey leaves the redraw state
            // exactly as it was.
            if (!Survey.IsLoaded)
            {
                return;
            }

            // Draw runs between StopRedrawing and StartRedrawing, so redrawing resumes only after
            // this draw has returned.
            StopRedrawing();
            Draw();
            StartRedrawing();
        }
    }
}
