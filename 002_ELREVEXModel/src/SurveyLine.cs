/*
 * Manages survey lines, each a named time span over the recorded GPS track, keeping a cached list
 * in step with SurveyLineStorage and announcing changes through SurveyLineDataEvent. The
 * constructor registers this object's handlers with the shared survey composite commands, so the
 * UI reaches it by executing those commands. Add, edit and delete calls write to storage, re-read
 * the whole list (recomputing positions from GPS readings) and then publish an event. Overlap
 * checks run against the cached list, so it must be refreshed before the next check. Splitting
 * walks one line's GPS readings and cuts it wherever the track turns away from a given heading.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Prism.Events;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Survey;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using Unity;
using Prism.Commands;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Model
{
    public class SurveyLine : ISurveyLine, IImportModel<SurveyLineVO>
    {
        #region Variables

        private readonly IUnityContainer _container;

        #endregion

        #region Properties
        // Inject the IGps service
        private IGPS Gps { get; set; }

        /// <summary>
        /// SurveyLines starts empty and is only filled from storage by Load or by an add, edit or
        /// delete, so overlap checks and GetBounds() see no lines until then.
        /// </summary>
        public SurveyLine(IUnityContainer container,
                    IEventAggregator eventAggregator,
                    IGPS gps,
                    IGeoCalculator calculator)
        {
            _container = container;
            this.Gps = gps;

            _container = container;
            EventAggregator = eventAggregator;
            RegisterSurveyLineCommands();
            SurveyLines = new List<SurveyLineVO>();
            this.Calculator = calculator;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only names that parse wholly as integers count; others are skipped. For names "3", "7"
        /// and "A12" the result is 8, and an empty list gives 1.
        /// </summary>
        public int SuggestedNewLineNumber()
        {
            int largestLineNumber = 0;

            foreach (SurveyLineVO vo in this.SurveyLines)
            {
                int lineNumber;

                if (Int32.TryParse(vo.LineName, out lineNumber))
                {
                    largestLineNumber = Math.Max(lineNumber, largestLineNumber);
                }
            }

            return ++largestLineNumber;
        }

        #endregion

        #region Implementation of ISurveyLine

        public List<SurveyLineVO> SurveyLines { get; private set; }

        public int SurveyLineID { get; set; }

        public string LineName { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndDateTime { get; set; }

        protected IEventAggregator EventAggregator;
        protected IGeoCalculator Calculator;

        /// <summary>
        /// Edit is overloaded, and the Action&lt;SurveyLineVO&gt; target picks Edit(SurveyLineVO);
        /// Add(SurveyLineVO) returns bool, so it cannot bind to an Action and is wrapped by
        /// AddDelegate.
        /// </summary>
        public void RegisterSurveyLineCommands()
        {
            DelegateCommand<SurveyLineVO> editLineCommand =
                new(Edit);
            DelegateCommand<SurveyLineVO> addLineCommand =
                new(AddDelegate);
            DelegateCommand<SurveyLineVO> deleteLineCommand =
                new(Delete);
            DelegateCommand<SplitSurveyLineArgs> editSplitLinesCommand =
                new(SplitLine);
            DelegateCommand<List<SurveyLineVO>> joinLinesCommand = new(Join);

            SurveyCommands.SplitSurveyLineCommand.RegisterCommand(editSplitLinesCommand);
            SurveyCommands.JoinSurveyLinesCommand.RegisterCommand(joinLinesCommand);
            SurveyCommands.UpdateSurveyLineCommand.RegisterCommand(editLineCommand);
            SurveyCommands.AddSurveyLineCommand.RegisterCommand(addLineCommand);
            SurveyCommands.DeleteSurveyLineCommand.RegisterCommand(deleteLineCommand);
        }

        /// <summary>
        /// Fewer than two selected lines does nothing. The result spans the earliest start to the
        /// latest end and takes the first selected line's name.
        /// </summary>
        private void Join(List<SurveyLineVO> selectedLines)
        {
            if (selectedLines.Count < 2) { return; }

            DateTime start = selectedLines.Min(l => l.Start);
            DateTime end = selectedLines.Max(l => l.End);

            SurveyLineVO combined = new(-1, selectedLines.FirstOrDefault()?.LineName, start, end);

            // This picks every cached line lying wholly inside the combined span, selected or not.
            // A line that only partly overlaps the span is left in place, and the later add is
            // then refused by the overlap check.
            List<SurveyLineVO> linesToDelete = SurveyLines.Where(s => s.Start >= combined.Start && s.End <= combined.End).ToList();

            MultiDelete(linesToDelete);

            // Deleting first matters because AddImpl refuses any line overlapping a cached one.
            // The add goes through the composite command, which calls AddDelegate on each
            // registered handler, and then Load refreshes the list.
            SurveyCommands.AddSurveyLineCommand.Execute(combined);
            this.Load();
        }

        /// <summary>
        /// Any exception, such as an index past the end of the readings, is caught and reported
        /// only as a generic message, and no line is added after it.
        /// </summary>
        private void SplitLine(SplitSurveyLineArgs args)
        {
            try
            {
                string prefix = args.LinePrefix;
                int winSize = args.WindowSize;
                double headingTolerance = args.HeadingTolerance; // degrees
                double minLineLength = args.MinLineLength; // meters (e.g. 200 m minimum line length)
                double turnMargin = args.TurnMargin; // meters (e.g. 200 m margin beyond turn to end the line)
                int currLineNo = args.FirstLineNumber;

                // Reading indices bound the walk; iEnd is never passed by the loops below, and
                // IsTurning is only called when iCurr + winSize <= iEnd, so its reads stay inside
                // the line.
                int iStart = Gps.GPSReadings.FindIndexAtTime(args.Line.Start);
                int iEnd = Gps.GPSReadings.FindIndexAtTime(args.Line.End);


                GeoPlotPoint pPrev = Gps.GPSReadings[iStart].ToGeoPlotPoint();
                GeoPlotPoint pCurr = Gps.GPSReadings[iStart + 1].ToGeoPlotPoint();

                // The reference heading comes from the caller rather than the track; IsAligned
                // also accepts the reverse direction, so passes run both ways along it.
                double initBearing = args.LineHeading;

                List<SurveyLineVO> surveyLines = new();
                SurveyLineVO newLine = null;

                int iCurr = iStart + 1;

                // Each pass of the outer loop tries to cut one line, and the 1000 cap bounds the
                // output.
                while ((iCurr < iEnd) && surveyLines.Count < 1000)
                {
                    pCurr = Gps.GPSReadings[iCurr++].ToGeoPlotPoint();
                    // StartLine takes iCurr by value, so the inner loop still advances from the
                    // reading just taken. Within the last winSize readings turning is not tested,
                    // and the line simply runs to iEnd.
                    newLine = StartLine(prefix, currLineNo, pCurr, iCurr, iEnd, turnMargin);

                    // Advance as long as we haven’t turned
                    while ((iCurr < iEnd) && (iCurr + winSize > iEnd || !IsTurning(initBearing, iCurr, headingTolerance, winSize)))
                    {
                        iCurr++;
                    }

                    // Now we’ve exited due to turn. Confirm this is a real line.
                    GeoPlotPoint pEnd = Gps.GPSReadings[iCurr].ToGeoPlotPoint();

                    // A stretch no longer than minLineLength from its adjusted start is dropped,
                    // and its number is not used.
                    if (newLine.StartPosition.UtmDistance(pEnd.FishGeoPoint) > minLineLength)
                    {
                        EndLine(newLine, pEnd, iCurr, turnMargin);
                        currLineNo++;
                        surveyLines.Add(newLine);
                    }

                    // Skip past the remainder of the uptick
                    while ((iCurr < iEnd) && iCurr + winSize <= iEnd && IsTurning(initBearing, iCurr, headingTolerance, winSize))
                    {
                        // Steps through the rest of the turn until the heading realigns, so the
                        // next pass starts on the new leg.
                        iCurr++;
                    }
                }

                // The original is removed without confirmation before adding, since the new lines
                // lie inside its time range and would otherwise be refused as overlaps.
                DeleteImpl(args.Line);
                Add(surveyLines);
                User.ShowMessageBox($"Created {surveyLines.Count} lines", "Split Line");
            }
            catch (Exception)
            {
                User.ShowMessageBox("Splitting lines encountered an error", "Split Line");
            }
        }


        /// <summary>
        /// Moves forward until a reading lies at least turnMargin from pos, comparing squared
        /// distances to avoid a square root, or until iEnd. Start and end are both set to that
        /// reading's time; EndLine sets the end later. Prefix "L" and number 7 give "L0007".
        /// </summary>
        private SurveyLineVO StartLine(string linePrefix, int lineNo, GeoPlotPoint pos, int iCurr, int iEnd, double turnMargin)
        {
            GeoPlotPoint adjustedPos = pos;

            while (iCurr < iEnd && adjustedPos.UtmDistanceSquared(pos) < turnMargin * turnMargin)
            {
                adjustedPos = Gps.GPSReadings[iCurr++].ToGeoPlotPoint(); // skip until deviation > turnMargin
            }

            return new SurveyLineVO(-1, $"{linePrefix}{lineNo:0000}", adjustedPos.ReadingTime, adjustedPos.ReadingTime)
            {
                StartPosition = adjustedPos.FishGeoPoint
            };
        }

        /// <summary>
        /// Moves backward from iCurr until a reading lies turnMargin from endPos or index 0 is
        /// reached. The first step reads index iCurr itself, which is endPos at distance 0.
        /// </summary>
        private void EndLine(SurveyLineVO currLine, GeoPlotPoint endPos, int iCurr, double turnMargin)
        {
            GeoPlotPoint adjustedPos = endPos;

            while (iCurr > 0 && adjustedPos.UtmDistanceSquared(endPos) < turnMargin * turnMargin)
            {
                adjustedPos = Gps.GPSReadings[iCurr--].ToGeoPlotPoint(); // skip back to put the end back the right distance
            }

            currLine.EndPosition = adjustedPos.FishGeoPoint;
            currLine.SetRange(currLine.Start, adjustedPos.ReadingTime);
        }

        /// <summary>
        /// With tolerance 10 and a diff of 5, the heading is aligned; with a diff of 175, 180 - 175
        /// = 5 is also under 10, so a reciprocal heading counts.
        /// </summary>
        private bool IsAligned(double lineHeading, double heading, double tolerance)
        {
            double diff = heading.BearingDiff(lineHeading);

            if (diff < tolerance)
            {
                return true;
            }

            if ((180 - diff) < tolerance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each sample takes the bearing from reading max(0, i - window) to reading i + 1. With
        /// window 5 and iNext 100, the chords run from 95→101 through 99→105. The result is true
        /// only when all samples are misaligned; a NaN bearing counts as aligned.
        /// </summary>
        private bool IsTurning(double initBearing, int iNext, double tolerance, int turnWindowSize)
        {
            List<bool> alignment = new();

            for (int i = iNext; i < iNext + turnWindowSize; i++)
            {
                int idx = Math.Max(0, i - turnWindowSize);

                GeoPlotPoint pPrev = Gps.GPSReadings[idx].ToGeoPlotPoint();
                GeoPlotPoint pCurr = Gps.GPSReadings[i + 1].ToGeoPlotPoint();

                double brg = Calculator.Bearing(pPrev, pCurr);

                if (double.IsNaN(brg))
                {
                    alignment.Add(true);
                    continue;
                }

                alignment.Add(IsAligned(initBearing, brg, tolerance));
            }

            return alignment.All(ap => !ap);
        }

        /// <summary>
        /// Publishes with a null line, telling listeners to reload everything.
        /// </summary>
        public void Load()
        {
            SurveyLines = GetSurveyLineList();
            EventAggregator.GetEvent<SurveyLineDataEvent>().Publish(new SurveyLineDataEventArgs(null, DataAction.Load));
        }

        public void AddDelegate(SurveyLineVO vo) { Add(vo); }

        /// <summary>
        /// The lines are stored one by one without individual events, and one Load then refreshes
        /// the list and publishes a single Load event.
        /// </summary>
        public void Add(List<SurveyLineVO> slList)
        {
            foreach(SurveyLineVO vo in slList) 
            {
                this.AddImpl(vo);
            }

            Load();
        }

        /// <summary>
        /// Returns false when the line overlaps a cached line; the Add event is published only on
        /// success, while the list is re-read either way.
        /// </summary>
        public bool Add(SurveyLineVO surveyLine)
        {
            bool ret = AddImpl(surveyLine);

            SurveyLines = GetSurveyLineList();

            if (ret)
            {
                SurveyLineDataEventArgs args = new SurveyLineDataEventArgs(surveyLine, DataAction.Add);
                EventAggregator.GetEvent<SurveyLineDataEvent>().Publish(args);
            }

            return ret;
        }

        /// <summary>
        /// The overlap check uses the cached list; in the batch Add it is not re-read between
        /// lines. On success the line's name, times and storage id are copied onto this object's
        /// own properties.
        /// </summary>
        private bool AddImpl(SurveyLineVO surveyLine)
        {
            if (LineOverlapsExistingLine(surveyLine))
            {
                User.Tell("Survey Line overlaps an existing line.", MessageTypes.Error, false);
                return false;
            }
            else
            {
                this.LineName = surveyLine.LineName;
                this.StartDateTime = surveyLine.Start;
                this.EndDateTime = surveyLine.End;

                // Create takes the line by ref, so the id is read from the reference afterwards.
                SurveyLineStorage.Create(ref surveyLine);
                this.SurveyLineID = surveyLine.Id;

                return true;
            }
        }

        /// <summary>
        /// Unlike the single-line Edit, no overlap check is made here.
        /// </summary>
        public void Edit(List<SurveyLineVO> lines)
        {
            foreach(SurveyLineVO vo in lines)
            {
                this.EditImpl(vo);
            }

            Load();
        }

        public void Edit(SurveyLineVO surveyLine)
        {
            // The line's own id is excluded so its stored old range does not count against it. The
            // Edit event is published whether or not the update was stored.
            if (LineOverlapsAnotherLine(surveyLine))
            {
                MessageBox.Show(
                    "Cannot move the survey line here. It overlaps an existing line.",
                    "Survey Line Overlaps",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
               );
            }
            else
            {
                EditImpl(surveyLine);
            }

            SurveyLineDataEventArgs args = new SurveyLineDataEventArgs(surveyLine, DataAction.Edit);
            EventAggregator.GetEvent<SurveyLineDataEvent>().Publish(args);
        }

        public void EditImpl(SurveyLineVO surveyLine)
        {
            SurveyLineStorage.Update(surveyLine);
            SurveyLines = GetSurveyLineList();
        }

        /// <summary>
        /// An Id of -1 stops the loop at once, with no refresh or event, and lines deleted before
        /// it stay deleted. On completion one MultipleDeletes event with a null line is published.
        /// </summary>
        public void MultiDelete(List<SurveyLineVO> surveyLines)
        {
            foreach (SurveyLineVO line in surveyLines)
            {
                if (line.Id == -1) return;
                SurveyLineStorage.Delete(line);
            }

            SurveyLines = GetSurveyLineList();
            SurveyLineDataEventArgs args = new SurveyLineDataEventArgs(null, DataAction.MultipleDeletes);
            EventAggregator.GetEvent<SurveyLineDataEvent>().Publish(args);
        }

        public void Delete(SurveyLineVO surveyLine)
        {
            if (User.Ask(Question.DeleteSurveyLine) != ModalMessageBox.Ok)
            {
                return;
            }

            DeleteImpl(surveyLine);
        }

        /// <summary>
        /// An Id of -1 marks a line never stored, so there is nothing to delete and no event is
        /// sent.
        /// </summary>
        private void DeleteImpl(SurveyLineVO surveyLine)
        {
            if (surveyLine.Id == -1) return;

            SurveyLineStorage.Delete(surveyLine);
            SurveyLines = GetSurveyLineList();

            SurveyLineDataEventArgs args = new SurveyLineDataEventArgs(surveyLine, DataAction.Delete);
            EventAggregator.GetEvent<SurveyLineDataEvent>().Publish(args);
        }

        #endregion

        #region Apply Changes 


        /// <summary>
        /// Reads fresh from storage rather than using the cached SurveyLines.
        /// </summary>
        public ObservableCollection<SurveyLineVO> GetSurveyLinesAsCollection(SortOrder order)
        {
            ObservableCollection<SurveyLineVO> ret = new ObservableCollection<SurveyLineVO>();
            List<SurveyLineVO> lines = this.GetSurveyLineList();

            SortLines(ref lines, order);

            foreach(SurveyLineVO line in lines)
            {
                ret.Add(line);
            }

            return ret;
        }

        public void SortLines(ref List<SurveyLineVO> theList, SortOrder order)
        {
            // Name order compares text, so "10" sorts before "9"; zero-padded names such as those
            // from SplitLine sort in numeric order.
            if (order == SortOrder.Name) { theList.Sort(CompareLinesByNumber); return; }
            if (order == SortOrder.StartTime) { theList.Sort(CompareLinesByStartTime); return; }
            if (order == SortOrder.EndTime) { theList.Sort(CompareLinesByStartTime); }
        }

        /// <summary>
        /// Each element is cloned, so edits to the copies do not change the cached list.
        /// </summary>
        public List<SurveyLineVO> CloneSurveyLines()
        {
            return SurveyLines.Select(line => line.Clone()).ToList();
        }

        private bool LineOverlapsAnotherLine(SurveyLineVO line)
        {
            return SurveyLines.Exists(sl => (Utils.DateRangesOverlap(line.Start, line.End, sl.Start, sl.End) &&
                                        sl.Id != line.Id));
        }

        private bool LineOverlapsExistingLine(SurveyLineVO line)
        {
            return SurveyLines.Exists(sl => (Utils.DateRangesOverlap(line.Start, line.End, sl.Start, sl.End)));
        }

        private int CompareLinesByNumber(SurveyLineVO line1, SurveyLineVO line2)
        {
            return string.Compare(line1.LineName, line2.LineName, StringComparison.CurrentCulture);
        }

        private int CompareLinesByStartTime(SurveyLineVO line1, SurveyLineVO line2)
        {
            return DateTime.Compare(line1.Start, line2.Start);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Positions are recomputed on every read from the GPS fish location at each line's start
        /// and end times.
        /// </summary>
        private List<SurveyLineVO> GetSurveyLineList()
        {
            List<SurveyLineVO> ret = SurveyLineStorage.ReadAll();

            // Patch up the positions from the readings
            foreach (SurveyLineVO vo in ret)
            {
                vo.StartPosition = Gps.GPSReadings.GetFishLocation(vo.Start);
                vo.EndPosition = Gps.GPSReadings.GetFishLocation(vo.End);
            }

            return ret;
        }

        public enum SortOrder { Name, StartTime, EndTime }

        public GeoBounds GetBounds()
        {
            return GetBounds(SurveyLines);
        }

        /// <summary>
        /// A null or empty list gives null rather than empty bounds; otherwise the bounds are the
        /// union of the GPS readings' bounds over each line's date range.
        /// </summary>
        public GeoBounds GetBounds(List<SurveyLineVO> surveyLineList)
        {
            GeoBounds ret = new();

            if ((surveyLineList != null) && (surveyLineList.Count > 0))
            {
                foreach (SurveyLineVO vo in surveyLineList)
                {
                    ret.UpdateBounds(Gps.GPSReadings.GetGeoBounds(vo.DateRange));
                }
            }
            else
            {
                return null;
            }

            return ret;
        }
        #endregion
    }
}
