/*
 * Backs a preferences window with WPF dependency properties that mirror values held in
 * AppSettings, and writes each edit straight back to AppSettings as it happens, with no separate
 * apply or cancel step. The constructor first links the view to this model, then copies each
 * stored setting into its matching property. Because every change callback saves to AppSettings,
 * loading runs through the same path as editing. The isLoading flag, true only during that copy,
 * keeps the two GPS coordinate handlers from saving a half-loaded location. Each setting follows
 * one chain: a registered property with a default, a CLR wrapper, a static callback and a
 * protected virtual handler that checks the value and saves it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ELREVEX.Model.Annotations;
using ELREVEX.Infrastructure;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.Preferences;

/// <summary>
/// A presentation model that the view receives through its Model property. It also implements
/// INotifyPropertyChanged, although the dependency properties below notify bindings through the WPF
/// property system on their own.
/// </summary>
public class PreferencesDialogPresentationModel : DependencyObject, IPreferencesDialogPresentationModel, INotifyPropertyChanged
{
	/// <summary>
	/// WPF calls the change callback only when the effective value actually changes. If the stored
	/// threshold equals TimeSpan.Zero, loading it in the constructor runs no handler and nothing is
	/// written back, which is harmless because the value is the same.
	/// </summary>
	public static readonly DependencyProperty ReadingTimeBehindThresholdProperty =
		DependencyProperty.Register(nameof(ReadingTimeBehindThreshold), typeof(TimeSpan),
			typeof(PreferencesDialogPresentationModel), new FrameworkPropertyMetadata(TimeSpan.Zero,
				OnReadingTimeBehindThresholdChanged));

	public static readonly DependencyProperty ReadingTimeAheadThresholdProperty =
		DependencyProperty.Register(nameof(ReadingTimeAheadThreshold), typeof(TimeSpan),
			typeof(PreferencesDialogPresentationModel), new FrameworkPropertyMetadata(TimeSpan.Zero,
				OnReadingTimeAheadThresholdChanged));

	/// <summary>
	/// Saved under a different AppSettings name, RepeatReadingsOnly, so a search for this
	/// property's name alone will not find where it is stored.
	/// </summary>
	public static readonly DependencyProperty IsRepeaterReadingsOnlyProperty =
		DependencyProperty.Register(nameof(IsRepeaterReadingsOnly), typeof(bool),
			typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(false, OnIsRepeaterReadingsOnlyChanged));

	public static readonly DependencyProperty IsPositionWantedOnRepeaterProperty =
		DependencyProperty.Register(nameof(IsPositionWantedOnRepeater), typeof(bool), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(false, OnIsPositionWantedOnRepeaterChanged));

	public static readonly DependencyProperty IsDrawAllGuideLabelsEnabledProperty =
		DependencyProperty.Register(nameof(IsDrawAllGuideLabelsEnabled), typeof(bool), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(false, OnIsDrawAllGuideLabelsEnabledChanged));

	/// <summary>
	/// The four surface plot settings are saved by their handlers without any range check, so any
	/// double or int the binding produces reaches AppSettings unchanged.
	/// </summary>
	public static readonly DependencyProperty SurfacePlotSmoothingTensionProperty =
		DependencyProperty.Register(nameof(SurfacePlotSmoothingTension), typeof(double), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(0.25, OnSurfacePlotSmoothingTensionChanged));

	public static readonly DependencyProperty SurfacePlotOverrelaxationFactorProperty =
		DependencyProperty.Register(nameof(SurfacePlotOverrelaxationFactor), typeof(double), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(1.4, OnSurfacePlotOverrelaxationFactorChanged));

	public static readonly DependencyProperty SurfacePlotTaperMarginProperty =
		DependencyProperty.Register(nameof(SurfacePlotTaperMargin), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(20, OnSurfacePlotTaperMarginChanged));

	public static readonly DependencyProperty SurfacePlotSmoothingFactorProperty =
		DependencyProperty.Register(nameof(SurfacePlotSmoothingFactor), typeof(double), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(2d, OnSurfacePlotSmoothingFactorChanged));

	/// <summary>
	/// Saved to AppSettings.ReadingsToUseToCalculateBoatHeading rather than to a setting with the
	/// same name, and only when the new value is zero or more.
	/// </summary>
	public static readonly DependencyProperty ReadingsToUseToCalculateTrackProperty =
		DependencyProperty.Register(nameof(ReadingsToUseToCalculateTrack), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(10, OnReadingsToUseToCalculateTrackChanged));

	public static readonly DependencyProperty ReadingsToUseToRotateMapProperty =
		DependencyProperty.Register(nameof(ReadingsToUseToRotateMap), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(100, OnReadingsToUseToRotateMapChanged));

	/// <summary>
	/// The default of 2 passes the handler's rule, which needs at least 1. This is stricter than
	/// the other count settings, which accept zero.
	/// </summary>
	public static readonly DependencyProperty ReadingsToUseForAttitudeIndicatorProperty =
		DependencyProperty.Register(nameof(ReadingsToUseForAttitudeIndicator), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(2, OnReadingsToUseForAttitudeIndicatorChanged));

	public static readonly DependencyProperty AcceptableMillisecondsBetweenCharsProperty =
		DependencyProperty.Register(nameof(AcceptableMillisecondsBetweenChars), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(100, OnAcceptableMillisecondsBetweenCharsChanged));

	/// <summary>
	/// Stored in AppSettings as CheckRfResponseTimeOut. This setting and TurnRfOffDelay are both
	/// integers that are saved only when they are not negative.
	/// </summary>
	public static readonly DependencyProperty CheckRfTimeOutProperty =
		DependencyProperty.Register(nameof(CheckRfTimeOut), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(750, OnCheckRfTimeOutChanged));

	public static readonly DependencyProperty TurnRfOffDelayProperty =
		DependencyProperty.Register(nameof(TurnRfOffDelay), typeof(int), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(750, OnTurnRfOffDelayChanged));

	/// <summary>
	/// This and GpsSimLongitude are saved together as one GeoPoint in AppSettings.GpsStartLocation,
	/// so a change to either coordinate rewrites both.
	/// </summary>
	public static readonly DependencyProperty GpsSimLatitudeProperty =
		DependencyProperty.Register(nameof(GpsSimLatitude), typeof(double), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(43.3, OnGpsSimLatitudeChanged));

	public static readonly DependencyProperty GpsSimLongitudeProperty =
		DependencyProperty.Register(nameof(GpsSimLongitude), typeof(double), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(-79.0, OnGpsSimLongitudeChanged));
	
	/// <summary>
	/// Unlike the other settings, this one is not read from AppSettings in the constructor and its
	/// handler saves nothing, so each new model starts with the registered default of false.
	/// </summary>
	public static readonly DependencyProperty ShowSimStuffProperty =
		DependencyProperty.Register(nameof(ShowSimStuff), typeof(bool), typeof(PreferencesDialogPresentationModel),
			new FrameworkPropertyMetadata(false, OnShowSimStuffChanged));
	 
	private IEventAggregator EventAggregator;
	private IViewSelectionModel viewSelectionModel;
	/// <summary>
	/// True from construction until every stored setting has been copied in. The GPS handlers check
	/// it so they do not save while only one coordinate has been loaded.
	/// </summary>
	private bool isLoading = true;

    /// <summary>
    /// The order matters: the view must receive its model before the settings are copied in, and
    /// isLoading must stay true until the last copy finishes.
    /// </summary>
    public PreferencesDialogPresentationModel(IUnityContainer container, IEventAggregator eventAggregator,
		IPreferencesDialogView view, IViewSelectionModel viewSelectionModel)
	{
        Container = container;

        this.viewSelectionModel = viewSelectionModel;
        View = view;
        // Gives the view its model back so it can reach these properties, for example to bind to
        // them.
        View.Model = this;

        // The aggregator stored here is the one the container resolves.
        EventAggregator = Container.Resolve<IEventAggregator>();

        // Each assignment goes through SetValue, so any value that differs from the registered
        // default runs the matching handler and is written back to AppSettings unchanged.
        IsDrawAllGuideLabelsEnabled = AppSettings.IsDrawAllGuideLabelsEnabled;
        IsPositionWantedOnRepeater = AppSettings.IsPositionWantedOnRepeater;
        IsRepeaterReadingsOnly = AppSettings.RepeatReadingsOnly;
        AcceptableMillisecondsBetweenChars = AppSettings.AcceptableMillisecondsBetweenChars;
        ReadingsToUseToCalculateTrack = AppSettings.ReadingsToUseToCalculateBoatHeading;
        ReadingsToUseToRotateMap = AppSettings.ReadingsToUseToRotateMap;
        ReadingsToUseForAttitudeIndicator = AppSettings.ReadingsToUseForAttitudeIndicator;
		// The two time thresholds are copied with no check. Their handlers also accept any
		// TimeSpan, including negative ones.
		ReadingTimeAheadThreshold = AppSettings.ReadingTimeAheadThreshold;
		ReadingTimeBehindThreshold = AppSettings.ReadingTimeBehindThreshold;
		CheckRfTimeOut = AppSettings.CheckRfResponseTimeOut;
		TurnRfOffDelay = AppSettings.TurnRfOffDelay;
        // The latitude is read before the longitude is set. If isLoading were false here, the
        // latitude handler would save a GeoPoint pairing the stored latitude with the default
        // longitude of -79.0, and the next line would then read that default back instead of the
        // stored longitude.
        GpsSimLatitude = AppSettings.GpsStartLocation.Latitude;
        GpsSimLongitude = AppSettings.GpsStartLocation.Longitude;
        SurfacePlotSmoothingFactor = AppSettings.SurfacePlotSmoothingFactor;
        SurfacePlotTaperMargin = AppSettings.SurfacePlotTaperMargin;
        SurfacePlotSmoothingTension = AppSettings.SurfacePlotSmoothingTension;
        SurfacePlotOverrelaxationFactor = AppSettings.SurfacePlotOverrelaxationFactor;

        // From here on, every property change, including a GPS coordinate change, is saved to
        // AppSettings at once.
        isLoading = false;
    }

    /// <summary>
    /// Kept from the constructor argument. Within this class it is used only to resolve the event
    /// aggregator.
    /// </summary>
    private IUnityContainer Container { get; set; }

    /// <summary>
    /// Set once in the constructor. Show and ShowDialog both require it to be a Window.
    /// </summary>
    public IPreferencesDialogView View { get; set; }
    
    /// <summary>
    /// Opens the view without blocking. If View is not a Window, the cast gives null and the call
    /// throws a NullReferenceException, because the null-forgiving operator only silences the
    /// compiler warning.
    /// </summary>
    public void Show()
    {
		(View as Window)!.Show();
	}

	/// <summary>
	/// Blocks until the window closes. Edits are saved as each property changes, so AppSettings
	/// already holds them when this returns.
	/// </summary>
	public void ShowDialog()
	{
		(View as Window)!.ShowDialog();
	}

	/// <summary>
	/// WPF bindings call SetValue directly and skip this setter, so any logic added here would not
	/// run for UI edits. Put it in the changed handler instead.
	/// </summary>
	public TimeSpan ReadingTimeBehindThreshold
	{
		get => (TimeSpan)base.GetValue(ReadingTimeBehindThresholdProperty);
		set => base.SetValue(ReadingTimeBehindThresholdProperty, value);
	}

	/// <summary>
	/// The cast cannot fail for this property, because it was registered with this class as its
	/// owner type and WPF passes the owning instance as d.
	/// </summary>
	private static void OnReadingTimeBehindThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		TimeSpan oldReadingTimeBehindThreshold = (TimeSpan)e.OldValue;
		// Reading the property here gives the same value as e.NewValue, because the property
		// system has already stored the new value when it calls the callback.
		TimeSpan newReadingTimeBehindThreshold = preferencesDialogPresentationModel.ReadingTimeBehindThreshold;
		preferencesDialogPresentationModel.OnReadingTimeBehindThresholdChanged(oldReadingTimeBehindThreshold, newReadingTimeBehindThreshold);
	}

	/// <summary>
	/// Subclasses can override this handler to react to the change. An override that does not call
	/// base stops the threshold from being saved.
	/// </summary>
	protected virtual void OnReadingTimeBehindThresholdChanged(TimeSpan oldReadingTimeBehindThreshold, TimeSpan newReadingTimeBehindThreshold)
	{
		AppSettings.ReadingTimeBehindThreshold = newReadingTimeBehindThreshold;
	}

	public TimeSpan ReadingTimeAheadThreshold
	{
		get => (TimeSpan)base.GetValue(ReadingTimeAheadThresholdProperty);
		set => base.SetValue(ReadingTimeAheadThresholdProperty, value);
	}

	private static void OnReadingTimeAheadThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		TimeSpan oldReadingTimeAheadThreshold = (TimeSpan)e.OldValue;
		TimeSpan newReadingTimeAheadThreshold = preferencesDialogPresentationModel.ReadingTimeAheadThreshold;
		preferencesDialogPresentationModel.OnReadingTimeAheadThresholdChanged(oldReadingTimeAheadThreshold, newReadingTimeAheadThreshold);
	}

	protected virtual void OnReadingTimeAheadThresholdChanged(TimeSpan oldReadingTimeAheadThreshold, TimeSpan newReadingTimeAheadThreshold)
	{
		AppSettings.ReadingTimeAheadThreshold = newReadingTimeAheadThreshold;
	}

	/// <summary>
	/// Reads and writes go to the dependency property store, and a change runs
	/// OnIsRepeaterReadingsOnlyChanged.
	/// </summary>
	public bool IsRepeaterReadingsOnly
	{
		get => (bool)base.GetValue(IsRepeaterReadingsOnlyProperty);
		set => base.SetValue(IsRepeaterReadingsOnlyProperty, value);
	}
	
	private static void OnIsRepeaterReadingsOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		bool oldIsRepeaterReadingsOnly = (bool)e.OldValue;
		bool newIsRepeaterReadingsOnly = preferencesDialogPresentationModel.IsRepeaterReadingsOnly;
		preferencesDialogPresentationModel.OnIsRepeaterReadingsOnlyChanged(oldIsRepeaterReadingsOnly, newIsRepeaterReadingsOnly);
	}

	/// <summary>
	/// The old value is not used. Only the new value is saved.
	/// </summary>
	protected virtual void OnIsRepeaterReadingsOnlyChanged(bool oldIsRepeaterReadingsOnly, bool newIsRepeaterReadingsOnly)
	{
		AppSettings.RepeatReadingsOnly = newIsRepeaterReadingsOnly;
	}

	public bool IsPositionWantedOnRepeater
	{
		get => (bool)base.GetValue(IsPositionWantedOnRepeaterProperty);
		set => base.SetValue(IsPositionWantedOnRepeaterProperty, value);
	}

	private static void OnIsPositionWantedOnRepeaterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		bool oldIsPositionWantedOnRepeater = (bool)e.OldValue;
		bool newIsPositionWantedOnRepeater = preferencesDialogPresentationModel.IsPositionWantedOnRepeater;
		preferencesDialogPresentationModel.OnIsPositionWantedOnRepeaterChanged(oldIsPositionWantedOnRepeater, newIsPositionWantedOnRepeater);
	}

	protected virtual void OnIsPositionWantedOnRepeaterChanged(bool oldIsPositionWantedOnRepeater, bool newIsPositionWantedOnRepeater)
	{
		AppSettings.IsPositionWantedOnRepeater = newIsPositionWantedOnRepeater;
	}

	public bool IsDrawAllGuideLabelsEnabled
	{
		get => (bool)base.GetValue(IsDrawAllGuideLabelsEnabledProperty);
		set => base.SetValue(IsDrawAllGuideLabelsEnabledProperty, value);
	}
	
	private static void OnIsDrawAllGuideLabelsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		bool oldIsDrawAllGuideLabelsEnabled = (bool)e.OldValue;
		bool newIsDrawAllGuideLabelsEnabled = preferencesDialogPresentationModel.IsDrawAllGuideLabelsEnabled;
		preferencesDialogPresentationModel.OnIsDrawAllGuideLabelsEnabledChanged(oldIsDrawAllGuideLabelsEnabled, newIsDrawAllGuideLabelsEnabled);
	}

	/// <summary>
	/// Saves the flag unconditionally. Since callbacks run only on a real change, each call here
	/// reflects a toggle.
	/// </summary>
	protected virtual void OnIsDrawAllGuideLabelsEnabledChanged(bool oldIsDrawAllGuideLabelsEnabled, bool newIsDrawAllGuideLabelsEnabled)
	{
		AppSettings.IsDrawAllGuideLabelsEnabled = newIsDrawAllGuideLabelsEnabled;
	}

	public double SurfacePlotSmoothingTension
	{
		get => (double)base.GetValue(SurfacePlotSmoothingTensionProperty);
		set => base.SetValue(SurfacePlotSmoothingTensionProperty, value);
	}

	private static void OnSurfacePlotSmoothingTensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		double oldSurfacePlotSmoothingTension = (double)e.OldValue;
		double newSurfacePlotSmoothingTension = preferencesDialogPresentationModel.SurfacePlotSmoothingTension;
		preferencesDialogPresentationModel.OnSurfacePlotSmoothingTensionChanged(oldSurfacePlotSmoothingTension, newSurfacePlotSmoothingTension);
	}

	/// <summary>
	/// Saves any double the binding supplies, including NaN or negative values, because no range is
	/// checked.
	/// </summary>
	protected virtual void OnSurfacePlotSmoothingTensionChanged(double oldSurfacePlotSmoothingTension, double newSurfacePlotSmoothingTension)
	{
		AppSettings.SurfacePlotSmoothingTension = newSurfacePlotSmoothingTension;
	}

	public double SurfacePlotOverrelaxationFactor
	{
		get => (double)base.GetValue(SurfacePlotOverrelaxationFactorProperty);
		set => base.SetValue(SurfacePlotOverrelaxationFactorProperty, value);
	}

	private static void OnSurfacePlotOverrelaxationFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		double oldSurfacePlotOverrelaxationFactor = (double)e.OldValue;
		double newSurfacePlotOverrelaxationFactor = preferencesDialogPresentationModel.SurfacePlotOverrelaxationFactor;
		preferencesDialogPresentationModel.OnSurfacePlotOverrelaxationFactorChanged(oldSurfacePlotOverrelaxationFactor, newSurfacePlotOverrelaxationFactor);
	}

	protected virtual void OnSurfacePlotOverrelaxationFactorChanged(double oldSurfacePlotOverrelaxationFactor, double newSurfacePlotOverrelaxationFactor)
	{
		AppSettings.SurfacePlotOverrelaxationFactor = newSurfacePlotOverrelaxationFactor;
	}
	
	/// <summary>
	/// An int with no lower bound check, so a negative margin such as -5 is saved as it is.
	/// </summary>
	public int SurfacePlotTaperMargin
	{
		get => (int)base.GetValue(SurfacePlotTaperMarginProperty);
		set => base.SetValue(SurfacePlotTaperMarginProperty, value);
	}

	private static void OnSurfacePlotTaperMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel) d;
		int oldSurfacePlotTaperMargin = (int)e.OldValue;
		int newSurfacePlotTaperMargin = preferencesDialogPresentationModel.SurfacePlotTaperMargin;
		preferencesDialogPresentationModel.OnSurfacePlotTaperMarginChanged(oldSurfacePlotTaperMargin, newSurfacePlotTaperMargin);
	}

	/// <summary>
	/// Unlike the Readings... settings below, a negative taper margin is not filtered out before
	/// saving.
	/// </summary>
	protected virtual void OnSurfacePlotTaperMarginChanged(int oldSurfacePlotTaperMargin, int newSurfacePlotTaperMargin)
	{
		AppSettings.SurfacePlotTaperMargin = newSurfacePlotTaperMargin;
	}
	
	public double SurfacePlotSmoothingFactor
	{
		get => (double)base.GetValue(SurfacePlotSmoothingFactorProperty);
		set => base.SetValue(SurfacePlotSmoothingFactorProperty, value);
	}

	private static void OnSurfacePlotSmoothingFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		double oldSurfacePlotSmoothingFactor = (double)e.OldValue;
		double newSurfacePlotSmoothingFactor = preferencesDialogPresentationModel.SurfacePlotSmoothingFactor;
		preferencesDialogPresentationModel.OnSurfacePlotSmoothingFactorChanged(oldSurfacePlotSmoothingFactor, newSurfacePlotSmoothingFactor);
	}

	/// <summary>
	/// Saves the factor as given. The registered default is 2 when no stored value differs from it.
	/// </summary>
	protected virtual void OnSurfacePlotSmoothingFactorChanged(double oldSurfacePlotSmoothingFactor, double newSurfacePlotSmoothingFactor)
	{
		AppSettings.SurfacePlotSmoothingFactor = newSurfacePlotSmoothingFactor;
	}
	
	public int ReadingsToUseToCalculateTrack
	{
		get => (int)base.GetValue(ReadingsToUseToCalculateTrackProperty);
		set => base.SetValue(ReadingsToUseToCalculateTrackProperty, value);
	}

	private static void OnReadingsToUseToCalculateTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		int oldReadingsToUseToCalculateTrack = (int)e.OldValue;
		int newReadingsToUseToCalculateTrack = preferencesDialogPresentationModel.ReadingsToUseToCalculateTrack;
		preferencesDialogPresentationModel.OnReadingsToUseToCalculateTrackChanged(oldReadingsToUseToCalculateTrack, newReadingsToUseToCalculateTrack);
	}

	/// <summary>
	/// Zero passes this check. A negative value such as -3 stays on the property while AppSettings
	/// keeps its previous count, so the dialog can show a value that was never saved until a valid
	/// one is entered.
	/// </summary>
	protected virtual void OnReadingsToUseToCalculateTrackChanged(int oldReadingsToUseToCalculate, int newReadingsToUseToCalculate)
	{
		if (newReadingsToUseToCalculate >= 0)
		{
			AppSettings.ReadingsToUseToCalculateBoatHeading = newReadingsToUseToCalculate;
		}
	}

	public int ReadingsToUseToRotateMap
	{
		get => (int)base.GetValue(ReadingsToUseToRotateMapProperty);
		set => base.SetValue(ReadingsToUseToRotateMapProperty, value);
	}

	private static void OnReadingsToUseToRotateMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		int oldReadingsToUseToRotateMap = (int)e.OldValue;
		int newReadingsToUseToRotateMap = preferencesDialogPresentationModel.ReadingsToUseToRotateMap;
		preferencesDialogPresentationModel.OnReadingsToUseToRotateMapChanged(oldReadingsToUseToRotateMap, newReadingsToUseToRotateMap);
	}

	/// <summary>
	/// Uses the same rule as the track count: zero or more is saved, and a negative value is kept
	/// only on the property.
	/// </summary>
	protected virtual void OnReadingsToUseToRotateMapChanged(int oldReadingsToUseToRotateMap, int newReadingsToUseToRotateMap)
	{
		if (newReadingsToUseToRotateMap >= 0)
		{
			AppSettings.ReadingsToUseToRotateMap = newReadingsToUseToRotateMap;
		}
	}

	public int ReadingsToUseForAttitudeIndicator
	{
		get => (int)base.GetValue(ReadingsToUseForAttitudeIndicatorProperty);
		set => base.SetValue(ReadingsToUseForAttitudeIndicatorProperty, value);
	}

	private static void OnReadingsToUseForAttitudeIndicatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		int oldReadingsToUseForAttitudeIndicator = (int)e.OldValue;
		int newReadingsToUseForAttitudeIndicator = preferencesDialogPresentationModel.ReadingsToUseForAttitudeIndicator;
		preferencesDialogPresentationModel.OnReadingsToUseForAttitudeIndicatorChanged(oldReadingsToUseForAttitudeIndicator,
			newReadingsToUseForAttitudeIndicator);
	}

	/// <summary>
	/// Needs at least 1, so entering 0 leaves the AppSettings value unchanged even though 0 is
	/// accepted for the other counts.
	/// </summary>
	protected virtual void OnReadingsToUseForAttitudeIndicatorChanged(int oldReadingsToUseForAttitudeIndicator,
		int newReadingsToUseForAttitudeIndicator)
	{
		if (newReadingsToUseForAttitudeIndicator >= 1)
		{
			AppSettings.ReadingsToUseForAttitudeIndicator = newReadingsToUseForAttitudeIndicator;
		}
	}

	public int AcceptableMillisecondsBetweenChars
	{
		get => (int)base.GetValue(AcceptableMillisecondsBetweenCharsProperty);
		set => base.SetValue(AcceptableMillisecondsBetweenCharsProperty, value);
	}

	private static void OnAcceptableMillisecondsBetweenCharsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		int oldAcceptableMillisecondsBetweenChars = (int)e.OldValue;
		int newAcceptableMillisecondsBetweenChars = preferencesDialogPresentationModel.AcceptableMillisecondsBetweenChars;
		preferencesDialogPresentationModel.OnAcceptableMillisecondsBetweenCharsChanged(oldAcceptableMillisecondsBetweenChars,
			newAcceptableMillisecondsBetweenChars);
	}

	/// <summary>
	/// Zero is saved. A negative interval is ignored, and the stored interval stays as it was.
	/// </summary>
	protected virtual void OnAcceptableMillisecondsBetweenCharsChanged(int oldAcceptableMillisecondsBetweenChars,
		int newAcceptableMillisecondsBetweenChars)
	{
		if (newAcceptableMillisecondsBetweenChars >= 0)
		{
			AppSettings.AcceptableMillisecondsBetweenChars = newAcceptableMillisecondsBetweenChars;
		}
	}

	public int CheckRfTimeOut
    {
	    get => (int)base.GetValue(CheckRfTimeOutProperty);
	    set => base.SetValue(CheckRfTimeOutProperty, value);
    }

	private static void OnCheckRfTimeOutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		int oldCheckRfTimeOut = (int)e.OldValue;
		int newCheckRfTimeOut = preferencesDialogPresentationModel.CheckRfTimeOut;
		preferencesDialogPresentationModel.OnCheckRfTimeOutChanged(oldCheckRfTimeOut, newCheckRfTimeOut);
	}

	/// <summary>
	/// A timeout of zero is saved. Only negative values are held back from AppSettings.
	/// </summary>
	protected virtual void OnCheckRfTimeOutChanged(int oldCheckRfTimeOut, int newCheckRfTimeOut)
	{
		if (newCheckRfTimeOut >= 0)
		{
			AppSettings.CheckRfResponseTimeOut = newCheckRfTimeOut;
		}
	}

	public int TurnRfOffDelay
    {
	    get => (int)base.GetValue(TurnRfOffDelayProperty);
	    set => base.SetValue(TurnRfOffDelayProperty, value);
    }

	private static void OnTurnRfOffDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		var oldTurnRfOffDelay = (int)e.OldValue;
		var newTurnRfOffDelay = preferencesDialogPresentationModel.TurnRfOffDelay;
		preferencesDialogPresentationModel.OnTurnRfOffDelayChanged(oldTurnRfOffDelay, newTurnRfOffDelay);
	}

	/// <summary>
	/// Writes the current property value. While this callback runs, that value equals
	/// newTurnRfOffDelay, so the saved number is the one that passed the check.
	/// </summary>
	protected virtual void OnTurnRfOffDelayChanged(int oldTurnRfOffDelay, int newTurnRfOffDelay)
	{
		if (newTurnRfOffDelay >= 0)
		{
			AppSettings.TurnRfOffDelay = TurnRfOffDelay;
		}
	}

	public double GpsSimLatitude
	{
		get => (double)base.GetValue(GpsSimLatitudeProperty);
		set => base.SetValue(GpsSimLatitudeProperty, value);
	}

	private static void OnGpsSimLatitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		var oldGpsSimLatitude = (double)e.OldValue;
		var newGpsSimLatitude = preferencesDialogPresentationModel.GpsSimLatitude;
		preferencesDialogPresentationModel.OnGpsSimLatitudeChanged(oldGpsSimLatitude, newGpsSimLatitude);
	}

	/// <summary>
	/// Ignores its arguments and builds the GeoPoint from both current properties. For example,
	/// setting latitude to 45.0 while longitude is -79.0 saves (45.0, -79.0).
	/// </summary>
	protected virtual void OnGpsSimLatitudeChanged(double oldGpsSimLatitude, double newGpsSimLatitude)
	{
		// Skipped while loading so the constructor's read of the stored longitude is not
		// overwritten first. No range check is applied to either coordinate.
		if (!isLoading)
		{
			AppSettings.GpsStartLocation = new GeoPoint(GpsSimLatitude, GpsSimLongitude);
		}
	}

	public double GpsSimLongitude
	{
		get => (double)base.GetValue(GpsSimLongitudeProperty);
		set => base.SetValue(GpsSimLongitudeProperty, value);
	}
		
	private static void OnGpsSimLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		var oldGpsSimLongitude = (double)e.OldValue;
		var newGpsSimLongitude = preferencesDialogPresentationModel.GpsSimLongitude;
		preferencesDialogPresentationModel.OnGpsSimLongitudeChanged(oldGpsSimLongitude, newGpsSimLongitude);
	}

	/// <summary>
	/// Mirrors the latitude handler. Either coordinate changing saves the full pair, using whatever
	/// value the other property currently holds.
	/// </summary>
	protected virtual void OnGpsSimLongitudeChanged(double oldGpsSimLongitude, double newGpsSimLongitude)
	{
		if (!isLoading)
		{
			AppSettings.GpsStartLocation = new GeoPoint(GpsSimLatitude, GpsSimLongitude);
		}
	}

	public bool ShowSimStuff
	{
		get => (bool)GetValue(ShowSimStuffProperty);
		set => SetValue(ShowSimStuffProperty, value);
	}

	private static void OnShowSimStuffChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		PreferencesDialogPresentationModel preferencesDialogPresentationModel = (PreferencesDialogPresentationModel)d;
		bool oldShowSimStuff = (bool)e.OldValue;
		bool newShowSimStuff = preferencesDialogPresentationModel.ShowSimStuff;
		preferencesDialogPresentationModel.OnShowSimStuffChanged(oldShowSimStuff, newShowSimStuff);
	}

	protected virtual void OnShowSimStuffChanged(bool oldShowSimStuff, bool newShowSimStuff)
	{
	}

	/// <summary>
	/// Dependency property changes reach bindings without this event. It is raised only when
	/// OnPropertyChanged is called.
	/// </summary>
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// CallerMemberName fills propertyName with the calling member's name, so a call from a
	/// property setter needs no argument. An explicit null is passed through as given.
	/// </summary>
	[NotifyPropertyChangedInvocator]
	protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
