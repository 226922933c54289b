/*
 * Accumulates running statistics for one AnalysisSeries as samples are fed to AddValue: sum,
 * count, mean, minimum and maximum with the times they occurred. The statistics are WPF dependency
 * properties so views can bind to them. Changing MaximumValue or MinimumValue fires a callback
 * that recomputes Amplitude. NaN in MinimumValue, MaximumValue and Mean means no sample has been
 * accepted yet, and AddValue relies on that to seed the first minimum and maximum. The second
 * constructor copies another result's values.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Model.Analysis;

public class AnalysisSeriesResult : DependencyObject
{
	#region Public Constructors

	/// <summary>
	/// A new result has NaN minimum, maximum and mean, and zero Sum, SampleCount and Amplitude.
	/// </summary>
	public AnalysisSeriesResult(AnalysisSeries series)
	{
		Series = series;
	}

	/// <summary>
	/// MaximumValue is set before MinimumValue, so Amplitude is briefly NaN, then recomputed from
	/// both values, then overwritten by the copied Amplitude.
	/// </summary>
	public AnalysisSeriesResult(AnalysisSeriesResult seriesResult)
	{
		Series = seriesResult.Series;
		MaximumValue = seriesResult.MaximumValue;
		Mean = seriesResult.Mean;
		MinimumValue = seriesResult.MinimumValue;
		MaxMinSeparation = seriesResult.MaxMinSeparation;
		Amplitude = seriesResult.Amplitude;
		MaxDateTime = seriesResult.MaxDateTime;
		MinDateTime = seriesResult.MinDateTime;
		Sum = seriesResult.Sum;
		SampleCount = seriesResult.SampleCount;
	}

	#endregion Public Constructors

	#region Public Properties

	/// <summary>
	/// Time of the sample that last set MaximumValue in AddValue; as a plain property, setting it
	/// raises no dependency-property change.
	/// </summary>
	public DateTime MaxDateTime { get; set; }

	public DateTime MinDateTime { get; set; }

	#endregion Public Properties

	#region DependencyProperties

	public static readonly DependencyProperty SeriesProperty =
		DependencyProperty.Register("Series", typeof(AnalysisSeries), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(null));

	public AnalysisSeries Series
	{
		get => (AnalysisSeries)GetValue(SeriesProperty);
		set => SetValue(SeriesProperty, value);
	}

	/// <summary>
	/// The NaN default marks an empty result; AddValue treats it as "no maximum yet".
	/// </summary>
	public static readonly DependencyProperty MaximumValueProperty =
		DependencyProperty.Register("MaximumValue", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.None, OnMaximumValueChanged));

	public double MaximumValue
	{
		get => (double)GetValue(MaximumValueProperty);
		set => SetValue(MaximumValueProperty, value);
	}

	/// <summary>
	/// The static callback only forwards to the protected virtual hook, so subclasses override the
	/// instance method instead.
	/// </summary>
	private static void OnMaximumValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		double oldMaximumValue = (double)e.OldValue;
		double newMaximumValue = analysisSeriesResult.MaximumValue;
		analysisSeriesResult.OnMaximumValueChanged(oldMaximumValue, newMaximumValue);
	}

	/// <summary>
	/// Amplitude is the absolute gap between the extremes, for example max 12 and min 5 give 7.
	/// While MinimumValue is still NaN the result is NaN.
	/// </summary>
	protected virtual void OnMaximumValueChanged(double oldMaximumValue, double newMaximumValue)
	{
		Amplitude = Math.Abs(newMaximumValue - MinimumValue);
	}

	public static readonly DependencyProperty MeanProperty =
		DependencyProperty.Register("Mean", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.None, OnMeanChanged));

	public double Mean
	{
		get => (double)GetValue(MeanProperty);
		set => SetValue(MeanProperty, value);
	}

	private static void OnMeanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		double oldMean = (double)e.OldValue;
		double newMean = analysisSeriesResult.Mean;
		analysisSeriesResult.OnMeanChanged(oldMean, newMean);
	}

	/// <summary>
	/// Empty hook kept so subclasses can react to mean changes.
	/// </summary>
	protected virtual void OnMeanChanged(double oldMean, double newMean)
	{
	}

	public static readonly DependencyProperty MinimumValueProperty =
		DependencyProperty.Register("MinimumValue", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.None, OnMinimumValueChanged));

	public double MinimumValue
	{
		get => (double)GetValue(MinimumValueProperty);
		set => SetValue(MinimumValueProperty, value);
	}

	private static void OnMinimumValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		double oldMinimumValue = (double)e.OldValue;
		double newMinimumValue = analysisSeriesResult.MinimumValue;
		analysisSeriesResult.OnMinimumValueChanged(oldMinimumValue, newMinimumValue);
	}

	/// <summary>
	/// Mirrors the maximum hook; Math.Abs keeps Amplitude non-negative whichever extreme is set
	/// first.
	/// </summary>
	protected virtual void OnMinimumValueChanged(double oldMinimumValue, double newMinimumValue)
	{
		Amplitude = Math.Abs(MaximumValue - newMinimumValue);
	}

	/// <summary>
	/// Nothing in this class computes MaxMinSeparation; it changes only when a caller or the copy
	/// constructor sets it.
	/// </summary>
	public static readonly DependencyProperty MaxMinSeparationProperty =
		DependencyProperty.Register("MaxMinSeparation", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.None, OnMaxMinSeparationChanged));

	public double MaxMinSeparation
	{
		get => (double)GetValue(MaxMinSeparationProperty);
		set => SetValue(MaxMinSeparationProperty, value);
	}

	private static void OnMaxMinSeparationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		double oldMaxMinSeparation = (double)e.OldValue;
		double newMaxMinSeparation = analysisSeriesResult.MaxMinSeparation;
		analysisSeriesResult.OnMaxMinSeparationChanged(oldMaxMinSeparation, newMaxMinSeparation);
	}

	protected virtual void OnMaxMinSeparationChanged(double oldMaxMinSeparation, double newMaxMinSeparation)
	{
	}

	/// <summary>
	/// No change callback: Amplitude is derived by the minimum and maximum hooks but can also be
	/// set directly.
	/// </summary>
	public static readonly DependencyProperty AmplitudeProperty =
		DependencyProperty.Register("Amplitude", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(0D));

	public double Amplitude
	{
		get => (double)GetValue(AmplitudeProperty);
		set => SetValue(AmplitudeProperty, value);
	}

	public static readonly DependencyProperty SumProperty =
		DependencyProperty.Register("Sum", typeof(double), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.None, OnSumChanged));

	public double Sum
	{
		get => (double)GetValue(SumProperty);
		set => SetValue(SumProperty, value);
	}

	private static void OnSumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		double oldSum = (double)e.OldValue;
		double newSum = analysisSeriesResult.Sum;
		analysisSeriesResult.OnSumChanged(oldSum, newSum);
	}

	protected virtual void OnSumChanged(double oldSum, double newSum)
	{
	}

	public static readonly DependencyProperty SampleCountProperty =
		DependencyProperty.Register("SampleCount", typeof(int), typeof(AnalysisSeriesResult), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnSampleCountChanged));

	public int SampleCount
	{
		get => (int)GetValue(SampleCountProperty);
		set => SetValue(SampleCountProperty, value);
	}

	private static void OnSampleCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		AnalysisSeriesResult analysisSeriesResult = (AnalysisSeriesResult)d;
		int oldSampleCount = (int)e.OldValue;
		int newSampleCount = analysisSeriesResult.SampleCount;
		analysisSeriesResult.OnSampleCountChanged(oldSampleCount, newSampleCount);
	}

	protected virtual void OnSampleCountChanged(int oldSampleCount, int newSampleCount)
	{
	}

	/// <summary>
	/// Not chronological: MinDateTime is later than MaxDateTime whenever the minimum occurred after
	/// the maximum.
	/// </summary>
	public DateRange DateRange => new(MinDateTime, MaxDateTime);

	#endregion DependencyProperties

	#region InstanceMethods

	/// <summary>
	/// Skipped values change nothing, so SampleCount counts only accepted samples. For example,
	/// values 4, 9, 4 give Sum 17, SampleCount 3, Mean about 5.667, Minimum 4 at the first sample's
	/// time, Maximum 9 and Amplitude 5.
	/// </summary>
	public void AddValue(DateTime time, double val)
	{
		// Values the IsNaN extension flags are dropped before they touch Sum or SampleCount.
		if (val.IsNaN()) return;
		Sum += val;
		SampleCount++;

		// The explicit NaN test is needed because every comparison with NaN is false, so without
		// it the first sample would never become the minimum. The strict < keeps the earliest time
		// when the minimum repeats.
		if (val < MinimumValue || double.IsNaN(MinimumValue))
		{
			MinimumValue = val;
			MinDateTime = time;
		}

		// The strict > keeps the earliest time when the maximum value repeats.
		if (val > MaximumValue || double.IsNaN(MaximumValue))
		{
			MaximumValue = val;
			MaxDateTime = time;
		}

		// SampleCount is at least 1 here, so the division is always defined.
		Mean = Sum / SampleCount;
	}

	#endregion InstanceMethods
}
