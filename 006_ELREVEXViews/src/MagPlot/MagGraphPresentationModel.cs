/*
 * Turns the chunked mag readings into plotted series on the graph canvas. Draw checks that drawing
 * is enabled, the canvas has a size and there are enough chunks. It then rewinds the Chunker to
 * the timeline end and walks backward chunk by chunk, mapping times to x through the Timeline
 * until it passes the right edge. A per-series render data list is rebuilt on every draw and
 * seeded with marker state from the previous draw's list. Size changes are passed through to the
 * owning plot model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.MagPlot
{
    public class MagGraphPresentationModel : IMagGraphPresentationModel
    {
        protected double Width;
        protected double Height;

        #region Properties
        
        public List<SeriesRenderData> LastRenderDataList { get; set; }

        /// <summary>
        /// Sets View.Model so the view's data context is this model. LastRenderDataList starts
        /// empty so the first InitRenderDataList loop has something to iterate.
        /// </summary>
        public MagGraphPresentationModel(IMagGraphView view, IViewSelectionModel viewSelectionModel)
        {
            ViewSelectionModel = viewSelectionModel;
            View = view;
            View.Model = this;
            IsOffsetAdjustedWhenScaling = true;
            DrawEnabled = true;
            LastRenderDataList = new List<SeriesRenderData>();
        }

        public Chunk PreviousChunk { get; set; }

        private Chunk CurrentChunk { get; set; }

        /// <summary>
        /// True only when there are readings and the Chunker has a chunk cache; the cache's
        /// contents are not checked.
        /// </summary>
        public bool HasData
        {
            get
            {
                List<MagReadingVO> readings = MagReadings;
                if (readings == null || readings.Count <= 0)
                    return false;

                // Make sure we have some chunks
                return Chunker?.ChunkCache != null;
            }
        }

        public IList<AnalysisSeries> SeriesList
        {
            get { return Model.SeriesList; }
        }

        public Chunker Chunker
        {
            get
            {
                return Model.Chunker;
            }
            set
            {
                Model.Chunker = value;
            }
        }
        
        public PlotCanvas GraphLayer
        {
            get
            {
                return View.GraphLayer;
            }
        }

        public Grid GridView { get; set; }

        public List<MagReadingVO> MagReadings { get { return Model.Readings; } }

        public DateTime StartTime
        {
            get { return Timeline.Start; }
        }

        public DateTime EndTime
        {
            get { return Timeline.End; }
        }

        protected bool DrawEnabled { get; set; }

        public List<SeriesRenderData> RenderDataList { get; set; }

        public IViewSelectionModel ViewSelectionModel { get; set; }

        public IMagGraphView View { get; set; }

        public IMagPlotPresentationModelBase Model { get; set; }
        public ITimeline Timeline
        {
            get { return Model.Timeline; }
        }

        #endregion

        public void DisableDrawing()
        {
            DrawEnabled = false;
        }

        public void EnableDrawing()
        {
            DrawEnabled = true;
        }

        public void GraphWidthChanged(double previousWidth, double newWidth)
        {
            Model.GraphWidthChanged(previousWidth, newWidth);
        }

        public void GraphHeightChanged(double previousHeight, double newHeight)
        {
            Model.GraphHeightChanged(previousHeight, newHeight);
        }
        public bool IsBusy
        {
            get
            {
                return false;
            }
        }

        #region Base Methods

        /// <summary>
        /// Returns false without drawing when disabled, the canvas is under 2 pixels in either
        /// direction, or any step throws, and true once the guards pass, even if IsPreparedToDraw
        /// later declines.
        /// </summary>
        public bool Draw()
        {
            try
            {
                if (!DrawEnabled)
                    return false;

                if (IsBusy)
                    return false;

                // We get LayoutUpdated even if the canvas is removed from sight
                // View.GraphLayer.ActualWidth is 0 until it is shown, then redraw
                if (View.GraphLayer.ActualWidth < 2 || View.GraphLayer.ActualHeight < 2)
                {
                    return false;
                }

                // With fewer than three chunks the graph is cleared rather than left showing stale
                // series.
                if (Chunker.ChunkCache.Chunks.Count < 3)
                {
                    Clear();
                    return false;
                }

                UpdateViewBounds();

                // Reset the pointers
                Chunker.GotoTime(EndTime);
                // CurrentChunk and PreviousChunk both start at the newest chunk, so the first
                // segment DrawAllSeries draws joins from the newest average.
                CurrentChunk = Chunker.GetPreviousChunk();
                PreviousChunk = CurrentChunk;

                // Ticks appear only above 20 pixels per logged second; for example 30 s over 800
                // pixels is 0.0375 s per pixel, so ticks are shown.
                bool showTicks = Timeline.LoggedDuration.TotalSeconds / View.GraphLayer.ActualWidth < 0.05;

                if (IsPreparedToDraw())
                {
                    InitRenderDataList(showTicks);
                    DrawAllSeries();
                    
                    GraphLayer.UpdateImageBg(RenderDataList.ToList());
                    // Keeping this list lets the next draw copy its marker state into the fresh
                    // render data.
                    LastRenderDataList = RenderDataList;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public bool IsOffsetAdjustedWhenScaling { get; set; }

        private void UpdateViewBounds()
        {
            Width = GraphLayer.ActualWidth;
            Height = GraphLayer.ActualHeight;
        }

        /// <summary>
        /// Draw all chunks till we reach where we can see no more.
        /// </summary>
        private void DrawAllSeries()
        {
            var x1 = 0d;
            var x2 = 0d;

            // Newer times map to smaller x, so drawing starts at the end time and each earlier
            // chunk extends to the right.
            x1 = CalculateXAtTime(CurrentChunk.EndTime);

            if (x1 > Width)
            {
                return;
            };

            PreviousChunk = CurrentChunk;
            CurrentChunk = Chunker.GetPreviousChunk();

            while (CurrentChunk != null)
            {
                // Example: x1 = 780, x2 = 820, Width = 800 draws half the chunk, since
                // (800-780)/(820-780) = 0.5, then stops.
                x2 = CalculateXAtTime(CurrentChunk.StartTime);
                if (x2 > Width)
                {
                    // Draw an incomplete chunk and quit
                    DrawChunk(x1, Width, (Width - x1) / (x2 - x1));
                }
                else
                {
                    // Draw a whole chunk, then move to next
                    DrawChunk(x1, x2);
                }

                // Stops once a chunk reaches the right edge; otherwise the walk ends when
                // GetPreviousChunk returns null.
                if (x2 >= Width)
                    break;

                x1 = x2;
                PreviousChunk = CurrentChunk;
                CurrentChunk = Chunker.GetPreviousChunk();
            }
        }

        /// <summary>
        /// Uses the cached Width and Height from UpdateViewBounds, so it must run after that call
        /// and after the chunk pointers are reset.
        /// </summary>
        private bool IsPreparedToDraw()
        {
            if (Width < 5)
                return false;

            if (Height <= 3)
                return false;

            if (MagReadings == null || MagReadings.Count <= 0)
                return false;

            if (CurrentChunk == null)
                return false;

            return true;
        }

        public void Clear()
        {
            ClearRenderData();
            GraphLayer.Clear();
        }

        public void ClearRenderData()
        {
            RenderDataList?.Clear();
            RenderDataList = null;
        }

        /// <summary>
        /// Rebuilt from the series list each draw, so visibility or fill changes take effect;
        /// matching is by series Id because list positions can shift.
        /// </summary>
        private void InitRenderDataList(bool showTicks = false)
        {
            RenderDataList = BuildRenderDataList(SeriesList);

            //this is all marker from double left click. selected marker pin.
            foreach (var lrd in LastRenderDataList)
            {
                RenderDataList.FirstOrDefault(rd => rd.Series.Id == lrd.Series.Id)?.CopyRenderData(lrd);
            }
            foreach (var rd in RenderDataList)
            {
                rd.Initialize(Width, Height, showTicks);
            }
        }

        /// <summary>
        /// The index passed is the position in the full series list, counting hidden series,
        /// because DrawChunk uses it to index the chunk's per-series arrays.
        /// </summary>
        private List<SeriesRenderData> BuildRenderDataList(IList<AnalysisSeries> seriesList)
        {
            List<SeriesRenderData> rdl = new List<SeriesRenderData>();

            for (int s = 0; s < seriesList.Count; s++)
            {
                AnalysisSeries series = seriesList[s];
                if (series.IsVisible)
                {
                    // Filled series go to the front, so they are drawn before line series in each
                    // chunk.
                    if (series.IsFilled)
                    {
                        rdl.Insert(0, new SeriesRenderData(series, s, (int)Width));
                    }
                    else
                    {
                        rdl.Add(new SeriesRenderData(series, s, (int)Width));
                    }
                }
            }

            return rdl;
        }

        /// <summary>
        /// Maps a timeline position to pixels flipped: position 1 gives x = 0 and 0 gives Width;
        /// with Width 800, position 0.75 gives x = 200.
        /// </summary>
        double CalculateXAtTime(DateTime time)
        {
            return (1 - Timeline.CalcPosition(time, false)) * Width;
        }

        /// <summary>
        /// partOfChunk below 1 tells each series how much of the chunk fits before the right edge.
        /// </summary>
        private void DrawChunk(double x1, double x2, double partOfChunk = 1)
        {
            foreach (SeriesRenderData rd in RenderDataList)
            {
                var theAverage = CurrentChunk.CalcSeriesAverage(rd.SeriesIndex);
                var theHigh = CurrentChunk.SeriesHighs[rd.SeriesIndex];
                var theLow = CurrentChunk.SeriesLows[rd.SeriesIndex];
                // The previous chunk's average is passed along so each series can join its segment
                // to the neighbouring chunk.
                var prevAverage = PreviousChunk.CalcSeriesAverage(rd.SeriesIndex);
                rd.Draw(x1, x2, prevAverage, theAverage, theHigh, theLow, partOfChunk);
            }
        }

        /// <summary>
        /// Needs a null check because ClearRenderData sets the list to null.
        /// </summary>
        public void ZeroSelectedYOffsets()
        {
            if (RenderDataList == null)
                return;

            foreach (var rd in RenderDataList.Where(s => s.Series.IsSelected))
            {
                rd.ZeroYOffsets();
            }
        }

        #endregion
    }
}
