/*
 * Presents the survey line list. The constructor binds this model to the view and subscribes to
 * the survey line data, selection and reload events, which reselect a line or rebuild the list.
 * The line collection is loaded lazily from the survey line model in the current SortOrder and
 * later refilled in place, so the view keeps the same instance. User actions go to shared
 * commands: selecting a line, splitting it after the splitter dialog gets a starting heading from
 * GPS fixes, exporting to a chosen CSV file, and renumbering lines in sort order.
 */
using System.Collections.ObjectModel;
using System.IO;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Survey;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Microsoft.Win32;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.SurveyLineList
{
    public class SurveyLineListPresentationModel : ISurveyLineListPresentationModel
    {
        private readonly IViewSelectionModel viewSelectionModel;
        private ObservableCollection<SurveyLineVO>? surveyLines;
        public ISurveyLine SurveyLineModel { get; set; }
        public IGPS Gps { get; }
        public IGeoCalculator Calculator { get; }

        public SurveyLineListPresentationModel(IUnityContainer container, IEventAggregator eventAggregator, ISurveyLineListView view, ISurveyLine surveyLineModel, IGPS gps, IGeoCalculator calculator, IViewSelectionModel viewSelectionModel)
        {
            Container = container;
            this.viewSelectionModel = viewSelectionModel;
            SurveyLineModel = surveyLineModel;
            Gps = gps;
            Calculator = calculator;
            View = view;
            // The view gets this instance as its model before any subscribed event can arrive.
            View.Model = this;
            eventAggregator.GetEvent<SurveyLineDataEvent>().Subscribe(OnSurveyLineDataEvent);
            eventAggregator.GetEvent<SurveyLineSelectionEvent>().Subscribe(OnSurveyLineSelectedEvent);
            eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent);
        }

        /// <summary>
        /// Used both for loading and for numbering, so lines are numbered in the order they are
        /// listed.
        /// </summary>
        public Model.SurveyLine.SortOrder SortOrder { get; set; }
        private IUnityContainer Container { get; }

        public ObservableCollection<SurveyLineVO> SurveyLines
        {
            get
            {
                // Loaded on first read only; later changes go through Refresh, which refills this
                // collection instead of replacing it.
                surveyLines = surveyLines ?? LoadSurveyLines();
                return surveyLines;
            }
            set
            {
                surveyLines = value;
            }
        }

        public ISurveyLineListView View { get; set; }

        public void Refresh()
        {
            // Reading SurveyLines here loads it if it was never read, and RefreshSurveyLines
            // clears it again before adding the fresh lines.
            SurveyLines.Clear();
            RefreshSurveyLines();
        }

        public void SelectLine(SurveyLineVO line)
        {
            if (line == null)
            {
                return;
            }
            ViewCommands.SelectSurveyLineCommand.Execute(line);
        }

        private void OnSurveyLineSelectedEvent(SurveyLineDataEventArgs args)
        {
            // The event payload is ignored; the selection model supplies the selected line.
            View.SelectLine(viewSelectionModel.SelectedSurveyLine!);
        }

        private void OnSurveyLineDataEvent(SurveyLineDataEventArgs args)
        {
            if (args.Action == DataAction.Edit)
            {
                // Reselect the edited survey line, otherwise, the line will be unselected automatically
                View.SelectLine(args.SurveyLine);
            }
            else
            {
                // Any action other than an edit rebuilds the whole list from the model.
                Refresh();
            }
        }

        private void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
        {
            // Only the notification sent after a survey finishes loading triggers a rebuild.
            if (args.IsAfterLoad)
            {
                Refresh();
            }
        }

        private ObservableCollection<SurveyLineVO> LoadSurveyLines()
        {
            return SurveyLineModel.GetSurveyLinesAsCollection(SortOrder);
        }

        private void RefreshSurveyLines()
        {
            var lines = SurveyLineModel.GetSurveyLinesAsCollection(SortOrder);
            SurveyLines.Clear();
            SurveyLines.AddRange(lines);
        }

        private bool GetExportFileName(string targetName, out string filepath)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Export Survey Line File",
                Filter = "Comma Separated Files (*.csv )|*.csv|All Files (*.*)|*.*",
                InitialDirectory = AppPath.SurveyExportFolder,
                FileName = targetName + ".csv",
                OverwritePrompt = true,
            };

            // ShowDialog returns a nullable bool, so a closed or cancelled dialog counts as not
            // confirmed.
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                // Remembers the chosen folder so the next export dialog opens there.
                AppPath.SurveyExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                filepath = saveFileDialog.FileName;
                return true;
            }
            // On cancel the out path is empty and the method returns false.
            filepath = "";
            return false;
        }

        public void NumberSurveyLines(List<SurveyLineVO> lines, string prefix, int start = 1)
        {
            // Sorting by ref lets the model reorder the caller's list, or replace it, before
            // numbering.
            SurveyLineModel.SortLines(ref lines, SortOrder);
            int currentNumber = start;
            foreach (var line in lines)
            {
                // Numbers are padded to at least three digits, e.g. prefix 'L' with start 1 gives
                // L001, L002, while 1234 gives L1234 because PadLeft never truncates.
                string numberString = currentNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(3, '0');
                line.LineName = prefix + numberString;
                currentNumber++;
            }
            // All renamed lines are passed to the model in one Edit call after the loop.
            SurveyLineModel.Edit(lines);
        }

        public void SplitSelectedLine(SurveyLineVO surveyLine)
        {
            if (surveyLine == null)
            {
                return;
            }
            // Two fixes is the minimum, because the heading is a bearing between consecutive
            // fixes.
            if (Gps.GPSReadings.Count < 2)
            {
                User.ShowMessageBox("Not enough GPS fixes to split the line", "Line Splitting Error");
                return;
            }
            // Clamping to Count - 2 keeps startIndex + 1 a valid index; with 10 fixes, an index of
            // 9 becomes 8.
            var startIndex = Math.Min(Gps.GPSReadings.FindIndexAtTime(surveyLine.Start), Gps.GPSReadings.Count - 2);
            // FindIndexAtTime gives -1 for a start before the first fix or after the last one.
            if (startIndex < 0)
            {
                User.ShowMessageBox("The line does not start within the GPS fixes", "Line Splitting Error");
                return;
            }
            Gps.GPSReadings.FindIndexAtTime(surveyLine.End);
            var p1 = Gps.GPSReadings[startIndex].ToGeoPlotPoint();
            // When the start fix is the last reading, the last two fixes are used; the bearing from
            // this fix to the next gives the initial line heading.
            var p2 = Gps.GPSReadings[startIndex + 1].ToGeoPlotPoint();
            double heading = Calculator.Bearing(p1, p2);
            // A new dialog is resolved from the container for each split.
            var linesSplitterDialog = Container.Resolve<ILineSplitterDialog>();
            // The dialog's view model receives the selected line and the computed heading as its
            // starting values.
            linesSplitterDialog.ViewModel.Args = new SplitSurveyLineArgs() { Line = surveyLine, LineHeading = heading };
            if (linesSplitterDialog.ShowDialog() == true)
            {
                SurveyCommands.SplitSurveyLineCommand.Execute(linesSplitterDialog.ViewModel.Args);
            }
        }

        public void ExportSurveyLines(List<SurveyLineVO> lines)
        {
            string filepath;
            // The suggested file name is the same whichever lines are passed, and cancelling the
            // dialog exports nothing.
            if (!GetExportFileName("ExportAllSurveyLines", out filepath!))
            {
                return;
            }

            var args = new ExportObjectsArgs<SurveyLineVO>() { Objects = lines, FilePath = filepath };
            // The export command writes the file from the list and path passed here.
            SurveyCommands.ExportSurveyLineListCommand.Execute(args);
        }

        public void Add(SurveyLineVO vo)
        {
            SurveyLineModel.Add(vo);
        }
    }
}
