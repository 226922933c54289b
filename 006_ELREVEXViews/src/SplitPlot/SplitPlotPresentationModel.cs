/*
 * Coordinates a split display of two plot models inside a WPF view: a plot for the selected range
 * and a live "now" plot. The constructor stores its collaborators, attaches itself to the view as
 * its model, and at once subscribes to survey reloads, series selection and the Mag object's
 * property changes. InitializeView must run before events reach the handlers that use SelectedPlot
 * or NowPlot, because only that call sets them. IsNowMode is kept in step with the view selection
 * model through a two-way binding. Mouse-enter calls move the cursor line between the two plots,
 * and timeline scaling is forwarded to one plot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Unity;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model;
using ELREVEX.Views;
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.SeriesSelector;
using Prism.Events;

namespace ELREVEX.Views.SplitPlot
{
	public class SplitPlotPresentationModel : DependencyObject, ISplitPlotPresentationModel
	{

		#region Class Variables
		IEventAggregator EventAggregator;
		/// <summary>
		/// Holds the reload subscription so that SubscribeToEvents subscribes to the reload event
		/// only while this is still null.
		/// </summary>
		SubscriptionToken ReloadSurveyEventSubscriptionToken;
		#endregion // Class Variables

		#region Constructor
		public SplitPlotPresentationModel(IUnityContainer container,
			IEventAggregator eventAggregator,
			ISplitPlotView view,
			IViewSelectionModel viewSelectionModel,
			ISeriesSelectorPresentationModel sspm,
			ISurvey survey,
			IMag mag)
		{
			Container = container;
			ViewSelectionModel = viewSelectionModel;
			Mag = mag;
			Survey = survey;
			View = view;
			View.Model = this;
			EventAggregator = eventAggregator;
			SeriesSelectorPresentationModel = sspm;
			SubscribeToEvents(); 
		}
		#endregion // Constructor

		#region Dependency Properties
		static void OnIsNowModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((SplitPlotPresentationModel)d).OnIsNowModeChanged(e); }
		protected virtual void OnIsNowModeChanged(DependencyPropertyChangedEventArgs e) { }
		public bool IsNowMode
		{
			get { return (bool)GetValue(IsNowModeProperty); }
			set { SetValue(IsNowModeProperty, value); }
		}

		/// <summary>
		/// The metadata default is true, but the binding set in the constructor supplies false as
		/// its fallback when the source path cannot be resolved.
		/// </summary>
		public static readonly DependencyProperty IsNowModeProperty =
			DependencyProperty.Register("IsNowMode", typeof(bool),
			typeof(SplitPlotPresentationModel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
				new PropertyChangedCallback(OnIsNowModeChanged)));
		#endregion // Dependency Properties

		#region ISplitPlotPresentationModel
		IUnityContainer Container { get; set; }
		public IViewSelectionModel ViewSelectionModel { get; set; }
		public IMag Mag { get; set; }
		public ISeriesSelectorPresentationModel SeriesSelectorPresentationModel { get; set; }
		public ISurvey Survey { get; set; }
		/// <summary>
		/// nowPlot must be non-null, since its marker height becomes the top margin of the drag
		/// zone.
		/// </summary>
		public void InitializeView(IMagPlotPresentationModel selectedPlot, IMagPlotPresentationModel nowPlot)
		{
			SeriesSelectorPresentationModel.View = View.SeriesSelectorView;
		    this.SelectedPlot = selectedPlot;
		    this.NowPlot = nowPlot;
		    SuperDragZoneTopMargin = nowPlot.MarkerPlotPresentationModel.MarkerHeight;
		}

	    public double SuperDragZoneTopMargin { get; set; }

        public void MouseEnterSelectedPlot()
		{
			SelectedPlot.ShowCursorLine();
			NowPlot.HideCursorLine();
		}
		public void MouseEnterNowPlot()
		{
			SelectedPlot.HideCursorLine();
			NowPlot.ShowCursorLine();
		}
		public IMagPlotPresentationModel SelectedPlot { get; set; }
		public IMagPlotPresentationModel NowPlot { get; set; }
		public ISplitPlotView View { get; set; }
		/// <summary>
		/// With a logged duration of 2000 s, duration is 2, so position 0.5 gives a 1 + 2 × 0.5 = 2
		/// second scale; position 0 always gives the 1 second floor.
		/// </summary>
		public void ScaleTimeline(double position)
		{
			var duration = ViewSelectionModel.SurveyTimeline.LoggedDuration.TotalSeconds/1000d;
			var scale = TimeSpan.FromSeconds(1 + duration * position);
			SelectedPlot.ChangeTimeScale(scale);
		}
		/// <summary>
		/// Unlike ScaleTimeline, this overload can target either plot and passes the delta through
		/// unchanged.
		/// </summary>
		public void DeltaScaleTimeline(double delta, bool isNowPlot)
		{
			if (isNowPlot)
			{
				NowPlot.ChangeTimeScale(delta);
			}
			else
			{
				SelectedPlot.ChangeTimeScale(delta);
			}
		}
		/// <summary>
		/// True once the selection end reaches or passes the survey end time.
		/// </summary>
		public bool SelectedPlotIsAtEnd()
		{
			return Survey.EndTime <= ViewSelectionModel.SelectionEndTime;
		}
		#endregion // ISplitPlotPresentationModel

		void SubscribeToEvents()
		{
			BindIsNowModeToViewSelectionModel();
			if (ReloadSurveyEventSubscriptionToken == null)
				ReloadSurveyEventSubscriptionToken = EventAggregator.GetEvent<ReloadSurveyEvent>()
					.Subscribe(OnReloadSurveyEvent, ThreadOption.UIThread);
			// Uses Prism's default thread option, so this handler runs on the publisher's thread.
			EventAggregator.GetEvent<SeriesSelectionEvent>().Subscribe(OnSeriesSelectionChanged);

			Mag.PropertyChanged += Mag_PropertyChanged;
		}

		public void GraphHeightChanged(double previousHeight, double newHeight)
		{
		}

		public void GraphWidthChanged(double previousWidth, double newWidth)
		{
		}

		/// <summary>
		/// Only IsSampling changes matter; the view enters or leaves sampling mode to match the new
		/// value, and all other property names are ignored.
		/// </summary>
		void Mag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Mag.IsSampling))
			{
				if (Mag.IsSampling)
				{
					View.EnterSamplingMode();
				}
				else
				{
					View.ExitSamplingMode();
				}
			}
		}

		/// <summary>
		/// The now plot is redrawn only when the event's scope is this model's own
		/// ViewSelectionModel instance (reference identity), while the selected plot redraws on
		/// every series selection event.
		/// </summary>
		void OnSeriesSelectionChanged(SeriesSelectionEventArgs args)
		{
			if (ReferenceEquals(args.Scope, ViewSelectionModel))
			{
				NowPlot.DrawGraph();
			}
			SelectedPlot.DrawGraph();

		}
		void BindIsNowModeToViewSelectionModel()
		{
			var binding = new Binding("IsNowMode");
			binding.Source = ViewSelectionModel;
			// TwoWay means that setting IsNowMode on either object updates the other.
			binding.Mode = BindingMode.TwoWay;
			binding.FallbackValue = false;
			BindingOperations.SetBinding(this, SplitPlotPresentationModel.IsNowModeProperty, binding);
			UpdateViewNowMode();
		}

		void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
		{
			// Only the after-load phase acts: the review plot is maximized when readings exist,
			// and otherwise the now plot.
			if (args.IsAfterLoad)
			{
				if (Mag.MagReadings.Count > 0)
				{
					View.MaximizeReviewPlot();
				}
				else
				{
					View.MaximizeNowPlot();
				}
			}
		}
		void UpdateViewNowMode()
		{

		}
	}
}
