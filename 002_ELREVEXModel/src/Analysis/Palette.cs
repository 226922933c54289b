/*
 * Maps z-values to colours through ColorStops, each covering a z interval with hues at its ends on
 * a rainbow scale. Stops are built either by FillLinearPalette, which uses equal z spans, or by
 * FillPaletteFromDoubles, which puts an equal number of sorted samples in each stop. Both add a
 * head stop and a tail stop around the range. Z2Color finds the stop that contains z, while GetRgb
 * picks a stop by its position in the list. Palettes are saved and loaded as XML through
 * GeoImagePaletteStorage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using System.Windows.Media;

namespace ELREVEX.Model.Analysis;

/// <summary>
/// One z interval of the palette; its colours are derived from its hues.
/// </summary>
[Serializable]
public class ColorStop
{
	public double Start { get; set; }

	public double End { get; set; }

	public Color StartColor { get; set; }

	public Color EndColor { get; set; }

	public double StartHue { get; set; }

	public double EndHue { get; set; }

	public string ToCptString()
	{
		return $"{Start}\t{StartColor}\t{End}\t{EndColor}\r\n";
	}

	/// <summary>
	/// Scales z's fraction of the Start to End interval into the hue range. For example, a fraction
	/// of 0.5 with hues 0.2 to 0.3 gives 0.25.
	/// </summary>
	public double InterpolateHue(double z)
	{
		return z.FractionOfRange(Start, End) * (EndHue - StartHue) + StartHue;
	}

	public Color InterpolateColor(double z)
	{
		var hue = InterpolateHue(z);
		return HueToColor(hue);
	}

	private Color HueToColor(double hue)
	{
		hue.ToRainbow(out byte r, out byte g, out byte b);
		return Color.FromRgb(r, g, b);
	}
}

[Serializable]
public class Palette
{
	#region Public Properties

	/// <summary>
	/// These limits replace the data range only when IsConstrained is set; the defaults leave the
	/// range open.
	/// </summary>
	public double MaxZ { get; set; } = double.MaxValue;

	public double MinZ { get; set; } = double.MinValue;

	/// <summary>
	///     Gets or sets the number of colors that will be included in the color palette.
	/// </summary>
	public int ColorCount { get; set; }
	public bool IsDiscrete { get; set; } = true;

	public double IlluminationAngle { get; set; } = 315;
	/// <summary>
	///     An ordered list of colors (and the ends of their ranges) that forms the color palette.
	/// </summary>
	public List<ColorStop> ColorStops { get; set; }

	/// <summary>
	///     Will force the color ramp to be limited to minZ and maxZ.
	/// </summary>
	public bool IsConstrained { get; set; }

	public bool IsLinear { get; set; }
	public double IlluminationIntensity { get; set; }
	/// <summary>
	/// Requires at least one stop and limits that are not inverted.
	/// </summary>
	public bool IsInitialized => MaxZ >= MinZ && ColorStops != null && ColorStops.Count != 0;

	#endregion Public Properties

	#region Methods

	public Palette() { }

	/// <summary>
	/// Copies settings but no stops; a Fill method must run before Z2Color or GetRgb can be used.
	/// </summary>
	public Palette(PaletteDefinition pd)
	{
		MaxZ = pd.UpperLimit;
		MinZ = pd.LowerLimit;
		IlluminationIntensity = pd.IlluminationIntensity;
		IlluminationAngle = pd.IlluminationAngle;
		IsDiscrete = pd.IsDiscrete;
		IsConstrained = pd.IsConstrained;
		IsLinear = pd.IsLinear;
		ColorCount = pd.ColorCount;
	}

	private string CalculateLinearColorStopEntry(double minZ, int i, double linearStep, bool isContinuous = false)
	{
		ColorStop firstColorStop = ColorStops[i];
		ColorStop secondColorStop = isContinuous ? ColorStops[i + 1] : ColorStops[i];
		double firstStopValue = minZ + i * linearStep;
		double secondStopValue = minZ + (i + 1) * linearStep;

		return $"{firstStopValue}\t{firstColorStop}\t{secondStopValue}\t{secondColorStop}\r\n";
	}

	/// <summary>
	/// Takes its arguments as maxZ then minZ. It splits the range into ColorCount equal spans with
	/// hues i/ColorCount, giving ColorCount+2 stops in all. For example, 0 to 100 with 4 colours
	/// gives stops of 25 each with hues 0–0.25 through 0.75–1. The head runs from 0 to minZ and the
	/// tail is a single point at maxZ.
	/// </summary>
	internal Palette FillLinearPalette(double maxZ, double minZ)
	{
		ColorStops = new List<ColorStop>(ColorCount);
		if (IsConstrained)
		{
			minZ = MinZ;
			maxZ = MaxZ;
		}

		var span = (maxZ - minZ) / ColorCount;
		var head = new ColorStop { Start = 0, End = minZ, StartHue = 0, EndHue = 0, StartColor = HueToColor(0), EndColor = HueToColor(0) };

		ColorStops.Add(head);

		for (int i = 0; i < ColorCount; i++)
		{
			var startHue = (double)i / ColorCount;
			var endHue = (double)Math.Min(i + 1, ColorCount) / ColorCount;

			var colorStop = new ColorStop { Start = i * span + minZ, End = (i + 1) * span + minZ, StartHue = startHue, EndHue = endHue, StartColor = HueToColor(startHue), EndColor = HueToColor(endHue) };

			ColorStops.Add(colorStop);
		}

		var tail = new ColorStop { Start = maxZ, End = maxZ, StartHue = 1, EndHue = 1, StartColor = HueToColor(1), EndColor = HueToColor(1) };

		ColorStops.Add(tail);

		return this;
	}

	public void Trace()
	{
		foreach (ColorStop cs in ColorStops)
		{
		}
	}

	/// <summary>
	/// sortedZ must be ascending for BinarySearch to work. An empty list falls back to linear stops
	/// between MinZ and MaxZ.
	/// </summary>
	public Palette FillPaletteFromDoubles(List<double> sortedZ)
	{
		if (sortedZ.Count == 0)
		{
			FillLinearPalette(MaxZ, MinZ);
			return this;
		}

		ColorStops = new List<ColorStop>(ColorCount);

		var theMin = IsConstrained ? MinZ : sortedZ[0];
		var theMax = IsConstrained ? MaxZ : sortedZ.Last();

		var max = IsConstrained ? sortedZ.BinarySearch(theMax) : sortedZ.Count - 1;
		var min = IsConstrained ? sortedZ.BinarySearch(theMin) : 0;

		// BinarySearch returns the complement of the insertion index when the value is missing.
		// For example, 5 in [1,3,7] returns ~2, which becomes index 2.
		if (max < 0) max = ~max;
		if (min < 0) min = ~min;

		max = Math.Min(sortedZ.Count - 1, max);
		// Integer division gives the number of samples per stop. For example, indexes 0 to 99 with
		// 40 colours give 2. With fewer samples than colours it is 0, and each stop shrinks to a
		// single value.
		var range = (max - min) / ColorCount;

		Logger.WriteLine($"Writing out color palette in {ColorCount} stops...", LogCategory.TraceSurfacePlot);

		var startHue = double.MinValue;
		var endHue = 0.0d;
		var head = new ColorStop { Start = 0, End = Math.Max(theMin, sortedZ[0]), StartHue = startHue, EndHue = endHue, StartColor = HueToColor(0), EndColor = HueToColor(0) };
		ColorStops.Add(head);

		ColorStop last = head;
		for (int i = 0; i < ColorCount - 1; i++)
		{
			var start = Math.Min((i * range) + min, sortedZ.Count - 1);
			var end = Math.Min(start + range, sortedZ.Count - 1);
			if (i == ColorCount - 1)
				end = sortedZ.Count - 1;

			startHue = (double)i / ColorCount;
			endHue = (double)Math.Min(i + 1, ColorCount) / ColorCount;

			last = new ColorStop { Start = sortedZ[start], End = sortedZ[end], StartHue = startHue, EndHue = endHue, StartColor = HueToColor(startHue), EndColor = HueToColor(endHue) };

			ColorStops.Add(last);
		}

		// The tail continues from the last loop stop up to the upper limit, so it covers the
		// samples the truncated ranges left out.
		var tail = new ColorStop { Start = last.End, End = Math.Min(theMax, sortedZ.Last()), StartHue = last.EndHue, EndHue = 1, StartColor = HueToColor(last.EndHue), EndColor = HueToColor(1) };
		ColorStops.Add(tail);

		return this;
	}

	/// <summary>
	/// The first stop containing z wins, so a shared boundary belongs to the earlier stop. Discrete
	/// palettes return the stop's StartColor; otherwise the hue is interpolated within the stop.
	/// </summary>
	public Color Z2Color(double z)
	{
		var stop = ColorStops.FirstOrDefault(s => s.Start <= z && z <= s.End);
		if (stop == null)
		{
			// Anything outside every stop and not above the last End, including values below the
			// head's Start of 0, falls back to the first stop.
			if (z > ColorStops.Last().End)
			{
				stop = ColorStops.Last();
			}
			else
			{
				stop = ColorStops.First();
			}
		}

		if (!IsDiscrete)
			return stop.InterpolateColor(z);

		return stop.StartColor;
	}

	public void GetRgb(double h, double maxZ, double minZ, out byte r, out byte g, out byte b)
	{
		// Normalises h against the given limits. For example, h 75 with limits 50 to 150 gives
		// 0.25.
		var normalizedH = (h - minZ) / (maxZ - minZ);
		GetRgb(normalizedH, out r, out g, out b);
	}

	public Color GetRgb(double normalizedH, out byte r, out byte g, out byte b)
	{
		var color = GetRgb(normalizedH);

		r = color.R;
		g = color.G;
		b = color.B;

		return color;
	}

	public Color GetRgb(double normalizedH)
	{
		// Chooses the stop by its position in the list, head and tail included, not by its z
		// interval. For example, 42 stops and 0.5 give stop 21; clamping keeps 1.0 and
		// out-of-range inputs on the last or first stop.
		var i = Math.Clamp(Math.Floor(normalizedH * ColorStops.Count), 0, ColorStops.Count - 1);
		ColorStop t = ColorStops[(int)i];
		if (IsDiscrete)
		{
			return t.StartColor;
		}

		// Continuous mode returns the stop's end colour without interpolating.
		return t.EndColor;
	}

	public static Color HueToColor(double hue)
	{
		hue.ToRainbow(out byte r, out byte g, out byte b);
		return Color.FromRgb(r, g, b);
	}

	public static void Delete(string paletteName)
	{
		GeoImagePaletteStorage.Delete(paletteName);
	}

	/// <summary>
	/// Replaces any stored palette of that name by deleting it before creating the new one.
	/// </summary>
	public void Save(string paletteName)
	{
		GeoImagePaletteStorage.Delete(paletteName);
		GeoImagePaletteStorage.Create(paletteName, ToXmlString());
	}

	/// <summary>
	/// Blank input yields an empty default palette with no stops, which is not yet initialised.
	/// </summary>
	public static Palette FromXml(string xml)
	{
		if (string.IsNullOrWhiteSpace(xml)) return new Palette();

		var x = new XmlSerializer(typeof(Palette));
		using var sr = new StringReader(xml);
		return (Palette)x.Deserialize(sr);
	}

	public string ToXmlString()
	{
		using var sr = new StringWriter();
		var x = new XmlSerializer(GetType());
		x.Serialize(sr, this);
		sr.Flush();
		return sr.ToString();
	}

	#endregion Methods
}
