/*
 * Converts stored MagReading rows into MagReadingVO objects, filling missing values with defaults.
 * ConvertAltitude applies per-vehicle altitude rules, and ConvertMagReadingToDeviceReading calls
 * it for every altitude field while copying the other fields directly.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess.EFCore
{
	public class LegacyConverter
	{
		/// <summary>
		/// Sentinel altitude: for non-drone structures, an exact match counts as no reading.
		/// </summary>
		public const double InvalidAltitude = 599.99;
		public LegacyConverter()
		{
		}

		/// <summary>
		/// Drones keep any stored value and only turn null into NaN, while other vehicles turn both
		/// null and the sentinel into NaN. Example: 599.99 stays 599.99 for a drone but becomes NaN
		/// otherwise, and 12.5 passes through for both.
		/// </summary>
		public static double ConvertAltitude(double? altitude, MagStructure structure)
		{
			if (structure.Vehicle == Vehicle.Drone)
				return altitude ?? double.NaN;
			if (altitude != null && altitude != InvalidAltitude)
				return (double)altitude;
			return double.NaN;
		}

		/// <summary>
		/// Null doubles become NaN, null counters become 0 and null flags become false. GPS, mag
		/// and system times fall back to ReadingTime when they are null. Fore and port altitudes
		/// come from Altitude, and aft and starboard altitudes come from Altitude2.
		/// </summary>
		public static MagReadingVO ConvertMagReadingToDeviceReading(MagStructure magStructure, MagReading mr)
		{
			MagReadingVO vo = new MagReadingVO(false);
			// The sensor lists are built from the structure on the fresh VO before any reading
			// field is assigned.
			vo.InitSensorLists(magStructure);
			vo.AftAltitude = ConvertAltitude(mr.Altitude2, magStructure);
			vo.AftDepth = mr.Depth ?? double.NaN;
			vo.AftField = mr.AftField ?? double.NaN;
			vo.AftGradientCondition = mr.AftGradientCondition ?? false;
			vo.AftMeasurementTime = mr.AftMeasurementTime ?? 0;
			vo.AftSignalStrength = mr.AftSignalStrength ?? 0;
			vo.Altitude = ConvertAltitude(mr.Altitude, magStructure);
			vo.Altitude2 = ConvertAltitude(mr.Altitude2, magStructure);
			vo.AltitudeSignalStrength = mr.AltitudeSignalStrength ?? 0;
			vo.AltPoorReading = mr.AltPoorReading ?? false;
			vo.AltWeakSignal = mr.AltWeakSignal ?? false;
			vo.BaseStationCorrection = mr.BaseStationCorrection ?? 0;
			vo.Deleted = mr.Deleted;
			vo.Depth = mr.Depth ?? double.NaN;
			vo.Depth2 = mr.Depth2 ?? double.NaN;
			vo.Flag = mr.Flag ?? 0;
			vo.FluxGateMagnitude = mr.FluxGateMagnitude ?? double.NaN;
			vo.FluxGateX = mr.FluxGateX ?? double.NaN;
			vo.FluxGateY = mr.FluxGateY ?? double.NaN;
			vo.FluxGateZ = mr.FluxGateZ ?? double.NaN;
			vo.ForeAltitude = ConvertAltitude(mr.Altitude, magStructure);
			vo.ForeDepth = mr.Depth ?? double.NaN;
			// ForeField takes the same source value as MagneticField.
			vo.ForeField = mr.MagneticField ?? double.NaN;
			vo.ForeSignalStrength = mr.SignalStrength ?? 0;
			vo.GpsReadingId = mr.GpsReadingId;
			vo.GPSTime = mr.Gpstime ?? mr.ReadingTime;
			vo.GradientCondition = mr.GradientCondition ?? false;
			vo.Heading = mr.Heading ?? double.NaN;
			vo.HorizontalGradient = mr.HorizontalGradient ?? double.NaN;
			vo.InstrumentMistuned = mr.InstrumentMistuned ?? false;
			vo.LeakSensor = mr.Leak ?? 0;
			vo.LongitudinalGradient = mr.LongitudinalGradient ?? double.NaN;
			vo.MagneticField = mr.MagneticField ?? double.NaN;
			vo.MagReadingTime = mr.MagReadingTime ?? mr.ReadingTime;
			vo.MeasurementTime = mr.MeasurementTime ?? 0;
			vo.Modified = mr.Modified;
			vo.Pitch = mr.Pitch ?? double.NaN;
			vo.PoorReading = mr.PoorReading ?? false;
			vo.PortAltitude = ConvertAltitude(mr.Altitude, magStructure);
			vo.PortDepth = mr.Depth ?? double.NaN;
			vo.PortField = mr.PortField ?? double.NaN;
			vo.PortGradientCondition = mr.PortGradientCondition ?? false;
			vo.PortMeasurementTime = mr.PortMeasurementTime ?? 0;
			vo.PortSignalStrength = mr.PortSignalStrength ?? 0;
			vo.ReadingTime = mr.ReadingTime;
			vo.Roll = mr.Roll ?? double.NaN;
			vo.SignalQuality = mr.SignalQuality ?? 0;
			vo.SignalStrength = mr.SignalStrength ?? 0;
			vo.StarboardAltitude = ConvertAltitude(mr.Altitude2, magStructure);
			vo.StarboardDepth = mr.Depth2 ?? double.NaN;
			vo.StarboardField = mr.StarboardField ?? double.NaN;
			vo.StarboardGradientCondition = mr.StarboardGradientCondition ?? false;
			vo.StarboardMeasurementTime = mr.StarboardMeasurementTime ?? 0;
			vo.StarboardSignalStrength = mr.StarboardSignalStrength ?? 0;
			vo.SystemTime = mr.SystemTime ?? mr.ReadingTime;
			vo.TotalGradient = mr.TotalGradient ?? double.NaN;
			vo.VerticalField = mr.VerticalField ?? double.NaN;
			vo.VerticalGradient = mr.VerticalGradient ?? double.NaN;
			vo.VerticalGradientCondition = mr.VerticalGradientCondition ?? false;
			vo.VerticalMeasurementTime = mr.VerticalMeasurementTime ?? 0;
			vo.VerticalSignalStrength = mr.VerticalSignalStrength ?? 0;
			vo.WeakSignal = mr.WeakSignal ?? false;
			return vo;
		}
	}
}
