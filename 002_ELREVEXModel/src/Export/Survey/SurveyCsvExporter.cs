using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.DataAccess;
using ELREVEX.Model.Export.Base;
using ELREVEX.Model.Gps;
using Unity;
using System.IO;
using System.Text;

namespace ELREVEX.Model.Export.Survey
	{
	/// <summary>
	/// Base class for all CSV based exporting of survey data.
	/// Provides methods for talking to the db efficiently to get Mag and GPS readings, and for creating and
	/// saving output CSV files.
	/// </summary>
	public abstract class SurveyCsvExporter : CsvExporter, ISurveyExporter
		{
		/// <summary>
		/// Line endings are fixed to CRLF whatever the platform.
		/// </summary>
		protected const string NewLine = "\r\n";
		protected const string ColumnGutter = "  ";

		protected SurveyExportColumnList ExportColumnList;
		protected bool ShowSecondaryGpsData = false;

		protected List<MagReadingVO> MagReadings;
		protected GpsReadingList GpsReadings;
		protected GpsReadingList SecondaryGpsReadings;
		protected FieldAdjuster FieldAdjuster;
		protected List<MarkerVO> Markers;

		protected readonly IMag Mag;
		protected readonly IGPS Gps;

		// Used in some CSV formats to provide information for additional
		// columns that may be inserted into the output
		protected GeoBounds ExportedBounds = new GeoBounds();

		#region IsCancelRequested getter

		/// <summary>
		/// With no canceller set, an export can never be cancelled.
		/// </summary>
		protected override bool IsCancelRequested
			{
			get
				{
				return Options.Canceller?.IsCancellationRequested ?? false;
				}
			}

		#endregion

		#region Options getter/setter

		public override SurveyExportOptions Options { get; set; }

		#endregion

		#region BaseStation getter

		public IBaseStation BaseStation { get; }

		#endregion

		#region SurveyLine getter

		public ISurveyLine SurveyLine { get; }

		#endregion

		#region GeoCalculator getter

		public IGeoCalculator GeoCalculator { get; }

		#endregion

		#region Constructors

		protected SurveyCsvExporter(IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine) : base(container)
			{
			BaseStation = baseStation;
			SurveyLine = surveyLine;
			GeoCalculator = _container.Resolve<IGeoCalculator>();
			Mag = _container.Resolve<IMag>();
			Gps = _container.Resolve<IGPS>();
			}

		#endregion

		#region Public Methods

		public bool Export(ISeriesController seriesController)
			{
			SurveyExportOptions options = SurveyExportOptions.Load(Mag.Structure, seriesController);

			return Export(options);
			}

		public void Cancel()
			{
			// This throws when Options has not been set yet or has no Canceller.
			Options.Canceller.Cancel();
			}

		/// <summary>
		/// Called by derived classes to prepare the data for exporting
		/// </summary>
		/// <param name="options">Options object that provides instructions to the exporter</param>
		/// <returns>success or failed as a bool</returns>
		public override bool Export(SurveyExportOptions options)
			{
			Stopwatch benchmark = new Stopwatch();
			benchmark.Start();

			// Options must be set before ValidateOptions, PrepareExport and OpenFile, because all
			// three read it.
			Options = options; //null for SurfacePlot

			// A missing column list gives an empty list, so rows become empty strings and not a
			// null reference.
			ExportColumnList = Options.ColumnList ?? new SurveyExportColumnList();

			if (!ValidateOptions())
				{
				return false;
				}

			bool exportSucceeded = false;
			FileStream fs = null;
			// The readings are loaded before the file is created, so a failed PrepareExport leaves
			// no file behind.
			if (PrepareExport() && OpenFile(ref fs))
			{
				try
				{
					// Some exporters may decide to not output a header.
					if (Options.ShowHeader)
					{
						WriteFileHeader(fs);
					}

					WriteReadings(fs);

					// If the user cancels in the middle of an export, we need to indicate the output is incomplete
					if (IsCancelRequested && (_readingsExportedCount < _readingTotalCount))
					{
						// If they abort the export, they will have a file on the disk without a fileFooter
						// Since a fileFooter holds some important boundary information and indicates to
						// the user a completed file transfer, we must track whether we got through the
						// file.
						WriteString(fs, NewLine + " ...Export cancelled by user...");
					}
					else
					{
						exportSucceeded = true;
					}

					ReportProgress(100);
				}
				catch (Exception e)
				{
					// An exception is only written to the console. The finally block still closes
					// the file, tries auto-launch and logs the timing.
					Console.WriteLine(e);
					
					return false;
				}
				finally
				{
					CloseFile(fs);
					MaybeAutoLaunch();

					benchmark.Stop();
					Logger.WriteLine($"Survey export took {benchmark.ElapsedMilliseconds}ms", LogCategory.Profile);
				}
			}
			
			return exportSucceeded;
			}

		#endregion

		#region Private/Protected Methods

		protected abstract void SetColumns();

		protected abstract void SetDelegates();

		/// <summary>
		/// Called first in the export process to allow inheriters to validate the options passed in the constructor.
		/// Throw InvalidProgramExceptions on failure to force users to pass validation first.
		/// </summary>
		protected virtual bool ValidateOptions()
			{
			// Asking for a base station correction with no base station data only warns. The
			// export still goes ahead without the correction.
			if (Options.IsBaseStationCorrectionWanted && !Options.IsBaseStationCorrectionApplied)
				{
				User.Tell("No Base Station readings", MessageTypes.Warning);
				}

			return true;
			}

		protected bool PrepareExport()
			{
			try
				{
				MagReadings = GetMagReadings();
				GpsReadings = GetGpsReadings();
				// FieldAdjuster must be built after both reading lists, since its constructor
				// collects survey line stats from them.
				FieldAdjuster = new FieldAdjuster(Options, Mag, MagReadings, GpsReadings);

				// Delegates are set before columns because SetColumns may copy GetValue from them.
				SetDelegates(); // Set up all the formatting delegates for each column
				SetColumns();
				InitProgressStats();
				}
			catch (Exception)
				{
				return false;
				}

			return true;
			}

		protected virtual List<MagReadingVO> GetMagReadings()
			{
			// Soft-deleted readings, those with a Deleted time, are dropped for every filter that
			// keeps this default list.
			List<MagReadingVO> magReadings = new List<MagReadingVO>(Mag.MagReadings.Readings.Where(mr => !mr.Deleted.HasValue));

			switch (Options.ReadingFilter)
				{
				case ReadingFilter.All:
					if (Options.ShowErrors)
						{
						magReadings = _container.Resolve<MagReadingStorage>()
							.ReadMagReadings(includeErrors: true, includeDeleted: true);
						}
					break;
				case ReadingFilter.TargetsOnly:
					magReadings = _container.Resolve<ExportStorage>().GetMagReadings(Options.Targets, Options.ShowErrors, false);
					break;
				case ReadingFilter.LinesOnly:
					// This must run before the filter below so that edits made to lines in the
					// tool are used.
					UpdateSurveyLines(Options); //overrides tool settings because we use a command line parameters to get surveyline or SL
					if (Options.ShowErrors)
					{
						magReadings = _container.Resolve<ExportStorage>().GetMagReadings(Options.SurveyLines, Options.ShowErrors, false);
					}
					else
					{
						// Default path (no error lines, ?and no MagTies?).  The call above returns the Mag Readings for the survey lines
						// specified, but since it returns mag readings that are obtained from the sensors, it includes data that should not be
						// exported because the ReadingData.Ok flag is not set (or should that return IsGoodData()?).  In this case we can edit out
						// the culprits by adding where clauses that look at the timestamps- we do not want to include non-Ok readings or ties by
						// default.  This is tricky because it seems redundant work, or rather requires late filtering instead of filtering early
						// on, and yet is not really as it seems, since ties and data need to be collected in DB efficiently (including ties as
						// coherent points).
						return magReadings.Where(mr => Options.SurveyLines.Any(line => line.Contains(mr.ReadingTime)))
							.Distinct()
							.ToList();
					}
					break;
				default:
					User.Tell("Mag Reading filter error in Surface Plot export.", MessageTypes.Error);
					// Returning null makes InitProgressStats throw, so PrepareExport returns
					// false.
					return null;
				}

			return magReadings;
			}

		/// <summary>
		/// Update any survey lines that have been edited by the user (in the Survey Line Tool), but then intersect the finalized survey lines list with 
		/// the survey lines preselected by user for export. This allows us to select SurveyLines 1,3,5 from the tool to export without having to edit
		/// selections in the tool, communicate back to the tool etc.  We do that in model and are pragmatic about the separation of concerns.
		/// </summary>
		/// <param name="options"></param>
		private void UpdateSurveyLines(SurveyExportOptions options)
			{
			// With no tool lines, the lines stored in the options are kept as they are.
			if ((SurveyLine?.SurveyLines?.Count ?? 0) == 0)
				{
				return;
				}

			// Intersect the SurveyLines (which lines are sometimes changed in the tool) with
			// the lines stored in the options.
			List<SurveyLineVO> lines = SurveyLine.SurveyLines
				.Where(sl => options.SurveyLines.Exists(l => l.Id == sl.Id))
				.ToList();

			options.SurveyLines = lines;
			}

		protected void InitProgressStats()
			{
			_readingsExportedCount = 0;
			_lastExportedReading = null;
			_lastPercentProgress = 0.0;
			// The total counts all loaded readings, including ones IsIncluded will skip later.
			// That is why the cancel check compares the exported count against it.
			_readingTotalCount = MagReadings.Count;
			}

		protected GpsReadingList GetGpsReadings()
			{
			GPSStorage gpsDB = _container.Resolve<GPSStorage>();
			var gpsReadings = new GpsReadingList(Gps.GPSReadings.Readings, GeoCalculator);

			// If we are showing error data, we should also show the 'secondary' derived gps loc data
			if (ShowSecondaryGpsData)
			{
				// SecondaryGpsReadings is only filled when ShowSecondaryGpsData is set.
				// GetSecondaryFishPosition needs that flag on.
				SecondaryGpsReadings = new GpsReadingList(gpsDB.ReadGPSReadings(false), GeoCalculator);
			}
				
			return gpsReadings;
			}

		/// <summary>
		/// Determine if the given reading is in the user selected export region
		/// </summary>
		/// <param name="mr"></param>
		/// <returns></returns>
		protected bool IsInSelectedRegion(MagReadingVO mr)
			{
			// If the user has not indicated a region to filter the exported readings that pass their other constraints,
			// then return true because no filter is specified.
			if ((Options.SelectedRegion == null) || !Options.SelectedRegion.IsValid())
				{
				return true;
				}

			return (Options.SelectedRegion.Contains(GetFishPosition(mr)));
			}

		/// <summary>
		/// Indicates whether to include the given reading in the export based on the export options, or decides to filter it out
		/// based on knowledge of the options settings.  This routine combines the generic SurveyOption filters with the
		/// vagaries of the specific MagReadingExportOptions object.
		/// </summary>
		/// <param name="mr"></param>
		/// <returns></returns>
		protected bool IsIncluded(MagReadingVO mr)
			{
			// Flagged readings, those with a non-zero Flag, are kept only when errors are shown.
			return IsInSelectedRegion(mr) && (Options.ShowErrors || (mr.Flag == 0));
			}

		/// <summary>
		/// This is the main loop that spins through all 
		/// the data and hands it off to the column value getters to format and return
		/// the requested column data.
		/// </summary>
		/// <param name="fs"></param>
		protected void WriteReadings(FileStream fs)
			{
			foreach (MagReadingVO mr in MagReadings)
				{
				if (IsCancelRequested)
					{
					break;
					}

				if (IsIncluded(mr))
					{
					// Bounds are widened by the fish position before the row is written, so sensor
					// offset points added during formatting extend the same bounds.
					ExportedBounds.UpdateBounds(GetFishPosition(mr));

					WriteReading(fs, mr);
					_lastExportedReading = mr;
					_readingsExportedCount++;
					}

				// Progress moves forward for skipped readings too, so it tracks readings processed
				// rather than readings written.
				UpdateProgress();
				}
			}

		/// <summary>
		/// The formatting logic for a single reading gets kicked off by this call. Generally, each export column handles the internal
		/// formatting which takes the raw data given in the MagReadingVO and provides a string to this method which then passes it
		/// out to the exporter.
		/// </summary>
		/// <param name="fs"></param>
		/// <param name="mr"></param>
		protected virtual void WriteReading(FileStream fs, MagReadingVO mr)
			{
			StringBuilder sb = new StringBuilder();

			// get the column data for the current MagReadingVO
			sb.Append(FormatColumnValues(mr));
			sb.Append(NewLine);

			WriteString(fs, sb.ToString());
			}

		/// <summary>
		/// Prepare the column formatting and padding operations to be called in the readings output loop for each reading.
		/// </summary>
		/// <param name="mr"></param>
		/// <returns></returns>
		protected string FormatColumnValues(MagReadingVO mr)
			{
			List<string> columnValues = new List<string>();

			foreach (SurveyExportColumn col in ExportColumnList)
				{
				string columnValue = col.GetValue(mr);

				// "NaN" is the text a NaN double gives when formatted, and both it and empty
				// values are written as "*" so a column is never blank.
				if (string.IsNullOrEmpty(columnValue) || (columnValue == "NaN"))
				{
					columnValue = "*";
				}

				columnValues.Add(PadColumn(col, columnValue));
				}

			// A blank or whitespace delimiter means fixed-width output separated by two spaces.
			string delimiter = string.IsNullOrWhiteSpace(Options.Delimiter) ? ColumnGutter : Options.Delimiter;
			string firstString = columnValues.FirstOrDefault();
			// With no columns, firstString is null and the row is just the newline.
			return columnValues.Skip(1).Aggregate(firstString, (string s, string c) => { return s + delimiter + c; });
			} //end FormatColumnValues()

		protected static void WriteString(FileStream fs, string content)
			{
			// This writes content.Length bytes, which assumes one byte per character in the ASCII
			// conversion.
			fs.Write(content.ToAsciiByteArray(), 0, content.Length);
			}

		protected string DelimitList(List<string> values)
			{
			string delimiter = string.IsNullOrWhiteSpace(Options.Delimiter) ? ColumnGutter : Options.Delimiter;

			// First() throws on an empty list, so a header needs at least one column.
			var v = values.First();
			return values.Skip(1).Aggregate(v, (sum, val) => sum + delimiter + val);
			}

		/// <summary>
		/// Pads the given string data into the requested column Width
		/// If no Width is specified in the column, the length of the column Header is used.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		protected string PadColumn(SurveyExportColumn column, string data)
			{
			int width = column.Width == 0 ? column.Header.Length : column.Width;

			if (!string.IsNullOrWhiteSpace(Options.Delimiter))
			{
				return data;
			}

			// Values are right-aligned and cut to the width. With width 5, "12" becomes "   12"
			// and "1234567" becomes "12345".
			return data.PadLeft(width).Substring(0, width);
			}

		protected bool OpenFile(ref FileStream fs)
			{
			try
				{
				fs = File.Create(Options.Filename);
				}
			catch (Exception e)
				{
				User.ShowMessageBox($"Could not open the file {Options.Filename} \n" +
					$"Make sure you have permission to save it there.[{e.Message}]", "File Error");
				return false;
				}

			return true;
			}

		protected void CloseFile(FileStream fs)
			{
			if (fs == null)
			{
				return;
			}

			fs.Flush();
			fs.Close();
			}

		protected void MaybeAutoLaunch()
			{
			if (!Options.AutoLaunchFile || IsCancelRequested)
			{
				return;
			}

			// Auto-launch is skipped after a cancel, but it is still attempted after an exception,
			// because this runs in finally.
			Options.Filename.AutoLaunch();
			}

		protected double GetFishHeading(MagReadingVO mr)
			{
			return GpsReadings.CalculateFishBearing(mr.ReadingTime);
			}

		protected double GetHeadingBias(MagReadingVO mr)
			{
			return FieldAdjuster.CalculateHeadingBias(mr.ReadingTime);
			}

		/// <summary>
		/// We keep track of the fish position set last so that subsequent calls for exporting the other columns
		/// don't need to re-calculate the positions.
		/// </summary>
		private GeoPlotPoint _lastFishPositionGotten;
		private GeoPlotPoint _lastGpsPositionGotten;
		private MagReadingVO _lastExportedReading;
		
		/// <summary>
		/// Returns the approximate location of the fish given a mag time, based on the nearest GPS data time.
		/// </summary>
		/// <param name="mr"></param>
		/// <returns></returns>
		protected GeoPoint GetFishPosition(MagReadingVO mr)
			{
			// Several columns of one row ask for the same position. The cache is keyed by reading
			// time, so only the first column queries the GPS list.
			if (_lastFishPositionGotten != null && _lastFishPositionGotten.ReadingTime == mr.ReadingTime)
				{
				return _lastFishPositionGotten.FishGeoPoint;
				}

			GeoPoint point = GpsReadings.GetFishLocation(mr.ReadingTime);
			// A null position is not cached, so the next call for that time asks again.
			if(point != null)
				{
				_lastFishPositionGotten = new GeoPlotPoint(mr.ReadingTime, point, point);
				}

			return point;
			}

		// Returns the approximate location of the boat given a mag time, based on the nearest GPS data time.
		protected GeoPoint GetGpsPosition(MagReadingVO mr)
		{
			if (_lastGpsPositionGotten != null && _lastGpsPositionGotten.ReadingTime == mr.ReadingTime)
			{
				return _lastGpsPositionGotten.BoatGeoPoint;
			}

			GeoPoint point = GpsReadings.GetGpsLocation(mr.ReadingTime);
			if (point != null)
			{
				_lastGpsPositionGotten = new GeoPlotPoint(mr.ReadingTime, point, point);
			}

			return point;
		}

		/// <summary>
		/// A null offset counts as zero, which returns the fish position itself. The point is also
		/// added to the exported bounds.
		/// </summary>
		protected GeoPoint GetOffsetGeoPoint(Offset3D offset, MagReadingVO mr)
			{
			if (offset == null)
				{
				offset = new Offset3D(0, 0, 0);
				}

			GeoPoint p = GetFishPosition(mr);
			if (p == null)
				{
				return null;
				}

			// Get the heading (bearing) of the boat when it was at the given reading time.
			double h = GetFishHeading(mr);

			// Calculate the adjusted position as an offset from actual fish position.
			double e, n;
			CalcRotatedOffset(h, offset.X, offset.Y, out e, out n);
			GeoPoint gp = new GeoPoint(p.Zone, p.Easting + e, p.Northing + n);

			// Update the bounds of all positions in the grid
			ExportedBounds.UpdateBounds(gp);

			// Return the requested sensor location point.
			return gp;
			}

		/// <summary>
		/// Calculate the position of the Sensor that was in effect at the moment of the reading (may differ from new Sensor master list)
		/// </summary>
		protected GeoPoint GetSensorGeoPoint(Sensor sensor, MagReadingVO mr)
		{
			return GetOffsetGeoPoint(sensor.Node.Slot.Offset, mr);
		}

		private void CalcRotatedOffset(double h, double x, double y, out double e, out double n)
			{
			// The angle, relative to North is just the heading because a sensor line pointing North would mean
			// the x offset is along the E, and the y offset is along the N (with y normally pointing back nominally along vehicle
			// travel).
			// Use an angle of 270-h if you want the vehicle to compute gps offset positions for sensors as
			// it actually is if it's turning about - further work is required to do this.
			double rad = -h / 180.0 * Math.PI;

			// We have to negate the y coordinate because the y axis on the sensor lines start at the anchor
			// of the line and pointing outward toward the prop.  The heading however, orients the sensor line
			// from the prop to the anchor .  Another way to look at it: the mag x/y offset (in lowMag magSensorArrays)
			// is from the perspective of someone stepping up on the boat and looking down two orthogonal axes-
			// the x axis on the right, and the y axis pointing away from them.  Thus, the x coordinate doesn't
			// need to be changed, but the y coordinate needs flipping for our exported results because our boat headings
			// don't use a reverse heading.
			// Thus, the mag axes for x and y must be flipped to obtain an equivalent rotation.
			y *= -1;

			// Calculate using the standard Euclidian solution for orthogonal rotation
			double s = Math.Sin(rad);
			double c = Math.Cos(rad);
			// At heading 0 the offset (x, y) = (1, 2) gives e = 1 and n = -2. At heading 90, with
			// rad = -pi/2, it gives e = -2 and n = -1.
			e = x * c - y * s;
			n = x * s + y * c;
			}

		protected GeoPoint GetSecondaryFishPosition(MagReadingVO mr)
			{
			return SecondaryGpsReadings.GetFishLocation(mr.ReadingTime);
			}

		protected double GetPositionChange(MagReadingVO mr)
			{
			// This uses the previous written reading, or the reading itself when none was written yet.
			GeoPoint previous = GetFishPosition(_lastExportedReading ?? mr);
			GeoPoint current = GetFishPosition(mr);
			if (previous == null || current == null)
				{
				return 0.0;
				}

			return Math.Abs(previous.UtmDistance(current));
			}

		protected void WriteFileHeader(FileStream fs)
			{
			string s = BuildFileHeader(BuildColumnHeaders(), Options.Filename, Options.SurveyName, Options.Datum);
			WriteString(fs, s);
			}

		protected string BuildFileHeader(string headerColumns, string filePath, string surveyName, string datum)
			{
			StringBuilder fileHeader = new StringBuilder(200);
			// The header time is UTC in invariant culture, so it does not depend on the machine's
			// locale.
			string now = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
			// The UTM zone is stored signed, and negative means the southern hemisphere. A zone of
			// -14 is written as "14S".
			int? utmZone = _container.Resolve<IUtmZoneMaster>().UtmZone;

			fileHeader.AppendLine("/---------------------------------------------------------------------------");
			fileHeader.AppendLine($"/Example Instruments Ltd. Magnetometer Data Log [{now}]");
			fileHeader.AppendLine($"/Survey -- [{surveyName}]");
			fileHeader.AppendLine($"/Filename -- [{filePath}]");
			fileHeader.AppendLine($"/Datum -- [{datum}]");
			if (utmZone != null)
			{
				int absZone = Math.Abs((int) utmZone);
				string humanUtmZone = (utmZone < 0)
					? $"{absZone}S" // South hemisphere (i.e. -14)
					: $"{absZone}N"; // North Hemisphere (.i.e +14)

				fileHeader.AppendLine($"/UTM Zone -- [{humanUtmZone}]");
			}
			fileHeader.AppendLine("/---------------------------------------------------------------------------");
			fileHeader.AppendLine(headerColumns);

			return fileHeader.ToString();
			}

		protected string BuildColumnHeaders()
			{
			// Generate column header names including column padding
			List<string> columnHeaders = new List<string>();
			foreach (SurveyExportColumn col in ExportColumnList)
				{
				// Headers are only sanitised for comma output, where a comma inside a header would
				// split the column.
				string miniHeader = FormatColumnHeader(col.Header);

				columnHeaders.Add(PadColumn(col, miniHeader));
				}

			// Join the column names with the delimiter
			return DelimitList(columnHeaders);
			}

		protected string FormatColumnHeader(string columnHeader)
			{
			if (Options.Delimiter == ",")
			{
				return columnHeader.CsvSanitize();
			}

			return columnHeader;
			}

		#endregion
		}
	}
