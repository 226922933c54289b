/*
 * WPF view for the magnetometer plot. It exposes its named layer panels to the presentation model,
 * and it switches brushes, shadows and zoom menus between now mode and review mode. It also keeps
 * a zoom factor and a timeline span in step with each other. ZoomFactor is a fraction of the
 * available duration: changing it asks the model for a new time scale, and when the model later
 * calls SetTimelineSpan the factor is worked out again from the span. The isZooming flag stops
 * these two paths from triggering each other, and Model must be set before any zoom, size or mode
 * call because they all dereference it.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Model;
using ELREVEX.Views.Shared;
using ELREVEX.Views.TimeScale;
using Unity;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using MathNet.Numerics;
using Prism.Unity;

namespace ELREVEX.Views.MagPlot;

public partial class MagPlotView : UserControl, IMagPlotView {
	/// <summary>
	/// Zoom as a fraction of the current base duration, defaulting to 0.5; changes go to
	/// OnZoomFactorChanged.
	/// </summary>
	public static readonly DependencyProperty ZoomFactorProperty =
		DependencyProperty.Register(
			nameof(ZoomFactor),
			typeof(double),
			typeof(MagPlotView),
			new FrameworkPropertyMetadata(0.5, OnZoomFactorChanged));

	/// <summary>
	/// Span of time shown, defaulting to 3.1 seconds; its change callback is empty, so the axis
	/// reacts in SetTimelineSpan instead.
	/// </summary>
	public static readonly DependencyProperty TimelineSpanProperty =
		DependencyProperty.Register(
			nameof(TimelineSpan),
			typeof(TimeSpan),
			typeof(MagPlotView),
			new FrameworkPropertyMetadata(TimeSpan.FromSeconds(3.1), OnTimelineSpanChanged));

	/// <summary>
	/// Raised from the Loaded event with null arguments; the now-mode model assigns it to read
	/// widths once layout exists.
	/// </summary>
	public EventHandler ViewLoaded { get; set; }

	protected Storyboard FadeStoryboard;
	protected Brush NowModeBrush;
	protected Brush NowModeNotSamplingBrush;
	protected Brush NowModeSamplingBrush;

	/// <summary>
	/// True while a zoom-factor change or a thumb update is running, so neither path re-enters the
	/// other.
	/// </summary>
	private bool isZooming;


	public MagPlotView() {
		this.InitializeComponent();

		this.NowModeBrush = TryFindResource("NowModeBrush") as Brush;
		this.NowModeSamplingBrush = TryFindResource("NowModeSamplingBrush") as Brush;
		this.NowModeNotSamplingBrush = TryFindResource("NowModeNotSamplingBrush") as Brush;

		// Null-conditional because TryFindResource returns null for a missing key.
		this.NowModeBrush?.Freeze();
		this.NowModeSamplingBrush?.Freeze();
		this.NowModeNotSamplingBrush?.Freeze();

		// A direct cast throws if the resource has another type, while a missing key gives null.
		this.FadeStoryboard = (Storyboard) TryFindResource("FadeStoryboard");
		this.Loaded += this.MagPlotView_Loaded;
	}


	public IMagPlotPresentationModelBase Model {
		get => this.DataContext as IMagPlotPresentationModelBase;
		set {
			// The bindings and the zoom panel both receive the same model instance.
			this.DataContext = value;
			this.ZoomPanel.Model = value;
		}
	}

	public Panel MarkerLayer {
		get =>
			this.markerLayer;
	}

	public Panel TimeScaleLayer {
		get =>
			this.timeScaleLayer;
	}

	public Panel GapMarkerLayer {
		get =>
			this.gapMarkerLayer;
	}

	public Panel PlotLayer {
		get =>
			this.plotLayer;
	}

	public Panel MissingDataHighlightLayer {
		get =>
			this.missingLayer;
	}

	public Panel ControlLayer {
		get =>
			this.controlLayer;
	}

	public void HideTimelineSpan() {
		this.FadingTimeAxisScale.Hide();
	}

	public void ShowTimelineSpan() {
		this.FadingTimeAxisScale.Show();
	}

	public void ShowTimelineLimit(TimeSpan limit) {
		// Sets the warning text, then plays the fade storyboard on the warning element.
		this.ThreeMinuteWarningTB.Text = $"{limit.ToTidyString()} max. while sampling";
		this.FadeStoryboard.Begin(this.ThreeMinuteWarning);
	}

	public void Update() {
		this.UpdateTimeScaleBackground();
	}

	public void ShowShadows() {
		this.ReviewModeShadow.Width = 30;
		this.LeftReviewModeShadow.Width = 30;
		this.LeftFrameShadow.Width = 8;
		this.RightFrameShadow.Width = 8;
	}

	public void HideShadows() {
		this.ReviewModeShadow.Width = 0;
		this.LeftReviewModeShadow.Width = 0;
		this.LeftFrameShadow.Width = 0;
		this.RightFrameShadow.Width = 0;
	}

	/// <summary>
	/// Now mode hides the shadows and colours the time scale by sampling state; ExitNowMode
	/// restores the shadows and the selection overlay fill.
	/// </summary>
	public void EnterNowMode() {
		this.HideShadows();
		this.UpdateTimeScaleBackground();

		this.ZoomPanel.SetMenu("NowPlotZoomMenu");
	}

	public void ExitNowMode() {
		Brush brush = (Brush)this.TryFindResource("SelectionOverlayBrush");
		this.TimeScaleBackground.Fill = brush;
		this.ShowShadows();

		this.ZoomPanel.SetMenu("ZoomMenu");
	}

	public double ZoomFactor {
		get =>
			(double) this.GetValue(ZoomFactorProperty);
		set =>
			this.SetValue(ZoomFactorProperty, value);
	}

	private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		((MagPlotView)d).OnZoomFactorChanged(e);
	}

	protected virtual void OnZoomFactorChanged(DependencyPropertyChangedEventArgs e) {
		// Skips changes written by UpdateTimeZoomThumb, which would otherwise send the span back
		// to the model.
		if (this.isZooming) {
			return;
		}

		var value = (double) e.NewValue;

		//Handle "Not a Number"
		if(value.IsNaN()) {
			// NaN is treated as 0, which asks for a zero-length scale.
			value = 0;
		}

		this.isZooming = true;

		// The base is the now-mode selection limit, or the whole logged duration in review mode;
		// e.g. factor 0.25 with 120 s logged requests a 30 s scale.
		double duration = this.Model.IsNowMode ? this.Model.NowModeSelectionLimit.TotalSeconds : this.Model.SurveyTimeline.LoggedDuration.TotalSeconds;
		TimeSpan newScale = TimeSpan.FromSeconds( value * duration);

		this.Model.ChangeTimeScale(newScale);

		this.isZooming = false;
	}

	public TimeSpan TimelineSpan {
		get =>
			(TimeSpan) this.GetValue(TimelineSpanProperty);
		set =>
			this.SetValue(TimelineSpanProperty, value);
	}

	private static void OnTimelineSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		((MagPlotView)d).OnTimelineSpanChanged(e);
	}

	protected virtual void OnTimelineSpanChanged(DependencyPropertyChangedEventArgs e) {
	}

	private void UpdateTimeZoomThumb() {
		this.isZooming = true;

		double duration = this.Model.IsNowMode ? this.Model.NowModeSelectionLimit.TotalSeconds : this.Model.SurveyTimeline.LoggedDuration.TotalSeconds;
		// Inverse of OnZoomFactorChanged: 30 s shown out of 120 s gives 0.25, and a zero duration
		// gives 0 instead of dividing by zero.
		var val = duration == 0 ? 0 : this.TimelineSpan.TotalSeconds / duration;
		// A near-equal factor is left alone, so rounding noise produces no property change.
		if (this.ZoomFactor.AlmostEqual(val)) {
			this.isZooming = false;
			return;
		}

		this.ZoomFactor = val;
		this.isZooming = false;
	}


	public void SetTimelineSpan(TimeSpan newSpan) {
		// Absolute size of the change, whichever direction the span moved.
		TimeSpan delta = (newSpan - this.TimelineSpan).Duration();
		this.TimelineSpan = newSpan;

		// Only changes above 350 ms bring up the scale; it stays shown if the model asks for that,
		// otherwise it shows and fades.
		if (delta > TimeSpan.FromMilliseconds(350)) {
			if(this.Model is {ShowTimelineSpan :true}) {
				this.FadingTimeAxisScale.Show();
			} else {
				this.FadingTimeAxisScale.ShowAndFadeOut();
			}
		}

		//Don't update the zoom thumb if this is driven by the scrollbar
		if (!this.isZooming) {
			this.UpdateTimeZoomThumb();
		}
	}

	private void MagPlotView_Loaded(object sender, RoutedEventArgs e) {
		this.ViewLoaded?.Invoke(this, null);
	}

	private void UpdateTimeScaleBackground() {
		// Outside now mode, or with no magnetometer, the current fill is kept.
		if(!this.Model.IsNowMode || this.Model.Mag == null) {
			return;
		}

		this.TimeScaleBackground.Fill = (this.Model.Mag.IsSampling) ? this.NowModeSamplingBrush : this.NowModeNotSamplingBrush;
	}

	private void PlotLayer_OnSizeChanged(object sender, SizeChangedEventArgs e) {
		// Old and new sizes go to the model for both axes, height first.
		this.Model.GraphHeightChanged(e.PreviousSize.Height, e.NewSize.Height);
		this.Model.GraphWidthChanged(e.PreviousSize.Width, e.NewSize.Width);
	}

}
