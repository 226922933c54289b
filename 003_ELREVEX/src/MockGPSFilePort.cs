/*
 * Simulated GPS port that takes its track from the survey file source instead of generating one.
 * Each timer tick advances the file source one line and shifts its latitude and longitude by
 * offsets that place the track at the configured GPS start location. It then emits an RMC and a
 * GGA sentence built from that position. The RMC heading is computed from the previous and current
 * positions. Changing the GpsStartLocation setting recomputes the offsets against the source's
 * current position.
 */
using System;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom;

public class MockGPSFilePort : MockGPSPort
{
	/// <summary>
	/// Resolved from the container; GotoNextPosition advances it one line per reading.
	/// </summary>
	protected IMockFileSource SurveyFileSource;

	protected GeoPoint ActualLocation;

	/// <summary>
	/// Paired with lastPosition: their easting and northing differences give the heading.
	/// </summary>
	private GeoPoint currentPosition;

	/// <summary>
	/// Degrees; reused when the position does not change, starting at 0.
	/// </summary>
	private double lastHeading;

	private GeoPoint lastPosition;

	public IEventAggregator EventAggregator { get; }

	/// <summary>
	/// Start location minus the source's position at construction or at the last setting change;
	/// added to every position read from the source.
	/// </summary>
	private double LatitudeOffset { get; set; }

	private double LongitudeOffset { get; set; }

	public MockGPSFilePort(IUnityContainer container, IEventAggregator eventAggregator)
	{
		EventAggregator = eventAggregator;
		// Converts the rate in Hz to a period in ms, so 5 Hz gives 200 ms. Positions here come
		// from the file, not from the base class's heading walk.
		SamplePeriod = (int)(1.0 / AppSettings.GpsSimulatorSampleRate * 1000.0);
		// Replaces the TimeOffset read in the base constructor with the GPS-specific setting.
		TimeOffset = TimeSpan.FromSeconds(double.Parse(Utils.SafeGetAppSetting("GPS.Simulator.TimeOffset", "0.0"), Utils.AppSettingsCulture));
		SurveyFileSource = container.Resolve<IMockFileSource>();
		GeoCalculator = container.Resolve<IGeoCalculator>();
		EventAggregator.GetEvent<AppSettingChangedEvent>().Subscribe(OnAppSettingChanged);
		ActualLocation = AppSettings.GpsStartLocation;
		// Example: start (43.0, -79.0) with the source at (42.5, -80.0) gives offsets of (0.5,
		// 1.0). If the source read no line, its "0" defaults make the offsets equal the start
		// location itself.
		double longitude = double.Parse(SurveyFileSource.Longitude, Utils.MagCulture);
		double latitude = double.Parse(SurveyFileSource.Latitude, Utils.MagCulture);
		LatitudeOffset = ActualLocation.Latitude - latitude;
		LongitudeOffset = ActualLocation.Longitude - longitude;
	}

	private void OnAppSettingChanged(System.ComponentModel.PropertyChangedEventArgs args)
	{
		if (args.PropertyName == "GpsStartLocation")
		{
			SetLocation();
		}
	}

	/// <summary>
	/// Uses the source's current position, so the next position after a setting change lands at
	/// about the new start location.
	/// </summary>
	private void SetLocation()
	{
		ActualLocation = AppSettings.GpsStartLocation;
		double longitude = double.Parse(SurveyFileSource.Longitude, Utils.MagCulture);
		double latitude = double.Parse(SurveyFileSource.Latitude, Utils.MagCulture);
		LatitudeOffset = ActualLocation.Latitude - latitude;
		LongitudeOffset = ActualLocation.Longitude - longitude;
	}

	private IGeoCalculator GeoCalculator { get; set; }

	protected string BuildGpsEvtSentence()
	{
		string sentence = "$GPEVT," + DateTime.UtcNow.ToString("ddHHmmss*");
		string checksum = CalcChecksum(sentence);
		return sentence + checksum;
	}

	/// <summary>
	/// One reading in 50 is marked invalid, giving V in RMC and fix quality 0 in GGA. Speed is a
	/// random 4.0 to 5.0, formatted like "004.7".
	/// </summary>
	protected override string RandomReading()
	{
		Random random = new Random();
		bool isValid = random.Next(50) != 1;
		GotoNextPosition();
		string longitude = CreateLongitude();
		string latitude = CreateLatitude();
		string speed = string.Create(Utils.AppSettingsCulture, $"{4.0 + random.NextDouble():000.0}");
		// The east and south differences go to Atan2 and are rotated by 90°, which gives a compass
		// bearing. Moving north (eastward 0, southward negative) gives 0°, and moving east gives
		// 90°. No movement keeps lastHeading.
		double eastward = 0.0 - (lastPosition.Easting - currentPosition.Easting);
		double southward = lastPosition.Northing - currentPosition.Northing;
		double degrees = ((!eastward.VirtuallyEquals(0.0, 1L) || !southward.VirtuallyEquals(0.0, 1L)) ? (Math.Atan2(southward, eastward) + Math.PI / 2.0).RadToDeg() : lastHeading);
		// Wraps negative angles, so -90 becomes 270.
		degrees = (degrees + 360.0) % 360.0;
		if (double.IsNaN(degrees))
		{
			degrees = lastHeading;
		}
		lastHeading = degrees;
		string readingTime = CreateReadingTime();
		string rmcSentence = BuildRMCSentence(readingTime, latitude, longitude, speed, degrees, isValid);
		string ggaSentence = BuildGGASentence(readingTime, latitude, longitude, isValid);
		if (GeneratedReadings++ % 200 == 0)
		{
			BuildGpsEvtSentence();
			_ = EOL;
		}
		return rmcSentence + EOL + ggaSentence + EOL;
	}

	/// <summary>
	/// Fields in order: time, status, latitude, longitude, speed, heading, date as ddMMyy shifted
	/// by TimeOffset, and a fixed variation. The checksum covers the text between '$' and '*'.
	/// </summary>
	private string BuildRMCSentence(string readingTime, string lat, string lng, string speed, double heading, bool isValid)
	{
		string sentenceStart = "$GPRMC," + readingTime + (isValid ? ",A" : ",V") + "," + lat + "," + lng + "," + speed + string.Create(Utils.AppSettingsCulture, $",{heading:000.0}") + ",";
		DateTime dateTime = DateTime.UtcNow;
		dateTime = dateTime.Add(TimeOffset);
		string sentence = sentenceStart + dateTime.ToString("ddMMyy") + ",003.1,W*";
		string checksum = CalcChecksum(sentence);
		return sentence + checksum;
	}

	private static string BuildGGASentence(string readingTime, string lat, string lng, bool isValid)
	{
		if (lng == null)
		{
			throw new ArgumentNullException("lng");
		}
		// Seeded by the current millisecond, so calls within the same millisecond pick the same
		// satellite count. One call in five reports 08 and the rest report 07.
		Random random = new Random(DateTime.UtcNow.Millisecond);
		string sentence = "$GPGGA," + readingTime + "," + lat + "," + lng + (isValid ? ",1" : ",0") + ((random.Next(5) == 1) ? ",08" : ",07") + ",0.0,5.37,M,28.59,M,0,2*";
		string checksum = CalcChecksum(sentence);
		return sentence + checksum;
	}

	/// <summary>
	/// The first call sets lastPosition equal to the current position, so the first heading falls
	/// back to lastHeading.
	/// </summary>
	protected override void GotoNextPosition()
	{
		if (currentPosition != null)
		{
			lastPosition = currentPosition;
		}
		SurveyFileSource.GetNext();
		CurrentLongitude = double.Parse(SurveyFileSource.Longitude, Utils.MagCulture) + LongitudeOffset;
		CurrentLatitude = double.Parse(SurveyFileSource.Latitude, Utils.MagCulture) + LatitudeOffset;
		currentPosition = new GeoPoint(CurrentLatitude, CurrentLongitude);
		if (lastPosition == null)
		{
			lastPosition = currentPosition;
		}
	}
}
