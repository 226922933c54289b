/*
 * Parses a multi-sensor SeaQuest reading. It covers the magnetic field, signal strength,
 * measurement time and gradient flag for the vertical, port, starboard and aft positions, plus
 * depth, altitude, attitude and GPS position. Load also appends a SensorSlotVO when certain
 * sensors' values arrive, so SensorSlotList records which slots and sensor types the device
 * reported. Blank values are skipped and leave the NaN set in the constructor; unknown names go to
 * the base loader.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using System;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SeaQuestReadingRO : MagReadingRO, IDeviceRO
	{
		/// <summary>
		/// This list is created per instance before the constructor body runs. The code here only
		/// appends to it, so a field repeated in one response adds a second slot.
		/// </summary>
		public List<SensorSlotVO> SensorSlotList { get; set; } = new List<SensorSlotVO>() ;

		/// <summary>
		/// The NaN setup is protected so a subclass constructor can run it again after changing its
		/// own labels, as SeaQuest2ReadingRO does.
		/// </summary>
		public SeaQuestReadingRO()
		{
			ResponseName = GetType().Name;
			MagType = MagType.SeaQuest;
			MagName = "SeaQuest";
			InitializeNullableFields();
		}

		#region Properties
		public double VerticalField { get; set; }
		public int VerticalSignalStrength { get; set; }
		public int VerticalMeasurementTime { get; set; }
		public bool VerticalGradientCondition { get; set; }

		public double PortField { get; set; }
		public int PortSignalStrength { get; set; }
		public int PortMeasurementTime { get; set; }
		public bool PortGradientCondition { get; set; }

		public double StarboardField { get; set; }
		public int StarboardSignalStrength { get; set; }
		public int StarboardMeasurementTime { get; set; }
		public bool StarboardGradientCondition { get; set; }

		public double AftField { get; set; }
		public int AftSignalStrength { get; set; }
		public int AftMeasurementTime { get; set; }
		public bool AftGradientCondition { get; set; }

		public int AltitudeSignalStrength { get; set; }
		public double Depth { get; set; }

		public double Pitch { get; set; }
		public double Roll { get; set; }
		public double Heading { get; set; }

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public int FixQuality { get; set; }

		#endregion Properties

		#region Methods

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "ReadingTime":
					ReadingTime = Parser.ConvertMagDateStringToDateTime(r.StringValue);
					break;
				case "VerticalMagneticField":
					VerticalField = Parser.DoubleParse(r.StringValue);
					// Only a sensor's field value adds a slot. The matching signal strength,
					// measurement time and gradient fields do not.
					SensorSlotList.Add(new SensorSlotVO(SlotId.Vertical, Infrastructure.Mag.SensorType.Mag));
					break;
				case "VerticalSignalStrength":
					VerticalSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "VerticalMeasurementTime":
					VerticalMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "VerticalGradientCondition":
					// This is true only for exactly "G". Anything else, including "g", gives
					// false.
					VerticalGradientCondition = r.StringValue == "G";
					break;
				// Top fills the vertical properties and Bottom fills the aft ones; each records
				// its own slot ID. If both names for one position arrive, the later value wins.
				case "TopMagneticField":
					VerticalField = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Top, Infrastructure.Mag.SensorType.Mag));
					break;
				case "TopSignalStrength":
					VerticalSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "TopMeasurementTime":
					VerticalMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "TopGradientCondition":
					VerticalGradientCondition = r.StringValue == "G";
					break;
				case "BottomMagneticField":
					AftField = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Bottom, Infrastructure.Mag.SensorType.Mag));
					break;
				case "BottomSignalStrength":
					AftSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "BottomMeasurementTime":
					AftMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "BottomGradientCondition":
					AftGradientCondition = r.StringValue == "G";
					break;
				case "PortMagneticField":
					PortField = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Port, Infrastructure.Mag.SensorType.Mag));
					break;
				case "PortSignalStrength":
					PortSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "PortMeasurementTime":
					PortMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "PortGradientCondition":
					PortGradientCondition = r.StringValue == "G";
					break;
				case "StarboardMagneticField":
					StarboardField = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Starboard, Infrastructure.Mag.SensorType.Mag));
					break;
				case "StarboardSignalStrength":
					StarboardSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "StarboardMeasurementTime":
					StarboardMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "StarboardGradientCondition":
					StarboardGradientCondition = r.StringValue == "G";
					break;
				case "AftMagneticField":
					AftField = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Aft, Infrastructure.Mag.SensorType.Mag));
					break;
				case "AftSignalStrength":
					AftSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "AftMeasurementTime":
					AftMeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "AftGradientCondition":
					AftGradientCondition = r.StringValue == "G";
					break;
				case "Depth":
					Depth = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Default, Infrastructure.Mag.SensorType.Pressure));
					break;
				// Placeholder altitudes such as "599.99" become NaN through InterpretAltitude, but
				// a slot is still recorded.
				case "Altitude":
					Altitude = MagReadingRO.InterpretAltitude(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Default, Infrastructure.Mag.SensorType.Altimeter));
					break;
				case "AltitudeSignalStrength":
					AltitudeSignalStrength = Convert.ToInt32(r.StringValue);
					break;
				// Only Pitch marks the tilt slot. Roll and Heading store their values without
				// adding one.
				case "Pitch":
					Pitch = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Default, Infrastructure.Mag.SensorType.Tilt));
					break;
				case "Roll":
					Roll = Parser.DoubleParse(r.StringValue);
					break;
				case "Heading":
					Heading = Parser.DoubleParse(r.StringValue);
					break;
				// Heading and Yaw both write Heading, so whichever comes later in the response is
				// kept.
				case "Yaw":
					Heading = Parser.DoubleParse(r.StringValue);
					break;
				// Latitude marks the GPS slot. Longitude and FixQuality do not add one.
				case "Latitude":
					Latitude = Parser.DoubleParse(r.StringValue);
					SensorSlotList.Add(new SensorSlotVO(SlotId.Default, Infrastructure.Mag.SensorType.GPS));
					break;
				case "Longitude":
					Longitude = Parser.DoubleParse(r.StringValue);
					break;
				case "FixQuality":
					FixQuality = Convert.ToInt32(r.StringValue);
					break;
				// The pulse fields are consumed here so they never reach the base loader.
				case "PulseWidth":
					break;
				case "PulseAmplitude":
					break;
				default:
					base.Load(r);
					break;
			}
		}

		/// <summary>
		/// Sets the doubles that use NaN to mean "not reported". Roll and all integer and bool
		/// fields are left out and start at their defaults.
		/// </summary>
		protected void InitializeNullableFields()
		{
			Altitude = double.NaN;
			AftField = double.NaN;
			VerticalField = double.NaN;
			StarboardField = double.NaN;
			PortField = double.NaN;
			Depth = double.NaN;
			Pitch = double.NaN;
			Heading = double.NaN;
			Latitude = double.NaN;
			Longitude = double.NaN;
		}

		#endregion Methods
	}
}
