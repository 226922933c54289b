/*
 * Line marker view contract: add, clear and draw markers at plot Points, a start, finish and
 * cancel sequence for a new line, selection clearing, and extending a highlight to a time.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;
using Point = System.Windows.Point;
using Shape = System.Windows.Shapes.Shape;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface ILineMarkerView
{
	Binding LabelTransformBinding { get; set; }
	void Add (Point point);
	void Clear ();
	void DrawAll ();
	void StartNewLine (Point pointHit);
	/// <summary>
	/// FinishNewLine returns a Point, unlike StartNewLine and CancelNewLine.
	/// </summary>
	Point FinishNewLine (Point pointHit);
	void CancelNewLine ();
	void ClearSelection ();
	void DrawNewLineMarker ();
	void ExtendHighlightToTime (DateTime endTime);
}
