/*
 * Imports GPS positions in two ways. GpsReadingImporter reads an NMEA text file on a background
 * worker and parses each line with the GPS templates. It turns RMC responses into readings and
 * inserts them through an EF context bound to one connection and transaction. That transaction is
 * committed at the end or rolled back on cancel; the storage then rejoins mag and GPS readings,
 * and ApplyResult reloads the model. GpsReadingImportHelper handles CSV rows instead: it builds a
 * reading from each class map, rejects members that fail their filter functions, checks time order
 * and position against the last accepted reading, and applies the layback to get the fish
 * position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

using ELREVEX.Communication.Responders;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Templates;
using Prism.Events;

namespace ELREVEX.Communication.Import
{
  // this class imports nmea gps files
  public class GpsReadingImporter : ReadingImporterBase<GPSReadingVO>, IGpsReadingImporter
  {		
    #region Private Variables

    /// <summary>
    /// Holds the reading built from the latest RMC response while a line's responses are walked; it
    /// is set back to null after each store, so a later response on the same line does not store it
    /// a second time.
    /// </summary>
    public GPSReadingVO GpsReading;
    
    #endregion Private Variables

    #region Public Variables

    public GPSStorage GpsStorage { get; }
    public GpsResponder Responder { get; }
    public IParser Parser { get; }

    #endregion Public Variables


    #region Constructors - Destructors

    public GpsReadingImporter(IEventAggregator eventAggregator, IImportReporter errorReporter, 
      GPSStorage gpsStorage, GpsResponder responder, IParser parser)
      : base(eventAggregator, errorReporter)
    {
      GpsStorage = gpsStorage;
      Responder = responder;
      Parser = parser;
      // The parser gets the GPS template list here, so every line HandleLine parses is matched
      // against those templates.
      Parser.Templates = GPSTemplateList.GetTemplateList();
      // This importer's own bgw_DoWork is attached here; it takes the file name from the worker's
      // argument rather than from a property.
      BgWorker.DoWork += bgw_DoWork;
      FileType = "GPS NMEA";
    }		

    #endregion Constructors - Destructors
    #region Private Methods

    // this is the main file read/db write loop.
    private void bgw_DoWork(object sender, DoWorkEventArgs e)
    {
      Thread.CurrentThread.CurrentCulture = Utils.MagCulture;
      var worker = sender as BackgroundWorker;
      var fileName = e.Argument as string;

      var parsedLines = 0;
      var importedLines = 0;

      // If no reader can be had, the run is cancelled before the report is started or a connection
      // opened, so nothing is written.
      if (!GetFileReader(fileName, out var reader))
      {
        e.Cancel = true;
        return;
      }

      
      var sw = new System.Diagnostics.Stopwatch();
      sw.Start();
      
      ErrorReporter.StartReport($"{FileType} File Import {DateTime.Now:R}\r\nFileName:{fileName}\r\nThe following lines were not imported:");
      
      using (var cnxn = BOBDBConnection.GetDBConnection())
      {
        // Not sure why this is necessary.
        // but reader is unavailable to HandleLine 
        // if this isn't informed.
        cnxn.ConnectionString += ";MultipleActiveResultSets=true;";
          
        cnxn.Open();
        // One transaction spans the whole file: every reading HandleLine stores joins it, so the
        // file's readings are committed together or rolled back together.
        var txn = cnxn.BeginTransaction();

        // The loop stops at end of file or on a cancel request; progress is reported before each
        // line is read.
        while (!reader.EndOfStream && !worker.CancellationPending)
        {
          NotifyReadingProgress(sw, reader, worker);
          
          var line = reader.ReadLine() ?? ""; 
          // A false return means the user chose Cancel after an error; the loop stops and the
          // transaction below is rolled back.
          if (!HandleLine(line, cnxn, txn, parsedLines++, ref importedLines))
          {
            e.Cancel = true;
            break;
          }
        }
        
        if (e.Cancel || worker.CancellationPending)
        {
          txn.Rollback();
          e.Cancel = true;  // just in case the canceling was done without an exception
        }
        else
        {
          txn.Commit();
        }

        // Runs after either commit or rollback, once per import, whether or not any reading was
        // stored.
        GpsStorage.RejoinMagAndGpsReadings();
        
        cnxn.Close();
      }
      e.Cancel = (worker.CancellationPending || e.Cancel);
      // The result carries only the file name and the count of handled lines; ErrorCount and
      // ImportedObjects keep their defaults.
      e.Result = new FileImportResult<GPSReadingVO>()
      {
        FileName = fileName, ImportedLineCount = importedLines
      };
    }

    private bool HandleLine(string line, SqlConnection cnxn, SqlTransaction txn, int parsedLines, ref int importedLines)
    {
      // Blank lines are skipped and not counted in importedLines.
      if (String.IsNullOrWhiteSpace(line))
      {
        return true;
      }
      try
      {
        // A newline is appended before parsing, and the parse time given is the current UTC time,
        // not a time taken from the file.
        var responses = Parser.Parse(DateTime.UtcNow, line + "\n");

        foreach (var response in responses)
        {
          switch (response.ResponseName)
          {
            // Only RMC responses produce a reading; GGA responses are matched but ignored, and any
            // other response name leaves GpsReading unchanged.
            case "GPSRMCRO":
              GpsReading = Responder.LoadRMCFromResponse(response);
              break;
            case "GPSGGARO":
              break;
          }

          // A missing or invalid reading is skipped with no report entry.
          if (GpsReading == null || !GpsReading.IsValid)
          {
            continue;
          }
          // No layback is applied on this path: the fish position equals the antenna position,
          // unlike GpsReadingImportHelper.UpdatePosition.
          GpsReading.FishLatitude = GpsReading.Latitude;
          GpsReading.FishLongitude = GpsReading.Longitude;

          // Stored through a context on the import's connection and transaction, so a cancel or a
          // refused error rolls it back with the rest of the file.
          var context = new DataAccess.EFCore.BOBDbContext(cnxn);
          context.Database.UseTransaction(txn);
          // Every reading stored here is flagged Ok, since invalid ones were already skipped.
          context.GpsReading.Add(GPSStorage.EntityFromVO(GpsReading, ReadingFlags.Ok));
          try
          {
            context.SaveChanges();
          }
          catch (Exception ex)
          {
            // As in the storage, a failed insert is logged and told, and the import goes on.
            StorageBase.LogException(ex);
          }

          GpsReading = null;
        }
      }
      catch (Exception e)
      {
        // Any other error on this line asks the user: OK drops the rest of this line's responses
        // and still counts the line, Cancel returns false so the whole file is rolled back.
        if (System.Windows.MessageBox.Show(
            "An error occurred saving the imported data.\n"
            + e.Message + "\n Continue importing?", "GPS Reading Import Error",
            System.Windows.MessageBoxButton.OKCancel,
            System.Windows.MessageBoxImage.Warning)
          == System.Windows.MessageBoxResult.Cancel)
        {
          return false;
        }
      }
        
      // Counts every non-blank line that got this far, whether or not it stored a reading; a
      // 10-line file with 2 blank lines ends with importedLines at 8.
      ++importedLines;
      return true;

    }

    protected override void ApplyResult(FileImportResult<GPSReadingVO> result)
    {
      // The result is ignored; the model's load command runs so views pick up the readings
      // committed in bgw_DoWork.
      ModelCommands.LoadCommand.Execute(null); // get new data
    }
    #endregion private Methods


  }

  #region GpsReadingImportHelper

  /// <summary>
  /// Turns CSV rows into GPS readings for a larger import: each row is built from the configured
  /// class maps, filtered, checked against the previous accepted reading and moved by the layback.
  /// </summary>
  class GpsReadingImportHelper : ImportHelper<GPSReadingVO, DataAccess.EFCore.GpsReading>
  {

    #region Public Properties

    public ILayback Layback { get; set; }

    /// <summary>
    /// -1 means no zone override: UTM rows keep the zone read from their own columns.
    /// </summary>
    public int UtmZone { get; set; } = -1;

    #endregion Public Properties

    #region Public Methods


    public GpsReadingImportHelper(IEventAggregator eventAggregator, IImportReporter errorReporter,
      ILayback layback, GPSStorage gpsStorage) : base(eventAggregator, errorReporter)
    {
      // LastItem starts as the last valid reading already stored, so the first row of a file is
      // checked for a repeated or earlier time and a repeated position against the database, not
      // just against the file.
      LastItem = gpsStorage.GetLastValidReading();
      Layback = layback;
      ImportTypeName = "Gps Reading";
    }


    /// <summary>
    /// Copies the zone and layback settings from the import arguments before base.Init, so they
    /// hold for every row handled afterwards.
    /// </summary>
    public override void Init(SqlTransaction transaction, MagDataImportArgs args)
    {
      UtmZone = args.UtmZone;
      Layback.CableLength = args.LaybackDistance;
      Layback.Offset = args.LaybackOffset;
      base.Init(transaction, args);
    }
    #endregion Public Methods
    #region Private Methods

    #endregion Private Methods
	#region Protected Methods

	protected override List<FilterResult> HandleRow(CsvHelper.CsvReader csvReader, System.DateTime rowDateTime)
	{
		var maps = ClassMaps;
		GPSReadingVO gpsReadingRec = null;
		var results = new List<FilterResult>();
		foreach (var map in maps)
		{
			if (map.ClassType == null)
				continue;

			if (map.ClassType == typeof (GPSReadingVO))
			{
				gpsReadingRec = csvReader.GetRecord<GPSReadingVO>();
			}
			else if (map.ClassType == typeof (GPSReadingVO_NMEA))
					{
						gpsReadingRec = csvReader.GetRecord<GPSReadingVO>();
						// The sign comes only from the hemisphere factor: a latitude of 45.5 or
						// -45.5 with LatHemisphere -1 both become -45.5.
						var nmea = csvReader.GetRecord<GPSReadingVO_NMEA>();
						// DCF file have latitude with hemisphere embedded.
						// read these and adjust the stored value(s) appropriately
						gpsReadingRec.Latitude = Math.Abs(gpsReadingRec.Latitude) * nmea.LatHemisphere;
						gpsReadingRec.Longitude = Math.Abs(gpsReadingRec.Longitude) * nmea.LonHemisphere;
					}
					else if (map.ClassType == typeof (GPSReadingVO_UTM))
					{
						// if we did not find latitue or longitude incurrent lat/lon maps
						// look for UTMs to calculate lat/lon
						var gpsUtm = csvReader.GetRecord<GPSReadingVO_UTM>();
						// UTM columns are used only when latitude or longitude is NaN or zero and
						// both northing and easting are numbers; otherwise gpsReadingRec keeps
						// what an earlier map produced.
						if ((double.IsNaN(gpsUtm.Latitude) || gpsUtm.Latitude == 0) ||
								(double.IsNaN(gpsUtm.Longitude) || gpsUtm.Longitude == 0))
						{
							// There are star.cfg files where the northing is zero.  Not sure why this acceptable.
							// that case would've been filtered out if the file had a reliable northing.				
							if (!double.IsNaN(gpsUtm.Northing) && !double.IsNaN(gpsUtm.Easting))
							{
								if (UtmZone != -1)
									gpsUtm.Zone = UtmZone;
								gpsUtm.SetLatLonFromUtm();
								gpsReadingRec = gpsUtm;
							}
						}
					}
					else
						continue;

			// GPS Fix quality isn't part of the NEMA structure.
			// It is determined by the type: SPS, DGPS, PPS, etc. distributed 
			// in various fields of the GPS command recevied.
			// For the time being, to avoid breaking anything, 
			// I'm going to default the 
			// valie here to '1' to conform with how
			// value was originally being set
			gpsReadingRec.FixQuality = 1;  // default the fix quality to a valide value!

			// Only rejected filter results are kept, and results from every map add up, so one row
			// can carry several rejections.
			results.AddRange(Filter(map, gpsReadingRec, csvReader.Parser.RawRecord).Where(fr => fr.IsRejected));
		}

		// With no reading the row returns at once; a generic rejection is added only when no
		// filter gave a reason.
		if (gpsReadingRec == null)
		{
			if (!results.Any())
				results.Add(new FilterResult(){IsRejected = true, RejectReason = "No valid GPS data found in line."});
			return results;
		}

		// The reading time comes from the caller's row time, while SystemTime records when the row
		// was imported.
		gpsReadingRec.ReadingTime = rowDateTime;

		gpsReadingRec.SystemTime = DateTime.UtcNow;

		// When a filter result discards the reading or the line, the current item is cleared and
		// this row's reading is dropped.
		if (IsCurrentItemDiscarded(ref results))
		{
			ClearCurrentItem();
			return results;
		}

		// This will set CurrentItem if item is OK
		if (Filter(gpsReadingRec, csvReader.Parser.RawRecord))
		{
			// CurrentItem changes only when Filter accepts the reading; a row rejected there
			// leaves the previous CurrentItem in place.
			CurrentItem = gpsReadingRec;
		}
		return results;

	}

	protected override List<FilterResult> Filter(CsvHelper.Configuration.ClassMap map, object obj, string line)
	{
		var filterResults = new List<FilterResult>();
		foreach (CsvHelper.Configuration.MemberMap memberMap in map.MemberMaps)
		{
			var fileMemberMap = memberMap as Infrastructure.Import.FilterableMemberMap;
			// Members that are not FilterableMemberMap, have no filter function, or whose function
			// returns true pass; each failing member adds one rejected result and one to
			// ErrorCount.
			if (fileMemberMap == null || fileMemberMap.FilterFunction == null || fileMemberMap.FilterFunction(obj, memberMap.Data.Member))
				continue;
			var filterResult = new FilterResult()
			{
				IsRejected = true,
				MemberMap = memberMap,
				ImportFilterBehavior = fileMemberMap.FilterBehavior,
				RejectReason = (memberMap.Data.Member.Name == nameof(GPSReadingVO.Longitude)
						? "Longitude out of range, excluded"
						: memberMap.Data.Member.Name == nameof(GPSReadingVO.Latitude)
								? "Latitude out of range, excluded"
								: memberMap.Data.Member.Name == nameof(GPSReadingVO_UTM.Northing)
										? "Northing out of range, excluded"
										: memberMap.Data.Member.Name == nameof(GPSReadingVO_UTM.Easting)
												? "Easting out of range, excluded"
												: memberMap.Data.Member.Name.DeCamelCap() + " not within filter criteria, excluded")
			};
			filterResults.Add(filterResult);
			ErrorCount++;
		}

		return filterResults;
	}
	/// <summary>
	/// Flag is Error for readings that are not valid, and Modified is stamped with the conversion
	/// time in UTC.
	/// </summary>
	protected override DataAccess.EFCore.GpsReading ConvertToEntity(GPSReadingVO gpsReadingVo)
	{
		return new DataAccess.EFCore.GpsReading()
		{
			ReadingTime = gpsReadingVo.ReadingTime,
			Latitude = gpsReadingVo.Latitude,
			Longitude = gpsReadingVo.Longitude,
			FixQuality =  gpsReadingVo.FixQuality,
			FishLatitude = gpsReadingVo.FishLatitude,
			FishLongitude = gpsReadingVo.FishLongitude,
			SystemTime = gpsReadingVo.SystemTime,
			Flag = gpsReadingVo.IsValid ? ReadingFlags.Ok : ReadingFlags.Error,
			Modified = DateTime.UtcNow
		};
	}

	/// <summary>
	/// Checks run in a fixed order (null, same time, earlier time, same position, NaN) and the
	/// first failure reports the line, adds to ErrorCount and rejects the reading.
	/// </summary>
	protected override bool Filter(GPSReadingVO gpsReading, string line)
	{
		// Check for invalid readings & duplicate time stamps

		try
		{
			if (gpsReading == null)
			{
				ErrorReporter.ReportLineError("Did not parse gps position from line: \r\n " + line, LineCount);
				ErrorCount++;
				return false;
			}

			// With no LastItem the lifted comparisons with null are false, so the first reading
			// passes both time checks. After a reading at 12:00:05, a row at 12:00:05 is a
			// duplicate and one at 12:00:04 is earlier; both are rejected.
			if (gpsReading.ReadingTime == LastItem?.ReadingTime)
			{
				ErrorReporter.ReportLineError(
						"Duplicate GPS time.\r\n   "
						+ gpsReading?.ReadingTime.ToTraceString() + "   \r\n   "
						+ gpsReading?.ReadingTime.ToTraceString(), LineCount);
				ErrorCount++;
				return false;
			}
			if (gpsReading.ReadingTime < LastItem?.ReadingTime)
			{
				ErrorReporter.ReportLineError(
						"GPS Reading time is before last reading time.\r\n   "
						+ LastItem?.ReadingTime.ToTraceString() + "   \r\n   "
						+ gpsReading?.ReadingTime.ToTraceString(), LineCount);
				ErrorCount++;
				return false;
			}
			if (LastItem != null &&
					gpsReading.Latitude.VirtuallyEquals(LastItem.Latitude) &&
					gpsReading.Longitude.VirtuallyEquals(LastItem.Longitude))
			{
				ErrorReporter.ReportLineError($"Duplicate position.\r\n   {LastItem.ReadingTime.ToTraceString()} " +
						$"Lat:{LastItem.Latitude} Lon:{LastItem.Longitude}  \r\n   " +
						$"{gpsReading.ReadingTime.ToTraceString()} Lat:{gpsReading.Latitude} Lon:{gpsReading.Longitude}",
						LineCount);
				ErrorCount++;
				return false;
			}
			if (gpsReading.Latitude.IsNaN() || gpsReading.Longitude.IsNaN())
			{
				ErrorReporter.ReportLineError(
						$"Latitude or Longitude not a number.\r\n   {gpsReading.ReadingTime.ToTraceString()} " +
						$"Lat:{gpsReading.Latitude} Lon:{gpsReading.Longitude}", LineCount);
				ErrorCount++;
				return false;
			}

		  // Layback runs only once all checks pass, and the accepted reading becomes LastItem,
		  // which every later row is compared with.
		  UpdatePosition(gpsReading);

			LastItem = gpsReading;
		}
		catch (Exception e)
		{
			// If the user chooses OK, execution falls through and returns true, so the caller
			// takes the reading as accepted; Cancel returns false.
			ErrorCount++;
			if (User.ShowMessageBox("An error occurred saving the imported data.\n"
					+ e.Message
					+ "\n Continue importing?", "Mag Data Import Error",
					System.Windows.MessageBoxButton.OKCancel)
					== System.Windows.MessageBoxResult.Cancel)
			{
				return false;
			}
		}
		return true;
	}

	protected void UpdatePosition(GPSReadingVO gpsReadingVo, double depth = 0)
	{
		if (gpsReadingVo != null && gpsReadingVo.IsValid)
		{
			// MoveTo gets the antenna position and a depth, 0 by default, and its result becomes
			// the fish position; invalid readings keep their fish fields unchanged.
			var fishPosition = Layback.MoveTo(gpsReadingVo.ToGeoPoint(), depth);
			gpsReadingVo.FishLatitude = fishPosition.Latitude;
			gpsReadingVo.FishLongitude = fishPosition.Longitude;
		}
	}

	#endregion Protected Methods
  }
  #endregion GpsReadingImportHelper
}
