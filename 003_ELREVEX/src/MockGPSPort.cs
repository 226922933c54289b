/*
 * Simulated GPS serial port: on each timer tick it moves a position along a random walk and passes
 * NMEA-style text to OnDataReceived. The position moves at a fixed tow speed along Heading.
 * Heading turns back when longitude leaves the WestMost to EastMost band, and otherwise jitters
 * around due east or due west. Reading times come from the clock plus TimeOffset, optionally with
 * random errors, or in GenerateMode from a counter stepping one second from StartDate. Subclasses
 * override RandomReading and GotoNextPosition and reuse the sentence helpers.
 */
using System;
using ELREVEX.Infrastructure;

namespace ELREVEX.SerialCom;

public class MockGPSPort : MockSerialPort
{
	/// <summary>
	/// The last reading time, static and so shared by all instances.
	/// </summary>
	public static DateTime RightNow;

	public static DateTime StartDate;

	public double AngularSpeed;

	protected int GeneratedReadings;

	private double HeadingDelta;

	public double Speed_dps;

	public static bool GenerateMode = false;

	public static double TowSpeed = 20.0;

	private static double kmPerDegree = 110.0;

	private static double TurningRadius = 50.0;

	protected DateTime LastTime;

	public TimeSpan TimeOffset { get; set; }

	/// <summary>
	/// Degrees; a negative latitude prints as S and a negative longitude as W.
	/// </summary>
	protected double CurrentLatitude = 43.65744;


	protected double CurrentLongitude = -79.270477;


	public double EastMost = 0.005;


	/// <summary>
	/// Radians, with 0 meaning east and π/2 north, because GotoNextPosition applies cos to
	/// longitude and sin to latitude.
	/// </summary>
	private double Heading = Math.PI;


	public double WestMost = -0.005;


	public MockGPSPort()
	{
		SamplePeriod = 100;
		TimeOffset = TimeSpan.FromSeconds(double.Parse(Utils.SafeGetAppSetting("Simulator.TimeOffset", "0.0"), Utils.AppSettingsCulture));
		HasRandomTimeErrors = bool.Parse(Utils.SafeGetAppSetting("GPS.MockPort.HasRandomTimeErrors", "false"));
		Init();
	}

	/// <summary>
	/// TowSpeed 20 km/h gives Speed_dps = 20/110/3600 ≈ 0.0000505 degrees per second. Its 5.56 m/s
	/// over the 50 m radius gives AngularSpeed ≈ 0.111 rad/s, so at 100 ms HeadingDelta ≈ 0.0111
	/// rad per step. HeadingDelta is computed once here, so later SamplePeriod changes don't alter
	/// it.
	/// </summary>
	private void Init()
	{
		PortName = "Simulated GPS";
		Speed_dps = TowSpeed / kmPerDegree / 3600.0;
		double metresPerSecond = TowSpeed / 3.6;
		AngularSpeed = metresPerSecond / TurningRadius;
		HeadingDelta = AngularSpeed * SamplePeriod / 1000.0;
	}

	/// <summary>
	/// Returns only the GGA sentence, with checksum and EOL.
	/// </summary>
	protected virtual string RandomReading()
	{
		GotoNextPosition();
		string sentence = "$GPGGA," + CreateReadingTime() + "," + CreateLatitude() + "," + CreateLongitude() + ",1,08,0.9,2.1,M,46.9,M,0,0*";
		string checksum = CalcChecksum(sentence);
		string ggaSentence = sentence + checksum + EOL;
		sentence = "$GPRMC," + CreateReadingTime() + ",A" + "," + CreateLatitude() + "," + CreateLongitude() + ",022.4,084.4" + "," + DateTime.UtcNow.ToString("ddMMyy") + ",003.1,W*";
		checksum = CalcChecksum(sentence);
		_ = sentence + checksum + EOL;
		return ggaSentence;
	}

	/// <summary>
	/// XORs the characters after '$' and before '*' and returns two hex digits. For "$AB*", 0x41 ^
	/// 0x42 = 0x03, giving "03". It needs both markers with at least one character between them.
	/// </summary>
	public static string CalcChecksum(string sentence)
	{
		int start = sentence.IndexOf('$') + 1;
		int end = sentence.IndexOf('*');
		char[] chars = sentence.ToCharArray();
		int checksum = chars[start];
		for (int i = start + 1; i < end; i++)
		{
			checksum ^= chars[i];
		}
		return checksum.ToString("X2");
	}

	/// <summary>
	/// In GenerateMode each call moves one second on from StartDate and returns empty once it
	/// reaches the wall clock. Otherwise, with HasRandomTimeErrors, Next(1,5) yields 1 to 4, so one
	/// call in four repeats LastTime. 13:05:09.250 prints as "130509.250".
	/// </summary>
	protected virtual string CreateReadingTime()
	{
		if (GenerateMode)
		{
			RightNow = StartDate.AddMilliseconds(GeneratedReadings++ * 1000);
			if (RightNow >= DateTime.UtcNow)
			{
				return "";
			}
		}
		else
		{
			RightNow = DateTime.UtcNow.Add(TimeOffset);
			if (HasRandomTimeErrors)
			{
				if (new Random().Next(1, 5) == 1)
				{
					RightNow = LastTime;
				}
				else
				{
					RightNow = ApplyRandomTimeError(RightNow);
				}
			}
		}
		LastTime = RightNow;
		return RightNow.ToString("HHmmss.fff");
	}

	protected virtual void GotoNextPosition()
	{
		Random random = new Random();
		double seconds = SamplePeriod / 1000.0;
		if (CurrentLongitude > EastMost)
		{
			Heading -= HeadingDelta;
		}
		else if (CurrentLongitude < WestMost)
		{
			Heading += HeadingDelta;
		}
		else
		{
			// Inside the band, a heading within 1 rad of 0 snaps to due east and any other heading
			// to due west; a jitter of up to ±0.5 rad is then added.
			if (Heading < 1.0 && Heading > -1.0)
			{
				Heading = 0.0;
			}
			else
			{
				Heading = -Math.PI;
			}
			Heading += ((random.Next(0, 2) != 0) ? (random.NextDouble() / 2.0) : ((0.0 - random.NextDouble()) / 2.0));
		}
		// Keeps Heading within ±2π.
		if (Heading < -Math.PI * 2.0)
		{
			Heading += Math.PI * 2.0;
		}
		if (Heading > Math.PI * 2.0)
		{
			Heading -= Math.PI * 2.0;
		}
		// Each step is Speed_dps × seconds, about 0.00000505 degrees at 100 ms.
		CurrentLongitude += Speed_dps * seconds * Math.Cos(Heading);
		CurrentLatitude += Speed_dps * seconds * Math.Sin(Heading);
	}

	protected string CreateLatitude()
	{
		string degreesMinutes = DegreesToGPSString(CurrentLatitude);
		if (CurrentLatitude >= 0.0)
		{
			return degreesMinutes + ",N";
		}
		return degreesMinutes + ",S";
	}

	protected string CreateLongitude()
	{
		string degreesMinutes = DegreesToGPSString(CurrentLongitude);
		if (CurrentLongitude >= 0.0)
		{
			return degreesMinutes + ",E";
		}
		return degreesMinutes + ",W";
	}

	/// <summary>
	/// Example: -79.270477 gives "07916.22862", made of degrees 079 and minutes 16.22862. Latitude
	/// also gets three degree digits, so 43.65744 gives "04339.44640".
	/// </summary>
	private string DegreesToGPSString(double decimalDegrees)
	{
		decimalDegrees = Math.Abs(decimalDegrees);
		double degrees = Math.Truncate(decimalDegrees);
		double minutes = (decimalDegrees - degrees) * 60.0;
		string degreesText = degrees.ToString("000");
		string minutesText = minutes.ToString("00.00000", Utils.AppSettingsCulture);
		return degreesText + minutesText;
	}

	public override bool OpenPort()
	{
		base.OpenPort();
		base.CycleTimer.Interval = SamplePeriod;
		base.CycleTimer.Start();
		return true;
	}

	/// <summary>
	/// The timer is stopped while the reading is built and restarted afterwards, so the next
	/// interval counts from when this reading was sent.
	/// </summary>
	protected override void cycleTimer_Tick(object sender, EventArgs e)
	{
		base.CycleTimer.Stop();
		string reading = RandomReading();
		OnDataReceived(reading);
		base.CycleTimer.Start();
	}

	protected override string RespondToCommand(string command)
	{
		return base.RespondToCommand(command);
	}
}
