/*
 * Presentation model for the live (now mode) magnetometer plot, built on MagPlotPresentationModel.
 * It uses a view selection model resolved under the name "Now" and pins the selection to the end
 * of the data on each redraw tick. Scrolling is turned off, and the selection is capped at
 * NowModeSelectionLimit while the magnetometer is sampling. Incoming readings are passed to the
 * chunker, and a point selection is reported as the chunk under that timeline position.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MathNet.Numerics;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Model;
using ELREVEX.Views.MarkerPlot;
using ELREVEX.Views.SeriesSelector;
using Unity;
using Unity.Resolution;

namespace ELREVEX.Views.MagPlot;

public class NowMagPlotPresentationModel : MagPlotPresentationModel, INowMagPlotPresentationModel {
	public NowMagPlotPresentationModel(
		IUnityContainer container,
		IEventAggregator eventAggregator,
		IMagPlotView magPlotView,
		IMagPlotControlLayer magPlotControlLayer,
		IMagGraphPresentationModel graphPm,
		IViewSelectionModel viewSelectionModel,
		TimeScale.ITimelineViewPresentationModel timelineViewPM,
		TimeScale.ITimelineViewPresentationModel gapMarkerViewPM,
		IMarkerPlotPresentationModel markerPlotPM,
		ISeriesSelectorPresentationModel sspm,
		IMag mag,
		ISurvey survey,
		ILicence licence
	)
		: base(container, eventAggregator, magPlotView, magPlotControlLayer, graphPm, viewSelectionModel, timelineViewPM, gapMarkerViewPM, markerPlotPM, sspm, mag, survey, licence) {

		this.Container = container;
		graphPm.IsOffsetAdjustedWhenScaling = true;

		// Once loaded, the default duration is Resolution times the graph layer width; e.g. 0.1
		// with 800 pixels gives 80 seconds. It stays unchanged while the width is 0.
		magPlotView.ViewLoaded = (s, e) => {
			if (graphPm.View.GraphLayer.ActualWidth > 0) {
				this.DefaultSelectedDuration = TimeSpan.FromSeconds(this.Resolution * graphPm.View.GraphLayer.ActualWidth);
			}
		};
	}

	public override void InitializeView() {
		var DEFAULT_SELECTION_NAME = "Now";
		// The named registration gives now mode its own selection model in place of the one passed
		// to the constructor; the graph model receives it before base initialization runs.
		this.ViewSelectionModel = this.Container.Resolve<IViewSelectionModel>(DEFAULT_SELECTION_NAME);
		this.ViewSelectionModel.Name = "Now VSM";
		this.ViewSelectionModel.IsNowMode = true;

		this.GraphPresentationModel.ViewSelectionModel = this.ViewSelectionModel;
		base.InitializeView();
		this.IsNowMode = true;
	}

	protected override void SubscribeToEvents() {
		base.SubscribeToEvents();
		// Delivered on the UI thread with the subscriber reference kept alive.
		this.EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(this.OnMagReadingReceived, ThreadOption.UIThread, true);
	}

	private void OnMagReadingReceived(MagDataEventArgs args) {
		// Skips index -1, a null reading (a null Flag compares unequal to 0), and any reading with
		// a non-zero flag.
		if(args.ReadingIndex == -1 || args.MagReading?.Flag != 0) {
			return;
		}

		this.Chunker.RebuildAfterReading(args.MagReading);
	}


	public override void ShiftSelection(double dx) {
		//Don't allow any sort of scrolling when in Now Mode
	}

	protected override void RedrawTimer_Tick(object sender, EventArgs e) {
		// Returns before stopping redrawing, so nothing is drawn until the survey is loaded.
		if (!this.Survey.IsLoaded) {
			return;
		}

		// Redrawing is stopped around the selection and draw, then restarted.
		this.StopRedrawing();

		//Ensure we select at least the minimum span of data
		var span = this.Timeline.LoggedDuration == TimeSpan.Zero ? this.DefaultSelectedDuration : this.ViewSelectionModel.SelectionDuration;

		//Select to the end of the data rather than scrolling the selection - during drop-out we want to show it pushing the graph from the right
		this.ViewSelectionModel.SelectRangeAtEnd(this, span, false);
		this.Draw();
		this.StartRedrawing();
	}

	protected override void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e) {
		base.Mag_PropertyChanged(sender, e);

		// A change in sampling state can require capping the selection and recolouring the time
		// scale through View.Update.
		if (e.PropertyName == "IsSampling") {
			this.MaybeLimitSelection();
			this.View.Update();
		}
	}
	public override void NotifyPointSelectionChanged(double timelinePosition) {
		DateTime time = this.Timeline.CalcTime(timelinePosition, true);
		// A time with no chunk publishes nothing.
		Chunk chunk = this.Chunker.FindChunkAtTime(time);
		if (chunk == null) {
			return;
		}

		var args = new PointSelectionChangedEventArgs(this, chunk.StartReadingIndex, chunk.EndReadingIndex, chunk.StartTime, chunk.EndTime);
		this.EventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(args);
	}


	public override void DrawGraphAsync() {
		if(this.View.PlotLayer.ActualWidth < 5) {
			//Layout fix-up - trying to draw before layout has been arranged sets up an infinite loop here
			return;
		}

		// While the factory is building, the request is only marked as pending.
		if (this.ChunkerFactory.IsBusy) {
			this.RedrawPending = true;
			return;
		}

		this.ChunkerFactory.GetChunkerAsync(this.Chunker, this.MagReadings, this.Timeline, this.SeriesList, this.View.PlotLayer.ActualWidth, this.IsNowMode);
	}

	public override void ChangeTimeScale(TimeSpan newSpan) {
		// Clamped to between 5 seconds and the now-mode limit, then selected back from the end;
		// e.g. 2 s becomes 5 s.
		newSpan = newSpan.ConstrainTo(TimeSpan.FromSeconds(5), this.NowModeSelectionLimit);
		this.ViewSelectionModel.SelectRangeAtEnd(this, newSpan,true);
	}

	protected override void MaybeLimitSelection() {
		// Only while sampling: a selection longer than the limit shows the warning and is cut back
		// to the limit at the end.
		if ((this.Mag.IsSampling) && this.ViewSelectionModel.SelectionLoggedDuration > this.NowModeSelectionLimit) {
			this.View.ShowTimelineLimit(this.NowModeSelectionLimit);
			this.ViewSelectionModel.SelectRangeAtEnd(this, this.NowModeSelectionLimit, false);
		}
	}

	protected override Chunker GetChunkerFromTimeline() {
		// The plot width in pixels is passed as the column count.
		double columns = this.View.PlotLayer.ActualWidth;

		return this.ChunkerFactory.GetChunker(this.MagReadings, this.Timeline, this.SeriesList, columns, this.IsNowMode);
	}

	public override void EnterNowMode() {
		this.StopRedrawing();
		this.MaybeLimitSelection();
		this.View.EnterNowMode();
		this.Draw();
		this.StartRedrawing();
	}


	public override Cursor GetScrollCursor() {
		return Cursors.ScrollNS;
	}

	protected override void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args) {
		// Ignores changes to other selection models and changes this model raised itself.
		if(args.Scope as IViewSelectionModel != this.ViewSelectionModel) {
			return;
		}

		if(this.Equals(args.Sender)) {
			return;
		}

		this.MaybeLimitSelection();
	}
}
