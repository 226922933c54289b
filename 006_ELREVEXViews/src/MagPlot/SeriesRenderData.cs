/*
 * Buffers one plot series as integer pixel points. It maps data values to vertical pixels using
 * the series' scale, shift and inversion settings. The constructor copies style and scale from an
 * AnalysisSeries. Initialize must then be called with the pixel size before Draw, because it
 * resets Points and recomputes ScaleShim so that an anchor value keeps its wrapped vertical
 * position when the height or ScaleY changes. Draw appends points column by column and records the
 * anchor from the first few points. Clone and CopyRenderData carry that anchor state over to
 * another instance.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model.Analysis;
using System;

namespace ELREVEX.Views.MagPlot
{
    [DebuggerDisplay("Series = {Series.UniqueName}")]
    public class SeriesRenderData
    {
        public bool CanShiftY { get; set; }
        public bool ShowTicks { get; set; }

        public int FillColor { get; set; }
        public int PenColor { get; set; }
        public bool IsFilled { get; set; }
        public bool IsInverted { get; set; }
        public bool IsWrapped { get; set; }

        public AnalysisSeries Series { get; set; }
        public int SeriesIndex { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }
        public double LastHeight { get; set; }

        public List<RenderPoint> Points { get; set; }

        public double ScaleY { get; set; }
        public double ShiftY { get; set; }
        public double YOffset { get; set; }

        public double AnchorRealY { get; set; }
        public double AnchorWrappedY { get; set; }
        public double LastScaleY { get; set; }
        public double ScaleShim { get; set; }

        protected static RenderPoint DefaultPoint = new RenderPoint(0, 0);

        /// <summary>
        /// The parameterless constructor is used only by Clone, which fills every property itself.
        /// </summary>
        private SeriesRenderData()
        {
        }

        /// <summary>
        /// nMaxPoints sets only the list capacity; Width and Height stay 0 until Initialize runs.
        /// </summary>
        public SeriesRenderData(AnalysisSeries series, int seriesIndex, int nMaxPoints)
        {
            Points = new List<RenderPoint>(nMaxPoints);

            CanShiftY = series.CanShiftY;
            FillColor = WriteableBitmapExtensions.ConvertColor(series.FillColor);
            IsFilled = series.IsFilled;
            IsInverted = series.IsInverted;
            IsWrapped = series.IsWrapped;
            PenColor = WriteableBitmapExtensions.ConvertColor(series.PenColor);
            ShiftY = series.ShiftY;
            ScaleY = series.ScaleY;
            Series = series;
            SeriesIndex = seriesIndex;
        }

        /// <summary>
        /// The clone gets its own Points list holding the same RenderPoint objects, so adding
        /// points to one instance does not affect the other.
        /// </summary>
        public SeriesRenderData Clone()
        {
            return new SeriesRenderData
            {
                CanShiftY = CanShiftY,
                FillColor = FillColor,
                IsFilled = IsFilled,
                IsInverted = IsInverted,
                IsWrapped = IsWrapped,
                AnchorRealY = AnchorRealY,
                AnchorWrappedY = AnchorWrappedY,
                Width = Width,
                Height = Height,
                LastHeight = LastHeight,
                PenColor = PenColor,
                ScaleY = ScaleY,
                SeriesIndex = SeriesIndex,
                Series = Series,
                ShiftY = ShiftY,
                ShowTicks = ShowTicks,
                YOffset = YOffset,
                LastScaleY = LastScaleY,
                ScaleShim = ScaleShim,
                Points = new List<RenderPoint>(Points)
            };
        }

        /// <summary>
        /// This copies only the anchor and shim state, not style or points, so a freshly built
        /// instance keeps the vertical alignment of an earlier one.
        /// </summary>
        public void CopyRenderData(SeriesRenderData lrd)
        {
            AnchorRealY = lrd.AnchorRealY;
            AnchorWrappedY = lrd.AnchorWrappedY;
            LastScaleY = lrd.LastScaleY;
            LastHeight = lrd.LastHeight;
            ScaleShim = lrd.ScaleShim;
        }

        public void Initialize(double width, double height, bool showTicks = false)
        {
            // Width and Height are truncated to whole pixels; for example, 300.7 becomes 300.
            Width = (int)(width);
            Height = (int)height;
            // On the first call LastHeight is 0, so it takes the new Height and the height-change
            // branch below is skipped.
            LastHeight = LastHeight == 0 ? Height : LastHeight;
            // For example, ShiftY 0.25 with Height 200 gives a YOffset of 50.
            YOffset = ShiftY * Height;
            ShowTicks = showTicks;

            // Each Initialize discards the previous points and reserves one slot per pixel column.
            Points = new List<RenderPoint>((int)Width);
            if (!CanShiftY)
            {
                return;
            }
            if (LastHeight != Height)
            {
                // For example, AnchorRealY 10, ScaleY 2, ShiftY 0.5 and Height 100 give (20 + 50)
                // % 100 = 70. An AnchorWrappedY of 80 then yields a ScaleShim of 10. A height
                // change takes precedence even if ScaleY also changed.
                var anchorShift = (AnchorRealY * ScaleY + ShiftY * Height) % Height;
                ScaleShim = AnchorWrappedY - anchorShift;
                TraceInitChanges();
                LastScaleY = ScaleY;
                LastHeight = Height;
            }
            else if (LastScaleY != ScaleY)
            {
                // With AnchorRealY 10, LastScaleY 2 and ScaleY 3, the shim drops by 10, so the
                // anchor stays at 10*3 - 10 = 20, the same as 10*2 before.
                ScaleShim += AnchorRealY * (LastScaleY - ScaleY);
                TraceInitChanges();
                LastScaleY = ScaleY;
                LastHeight = Height;
            }
        }

        private void TraceInitChanges()
        {
        }

        public virtual void ZeroYOffsets()
        {
            YOffset = 0;
            ScaleShim = 0;
            AnchorRealY = 0;
        }

        public void Draw(double x1, double x2, double y1, double avgY, double highY, double lowY, double portionToDraw)
        {
            // x1 is never read; the interpolated or new points are all placed at x2.
            if (double.IsNaN(avgY))
            {
                return;
            }

            if (portionToDraw < 1)
            {
                if (y1.IsNaN())
                {
                    return;
                }

                // Linear interpolate between y1 and avgY, and draw that to x2.
                var interpY = (avgY - y1) * portionToDraw + y1;
                AddPoint(x2, GetVirtualY(interpY));
                SetAnchor(avgY);
                return;
            }

            // A flat column needs one point. Otherwise avg, high, low, avg at the same x form a
            // vertical stroke that ends back at the average.
            if (highY.VirtuallyEquals(lowY))
            {
                AddPoint(x2, GetVirtualY(avgY));
                SetAnchor(avgY);
                return;
            }
            AddPoint(x2, GetVirtualY(avgY));
            SetAnchor(avgY);
            AddPoint(x2, GetVirtualY(highY));
            AddPoint(x2, GetVirtualY(lowY));
            AddPoint(x2, GetVirtualY(avgY));
        }

        private void SetAnchor(double avgY)
        {
            // The anchor follows only the first ten points after Initialize, so it reflects the
            // left end of the trace.
            if (Points.Count < 11)
            {
                AnchorRealY = avgY;
                AnchorWrappedY = GetVirtualY(avgY) % Height;
            }
        }

        private double GetVirtualY(double ry)
        {
            // Infinite or NaN results are mapped to Height or -1 before inversion, so those values
            // skip InvertY.
            var y = ry * ScaleY + ShiftY * Height + ScaleShim;
            if (double.IsPositiveInfinity(y) || double.IsNaN(y))
            {
                return Height;
            }
            if (double.IsNegativeInfinity(y))
            {
                return -1;
            }
            if (IsInverted)
            {
                y = InvertY(y);
            }

            return y;
        }

        /// <summary>
        /// This reflects y about Height; for example, y 30 with Height 100 gives 70.
        /// </summary>
        protected double InvertY(double y)
        {
            return Height - y;
        }

        public void AddPoint(double x, double y)
        {
            // The casts truncate toward zero, so 12.9 becomes 12 and -0.5 becomes 0.
            Points.Add(new RenderPoint((int)x, (int)y));
        }
    }

    /// <summary>
    /// Because the fields X and Y are declared explicitly, they replace the positional properties:
    /// the values live in public mutable fields, while record equality still compares them.
    /// </summary>
    [DebuggerDisplay("{X},{Y}")]
    public record RenderPoint(int X, int Y)
    {
        public int X = X;
        public int Y = Y;
    }
}
