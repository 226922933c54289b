/*
 * Replays a comma-separated survey text file one line at a time as a simulated sensor source, and
 * exposes each line's columns as string properties. The constructor reads the file path and a time
 * offset from app settings, opens the file and parses the first line, so Latitude and Longitude
 * already hold values when a GPS port reads them. GetNext advances the replay: it reads one line
 * under a lock, publishes the raw text on SimulatorSourceLineReceived, and hands it to ParseSQ.
 * When the file runs out it is reopened, and ParseSQ shifts the replayed track so that it
 * continues from the last plotted point.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Events;

namespace ELREVEX.SerialCom;

public class MockFileSource : IMockFileSource
{
	/// <summary>
	/// The last plotted point, which is the raw position plus Offset; once it is set, each restart
	/// of the track is anchored here.
	/// </summary>
	protected GeoPoint End;

	/// <summary>
	/// Raw text of the most recent non-null line given to a parser, kept even when the line then
	/// fails the column count check.
	/// </summary>
	protected string LastLine;

	/// <summary>
	/// Added to every raw coordinate read from the file; it stays zero until the track is
	/// re-anchored after points were already plotted.
	/// </summary>
	protected GeoPoint Offset = new GeoPoint();

	/// <summary>
	/// First plotted point of the current pass; null makes the next parsed line re-anchor the
	/// track.
	/// </summary>
	protected GeoPoint Start;

	/// <summary>
	/// Grows to take in each plotted point.
	/// </summary>
	protected GeoBounds SurveyBounds;

	protected string SurveyFilePath;

	protected StreamReader SurveyFileReader;

	/// <summary>
	/// Added to UtcNow to give ReadingTime.
	/// </summary>
	protected TimeSpan TimeOffset;

	public GeoPoint CurrentPlotPoint = new GeoPoint();

	private Random random = new Random();

	/// <summary>
	/// Serializes the reader check, the reopen and the ReadLine in GetNext, so two callers can't
	/// both act on an exhausted or swapped reader.
	/// </summary>
	private readonly object getNextLock = new object();

	public IEventAggregator EventAggregator { get; }

	public DateTime ReadingTime { get; set; }
	public string Field { get; set; }

	public string Signal { get; set; }

	public string Depth { get; set; }

	public string Depth2 { get; set; }

	public string Altitude { get; set; }

	public string Altitude2 { get; set; }

	public string Leak { get; set; }

	public string MeasurementTime { get; set; }

	public string Quality { get; set; }

	public string Weak { get; set; }

	public string PoorReading { get; set; }

	public string Mistuned { get; set; }

	public string Gradient { get; set; }

	public string AftField { get; set; }

	public string StarboardField { get; set; }

	public string PortField { get; set; }

	public string VerticalField { get; set; }

	public string Pitch { get; set; }

	public string Roll { get; set; }

	public string Heading { get; set; }

	// Zero until a line is read, so the ports built on a source with no survey file can start.
	public string Latitude { get; set; } = "0";

	public string Longitude { get; set; } = "0";

	public string Easting { get; set; }

	public string Northing { get; set; }

	public string AbsZone { get; set; }


	/// <summary>
	/// The GetNext call at the end loads the first line, so Latitude and Longitude hold real
	/// coordinates instead of the "0" defaults when the file exists.
	/// </summary>
	public MockFileSource(IEventAggregator eventAggregator)
	{
		EventAggregator = eventAggregator;
		SurveyBounds = new GeoBounds();
		// Parsed with Utils.AppSettingsCulture, so "1.5" gives a 1.5 second shift.
		TimeOffset = TimeSpan.FromSeconds(double.Parse(Utils.SafeGetAppSetting("Simulator.TimeOffset", "0.0"), Utils.AppSettingsCulture));
		Offset = new GeoPoint(0.0, 0.0);
		string surveyFilePath = Utils.SafeGetAppSetting("SurveyFilePath", "SampleSurveyData.txt");
		SetSampleFilePath(surveyFilePath);
		GetNext();
	}

	/// <summary>
	/// Any existing reader is closed first, so each call also rewinds the replay to the top.
	/// Returns false and tells the user when the file is missing; other failures show two message
	/// boxes.
	/// </summary>
	public bool Open()
	{
		try
		{
			if (File.Exists(SurveyFilePath))
			{
				if (SurveyFileReader != null)
				{
					SurveyFileReader.Close();
					SurveyFileReader.Dispose();
				}
				SurveyFileReader = new StreamReader(SurveyFilePath, new ASCIIEncoding());
			}
			else
			{
				User.Tell("Couldn't open sample survey text file for simulator: " + SurveyFilePath, false);
				return false;
			}
		}
		catch (Exception ex)
		{
			ShowOpenError(ex);
			return false;
		}
		return true;

		// In a method of its own, so opening a file that opens runs where WPF is not loaded.
		static void ShowOpenError(Exception ex)
		{
			MessageBox.Show("Couldn't open the Survey Simulation file");
			MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// When the given file is missing, falls back to the path saved in settings, which may be
	/// empty. Whatever path remains is saved back, and Start is cleared so the next parsed line
	/// re-anchors to End.
	/// </summary>
	public void SetSampleFilePath(string surveyFilePath)
	{
		SurveyFilePath = surveyFilePath;
		if (!File.Exists(SurveyFilePath))
		{
			User.Tell("Could not find file " + SurveyFilePath, MessageTypes.Error, false);
			SurveyFilePath = Utils.SafeGetAppSetting("SurveyFilePath", "");
		}
		Utils.SaveAppSetting("SurveyFilePath", SurveyFilePath);
		Start = null;
		Open();
	}

	/// <summary>
	/// Returns false when no file is open, when the line is too short or when parsing throws; in
	/// those cases the properties keep the previous line's values. A null line from an empty file
	/// returns true and changes nothing.
	/// </summary>
	public bool GetNext()
	{
		string sqLine;
		bool isFirstLine = false;
		lock (getNextLock)
		{
			if (SurveyFileReader == null)
			{
				return false;
			}
			// At end of file the reader is reopened and the next line is flagged as first, so
			// ParseSQ makes the replayed pass start at the last plotted point.
			if (SurveyFileReader.EndOfStream)
			{
				SurveyFileReader.Close();
				Open();
				isFirstLine = true;
			}
			sqLine = SurveyFileReader.ReadLine();
		}
		// Subscribers get every raw line before it is parsed, including lines that then fail to
		// parse.
		EventAggregator.GetEvent<SimulatorSourceLineReceived>().Publish(sqLine);
		try
		{
			return ParseSQ(sqLine, isFirstLine);
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Closes the reader if the object is collected while a file is still open.
	/// </summary>
	~MockFileSource()
	{
		SurveyFileReader?.Close();
		SurveyFileReader?.Dispose();
	}

	/// <summary>
	/// Column layout: index 0 is not read, 1 to 8 are readings and flags, 9 and 10 are latitude and
	/// longitude, 11 to 17 are field components and attitude, and the optional 18 and 19 are the
	/// second depth and altitude, which default to "0".
	/// </summary>
	private bool ParseSQ(string line, bool isFirstLine = false)
	{
		if (line != null)
		{
			LastLine = line;
			string[] fields = line.Split(',');
			// A short line is rejected before any property changes; only LastLine has been
			// updated.
			if (fields.Length < 18)
			{
				return false;
			}
			ReadingTime = DateTime.UtcNow + TimeOffset;
			string field = fields[1];
			string signal = fields[2];
			string depth = fields[3];
			string altitude = fields[4];
			string leak = fields[5];
			string measurementTime = fields[6];
			string quality = fields[7];
			string flags = fields[8];
			string lat = fields[9];
			string lon = fields[10];
			string aft = fields[11];
			string starboard = fields[12];
			string port = fields[13];
			string vertical = fields[14];
			string pitch = fields[15];
			string roll = fields[16];
			string heading = fields[17];
			string depth2 = ((fields.Length > 18) ? fields[18] : "0");
			string altitude2 = ((fields.Length > 19) ? fields[19] : "0");
			// Each of the letters W, P, M and G in the flags column becomes that letter or a
			// space. For example, "WG" gives Weak "W", PoorReading " ", Mistuned " " and Gradient
			// "G".
			string weak = (flags.Contains("W") ? "W" : " ");
			string poor = (flags.Contains("P") ? "P" : " ");
			string mistuned = (flags.Contains("M") ? "M" : " ");
			string gradient = (flags.Contains("G") ? "G" : " ");
			double readingLat = double.Parse(lat, Utils.MagCulture);
			double readingLon = double.Parse(lon, Utils.MagCulture);
			GeoPoint point = new GeoPoint(readingLat, readingLon);
			// On re-anchor with no earlier point, the offset is zero; otherwise Offset = End −
			// point, so the pass begins exactly at the last plotted point. Example: End (10.0,
			// 20.0) and first raw point (9.5, 19.0) give Offset (0.5, 1.0) and a plotted point of
			// (10.0, 20.0).
			if (Start == null || isFirstLine)
			{
				if (End == null)
				{
					Start = point;
					Offset = new GeoPoint(0.0, 0.0);
				}
				else
				{
					Offset = new GeoPoint(End.Latitude - point.Latitude, End.Longitude - point.Longitude);
					Start = End;
				}
			}
			CurrentPlotPoint = new GeoPoint(readingLat + Offset.Latitude, readingLon + Offset.Longitude);
			End = CurrentPlotPoint;
			SurveyBounds.UpdateBounds(CurrentPlotPoint);
			Field = field;
			Signal = signal;
			Depth = depth;
			Depth2 = depth2;
			Altitude = altitude;
			Altitude2 = altitude2;
			Leak = leak;
			MeasurementTime = measurementTime;
			// Pads to two digits, so "7" becomes "07".
			Quality = quality.PadLeft(2, '0');
			// Nine decimals with a '.' separator whatever the local culture, so 43.65744 becomes
			// "43.657440000".
			Latitude = CurrentPlotPoint.Latitude.ToString("F9", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
			Longitude = CurrentPlotPoint.Longitude.ToString("F9", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
			Weak = weak;
			PoorReading = poor;
			Mistuned = mistuned;
			Gradient = gradient;
			AftField = aft;
			StarboardField = starboard;
			PortField = port;
			VerticalField = vertical;
			Pitch = pitch;
			Roll = roll;
			Heading = heading;
		}
		return true;
	}

	/// <summary>
	/// Reads only the first eleven columns without a column-count check, applies the current Offset
	/// without re-anchoring, also fills Easting and Northing, and formats coordinates with
	/// Utils.MagCulture.
	/// </summary>
	private void Parse(string line)
	{
		if (line != null)
		{
			LastLine = line;
			string[] fields = line.Split(',');
			ReadingTime = DateTime.UtcNow + TimeOffset;
			string field = fields[1];
			string signal = fields[2];
			string depth = fields[3];
			string altitude = fields[4];
			string leak = fields[5];
			string measurementTime = fields[6];
			string quality = fields[7];
			string flags = fields[8];
			string lat = fields[9];
			string lon = fields[10];
			string weak = (flags.Contains("W") ? "W" : " ");
			string poor = (flags.Contains("P") ? "P" : " ");
			string mistuned = (flags.Contains("M") ? "M" : " ");
			string gradient = (flags.Contains("G") ? "G" : " ");
			double latitude = double.Parse(lat, Utils.MagCulture);
			latitude += Offset.Latitude;
			lat = latitude.ToString("F9", Utils.MagCulture);
			double longitude = double.Parse(lon, Utils.MagCulture);
			longitude += Offset.Longitude;
			lon = longitude.ToString("F9", Utils.MagCulture);
			CurrentPlotPoint = new GeoPoint(latitude, longitude);
			Easting = CurrentPlotPoint.Easting.ToString(Utils.MagCulture);
			Northing = CurrentPlotPoint.Northing.ToString(Utils.MagCulture);
			if (Start == null)
			{
				Start = CurrentPlotPoint;
			}
			End = CurrentPlotPoint;
			SurveyBounds.UpdateBounds(CurrentPlotPoint);
			Field = field;
			Signal = signal;
			Depth = depth;
			Altitude = altitude;
			Leak = leak;
			MeasurementTime = measurementTime;
			Quality = quality;
			Latitude = lat;
			Longitude = lon;
			Weak = weak;
			PoorReading = poor;
			Mistuned = mistuned;
			Gradient = gradient;
		}
	}

	/// <summary>
	/// Both ends are inclusive, so start 2 and end 4 give three characters.
	/// </summary>
	private string ParseField(string input, string fieldName, int start, int end)
	{
		return input.Substring(start, end - start + 1);
	}
}
