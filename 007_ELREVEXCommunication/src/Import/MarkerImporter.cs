/*
 * Imports marker records from delimited rows into the marker model, on a cancellable
 * BackgroundWorker that reports progress through FileImportProgressEvent. Each row's fields become
 * a MarkerVO. Save adds the markers to the model one at a time, counts the ones it accepts and
 * returns the ones it rejects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Prism.Events;
using Unity;
using ELREVEX.Communication.Import;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Communication.Import
{
    [Obsolete]
    public class MarkerImporter : FileImporter<MarkerVO>, IMarkerImporter
    {
        public MarkerImporter(IUnityContainer container, IEventAggregator eventAggregator, IImportReporter reporter, IMarker markerModel) : base(container, eventAggregator, reporter)
        {
            // Model is null if the injected marker model does not implement
            // IImportModel<MarkerVO>.
            Model = markerModel as IImportModel<MarkerVO>;
            BgWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            BgWorker.DoWork += bgw_DoWork;
            BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;
            BgWorker.ProgressChanged += bgw_ProgressChanged;
            ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
            ObjectName = "Marker";
            ReportHeading = $"Marker Import Report -- {DateTime.Now:yyyy.MMM.dd}  {DateTime.Now:HH:mm}\r\n";
        }

        /// <summary>
        /// Fields 2 to 5 are parsed as doubles for the GeoPoint and field 6 is its text; fields 7
        /// to 9 are the group, label and marker text, all CSV-unescaped.
        /// </summary>
        protected override MarkerVO LoadObject(string[] fields)
        {
            try
            {
                var time = DateTime.UtcNow;
                // A "*" or blank first field means the row carries no time, so the current UTC
                // time is used. Otherwise fields 0 and 1 are joined with a space and converted to
                // UTC.
                if (fields[0] != "*" && !string.IsNullOrWhiteSpace(fields[0]))
                {
                    time = (fields[0] + " " + fields[1]).ToUtc();
                }
                var location = new GeoPoint(double.Parse(fields[2]), double.Parse(fields[3]), fields[6].CsvUnescape(),
                    double.Parse(fields[4]), double.Parse(fields[5]));

                return new MarkerVO
                {
                    Time = time,
                    Location = location,
                    GroupName = fields[7].CsvUnescape(),
                    Label = fields[8].CsvUnescape(),
                    MarkerText = fields[9].CsvUnescape()
                };
            }
            catch
            {
                // A malformed number, an unparsable time or a row shorter than ten fields yields
                // null instead of throwing.
                return null;
            }
        }

        protected override string PrettyPrintObject(MarkerVO markerVo)
        {
            return $" \"{markerVo.Label}\" at {markerVo.Time}";
        }

        protected override List<MarkerVO> Save(List<MarkerVO> vos, out int saved)
        {
            var failed = new List<MarkerVO>();
            saved = 0;
            foreach (var markerVo in vos)
            {
                // A marker that the model's Add refuses goes to the failed list and saved counts
                // the rest, so saved plus failed.Count always equals vos.Count.
                if (!Model.Add(markerVo))
                {
                    failed.Add(markerVo);
                }
                else { saved++; }
            }

            return failed;
        }
    }
}
