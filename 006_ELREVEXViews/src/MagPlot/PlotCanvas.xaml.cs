/*
 * Draws lists of series render data into a frozen WriteableBitmap the size of the control and
 * shows it in TheImage. UpdateImageBg clones the list, draws on a worker task, then assigns the
 * bitmap on the dispatcher at Render priority. While IsBusy is set, further background calls
 * return without drawing. UpdateImage draws on the calling thread. Each non-empty series is drawn
 * as wrapping or plain lines, or as a filled polygon, with optional cross ticks at its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ELREVEX.Views.ExtensionMethods;

namespace ELREVEX.Views.MagPlot;

public partial class PlotCanvas : UserControl {

	public PlotCanvas() {
		this.InitializeComponent();
		this.TickColor = WriteableBitmapExtensions.ConvertColor(Colors.Yellow);
	}


	public int TickColor { get; set; }


	public void UpdateImageBg(List<SeriesRenderData> renderList) {
		if(this.IsBusy) {
			return;
		}

		this.IsBusy = true;

		// The worker gets Clone() results rather than the caller's items; the Copy helper builds
		// the same kind of list.
		var rl = new List<SeriesRenderData>();
		foreach(SeriesRenderData item in renderList) {
			rl.Add(item.Clone());
		}


		Task.Run(() => this.UpdateImageImpl(rl))
			.ContinueWith(t => this.Dispatcher.BeginInvoke(
				DispatcherPriority.Render,
				new Action(() => {
					this.TheImage.Source = t.Result;
					this.TheImage.InvalidateVisual();
					// IsBusy is cleared only after the new image has been assigned.
					this.IsBusy = false;
				})
			));
	}

	public void UpdateImage(List<SeriesRenderData> renderList) {
		this.TheImage.Source = this.UpdateImageImpl(renderList);
	}

	private List<SeriesRenderData> Copy(List<SeriesRenderData> renderlist) {
		var newList = new List<SeriesRenderData>();
		foreach(SeriesRenderData rd in renderlist) {
			newList.Add(rd.Clone());
		}

		return newList;
	}

	public BitmapSource UpdateImageImpl(List<SeriesRenderData> renderList) {
		WriteableBitmap wbmp = null;
		var seriesList = renderList;
		// The bitmap takes the current ActualWidth and ActualHeight, cut to whole pixels; imgRect
		// bounds the drawing.
		Size actualSize = new Size(this.ActualWidth, this.ActualHeight);
		var imgRect = new Rect(new Point(0, 0), actualSize);

		wbmp = BitmapFactory.New((int)actualSize.Width, (int)actualSize.Height);
		wbmp.Lock();
		using(BitmapContext ctx = wbmp.GetBitmapContext()) {
			foreach(SeriesRenderData s in seriesList) {
				// Each series' point list is locked while it is drawn.
				lock(s.Points) {
					if(!s.Points.Any()) {
						continue;
					}

					int penCol = s.PenColor;
					int fillCol = s.FillColor;
					this.TickColor = WriteableBitmapExtensions.ConvertColor(Colors.Yellow);

					// Picks wrapping or plain line drawing for this series.
					Action<WriteableBitmap, int, int, int, int, int, Rect?> drawMethod = s.IsWrapped ? (Action<WriteableBitmap, int, int, int, int, int, Rect?>)DrawLineWrap : DrawLine;

					if(s.IsFilled) {
						this.DrawPointsAndFill(s, wbmp, penCol, fillCol, imgRect);
					} else {

						this.DrawAllPoints(s, wbmp, penCol, imgRect, drawMethod);
					}

					if(s.ShowTicks) {
						this.DrawAllTicks(s, wbmp, this.TickColor);
					}
				}

			}
		}

		wbmp.Unlock();
		// Frozen so a bitmap built on a worker thread can be used on the UI thread.
		wbmp.Freeze();

		return wbmp;
	}

	private void DrawAllTicks(SeriesRenderData series, WriteableBitmap wbmp, int col) {
		foreach(RenderPoint p in series.Points) {
			if(series.IsWrapped) {
				this.DrawWrappedTick(wbmp, p, col);
			} else {
				this.DrawTick(wbmp, p, col);
			}
		}
	}

	private void DrawWrappedTick(WriteableBitmap wbmp, RenderPoint point, int color) {
		// A cross reaching 2 pixels each way from the point, both vertically and horizontally.
		wbmp.DrawLineWrap(point.X, point.Y - 2, point.X, point.Y + 2, color);
		wbmp.DrawLineWrap(point.X - 2, point.Y, point.X + 2, point.Y, color);
	}

	private void DrawTick(WriteableBitmap wbmp, RenderPoint point, int color) {
		wbmp.DrawLine(point.X, point.Y - 2, point.X, point.Y + 2, color);
		wbmp.DrawLine(point.X - 2, point.Y, point.X + 2, point.Y, color);
	}

	private void DrawAllPoints(SeriesRenderData series, WriteableBitmap wbmp, int col, Rect imgRect, Action<WriteableBitmap, int, int, int, int, int, Rect?> drawMethod) {
		// Drawing starts at x 0 with the first point's Y; e.g. a first point at (10,40) draws a
		// line from (0,40) to (10,40).
		int prevX = 0;
		int prevY = series.Points[0].Y;
		foreach (RenderPoint p in series.Points) {
			drawMethod.Invoke(wbmp, prevX, prevY, p.X, p.Y, col, imgRect);
			prevX = p.X;
			prevY = p.Y;
		}
	}

	private void DrawPointsAndFill(SeriesRenderData series, WriteableBitmap wbmp, int col, int fillCol, Rect imgRect) {

		// Room for every point plus three closing points, two ints each.
		var coords = new int[(series.Points.Count + 3) * 2];
		var lastX = 0;
		int i;
		for (i = 0; i < series.Points.Count; i++) {
			// Each point is clamped into the image bounds.
			lastX = coords[2 * i] = Math.Min(Math.Max(0, series.Points[i].X), (int)imgRect.Width);
			coords[(2 * i) + 1] = Math.Min(Math.Max(0, series.Points[i].Y), (int)imgRect.Height);
		}

		i = 2 * i;
		// Closes the shape at y 0 under the last x and then under the first x, and returns to the
		// first point. For example, (0,5),(10,8) gives 0,5,10,8,10,0,0,0,0,5.
		coords[i++] = lastX;
		coords[i++] = 0;
		coords[i++] = coords[0];
		coords[i++] = 0;
		coords[i++] = coords[0];
		coords[i++] = coords[1];

		wbmp.DrawPolyline(coords, col);
		wbmp.FillPolygon(coords, fillCol, false);
	}

	private static void DrawLineWrap(WriteableBitmap wbmp, int x0, int y0, int x1, int y1, int col, Rect? imgRect = null) {
		wbmp.DrawLineWrap(x0, y0, x1, y1, col, imgRect);
	}

	private static void DrawLine(WriteableBitmap wbmp, int x0, int y0, int x1, int y1, int col, Rect? imgRect = null) {
		wbmp.DrawLine(x0, y0, x1, y1, col, imgRect);
	}

	public bool IsBusy { get; set; }

	public void Clear() {
		this.TheImage.Source = null;
	}
}
