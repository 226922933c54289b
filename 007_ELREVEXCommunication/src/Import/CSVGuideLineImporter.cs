/*
 * Reads a comma-separated guide line file line by line and turns each line into one or more
 * GuideLineVO objects, reporting bad lines through the shared Reporter with CurrentLineNumber.
 * ParseNextLine decides by prefix whether a line is a plain guide line or a tie. A plain guide
 * line becomes one start-to-end segment. A tie is a chain of points that becomes several segments,
 * closed back to its first point. Every coordinate pair goes through ParseGeoPoint, which
 * range-checks it and returns null on failure, so each caller stops at the first bad position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Import;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Unity;

namespace ELREVEX.Communication.Import
{
	public class CSVGuideLineImporter : GuideLineImporter, IGuideLineImporter
	{
		public CSVGuideLineImporter(IUnityContainer container, Prism.Events.IEventAggregator eventAggregator, IGuideLine guideLine, IImportReporter reporter)
			: base(container, eventAggregator, guideLine, reporter)
		{
			// No header row is expected, so the first line of the file is parsed as data like any
			// other.
			ExpectHeader = false;
			ImportFileType = "CSV Guide Line";

			// The background worker events are hooked up here, so the base importer's worker runs
			// this importer's handlers.
			BgWorker.DoWork += bgw_DoWork;
			BgWorker.ProgressChanged += bgw_ProgressChanged;
			BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;
		}

	    /// <summary>
	    /// Fields are split on plain commas with no quoting, so a name containing a comma shifts
	    /// every later field and fails the count checks.
	    /// </summary>
	    private readonly char _separator = ',';

		/// <summary>
		/// Builds a guide line from the fields of one line: name, start latitude and longitude, end
		/// latitude and longitude. Gives null when a position is invalid.
		/// </summary>
		protected override GuideLineVO LoadObject(string[] fields)
		{
			// Fields 1 to 4 must exist or indexing throws; a position rejected by ParseGeoPoint
			// has already been reported before null is returned.
			var p1 = ParseGeoPoint(fields[1], fields[2]);
			var p2 = ParseGeoPoint(fields[3], fields[4]);
			return p1 == null || p2 == null ? null : new GuideLineVO(fields[0], p1, p2);
		}

		protected override bool ParseNextLine(List<GuideLineVO> guideLines, ref string residue)
		{
			// Leftover text from the previous call is consumed first; a new line is read only when
			// that residue is blank.
			var line = residue;
			if (!string.IsNullOrWhiteSpace(residue))
			{
				residue = "";
			}
			else if (!Read(Reader, ref line))
			{
				return false;
			}

			try
			{
				var success = false;
				// Prefixes are compared on the upper-cased line, so lower-case prefixes in the
				// file are accepted too.
				if (line.ToUpper().StartsWith(GuideLineVO.LinePrefix))
				{
					success = ParseGuideLine(guideLines, ref line);
					// Only successful parses are counted, so the two counters record good lines
					// and good ties, not attempts.
					GuideLinesParsed += success ? 1 : 0;
				}
				else if (line.ToUpper().StartsWith(GuideLineVO.TiePrefix))
				{
					success = ParseTie(guideLines, ref line);
					TiesParsed += success ? 1 : 0;
				}
				else
				{
					// A line with neither prefix is dropped silently and returns false, with no
					// error reported.
					line = "";
					return false;
				}
				// The parsers blank the line once they have taken it, so the residue is empty
				// again after every line.
				residue = line;
				return success;
			}
			catch
			{
				// Any exception thrown inside the parsers ends up here as a single line error
				// quoting the raw line.
				Reporter.ReportLineError(ImportFileType + " File Importer failed to parse line: \n     " + line, CurrentLineNumber);
				return false;
			}
		}

		private bool ParseGuideLine(ICollection<GuideLineVO> guideLines, ref string line)
		{
			var parts = line.Split(_separator).ToList();

			// Exactly five fields are required (name plus two lat/long pairs), so a trailing comma
			// also fails this check.
			if (parts.Count != 5)
			{
				Reporter.ReportLineError(ImportFileType + " File Importer expected format is <Line Name>, <Lat1>, <Long1>, <Lat2>, <Long2> found: \n     " + line, CurrentLineNumber);
				line = "";
				return false;
			}

			var lineName = parts[0];
			// The line is blanked before the positions are parsed, so a bad position still
			// consumes the line rather than leaving it as residue.
			line = "";
			var p1 = ParseGeoPoint(parts[1], parts[2]);
			if (p1 == null)
			{
				Reporter.ReportLineError("Expected guide line start position.", CurrentLineNumber);
				return false;
			}

			var p2 = ParseGeoPoint(parts[3], parts[4]);
			if (p2 == null)
			{
				Reporter.ReportLineError("Expected guide line end position.", CurrentLineNumber);
				return false;
			}

		    guideLines.Add(new GuideLineVO(lineName, p1, p2));
			return true;
		}

		private bool ParseTie(ICollection<GuideLineVO> guideLines, ref string line)
		{
			var parts = line.Split(_separator).ToList();

			// At least six fields are needed, meaning a name plus more than two coordinate values;
			// for example "T,1,2,3,4,5,6" gives three points.
			if (parts.Count <= 5)
			{
				Reporter.ReportLineError(ImportFileType + " File Importer expected format is <Tie Name>, <Lat1>, <Long1>, <Lat2>, <Long2>, <Lat3>, <Long3>...  found: \n     " + line, CurrentLineNumber);
				line = "";
				return false;
			}

			var tieName = parts[0];
			// The name is removed so the remaining list holds only coordinate values, consumed two
			// at a time by ParseTiePoints.
			parts.RemoveAt(0);
			line = "";
			var tiePoints = new List<GeoPoint>();
			if (ParseTiePoints(ref parts, ref tiePoints))
			{
				CreateTieFromPoints(guideLines, tieName, tiePoints);
				if (guideLines.Count > 0)
				{
					return true;
				}
			}

			return false;
		}

		private bool ParseTiePoints(ref List<string> lineAsArray, ref List<GeoPoint> points)
		{
			var result = new List<GeoPoint>();
			// Points are taken in lat/long pairs until fewer than two values remain or a pair
			// fails to parse; the points before a failure are kept, and any odd trailing value is
			// ignored.
			while (lineAsArray.Count >= 2)
			{
				var point = ParseGeoPoint(lineAsArray[0], lineAsArray[1]);
				if (point == null)
				{
					break;
				}
				lineAsArray.RemoveRange(0, 2);
				result.Add(point);
			}
			points = result;

			return true;
		}

		private static void CreateTieFromPoints(ICollection<GuideLineVO> guideLines, string tieName, ICollection<GeoPoint> tiePoints)
		{
			// Each segment runs from the previous point to the next one. For points A, B, C this
			// gives T.0 A→B and T.1 B→C, and the block below adds T.2 C→A.
			var lastPoint = tiePoints.First();

			var tieIndex = 0;
			foreach (var newGeoPoint in tiePoints.Skip(1) )
			{
				guideLines.Add(new GuideLineVO(tieName, lastPoint, newGeoPoint)
                {
                    LineName = tieName + ((tiePoints.Count > 2) ? "." + tieIndex : ""),
                    GridId = -1,
                    IsTie = true
                });
				lastPoint = newGeoPoint;
				tieIndex += 1;
			}

			// If more than one segment, add the return to origin
			if (tiePoints.Count > 2)
			{
			    var cgl = new GuideLineVO();
				cgl.LineName = tieName + ((tiePoints.Count > 2) ? "." + tieIndex : "");
				cgl.GridId = -1;
				cgl.Start = tiePoints.Last();
				cgl.End = tiePoints.First();
				cgl.IsTie = true;
				guideLines.Add(cgl);
			}
		}

		private GeoPoint ParseGeoPoint(string lat, string lon)
		{
			if (lat == null || lon == null)
			{
				return null;
			}

			// Latitude must parse as a double and lie within -90 to 90 inclusive; longitude is
			// checked only after latitude passes.
			var sucess = Double.TryParse(lat, out var geoLat);

			if (!sucess || (geoLat > 90) || (geoLat < -90))
			{
				Reporter.ReportLineError("Invalid latitude.", CurrentLineNumber);
				return null;
			}

			sucess = Double.TryParse(lon, out var geoLon);

			// Longitude must lie within -180 to 180 inclusive.
			if (!sucess || (geoLon > 180) || (geoLon < -180))
			{
				Reporter.ReportLineError("Invalid longitude.", CurrentLineNumber);
				return null;
			}

			return new GeoPoint(geoLat, geoLon);
		}
	}
}
