/*
 * Shared pen palettes for each kind of plotted series, plus fixed fill brushes. Each BrushSet is a
 * single static instance, so its cursor advances for every caller that draws from it. ResetAll
 * rewinds all listed sets to their first entry.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ELREVEX.Model.Analysis;

public static class BrushSets
{
	#region StaticFields

	public static readonly SolidColorBrush BottomFillBrush = Brushes.Black;
	public static readonly SolidColorBrush DepthFillBrush = new(Color.FromArgb(255, 49, 83, 134));
	public static readonly SolidColorBrush BaseStationPenBrush = Brushes.White;

	#endregion StaticFields

	#region Brush Sets

	public static BrushSet AltitudePenBrushes = new(new[] { Brushes.Gray, Brushes.DimGray });

	public static BrushSet BottomPenBrushes = new(new[] { Brushes.Black });

	public static BrushSet DepthPenBrushes = new(new[] { Brushes.Cyan, Brushes.White });

	public static BrushSet GradientPenBrushes = new(new[] { Brushes.LimeGreen, Brushes.YellowGreen, Brushes.GreenYellow, Brushes.Gold });

	/// <summary>
	/// Built from Colors, so it is the only set here whose ColorList is filled and that supports
	/// CurrColor and NextColor.
	/// </summary>
	public static BrushSet MagPenBrushes = new(new[] { Colors.Orange, Colors.Red, Colors.HotPink, Colors.IndianRed, Colors.Pink });

	public static BrushSet SignalPenBrushes = new(new[] { Brushes.Orange, Brushes.Red, Brushes.HotPink, Brushes.IndianRed, Brushes.Pink });

	public static BrushSet TiltPenBrushes = new(new[] { Brushes.DodgerBlue, Brushes.Salmon, Brushes.Magenta });

	/// <summary>
	/// ResetAll rewinds only the sets listed here; a set added above but left out of this list
	/// keeps its position.
	/// </summary>
	public static List<BrushSet> All = new() { AltitudePenBrushes, BottomPenBrushes, DepthPenBrushes, GradientPenBrushes, MagPenBrushes, SignalPenBrushes, TiltPenBrushes };

	#endregion Brush Sets

	#region Methods

	public static void ResetAll()
	{
		foreach (BrushSet brushSet in All)
		{
			brushSet.Reset();
		}
	}

	#endregion Methods
}
