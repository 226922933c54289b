/*
 * Static helpers that turn a list of GeoPlotPoint into frozen WPF Path shapes for the plot. Each
 * builder projects points through IProjection, using a selector that picks which geo point of a
 * GeoPlotPoint to use, and writes figures into a StreamGeometry. It then hands the geometry to
 * CreatePath, which closes the context, freezes it and copies stroke settings from a Pen. A point
 * flagged IsPathEnd breaks the line, so the next point starts a new figure. Invalid input yields
 * CreateEmptyPath, and the remaining predicates test projected distances, angles and bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.GPS.GeoPlot;

public static class GeoPlotDrawing
{
	/// <summary>
	/// Static, so every caller shares it; BuildClippedPath resets it to zero at the start of each
	/// call.
	/// </summary>
	public static int doubledBackCount = 0;
	public static Path BuildFishPath(IProjection projection,
		List<GeoPlotPoint> geoPlotPoints,
		int startIndex, int endIndex, Pen strokePen)
	{
		return BuildPath(projection, geoPlotPoints,
			startIndex, endIndex, strokePen,
			p => p.FishGeoPoint);
	}

	public static Path BuildClippedFishPath(List<GeoPlotPoint> geoPlotPoints,
		IProjection projection, double width, double height, Pen strokePen)
	{
		return BuildClippedPath(projection, geoPlotPoints, width, height, strokePen,
			p => p.FishGeoPoint);
	}

	/// <summary>
	/// Draws the whole list as separate segments, each clipped to an enlarged view rectangle.
	/// Segments that fall wholly outside it are dropped, so a gap appears there instead of a line.
	/// </summary>
	public static Path BuildClippedPath(IProjection projection, List<GeoPlotPoint> geoPlotPoints, double viewWidth, double viewHeight, Pen strokePen, GeoPlotPointSelector getGeoPoint)
	{
		Stopwatch stopwatch = new();
		stopwatch.Start();

		doubledBackCount = 0;
		int count = 0;
		int drawnLines = 0;
		int extends = 0;
		if (geoPlotPoints == null || geoPlotPoints.Count < 2 || projection == null || getGeoPoint == null)
		{
			return CreateEmptyPath();
		}

		// The margin grows with the view's diagonal. For a 300 by 400 view the hypotenuse is 500,
		// X is 100 and Y is 50, and the Inflate below adds 200 and 100 on each side, so the
		// rectangle spans -200..500 by -100..500.
		double hypot = DoubleExtensions.Hypotenuse(viewWidth, viewHeight);
		double largerSideBy = hypot - viewWidth;
		double X = largerSideBy / 2;
		
		double largerSideBy2 = hypot - viewHeight;
		double Y = largerSideBy2 / 2;

		// Build up the geometry
		var pathData = new StreamGeometry();

		var pathDataContext = pathData.Open();

		Action<Point> lineTo = point => pathDataContext.LineTo(point, true, true);
		void beginFigure(Point point)
		{
			pathDataContext.BeginFigure(point, false, false);
			drawnLines++;
		}
		Action<Point> beginFigureFirst = beginFigure;

		var geoPlotPointInitial = geoPlotPoints[0];
		var geoPlotPointA = geoPlotPointInitial;
		var p = projection.ToPoint(getGeoPoint(geoPlotPointInitial));
		Point lastPoint = p;
		Rect clipRect = new Rect(0, 0, viewWidth, viewHeight);
		clipRect.Inflate(X * 2, Y * 2);
		int endId = geoPlotPoints.Count - 1;

		beginFigureFirst(p);
		
		for (int i = 1; i <= endId; i++)
		{
			// Point A is projected again on each pass because ClipLine moves lastPoint and pB by
			// reference, so the clipped end left over from the previous pass can't be reused.
			lastPoint = projection.ToPoint(getGeoPoint(geoPlotPointA));
			
			var geoPlotPointB = geoPlotPoints[i];
			var pB = projection.ToPoint(getGeoPoint(geoPlotPointB));
			
			// Every visible segment opens its own figure, so segments are never joined and a
			// dropped segment leaves a gap.
			if (RectExtensions.ClipLine(clipRect, ref lastPoint, ref pB))
			{
				// After a path end only pB opens a figure, so no line crosses the break.
				if (geoPlotPointA?.IsPathEnd == true)
				{
					beginFigureFirst(pB);
				}
				else
				{
					beginFigureFirst(lastPoint);
					lineTo(pB);
				}
			}
			else
			{
				// Point A still advances, so the next segment starts from this off-view point
				// rather than from the last drawn one.
				extends++;
				geoPlotPointA = geoPlotPointB;
				continue;
			}

			++count;
			// do after clip 
			geoPlotPointA = geoPlotPointB;
		}

		var path = CreatePath(pathData, ref pathDataContext, strokePen);
		path.IsHitTestVisible = false;
		path.Focusable = false;

		return path;
	}

	/// <summary>
	/// True when the projected points are less than one unit apart; comparing the squared distance
	/// against 1 avoids a square root.
	/// </summary>
	private static bool IsTooClose(IProjection projection, GeoPlotPoint gpp1, GeoPlotPoint gpp2)
	{
		var p1 = projection.ToPoint(gpp1);
		var p2 = projection.ToPoint(gpp2);
		double d = p1.DistanceSquared(p2);
		if (d < 1)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Works like the other BuildPath, except the figure starts at the given firstPoint instead of
	/// the projected start point and a final line runs to lastPoint, so callers can join the track
	/// to points outside the list.
	/// </summary>
	public static Path BuildPath(IProjection projection,
		List<GeoPlotPoint> geoPlotPoints,
		Point firstPoint, Point lastPoint,
		int startIndex, int endIndex, Pen strokePen, GeoPlotPointSelector getGeoPoint)
	{
		if (geoPlotPoints == null || geoPlotPoints.Count < 2 || projection == null || getGeoPoint == null)
		{
			return CreateEmptyPath();
		}

		int count = geoPlotPoints.Count;

		// Indices are clamped and then ordered. With 8 points, start 10 and end -5 become 7 and 0,
		// then swap so points 0..7 are drawn.
		startIndex = startIndex.ConstrainTo(0, count - 1);
		endIndex = endIndex.ConstrainTo(0, count - 1);

		if (startIndex > endIndex)
		{
			Utils.Swap(ref startIndex, ref endIndex);
		}

		// Build up the geometry
		var pathData = new StreamGeometry();

		var pathDataContext = pathData.Open();
		var geoPlotPointPrevious = geoPlotPoints[startIndex];

		DrawPoints(projection, geoPlotPoints, startIndex, endIndex, getGeoPoint, pathDataContext, firstPoint, geoPlotPointPrevious);

		pathDataContext.LineTo(lastPoint, true, true);

		var path = CreatePath(pathData, ref pathDataContext, strokePen);
		path.IsHitTestVisible = false;
		path.Focusable = false;

		return path;
	}

	public static Path BuildPath(IProjection projection,
		List<GeoPlotPoint> geoPlotPoints, 
		int startIndex, int endIndex, Pen strokePen, 
		GeoPlotPointSelector getGeoPoint)
	{
		if (geoPlotPoints == null || geoPlotPoints.Count < 2 || 
			projection == null || getGeoPoint == null)
		{
			return CreateEmptyPath();
		}
		int count = geoPlotPoints.Count;

		startIndex = startIndex.ConstrainTo(0, count - 1);
		endIndex = endIndex.ConstrainTo(0, count - 1);

		if (startIndex > endIndex)
		{
			Utils.Swap(ref startIndex, ref endIndex);
		}

		// Build up the geometry
		var pathData = new StreamGeometry();

		var pathDataContext = pathData.Open();
		var geoPlotPointPrevious = geoPlotPoints[startIndex];

		var p = projection.ToPoint(getGeoPoint(geoPlotPoints[startIndex]));

		DrawPoints(projection, geoPlotPoints, startIndex, endIndex, getGeoPoint, pathDataContext, p, geoPlotPointPrevious);

		var path = CreatePath(pathData, ref pathDataContext, strokePen);
		path.IsHitTestVisible = false;
		path.Focusable = false;

		return path;
	}

	/// <summary>
	/// Opens one figure at firstPoint and extends it through startIndex+1..endIndex. It returns the
	/// last projected point, or firstPoint when the range holds a single index.
	/// </summary>
	private static Point DrawPoints(IProjection projection, List<GeoPlotPoint> geoPlotPoints, 
		int startIndex, int endIndex, GeoPlotPointSelector getGeoPoint, StreamGeometryContext pathDataContext,
		Point firstPoint, GeoPlotPoint geoPlotPointPrevious)
	{
		pathDataContext.BeginFigure(firstPoint, false, false);
		var point = firstPoint;

		for (int i = startIndex + 1; i <= endIndex; i++)
		{
			var geoPlotPointA = geoPlotPoints[i];
			point = projection.ToPoint(getGeoPoint(geoPlotPointA));

			// A previous path end starts a new figure here instead of drawing a line.
			if (geoPlotPointPrevious.IsPathEnd)
			{
				pathDataContext.BeginFigure(point, false, false);
			}
			else
			{
				// Moves shorter than IsSmallMove's threshold are skipped without updating the
				// previous point. Small steps therefore add up from the last drawn point until one
				// reaches 3 units, and the point at endIndex is never skipped.
				if (IsSmallMove(projection, geoPlotPointPrevious, geoPlotPointA) && // Points are too close
					i != endIndex) // Not the last point
				{
					continue;
				}
				pathDataContext.LineTo(point, true, true);
			}
			geoPlotPointPrevious = geoPlotPointA;
		}

		return point;
	}

	/// <summary>
	/// Returns true only when both points lie beyond the same edge of the box: above origin's
	/// TrueNorthing, below botRight's, left of origin's Easting, or right of botRight's.
	/// </summary>
	public static bool IsOutOfBounds(GeoPoint origin, GeoPoint botRight,
	GeoPlotPoint gp1, GeoPlotPoint gp2)
	{
		if (origin.TrueNorthing < gp1.TrueNorthing &&
		    origin.TrueNorthing < gp2.TrueNorthing)
		{
			return true;
		}

		if (botRight.TrueNorthing > gp1.TrueNorthing &&
		    botRight.TrueNorthing > gp2.TrueNorthing)
		{
			return true;
		}

		if (origin.Easting > gp1.Easting &&
		    origin.Easting > gp2.Easting)
		{
			return true;
		}

		if (botRight.Easting < gp1.Easting &&
		    botRight.Easting < gp2.Easting)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks each point in the range with a plus-shaped cross made of two separate dashes, rather
	/// than joining the points. The arm length is 4 for the first point, for every path end and for
	/// the point right after one, and 1 otherwise.
	/// </summary>
	public static Path BuildDottedPath(IProjection projection,
		List<GeoPlotPoint> geoPlotPoints,
		int startIndex, int endIndex, 
		Pen strokePen,  GeoPlotPointSelector getGeoPoint)
	{
		if (geoPlotPoints == null || geoPlotPoints.Count < 2 || projection == null || getGeoPoint == null)
		{
			return CreateEmptyPath();
		}

		int count = geoPlotPoints.Count;

		startIndex = startIndex.ConstrainTo(0, count - 1);
		endIndex = endIndex.ConstrainTo(0, count - 1);

		if (startIndex > endIndex)
		{
			Utils.Swap(ref startIndex, ref endIndex);
		}

		// Build up the geometry
		var pathData = new StreamGeometry();

		var pathDataContext = pathData.Open();

		bool dot = true;
		for (int i = startIndex; i <= endIndex; i++)
		{
			var geoPlotPointA = geoPlotPoints[i];
			var gap = geoPlotPointA.IsPathEnd || dot ? 4 : 1;
			var p = projection.ToPoint(getGeoPoint(geoPlotPointA));

			var pa = p;
			pa.Offset(0, -gap);
			var pb = p;
			pb.Offset(0, gap);
			var pc = p;
			pc.Offset(gap, 0);
			var pd = p;
			pd.Offset(-gap, 0);

			pathDataContext.BeginFigure(pa, false, false);// create a single vertical dash
			pathDataContext.LineTo(pb, true, true);

			pathDataContext.BeginFigure(pc, false, false);// create a single horrizontal dash
			pathDataContext.LineTo(pd, true, true);

			// Example: for points A, B (path end), C, D the arm lengths are 4, 4, 4 and 1.
			dot = geoPlotPointA.IsPathEnd;
		}
		var path = CreatePath(pathData, ref pathDataContext, strokePen);
		path.IsHitTestVisible = false;
		path.Focusable = false;

		return path;
	}


	/// <summary>
	/// Returns an empty but closed StreamGeometry inside a Path with no stroke, so callers can add
	/// the result like any other path.
	/// </summary>
	public static Path CreateEmptyPath()
	{
		// Build up the geometry
		var pathData = new StreamGeometry();

		var pathDataContext = pathData.Open();

		var path = new Path();

		pathDataContext.Close();

		path.Data = pathData;

		return path;
	}

	/// <summary>
	/// The context has to be closed before the geometry can be frozen. The Path shares the pen's
	/// brush object, so freezing Stroke also freezes the caller's brush, which can't be changed
	/// afterwards.
	/// </summary>
	public static Path CreatePath(StreamGeometry pathData, ref StreamGeometryContext pathDataContext, Pen strokePen)
	{
		pathDataContext.Close();
		pathData.Freeze();

		Path path = new() { Data = pathData };

		path.Stroke = strokePen.Brush;
		path.StrokeThickness = strokePen.Thickness;
		path.StrokeDashArray = strokePen.DashStyle.Dashes;

		path.Stroke.Freeze();
		path.Data.Freeze();

		return path;
	}

	/// <summary>
	/// Uses half the absolute cross product, which is the area of the triangle the three projected
	/// points form, and treats them as collinear below 0.05. For (0,0), (1,0), (2,0.05) the cross
	/// is 0.05 and the area 0.025, so it returns true. Any null point gives false.
	/// </summary>
	public static bool IsCollinear(IProjection projection, GeoPlotPoint beforeLastGeoPoint, GeoPlotPoint lastGeoPoint, GeoPlotPoint geoPoint)
	{
		if (beforeLastGeoPoint == null || lastGeoPoint == null || geoPoint == null)
		{
			return false;
		}
		var p1 = projection.ToPoint(beforeLastGeoPoint);
		var p2 = projection.ToPoint(lastGeoPoint);
		var p3 = projection.ToPoint(geoPoint);
		double cross = p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y);
		double d = Math.Abs(cross) / 2;
		return d < 0.05;
	}

	/// <summary>
	/// Compares the angle AngleBetween reports for p2 with p1 and p3 against a right angle; an
	/// absolute value up to pi/2 counts as the track turning back. Any null point gives false.
	/// </summary>
	public static bool IsDoubledBack(IProjection projection, GeoPlotPoint beforeLastGeoPoint, 
		GeoPlotPoint lastGeoPoint, GeoPlotPoint geoPoint)
	{
		if (beforeLastGeoPoint == null || lastGeoPoint == null || geoPoint == null)
		{
			return false;
		}
		var p1 = projection.ToPoint(beforeLastGeoPoint);
		var p2 = projection.ToPoint(lastGeoPoint);
		var p3 = projection.ToPoint(geoPoint);
		var angle = p2.AngleBetween(p1, p3);
		
		return Math.Abs(angle) <= Math.PI / 2; // 90 degrees
	}

	/// <summary>
	/// A squared distance under 9 means the projected points are closer than 3 units.
	/// </summary>
	public static bool IsSmallMove(IProjection projection, GeoPlotPoint lastGeoPoint, GeoPlotPoint geoPoint)
	{
		var p1 = projection.ToPoint(lastGeoPoint);
		var p2 = projection.ToPoint(geoPoint);
		double d = p1.DistanceSquared(p2);
		return d < 9;
	}

	/// <summary>
	/// The result depends only on lastGeoPoint: null or a path end counts as a gap, whatever scale
	/// and geoPoint hold.
	/// </summary>
	public static bool IsBigGap(double scale, GeoPlotPoint lastGeoPoint, GeoPlotPoint geoPoint)
	{
		if (lastGeoPoint == null || lastGeoPoint.IsPathEnd)
		{
			return true;
		}
		return false;
	}
}
