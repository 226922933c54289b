/*
 * Runs a base-station review window. The constructor loads base-station readings, places a series
 * selector and a mag plot into the view, and subscribes to survey reloads, base-station import
 * progress and point selection. User actions from the view (hide, unhide, undo, clear, import,
 * apply correction) change the IBaseStation data and then call UpdateView, which rebinds the
 * reading list and redraws the plot. Point selection is passed both ways with IViewSelectionModel,
 * and SelectedByExternalEvent keeps a selection from being echoed back. Closing the window removes
 * every subscription made in SubscribeToEvents and drops the plot model.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Model;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.SeriesSelector;
using Prism.Events;
using Unity;
using System.Windows.Threading;

namespace ELREVEX.Views.BaseStationDataReview
{
    public class BaseStationReviewPresentationModel : IBaseStationReviewPresentationModel
	{
		public IBaseStationReviewView View { get; set; }
		#region Public methods

		public void ImportBaseStationData()
		{
			// An empty survey has nothing to correlate with, so the import screen is skipped and
			// the review window closes as well.
			if(Mag.MagReadings.Count == 0)
			{
				MessageBox.Show("Nothing to import.\nEmpty survey has no readings to correlate to base station.", "Base Station Data Import");
				View.Close();
				return;
			}
			ViewCommands.ShowReadingImportView.Execute(ReadingImportDefinition.BaseStationImportDefinition);
		}

		#endregion Public methods

		#region Constructor

		public BaseStationReviewPresentationModel(IUnityContainer container , IEventAggregator ea, IViewSelectionModel viewSelectionModel , IBaseStationReviewView view, ELREVEX.Model.IMag mag , ELREVEX.Model.IBaseStation baseStn)
		{
			Container = container;
			EventAggregator = ea;
			ViewSelectionModel = viewSelectionModel;
			View = view;
			Mag = mag;
			// The model is attached, and BaseStation.Load runs, before InjectViews because
			// InjectViews calls RefreshReadingsInView, which reads BaseStation.Readings into the
			// view.
			View.Model =this;
			BaseStation = baseStn;
			BaseStation.Load();
			InjectViews();
			SubscribeToEvents();
		}

		public void InitializeView()
		{
			plotModel.InitializeView();
		}

		/// <summary>
		/// The view must be a Window. Both casts use as, so any other view type gives null and
		/// hooking the handlers throws.
		/// </summary>
		private void SubscribeToEvents()
		{
			(View as Window).Closed += BaseStationReviewPresentationModel_Closed;
			(View as Window).PreviewKeyUp			+= BaseStationReviewPresentationModel_PreviewKeyUp;

			ReloadSurveyEventToken					= EventAggregator.GetEvent<ReloadSurveyEvent>().
															  Subscribe(OnSurveyLoaded);
			// Prism delivers only progress events whose FileType is "Base Station" and marshals
			// them to the UI thread. The false argument makes it hold this subscriber by a weak
			// reference.
			BaseStationFileLoadProgressEventToken	= EventAggregator.GetEvent<FileImportProgressEvent>().
															  Subscribe(OnBaseStationImportProgress, ThreadOption.UIThread, false , (args) => args.FileType == "Base Station");
			PointSelectionChangedEventToken			= EventAggregator.GetEvent<PointSelectionChangedEvent>().Subscribe(
				OnPointSelectionChangedEvent);
		}

		private void OnPointSelectionChangedEvent(PointSelectionChangedEventArgs args)
		{
			// The flag is raised only around View.SelectItem. While the view reacts to this
			// externally driven selection, NotifyPointSelectionChanged does not send it back to
			// ViewSelectionModel.
			SelectedByExternalEvent = true;
			// IndexAt maps the event's start time to a position in the base-station reading list,
			// and the view selects that position.
			var index = BaseStation.MagReadings.IndexAt(args.StartTime);
			View.SelectItem(index);
			SelectedByExternalEvent = false;
		}

		public bool SelectedByExternalEvent { get; set; }

		private void UnsubscribeFromEvents()
		{
			EventAggregator.GetEvent<ReloadSurveyEvent>().			Unsubscribe(ReloadSurveyEventToken);
			EventAggregator.GetEvent<FileImportProgressEvent>().	Unsubscribe(BaseStationFileLoadProgressEventToken);
			EventAggregator.GetEvent<PointSelectionChangedEvent>().	Unsubscribe(PointSelectionChangedEventToken);
			
			(View as Window).Closed -= BaseStationReviewPresentationModel_Closed;
			(View as Window).PreviewKeyUp			-= BaseStationReviewPresentationModel_PreviewKeyUp;
		}

		#endregion Constructor

		#region Event handling

		private void OnBaseStationImportProgress(FileImportProgressEventArgs args)
		{
			// Intermediate progress reports are ignored. Only the final report reloads the data,
			// and only when at least one line was imported.
			if (args.Completed)
			{
				if (args.ImportedLines > 0)
				{
					BaseStation.Load();
					UpdateView();
					User.Tell($"{args.ImportedLines} base station readings were imported" , MessageTypes.Confirmation , false);
				}
				else
					User.Tell($"No base station readings were imported." , MessageTypes.Warning , false);
			}
		}

		private void BaseStationReviewPresentationModel_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Modifiers must equal Control exactly, so Ctrl+Shift+Z does not trigger the undo.
			if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
			{
				UndoLastHideReadings();
			}
		}

		public void UndoLastHideReadings()
		{
			BaseStation.UnhideLastHiddenReadings();
			UpdateView();
		}

		/// <summary>
		/// Checks both reading sets first. It then runs the correction with the plot's Average
		/// while a modal progress dialog is shown, and it passes that dialog's Progress and
		/// CancellationTokenSource to the correction.
		/// </summary>
		public void ApplyCorrectionAsync()
		{
			if (Mag.MagReadings.Count == 0)
			{
				User.Tell($"There are no mag readings to correct." , MessageTypes.Warning , false);
				return;
			}

			if (BaseStation.Readings.Count == 0)
			{
				User.Tell($"There are no base station readings to apply." , MessageTypes.Warning , false);
				return;
			}

			ProgressDialog progDialog = new ProgressDialog
			{
				Title			= "Applying Base Station Correction",
				Caption			= "Applying base station correction data to mag readings..."
			};

			var progress = progDialog.Progress;
			var canceller = progDialog.CancellationTokenSource;
			// The continuation is scheduled on the synchronization context that is current at this
			// call. The messages, Mag.Load and the published event therefore run on that thread.
			// The continuation is also given the same token.
			BaseStation.ApplyCorrectionAsync(plotModel.Average , progress , canceller.Token)
				.ContinueWith((t) =>
				{
					if (t.IsCanceled)
					{
						User.Tell("Base station correction was cancelled.", MessageTypes.Warning, false);
						return;
					}
					if (t.IsFaulted)
					{
						User.Tell($"Base station correction failed: {t.Exception?.GetBaseException().Message}", MessageTypes.Warning, false);
						return;
					}
					User.Tell($"{t.Result} mag readings corrected with base station data", MessageTypes.Confirmation , false);
					// The survey is reloaded and the correction is flagged as applied only when no
					// cancellation was requested.
					if(!canceller.Token.IsCancellationRequested)
					{
						Mag.Load();
						NotifyCorrectionApplicationComplete();
					}
				} , canceller.Token , TaskContinuationOptions.ExecuteSynchronously ,TaskScheduler.FromCurrentSynchronizationContext());
			// ShowDialog blocks until the dialog closes. A false result cancels the token shared
			// with the correction task.
			if (progDialog.ShowDialog()== false)
				canceller.Cancel();
		}
		public void NotifyCorrectionApplicationComplete()
		{
			BaseStation.IsBaseStationDataApplied = true;
			EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Publish(null);
			User.Tell("Base Station Correction has been applied to the survey" , MessageTypes.Confirmation , false);
		}

		public void NotifyPointSelectionChanged(DateTime readingTime)
		{
			// Only selections that start in this view are forwarded; see
			// OnPointSelectionChangedEvent.
			if (!SelectedByExternalEvent)
				ViewSelectionModel.SelectPoint(readingTime);
		}

		private void OnSurveyLoaded(ReloadSurveyEventArgs args)
		{
			// The window closes before a new survey is loaded, so it does not stay open over
			// readings of the survey being replaced.
			if(args.IsBeforeLoad)
				View.Close();
		}

		private void BaseStationReviewPresentationModel_Closed(object? sender, EventArgs e)
		{
			// Removes the subscriptions made in SubscribeToEvents and the plot model's own
			// subscriptions, then drops the plot model.
			UnsubscribeFromEvents();
			plotModel.UnsubscribeFromEvents();
			plotModel=null;
		}

		#endregion Event handling

		#region Container binding

		void InjectViews()
		{
			// The selector is resolved by the "BaseStation" registration name, and correction is
			// turned off for it in this window.
			var seriesSelector = Container.Resolve<ISeriesSelectorPresentationModel>("BaseStation");
			seriesSelector.TraceName = "Independent for BaseStationReviewPM";
			seriesSelector.View = View.SeriesSelector;
			seriesSelector.AllowCorrection = false;
			plotModel = Container.Resolve<IBaseStationMagPlotPresentationModel>();
			plotModel.SeriesSelectorPresentationModel = seriesSelector;
			// Deleting or restoring readings in the plot refreshes both the list and the graph
			// through UpdateView.
			plotModel.ReadingsDeleted += OnPlotModelReadingsChanged;
			plotModel.ReadingsUndeleted += OnPlotModelReadingsChanged;
			RefreshReadingsInView();
			View.PlotHolder.Children.Add(plotModel.View as UIElement);
		}

		#endregion Container binding

		#region View updates

		private void RefreshReadingsInView()
		{
			// Setting null first makes the second assignment a real change, even when Readings
			// returns the same instance as before.
			View.Readings = null;
			View.Readings = BaseStation.Readings;
		}

		private void OnPlotModelReadingsChanged(object? sender, EventArgs e)
		{
			UpdateView();
		}

		#endregion View updates

		protected IBaseStation BaseStation { get; set; }
		protected IUnityContainer Container			{ get; set; }
		protected IEventAggregator EventAggregator		{ get; set; }
		public IViewSelectionModel ViewSelectionModel	{ get; }
		protected IMag Mag								{ get; set; }
		/// <summary>
		/// The tokens from SubscribeToEvents are kept so that UnsubscribeFromEvents can remove
		/// exactly these subscriptions.
		/// </summary>
		private SubscriptionToken ReloadSurveyEventToken;
		private SubscriptionToken BaseStationFileLoadProgressEventToken;
		private SubscriptionToken PointSelectionChangedEventToken;
		private IBaseStationMagPlotPresentationModel plotModel;

		#region ICanSaveCorrections


		public void ApplyCorrection()
		{
			// ApplyCorrectionAsync returns only after its modal progress dialog closes, or at once
			// when a reading set is empty. The window closes in either case.
			ApplyCorrectionAsync();
			View.Close();
		}

		public void UnhideReadings(IEnumerable<MagReadingVO> readings)
		{
			BaseStation.UnhideReadings(readings);
			UpdateView();
		}

		public void HideReadings(IEnumerable<MagReadingVO> readings)
		{
			BaseStation.HideReadings(readings);
			UpdateView();
		}

		public void UnhideAll()
		{
			BaseStation.UnhideAll();
			UpdateView();
		}

		public void HideRange(DateRange range)
		{
			BaseStation.HideReadings(range);
			UpdateView();
		}
		#endregion ICanSaveCorrections
		public void UpdateView()
		{
			RefreshReadingsInView();
			plotModel.UpdateGraph();
		}
		public void Show()
		{
			View.Show();
		}
		public void ClearAll()
		{
			// Cancel is the default result, so dismissing the box leaves the data untouched.
			if (MessageBox.Show("Delete imported readings and any applied correction data?", "Delete Base Station Data Confirmation" , MessageBoxButton.OKCancel , MessageBoxImage.Warning , MessageBoxResult.Cancel ) == MessageBoxResult.OK)
			{
				// Correction values on the plot's mag readings are cleared first, and then the
				// base-station readings are deleted.
				BaseStation.ClearBaseStationCorrectionField(plotModel.Mag.MagReadings.Readings);
				BaseStation.DeleteReadings();
				UpdateView();
			}
		}
    }
}
