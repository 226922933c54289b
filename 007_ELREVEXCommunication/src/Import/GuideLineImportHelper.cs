/*
 * Maps one CSV row, using the configured CsvHelper class maps, into a GuideLineVO and converts
 * accepted items into GuideLine database entities. It plugs into ImportHelper: HandleRow fills
 * CurrentItem for the base class to queue, and ConvertToEntity is used when an item is buffered
 * for saving. When an NMEA-style class map is present, each coordinate's sign is taken from its
 * hemisphere field instead of from the number itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.Import;
using ELREVEX.Infrastructure.VO;
using Prism.Events;

using ELREVEX.DataAccess.EFCore;
using GuideLine = ELREVEX.DataAccess.EFCore.GuideLine;

namespace ELREVEX.Communication.Import
{
    class GuideLineImportHelper : ImportHelper<GuideLineVO, GuideLine>
    {
        public GuideLineImportHelper(IEventAggregator eventAggregator, IImportReporter errorReporter)
            : base(eventAggregator, errorReporter)
        {
            ImportTypeName = "Guide Line";
        }

        protected override List<FilterResult> HandleRow(CsvReader csvReader, DateTime rowDateTime)
        {
            // The row is read through the registered class map; a null result becomes a rejection
            // that discards the line, and CurrentItem stays null.
            var line = csvReader.GetRecord<GuideLineVO>();
            var filterResults = new List<FilterResult>();
            if (line == null)
            {
                filterResults.Add(new FilterResult { IsRejected = true, ImportFilterBehavior = ImportFilterBehavior.DiscardLine(), RejectReason = "No Guide Line Mapping found" });
                return filterResults;
            }

            // The hemisphere record is read from the same row only when a GuideLineVO_NMEA map has
            // been registered.
            if (ClassMaps.Any(x => x.ClassType == typeof(GuideLineVO_NMEA)))
            {
                var line_nmea = csvReader.GetRecord<GuideLineVO_NMEA>();
                // The magnitude is kept and the hemisphere value supplies the sign, for example
                // 45.5 with a hemisphere of -1 becomes -45.5, and -45.5 with +1 becomes 45.5.
                line.StartLatitude = Math.Abs(line.StartLatitude) * line_nmea.StartLatHemisphere;
                line.StartLongitude = Math.Abs(line.StartLongitude) * line_nmea.StartLonHemisphere;
                line.EndLatitude = Math.Abs(line.EndLatitude) * line_nmea.EndLatHemisphere;
                line.EndLongitude = Math.Abs(line.EndLongitude) * line_nmea.EndLonHemisphere;
            }

            // CurrentItem is set only on success, and an empty filter list tells the caller
            // nothing was rejected.
            CurrentItem = line;
            return filterResults;
        }

        protected override GuideLine ConvertToEntity(GuideLineVO guideLineVo)
        {
            // Copies each field one-to-one, including GridId and IsTie, so tie segments keep the
            // -1 grid id given by the CSV importer.
            return new GuideLine
            {
                LineName = guideLineVo.LineName,
                StartLatitude = guideLineVo.StartLatitude,
                StartLongitude = guideLineVo.StartLongitude,
                EndLatitude = guideLineVo.EndLatitude,
                EndLongitude = guideLineVo.EndLongitude,
                GridId = guideLineVo.GridId,
                IsTie = guideLineVo.IsTie
            };
        }
    }
}
