using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Views.Converters;
using Path = System.Windows.Shapes.Path;

namespace ELREVEX.Views.GPS.GeoPlot;

public class GeoPlotGridRenderer : IGeoPlotRenderer
{
    public Brush LineBrush { get; set; } = Brushes.Silver;

    public Brush VerticalLabelBackgroundBrush { get; set; } = null!;

    public Brush VerticalLabelForegroundBrush { get; set; } = null!;

    public Brush HorizontalLabelBackgroundBrush { get; set; } = null!;

    public Brush HorizontalLabelForegroundBrush { get; set; } = null!;

    // The Panel we draw the grid onto
    protected Panel GridHolder { get; set; } = null!;

    // The static dot radius for labels
    protected double DotRadius = 2.0;

    // Keep labels on edge if the MainCanvas is rotated (default is false)
    protected bool KeepLabelsOnEdge = false;

    // Default decimal format for the Lat/Long/UTM
    protected string LatLongDecimalFormat = "0.00000°";

    // Minimum amount of space we want in between grid lines...
    protected double MinGridlineSpacing = 90;

    // Default decimal format for the UTM Grid
    protected string UtmDecimalFormat = "0.0m";


    public GeoPlotGridRenderer(Panel gridHolder)
    {
        GridHolder = gridHolder;
        CenterLabels = false;

        // The panel's bindings resolve against this renderer, so it must be created before
        // anything binds to its brushes.
        GridHolder.DataContext = this;


        // Create our useful Resources.
        CreateResources();
    }

    /// <summary>
    /// Any name other than "Export" falls back to the screen colors. New brushes are frozen so they
    /// can be shared by every line and label.
    /// </summary>
    public void SetStyle(string styleName = "Normal")
    {
        switch (styleName)
        {
            case "Export":
                LineBrush = Brushes.DimGray;

                HorizontalLabelForegroundBrush = Brushes.DimGray;
                HorizontalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x10, 0, 0, 0));
                HorizontalLabelBackgroundBrush.Freeze();
                HorizontalLabelForegroundBrush.Freeze();

                VerticalLabelForegroundBrush = Brushes.DimGray;
                VerticalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
                VerticalLabelBackgroundBrush.Freeze();
                VerticalLabelForegroundBrush.Freeze();

                break;

            case "Normal":
            default:
                LineBrush = Brushes.Silver;

                HorizontalLabelForegroundBrush = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
                HorizontalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0));
                HorizontalLabelBackgroundBrush.Freeze();
                HorizontalLabelForegroundBrush.Freeze();

                VerticalLabelForegroundBrush = Brushes.SteelBlue;
                VerticalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
                VerticalLabelBackgroundBrush.Freeze();
                VerticalLabelForegroundBrush.Freeze();
                break;
        }
    }

    public bool CenterLabels { get; set; }

    // The projection that maps coordinates to screen points.
    public IProjection Projection { get; set; } = null!;

    // The origin of our geoplot
    private GeoPoint Origin => Projection.Origin;

    // The scale (units per pixel) of our projection
    private double Scale => Projection.Scale;


    // The actual height+width of the app.Screen we draw on (the parent panel)
    protected double ActualHeight => GridHolder.ActualHeight;

    protected double ActualWidth => GridHolder.ActualWidth;


    private double MaxExtent => ActualHeight.Hypotenuse(ActualWidth);


    // The angle we are currently drawing at
    public double Angle { get; set; }


    private void CreateResources()
    {
        HorizontalLabelForegroundBrush = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
        HorizontalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0));
        HorizontalLabelBackgroundBrush.Freeze();
        HorizontalLabelForegroundBrush.Freeze();

        VerticalLabelForegroundBrush = Brushes.SteelBlue;
        VerticalLabelBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
        VerticalLabelBackgroundBrush.Freeze();
        VerticalLabelForegroundBrush.Freeze();
    }

    private void ClearBindingsFromChildren(Panel holder)
    {
        foreach (var uiElement in holder.Children)
            if (uiElement is DependencyObject child)
                BindingOperations.ClearAllBindings(child);
    }


    // Actually perform the drawing - this depends on projection type
    public void Draw()
    {
        // Bindings are cleared before the children are removed, so the old labels no longer follow
        // GridHolder's RenderTransform.
        Clear();

        if (Projection.ProjectionType == ProjectionTypes.Utm)
            DrawUtmGrid();
        else
            DrawLatLonGrid();
    }

    // Draws a grid in UTM Coordinate Space
    public void DrawUtmGrid()
    {
        // Figure out what our step size should be (in METERS) per gridline
        var stepSize = CalcStepSize(MinGridlineSpacing * Scale);

        // Store our new decimal format...
        UtmDecimalFormat = GetDecimalFormat(stepSize);

        // Determine the visible meter extent...
        var minX = (int) (Origin.Easting / stepSize) * stepSize - 10 * stepSize;
        // The start is snapped to a multiple of the step and then moved ten steps out, so every
        // line falls on a round value and the first lines sit past the panel edge. The far bounds
        // are not snapped, because the loops stop as soon as they pass them.
        var maxY = (int) (Origin.TrueNorthing / stepSize) * stepSize + 10 * stepSize;
        var minY = Origin.TrueNorthing - MaxExtent * Scale;
        var maxX = Origin.Easting + MaxExtent * Scale;


        // Draw the gridlines for Easting (aka Vertical lines)
        var s = 1;
        // Each value is recomputed as start + s * step instead of adding the step again and again,
        // so rounding error does not build up over many lines. s is bumped after use, so the first
        // pass through the loop uses s = 1.
        for (var e = minX; e < maxX; e = minX + s++ * stepSize) DrawEasting(e, GridParts.Line);

        // Draw the gridlines for North (aka Horizontal lines, bottom to top!)
        var i = 1;
        for (var n = maxY; n > minY; n = maxY - i++ * stepSize) DrawNorthing(n, GridParts.Line);


        // Second pass - draw the labels on top
        s = 1;
        // Labels are drawn in a second pass after every line, so they are added later to the panel
        // and render above all gridlines.
        for (var e = minX; e < maxX; e = minX + s++ * stepSize) DrawEasting(e, GridParts.Label);
        i = 1;
        for (var n = maxY; n > minY; n = maxY - i++ * stepSize) DrawNorthing(n, GridParts.Label);


        // Thirddd pass, draw the true north of the UTM Zone
        if (Projection is not ProjectionUtm utmp) return;
        DrawUtmZone(utmp.Zone, Origin.IsNorth);
    }

    private void DrawEasting(double easting, GridParts partToDraw)
    {
        // Our UTM Coordinate + Easting.  We want everything on our line.
        var coord = new GeoPoint(Origin.Zone, easting, Origin.Northing);
        // Each easting is projected at the origin's northing and zone, and only the screen X is
        // used, so the vertical line runs through that X.
        var p = Projection.ToPoint(coord);
        var l = p.X;
        var t = $"{coord.Easting:0}m";

        // Draw what we've been asked to
        if (partToDraw == GridParts.Line)
            DrawVerticalLine(l, 1);
        if (partToDraw == GridParts.Label)
            DrawVerticalLabel(l, t);
    }

    // Draws a grid in WGS84 Lat/Long Coordinate Space
    public void DrawLatLonGrid()
    {
        // Calculate a nice size of the gridline spacing (around MinGridlineSpacing pixels)
        var stepSize = CalcStepSize(MinGridlineSpacing * Projection.DegreesPerPixel);
        LatLongDecimalFormat = GetDecimalFormat(stepSize);

        // Map that back to Lon/Lat coordinate space (makes it so our gridlines look centered)
        var minX = Math.Floor(Projection.Origin.Longitude / stepSize) * stepSize - 10 * stepSize;
        // Wrapping happens after the ten-step offset, because that offset can push the value past
        // ±180 near the antimeridian.
        minX = minX.WrapLongitude();

        // Maps to the TOP/left of the render space
        var maxY = Math.Floor(Projection.Origin.Latitude / stepSize) * stepSize + 10 * stepSize;
        maxY = maxY.WrapLatitude();

        // Maps to the BOTTOM/right of the render space
        var br = new Point(MaxExtent, MaxExtent);
        // The panel's diagonal length is used as the far corner in both X and Y, so the lines
        // still cover the panel when the view is rotated.
        var bottomRight = Projection.ToGeoPoint(br);
        var minY = bottomRight.Latitude;

        // The max X (to the east) MAY need to be wrapped..
        var maxX = bottomRight.Longitude;
        // When the eastern edge crosses the antimeridian, the wrapped longitude ends up smaller
        // than minX. Adding 360 makes the loop run eastward; labels are wrapped back when they are
        // drawn.
        if (maxX < minX) maxX += 360;


        // Draw the gridlines (vertical first up them horiz lines)
        // Vert lines go west->east, so we use minX...
        var s = 1;
        for (var x = minX; x < maxX; x = minX + s++ * stepSize) DrawLongitude(x, GridParts.Line);

        // Horiz lines go from north->south, so we use maxY (starting, northmost)...
        var i = 1;
        for (var y = maxY; y > minY; y = maxY - i++ * stepSize) DrawLatitude(y, GridParts.Line);


        // Second pass -> Draw the labels (above the gridlines)
        s = 1;
        for (var x = minX; x < maxX; x = minX + s++ * stepSize) DrawLongitude(x, GridParts.Label);
        i = 1;
        for (var y = maxY; y > minY; y = maxY - i++ * stepSize) DrawLatitude(y, GridParts.Label);
    }

    // Remove all the gridlines from the HolderCanvas
    public void Clear()
    {
        ClearBindingsFromChildren(GridHolder);
        GridHolder.Children.Clear();
    }

    private void DrawLongitude(double longitude, GridParts partToDraw)
    {
        // Make this position based on the center of the panel...
        var p = Projection.ToPoint(new GeoPoint(Projection.Origin.Latitude, longitude));
        var l = p.X;

        // Within "bounds?
        if (l > MaxExtent || l < 0) return;

        // Text of the label
        var t = Utils.FormatLongitude(longitude.WrapLongitude(), LatLongDecimalFormat);

        // Width of the line
        var lt = Math.Abs(longitude);
        // The prime meridian (0) and the antimeridian (±180) are drawn thicker. The tolerance
        // guards against values like 1e-12 that come from stepping in floating point.
        var lineThickness = lt < 1e-6 || lt.VirtuallyEquals(180) ? 3.0 : 1.0;

        // Create the line and the label
        if (partToDraw == GridParts.Line)
            DrawVerticalLine(l, lineThickness);
        if (partToDraw == GridParts.Label)
            DrawVerticalLabel(l, t);
    }

    // Draws the UTM zone label and a line for context, orientation, and reference.
    private void DrawUtmZone(int zone, bool isNorth, double x = 0)
    {
        // Create a label with the zone & hemisphere (e.g. 32N, 17S)
        var t = new TextBlock
        {
            Text = Math.Abs(zone) + (isNorth ? "N" : "S"),
            FontSize = 18.0,
            FontFamily = new FontFamily("Lucida Console"),
            Foreground = VerticalLabelForegroundBrush,
            Background = Brushes.White,
            SnapsToDevicePixels = true,
            ToolTip = "UTM Zone"
        };
        t.SetValue(Canvas.LeftProperty, x);
        t.SetValue(Canvas.TopProperty, 0.0);

        // Binding the transform makes it so we can invert the rotation
        var renderBinding = new Binding
        {
            Path = new PropertyPath(UIElement.RenderTransformProperty),
            Source = GridHolder,
            Mode = BindingMode.OneWay,
            Converter = new InvertTransformConverter()
        };
        t.SetBinding(UIElement.RenderTransformProperty, renderBinding);
        GridHolder.Children.Add(t);

        // Add a line at zero
        DrawVerticalLine(x, 2.0);
    }

    private void DrawVerticalLine(double x, double lineThickness)
    {
        var p = MakeLinePath(x, -MaxExtent, x, MaxExtent * 2, lineThickness);
        GridHolder.Children.Add(p);
    }

    private void DrawVerticalLabel(double x, string labelText)
    {
        var top = CenterLabels ? GridHolder.ActualHeight / 2.0 : 0.0;

        // Label Text - get the X position based on If we are diagonal...
        var left = x;
        var cp = CalcLabelPosition(left, top);

        // Add the text label to the Panel!
        var lbl = CreateGridLabel(labelText, cp.X, cp.Y);

        // Use our colors for the labels
        lbl.Foreground = VerticalLabelForegroundBrush;
        lbl.Background = VerticalLabelBackgroundBrush;

        GridHolder.Children.Add(lbl);

        // Draw a dot at the label position
        DrawLabelDot(cp);
    }


    private void DrawNorthing(double trueNorthing, GridParts partToDraw)
    {
        // Figure out what zone the True Northing runs along..
        var zone = Origin.Zone;
        var trueNorthingInUtmCoordinates = trueNorthing;
        // Northings below UtmConvert.FalseNorthing are on the southern side and use a negative
        // zone. Northings at or above it use a positive zone with the false northing taken off, so
        // each hemisphere gets its own UTM northing.
        if (trueNorthing < UtmConvert.FalseNorthing)
        {
            // This falls below the equator, represented as a negative zone and its true north.
            zone = -1 * Origin.AbsZone;
        }
        else if (trueNorthing >= UtmConvert.FalseNorthing)
        {
            // This falls after the equator, represented as positive.
            trueNorthingInUtmCoordinates = trueNorthing - UtmConvert.FalseNorthing;
            zone = Origin.AbsZone;
        }

        // The UTM coordinate of this northing along the origin's easting
        var coord = new GeoPoint(zone, Origin.Easting, trueNorthingInUtmCoordinates);
        var p = Projection.ToPoint(coord);
        var t = p.Y;

        switch (partToDraw)
        {
            case GridParts.Line:
            {
                // Exact comparison with 0.0 is used here. Values built by stepping from a snapped
                // start can miss zero by a rounding error, and then the line would not be
                // thickened.
                var lineThickness = trueNorthing == 0.0 ? 2.0 : 1.0;
                // Create the line and the label
                DrawHorizontalLine(t, lineThickness);
                break;
            }

            case GridParts.Label:
            {
                var label = trueNorthing == 0.0
                    ? "0m"
                    : $"{trueNorthingInUtmCoordinates:0}m";
                DrawHorizontalLabel(t, label);
                break;
            }
        }
    }

    private void DrawHorizontalLine(double y, double lineThickness)
    {
        var p = MakeLinePath(-MaxExtent, y, MaxExtent * 2, y, lineThickness);
        GridHolder.Children.Add(p);
    }


    private void DrawHorizontalLabel(double y, string labelText)
    {
        var left = 0.0;
        var cp = new Point(left, y);
        var lbl = CreateGridLabel(labelText, cp.X, cp.Y);
        lbl.Foreground = HorizontalLabelForegroundBrush;
        lbl.Background = HorizontalLabelBackgroundBrush;
        GridHolder.Children.Add(lbl);

        // If LHS, draw a dot on the left hand side of the gridline
        DrawLabelDot(cp);
    }

    private void DrawLatitude(double latitude, GridParts partToDraw)
    {
        // Make this position based on the center of the panel...
        var p = Projection.ToPoint(new GeoPoint(latitude, Origin.Longitude));
        var t = p.Y;

        // Within "bounds?
        if (t > MaxExtent) return;

        // Text of the label
        var tx = Utils.FormatLatitude(latitude, LatLongDecimalFormat);

        // Width of the line
        var lineThickness = Math.Abs(latitude) < 1e-7 ? 3.0 : 1.0;

        // Create the line and the label
        if (partToDraw == GridParts.Line)
            DrawHorizontalLine(t, lineThickness);
        if (partToDraw == GridParts.Label)
            DrawHorizontalLabel(t, tx);
    }

    private Point CalcLabelPosition(double left, double top)
    {
        var tl = new Point(left, top);

        // Are we drawing labels on the edge (when rotating)?
        if (KeepLabelsOnEdge)
        {
            // determine if we're going to move
            var newPoint = RotatePoint(tl, Angle % 90.0);
            var θ = Angle.DegToRad();
            var sin = Math.Sin(θ);
            var cos = Math.Cos(θ);

            var h2 = ActualHeight / 2.0;
            var w2 = ActualWidth / 2.0;

            var R = Math.Sqrt(h2 * h2 + w2 * w2);

            var d = 0.0;
            // In 0,0
            if (newPoint.X >= 0 && newPoint.Y >= 0) return tl; // No translate, we're in the Panel

            // TOP (of the PlotCanvas)
            if (newPoint.Y < 0)
                d = sin == 0.0 ? 0.0 : -newPoint.Y / sin;
            // LHS (of the PlotCanvas)
            else if (newPoint.X < 0)
                d = cos == 0.0 ? R : newPoint.X / cos;
            // BOTTOM (of the PlotCanvas)
            else if (newPoint.Y > ActualHeight)
            {
                var delta = newPoint.Y - ActualHeight;
                d = sin == 0.0 ? 0.0 : delta / sin;
            }
            // RHS (of the PlotCanvas)
            else if (newPoint.X > ActualWidth)
            {
                var delta = newPoint.X - ActualWidth;
                d = cos == 0.0 ? R : delta / cos;
            }

            // Only X is moved, and it is kept within the panel width, so a label pushed to the
            // edge never lands past the right side.
            d = d.Clamp(0.0, ActualWidth);

            tl.X = d;
        }

        return tl;
    }

    // Rotates a point about CenterX, CenterY
    private Point RotatePoint(Point topLeft, double angle)
    {
        var x = topLeft.X - ActualWidth / 2.0;
        var y = topLeft.Y - ActualHeight / 2.0;

        // Map TopLeft Text (y too low, so too high), so we need to make it negative temporarily
        y *= -1.0;

        var θp = angle.DegToRad();
        var newX = x * Math.Cos(θp) + y * Math.Sin(θp);
        var newY = -x * Math.Sin(θp) + y * Math.Cos(θp);

        // Map back
        newY *= -1.0;

        newX += ActualWidth / 2.0;
        newY += ActualHeight / 2.0;

        return new Point(newX, newY);
    }

    // Draws a "dot" at the top/left (beginning) of the gridline
    private Point DrawLabelDot(Point topLeft)
    {
        var ellipse = new Ellipse
        {
            Width = 2.0 * DotRadius,
            Height = 2.0 * DotRadius,
            Fill = Brushes.White
        };
        ellipse.SetValue(Canvas.LeftProperty, topLeft.X - DotRadius);
        ellipse.SetValue(Canvas.TopProperty, topLeft.Y - DotRadius);

        GridHolder.Children.Add(ellipse);

        return topLeft;
    }

    private TextBlock CreateGridLabel(string text, double left, double top)
    {
        var lbl = new TextBlock
        {
            Text = text,
            Padding = new Thickness(2.0, 1.0, 2.0, 1.0),
            FontFamily = new FontFamily("Lucida Console"),
            SnapsToDevicePixels = true
        };
        lbl.SetValue(Canvas.LeftProperty, left);
        lbl.SetValue(Canvas.TopProperty, top);

        // Binding the transform makes it so we can invert the
        // transforms correctly when drawing our labels diagonally
        var renderBinding = new Binding
        {
            Path = new PropertyPath(UIElement.RenderTransformProperty),
            Source = GridHolder,
            Mode = BindingMode.OneWay,
            Converter = new InvertTransformConverter()
        };
        lbl.SetBinding(UIElement.RenderTransformProperty, renderBinding);
        return lbl;
    }

    private Path MakeLinePath(double x1, double y1, double x2, double y2, double thickness = 1)
    {
        // Create a StreamGeometry for the start-end points
        var sg = new StreamGeometry();

        var sgc = sg.Open();
        sgc.BeginFigure(new Point(x1, y1), false, false);
        sgc.LineTo(new Point(x2, y2), true, false);
        var path = new Path
        {
            Stroke = LineBrush,
            StrokeThickness = thickness
        };
        // Freezing the shared LineBrush makes it read-only. The brushes that SetStyle assigns are
        // frozen or are the built-in Brushes, so assigning a brush here is expected to be
        // freezable.
        path.Stroke.Freeze();
        // The context is closed before the geometry is attached and frozen. StreamGeometry has no
        // content until its context is closed.
        sgc.Close();


        // Create a Path for the geometry above
        path.Data = sg;
        path.Data.Freeze();

        return path;
    }


    // Rounds up to a nice step size (1, 2, 5 or 10 times a power of ten)
    public static double CalcStepSize(double x)
    {
        // Picks the smallest of 1, 2, 5 or 10 times a power of ten that is at least x. Example: x
        // = 0.0037 gives d ≈ -2.43, i = -3, f = 3.7, so m = 5 and the step is 0.005. An exact
        // power of ten such as 100 gives f = 1 and stays at 100. x must be positive; zero or a
        // negative value makes Log10 return -infinity or NaN.
        var d = Math.Log10(x);
        var i = Math.Floor(d);
        var f = Math.Pow(10, d - i);
        int m;
        if (f > 5)
            m = 10;
        else if (f > 2)
            m = 5;
        else if (f > 1)
            m = 2;
        else
            m = 1;
        return m * Math.Pow(10, i);
    }

    private static string GetDecimalFormat(double step)
    {
        // Keeps as many decimals as the step needs. A step of 0.005 gives floor(log10) = -3, so
        // the format is "f3"; a step of 500 gives a negative count, which is clamped to 0 ("f0").
        var x = -(int) Math.Floor(Math.Log10(step));
        if (x < 0)
            x = 0;

        var format = x.ToString();
        return "f" + format;
    }
}
