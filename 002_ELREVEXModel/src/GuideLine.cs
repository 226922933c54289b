/*
 * Keeps an in-memory copy of guide lines and guide grids in step with their storage tables, along
 * with a geographic bounds box around every line endpoint. Lines are added one at a time, or
 * produced for a grid as parallel lines plus perpendicular ties laid out in UTM metres. Each line
 * is written to storage and then mirrored in GuideLines. Every change publishes
 * GuideLineLoadedEvent with a count: the total after Load, a positive or negative delta after an
 * add or delete, and 0 after clearing. Load rebuilds GuideLines, Grids and Bounds from storage,
 * and it also runs when a CSV or Oasis guide-line import reports 100 percent.
 */
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Unity;

namespace ELREVEX.Model
{
    public class GuideLine : DependencyObject, IGuideLine
    {
        private IUnityContainer _container;
        protected GuideLineStorage LineStorage;
        protected GuideGridStorage GridStorage;

        public GuideLine(IUnityContainer container, IEventAggregator eventAggregator,
            IGeoCalculator geoCalculator)
        {
            _container = container;
            EventAggregator = eventAggregator;
            GeoCalculator = geoCalculator;
            LineStorage = _container.Resolve<GuideLineStorage>();
            GridStorage = _container.Resolve<GuideGridStorage>();
            GuideLines = new List<GuideLineVO>();
            Bounds = new GeoBounds();

            // The filter limits the subscription to the two guide-line import types; the handler
            // is marshalled to the UI thread, and passing false holds it by a weak reference.
            EventAggregator.GetEvent<FileImportProgressEvent>().Subscribe(OnGuideLineImportProgress, ThreadOption.UIThread, false,
                args => args.FileType == "CSV Guide Line" || args.FileType == "Oasis Guide Line");
        }

        private IEventAggregator EventAggregator { get; set; }
        public IGeoCalculator GeoCalculator { get; }

        private void OnGuideLineImportProgress(FileImportProgressEventArgs args)
        {
            // The importers end with Percent 100 and never set Completed.
            if (args.Percent == 100)
            {
                Load();
            }
        }

        public List<GuideLineVO> GuideLines { get; set; }
        public List<GuideGridVO> Grids { get; set; }
        public GeoBounds Bounds { get; set; }

        /// <summary>
        /// The grid row is created first so that its storage id can be written into args and
        /// stamped on every line. Supplied Lines are used as given; otherwise lines are generated
        /// from the grid geometry. Lines are added without per-line events, and a single Load at
        /// the end rebuilds the cache and publishes the total.
        /// </summary>
        public void AddGrid(GuideGridArgs args)
        {
            GuideGridStorage gridStorage = _container.Resolve<GuideGridStorage>();
            GuideGridVO newGrid = new GuideGridVO(args);
            int newGridId = gridStorage.CreateGuideGrid(newGrid);
            args.Id = newGridId;

            List<GuideLineVO> gridLines = args.Lines ?? GenerateLinesUtm(args);

            foreach (GuideLineVO gridLine in gridLines)
            {
                gridLine.GridId = newGridId;
                Add(gridLine, false);
            }

            Load();
        }

        /// <summary>
        /// Bearings are measured from north and turned into easting/northing steps with sin and
        /// cos, after adding the UTM grid convergence at the start point. Lines run Height metres
        /// along bearing + 180 and step LineSpacing along bearing + 90. Ties run Width metres along
        /// bearing + 90 and step TieSpacing along bearing + 180.
        /// </summary>
        private List<GuideLineVO> GenerateLinesUtm(GuideGridArgs args)
        {
            List<GuideLineVO> guideLineVos = new List<GuideLineVO>();
            GeoPoint startPoint = args.Start;
            GeoPoint pt = startPoint;

            // Floor plus one counts the start edge; for example, Width 100 and LineSpacing 30 give
            // floor(3.33) + 1 = 4 lines, at 0, 30, 60 and 90 m.
            int lineCount = (int)Math.Floor(args.Width / args.LineSpacing) + 1;

            double brg = (args.Bearing + startPoint.UtmGridConvergence()).DegToRad();

            double offsetX = args.Height * Math.Sin(brg + Math.PI);
            double offsetY = args.Height * Math.Cos(brg + Math.PI);

            for (int i = 0; i < lineCount; i++)
            {
                GeoPoint endPt = pt.OffsetUtm(offsetX, offsetY);
                // Numbers start at 1 in each set, and the last argument (false here, true for
                // ties) is what tells lines and ties apart.
                guideLineVos.Add(new GuideLineVO(pt, endPt, i + 1, false));
                pt = pt.OffsetUtm(args.LineSpacing * Math.Sin(brg + (Math.PI / 2)), args.LineSpacing * Math.Cos(brg + (Math.PI / 2)));
            }
            GeoPoint pt2 = startPoint;

            offsetX = args.Width * Math.Sin(brg + (Math.PI / 2));
            offsetY = args.Width * Math.Cos(brg + (Math.PI / 2));

            int tieCount = (int)Math.Floor(args.Height / args.TieSpacing) + 1;

            for (int i = 0; i < tieCount; i++)
            {
                GeoPoint endPt = pt2.OffsetUtm(offsetX, offsetY);
                guideLineVos.Add(new GuideLineVO(pt2, endPt, i + 1, true));
                pt2 = pt2.OffsetUtm(args.TieSpacing*Math.Sin(brg + Math.PI), args.TieSpacing*Math.Cos(brg + Math.PI));
            }
            return guideLineVos;
        }

        /// <summary>
        /// Single adds publish an event; bulk callers use the overload with notify false and
        /// publish once themselves.
        /// </summary>
        public void Add(GuideLineVO lineVO)
        {
            Add(lineVO, true);
        }

        public void Add(GuideLineVO lineVO, bool notify)
        {
            GuideLineStorage guideLineStorage = _container.Resolve<GuideLineStorage>();
            guideLineStorage.CreateGuideLine(lineVO);

            // CreateGuideLine is expected to set lineVO.Id. When it comes back as -1, the line
            // stays out of GuideLines and Bounds and no event is sent.
            if (lineVO.Id == -1) //creating new guide line failed
            {
                return;
            }

            GuideLines.Add(lineVO);
            Bounds.UpdateBounds(lineVO.End);
            Bounds.UpdateBounds(lineVO.Start);
            if (notify)
            {
                EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(1);
            }
        }

        /// <summary>
        /// Looks the line up by Id, and an unknown Id is added instead. In that branch Add has
        /// already published 1 before the explicit publish, so listeners receive the event twice.
        /// </summary>
        public void Change(GuideLineVO guideLineVo)
        {
            GuideLineStorage guideLineStorage = _container.Resolve<GuideLineStorage>();
            GuideLineVO line = GuideLines.FirstOrDefault(g => g.Id == guideLineVo.Id);
            if (line == null)
            {
                Add(guideLineVo);
                EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(1);
                return;
            }
            // The cached object is updated in place, so anything already holding it sees the new
            // values; storage is then updated from the incoming object.
            line.Copy(guideLineVo);
            guideLineStorage.Update(guideLineVo);
            EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(1);
        }

        /// <summary>
        /// Ignores its argument and clears everything.
        /// </summary>
        public void DeleteAll(object args)
        {
            DeleteAll();
        }

        public void DeleteAll()
        {
            _container.Resolve<GuideLineStorage>().DeleteAll();
            _container.Resolve<GuideGridStorage>().DeleteAll();
            GuideLines.Clear();
            Bounds = new GeoBounds();
            // Publishes 0 as the new total.
            EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(0);
        }

        /// <summary>
        /// Bounds is reset before reading so that extents from deleted lines do not linger. A
        /// storage exception is shown as a warning and swallowed; in that case Bounds, Grids and
        /// GuideLines may be only partly refreshed, and no event is published.
        /// </summary>
        public void Load()
        {
            try
            {
                Bounds = new GeoBounds();
                Grids = LoadGuideGrids();
                GuideLines = LineStorage.ReadGuideLines();

                foreach (var line in GuideLines)
                {
                    Bounds.UpdateBounds(line.End);
                    Bounds.UpdateBounds(line.Start);
                }
                EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(GuideLines.Count);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not get guidelines from the database.\n" +
                    ex.Message, "Database Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Deletes each line without a per-line event, then publishes one negative delta equal to
        /// the number of lines attempted, including any Id-0 line that found no match.
        /// </summary>
        public void DeleteMultipleGuideLines(GuideGridArgs args)
        {
            int deleteCount = 0;
            foreach (var line in args.Lines)
            {
                Delete(line, false);
                deleteCount++;
            }
            EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(-deleteCount);
        }

        public List<GuideGridVO> LoadGuideGrids()
        {
            return GridStorage.ReadGuideGrids();
        }

        /// <summary>
        /// Returns GuideGridVO.NullGrid rather than null for an unknown id; Grids must already have
        /// been loaded.
        /// </summary>
        public GuideGridVO GetGuideGridVO(int gridId)
        {
            return Grids.Find(g => g.Id == gridId) ?? GuideGridVO.NullGrid;
        }

        /// <summary>
        /// The two type checks are independent, and an argument of any other type is ignored.
        /// </summary>
        public void DeleteGrid(object arg)
        {
            //arg can be a selected guideline or guidegrid
            if (arg is GuideLineVO)
            {
                DeleteGrid(arg as GuideLineVO);
            }

            if (arg is GuideGridVO)
            {
                DeleteGrid((arg as GuideGridVO).Id);
            }
        }

        /// <summary>
        /// The confirmation shows how many cached lines share this line's grid, and only a No
        /// answer cancels.
        /// </summary>
        public void DeleteGrid(GuideLineVO guideLine)
        {
            int gridLinesToBeDeleted = GuideLines.Count(gl => gl.GridId == guideLine.GridId);
            if (MessageBox.Show($"Delete all {gridLinesToBeDeleted} lines in grid?", "Delete Guide Grid",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            DeleteGrid(guideLine.GridId);
        }

        public void DeleteGrid(int gridId)
        {
            // The count is taken before removal so that the published negative delta matches the
            // lines dropped from the cache; Grids may still be null here, which is why the
            // null-conditional is used.
            int gridLinesToBeDeleted = GuideLines.Count(gl => gl.GridId == gridId);
            _container.Resolve<GuideLineStorage>().DeleteGridGuideLines(gridId);
            _container.Resolve<GuideGridStorage>().Delete(gridId);
            GuideLines.RemoveAll(gl => gl.GridId == gridId);
            Grids?.RemoveAll(grid => grid.Id == gridId);
            EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(-gridLinesToBeDeleted);

        }

        public void Delete(GuideLineVO glineVO)
        {
            if (glineVO == null)
            {
                return;
            }
            Delete(glineVO, true);
        }

        /// <summary>
        /// With notify false the caller is responsible for publishing the change.
        /// </summary>
        protected void Delete(GuideLineVO glineVO, bool notify = true)
        {
            if (glineVO.Id == 0)
            {
                //This may happen for some legacy guide lines, look these up by the line details
                var match = GuideLines.Find(line => glineVO.LineName == line.LineName && Math.Abs(glineVO.StartLongitude - line.StartLongitude) < 1e-9 &&
                                                     Math.Abs(glineVO.StartLatitude - line.StartLatitude) < 1e-9 && Math.Abs(glineVO.EndLatitude - line.EndLatitude) < 1e-9 &&
                                                     Math.Abs(glineVO.EndLongitude - line.EndLongitude) < 1e-9);
                // With no cached line matching on name and all four coordinates within 1e-9,
                // nothing is deleted and no event is sent; on a match its Id is written back into
                // glineVO.
                if (match==null)
                {
                    return;
                }
                glineVO.Id = match.Id;
            }

            LineStorage.Delete(glineVO);
            // Every cached entry with this Id is removed, not just the first.
            GuideLines.RemoveAll(gl => gl.Id == glineVO.Id);
            
            if (notify)
            {
                EventAggregator.GetEvent<GuideLineLoadedEvent>().Publish(-1);
            }
        }

        /// <summary>
        /// Updates the grid row, deletes its stored lines and regenerates them from the grid
        /// geometry, so lines always come from GenerateLinesUtm. The cache briefly holds both old
        /// and new lines until the final Load replaces it and publishes the total.
        /// </summary>
        public void ReplaceGrid(GuideGridVO grid)
        {
            _container.Resolve<GuideGridStorage>().Update(grid);
            _container.Resolve<GuideLineStorage>().DeleteGridGuideLines(grid.Id);

            var gridLines = GenerateLinesUtm(new GuideGridArgs(grid));
            foreach (GuideLineVO gridLine in gridLines)
            {
                gridLine.GridId = grid.Id;
                Add(gridLine, false);
            }
            Load();//reload
        }
    }
}
