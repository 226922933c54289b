/*
 * Hands out brushes from a fixed list in turn, wrapping back to the first after the last. An index
 * of -1 means nothing has been handed out yet, so the first NextBrush returns the first entry.
 * ColorList is filled only by the colour constructor; the brush constructor leaves it unset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ELREVEX.Model.Analysis;

public class BrushSet
{
	#region Fields

	private int index = -1;

	#endregion Fields

	#region Public Constructors

	public BrushSet(IEnumerable<SolidColorBrush> brushes)
	{
		BrushList = brushes.ToList();
	}

	public BrushSet(IEnumerable<Color> colors)
	{
		ColorList = colors.ToList();

		BrushList = ColorList.Select(c => new SolidColorBrush(c)).ToList();
	}

	#endregion Public Constructors

	#region Public Properties

	public List<SolidColorBrush> BrushList { get; set; }

	public List<Color> ColorList { get; set; }

	#endregion Public Properties

	#region Methods

	public void Reset()
	{
		index = -1;
	}

	public SolidColorBrush CurrBrush()
	{
		if (index < 0) index = 0;
		return BrushList[index];
	}

	public Color CurrColor()
	{
		if (index < 0) index = 0;
		return ColorList[index];
	}

	/// <summary>
	/// Wraps using BrushList.Count. For example, with 3 brushes, index 2 becomes 0. ColorList has
	/// the same length when it was built from colours.
	/// </summary>
	protected void Next()
	{
		index++;
		index %= BrushList.Count;
	}

	public SolidColorBrush NextBrush()
	{
		Next();
		return BrushList[index];
	}

	public Color NextColor()
	{
		Next();
		return ColorList[index];
	}

	#endregion Methods
}
