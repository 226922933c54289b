/*
 * Smooths one series of readings with a centred moving average and writes the results back into
 * the same readings.
 */
using System;
using System.Collections.Generic;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Analysis;

public class MovingAverageFilter
{
	#region Public Constructors

	public MovingAverageFilter(int windowSize)
	{
		WindowSize = windowSize;
	}

	#endregion Public Constructors

	#region Public Properties

	public int WindowSize { get; }

	#endregion Public Properties

	#region Methods

	/// <summary>
	/// All values are copied out before any are written back, so each average uses unfiltered
	/// inputs.
	/// </summary>
	public void Process(List<MagReadingVO> readingVos, int seriesId)
	{
		double[] samples = new double[readingVos.Count];
		for (int i = 0; i < samples.Length; i++)
		{
			samples[i] = readingVos[i].GetSeriesValue(seriesId, double.NaN).Value;
		}

		double[] filtered = Process(samples);
		for (int i = 0; i < filtered.Length; i++)
		{
			readingVos[i].GetSeriesValue(seriesId, double.NaN).Value = filtered[i];
		}
	}

	/// <summary>
	/// The window shrinks at the ends, and an even WindowSize acts like the next odd size: 4 gives
	/// halfWindow 2, which spans 5 samples. For [1,2,3,4,5] with window 3 the result is
	/// [1.5,2,3,4,4.5]. A NaN sample spreads to every average whose window includes it.
	/// </summary>
	public double[] Process(double[] samples)
	{
		double[] averages = new double[samples.Length];
		int halfWindow = WindowSize / 2;

		for (int i = 0; i < samples.Length; i++)
		{
			int start = Math.Max(0, i - halfWindow);
			int end = Math.Min(samples.Length - 1, i + halfWindow);

			double sum = 0d;
			for (int k = start; k <= end; k++)
			{
				sum += samples[k];
			}

			int count = end - start + 1;
			averages[i] = sum / count;
		}

		return averages;
	}

	#endregion Methods
}
