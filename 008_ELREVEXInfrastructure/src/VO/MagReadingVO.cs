/*
 * Holds one magnetometer survey reading: typed lists of per-slot sensor readings (magnetometers,
 * altimeters, depth, tilt, flux-gate), plus series values, gradients and timing fields. The sensor
 * lists are filled from the static Structure, where each enabled sensor slot becomes an empty
 * entry through AddSensor. Structure must therefore be assigned before InitSensorLists or the
 * DateTime constructor runs. The slot-named properties route through GetMag, GetAltimeter,
 * GetDepth, GetTilt or GetFluxGateMag, which return the first entry with a matching SlotId or else
 * a caller-chosen default. Setters differ on a missing slot or NaN: some remove the entry, some do
 * nothing, and some write to a temporary default.
 */
using ELREVEX.Infrastructure.Mag;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ELREVEX.Infrastructure.VO
{
    [DebuggerDisplay("{ReadingTime}")]
    public class MagReadingVO : ReadingVO
    {
        #region pos read
        /// <summary>
        /// Null until assigned, so the property below reads 0 for an unset correction rather than
        /// NaN.
        /// </summary>
        private double? _baseStationCorrection;
        public double BaseStationCorrection { get => _baseStationCorrection ?? 0; set => _baseStationCorrection = value; }
        #endregion

        #region Gradient
        /// <summary>
        /// Each gradient keeps a nullable backing field and reports NaN until a value is assigned,
        /// so an unset gradient stays distinguishable from a real zero.
        /// </summary>
        private double? _totalGradient;
        public double TotalGradient { get => _totalGradient ?? double.NaN; set => _totalGradient = value; }
        private double? _horizontalGradient;
        public double HorizontalGradient { get => _horizontalGradient ?? double.NaN; set => _horizontalGradient = value; }
        private double? _verticalGradient;
        public double VerticalGradient { get => _verticalGradient ?? double.NaN; set => _verticalGradient = value; }
        private double? _longitudinalGradient;
        public double LongitudinalGradient { get => _longitudinalGradient ?? double.NaN; set => _longitudinalGradient = value; }
        #endregion

        #region special
        private static MagReadingVO _nullReading;
        /// <summary>
        /// Created lazily on first access with DateTime.MinValue and shared by every caller;
        /// creating it runs InitSensorLists, so Structure must already be set.
        /// </summary>
        public static MagReadingVO Null => _nullReading ?? (_nullReading = new MagReadingVO(DateTime.MinValue));

        /// <summary>
        /// Static and shared by every instance: it decides which sensor entries each new reading
        /// gets, and a constructor that initialises sensors throws a NullReferenceException while
        /// it is still null.
        /// </summary>
        public static MagStructure Structure;

        #endregion

        #region sensors
       
        public DateTime MagReadingTime { get; set; }
        public DateTime? Modified { get; set; }
        public int ReadingId { get; set; }
        public int? GpsReadingId { get; set; }
        public DateTime GPSTime { get; set; }
        public DateTime? Deleted { get; set; }
        public int Flag { get; set; }

        /// <summary>
        /// Enumerates sensor readings in a fixed order: magnetometers, altimeters, depth, tilt,
        /// then flux-gate. Concat is deferred, so items are read from these list objects when the
        /// result is enumerated, not when this method is called. SeriesValues are not included.
        /// </summary>
        public IEnumerable<SensorReadingVO> GetAllSensorReadings()
        {
            return 
                new List<SensorReadingVO>().Concat(Mags).Concat(Altimeters).Concat(DepthSensors).Concat(TiltSensors).Concat(FluxGateMags);
        }

        /// <summary>
        /// Returns deflt only when no magnetometer is in slotId; a present sensor whose field was
        /// never set yields NaN, not deflt, because Field is never null.
        /// </summary>
        public double GetField(int slotId, double deflt = double.NaN)
        {
            return GetMag(slotId, true)?.Field ?? deflt;
        }

        /// <summary>
        /// Non-sensor values keyed by SeriesId; entries are added lazily by GetSeriesValue.
        /// </summary>
        public List<SeriesValueVO> SeriesValues { get; set; } = new List<SeriesValueVO>();
        public List<MagSensorReadingVO> Mags { get; set; } = new List<MagSensorReadingVO>();
        public List<AltimeterReadingVO> Altimeters { get; set; } = new List<AltimeterReadingVO>();
        public List<DepthSensorReadingVO> DepthSensors { get; set; } = new List<DepthSensorReadingVO>();
        private List<TiltSensorReadingVO> _tiltSensors = new List<TiltSensorReadingVO>();
        private List<FluxGateSensorReadingVO> _fluxGateMags = new List<FluxGateSensorReadingVO>();

        /// <summary>
        /// Leaves every sensor list empty. A call written as new MagReadingVO() binds here rather
        /// than to the bool overload, because C# prefers the overload needing no default arguments,
        /// so no sensors are created.
        /// </summary>
        public MagReadingVO()
        {
        }

        /// <summary>
        /// Reads Structure only when initSensors is true; with false the lists stay empty for the
        /// caller to fill, for example with AddSensor or MergeReading.
        /// </summary>
        public MagReadingVO(bool initSensors = true)
        {
            Deleted = null;
            if(initSensors)
                InitSensorLists();
        }

        /// <summary>
        /// Sets both the base reading time and MagReadingTime to readingTime, stamps GPSTime with
        /// the current UTC time, and always builds sensor entries from Structure.
        /// </summary>
        public MagReadingVO(DateTime readingTime) : base(readingTime)
        {
            MagReadingTime = readingTime;
            GPSTime = DateTime.UtcNow;
            Deleted = null;
            InitSensorLists();
        }

        #endregion

        public void InitSensorLists()
        {
            InitSensorLists(Structure);
        }

        /// <summary>
        /// Adds one empty reading per enabled slot usage, in the order EnabledSensorsInSlot yields
        /// them. Existing entries are kept, so calling it twice duplicates every slot, and lookups
        /// then return the first copy.
        /// </summary>
        public void InitSensorLists(MagStructure structure)
        {
            foreach (SensorTypeSlotUsage inst in structure.EnabledSensorsInSlot())
            {
                AddSensor(inst.SensorType, inst.Slot.Id);
            }
        }
       
        /// <summary>
        /// Tilt and Imu both create a TiltSensorReadingVO, so an IMU is read through GetTilt. None
        /// and GPS add nothing, and any value outside the listed cases throws
        /// ArgumentOutOfRangeException. No duplicate-slot check is made.
        /// </summary>
        public void AddSensor(SensorType sensorType, int slotId)
        {
            switch (sensorType)
            {
                case SensorType.None:
                    break;
                case SensorType.Altimeter:
                    Altimeters.Add(new AltimeterReadingVO { SlotId = slotId });
                    break;
                case SensorType.Pressure:
                    DepthSensors.Add(new DepthSensorReadingVO { SlotId = slotId });
                    break;
                case SensorType.Tilt:
                    TiltSensors.Add(new TiltSensorReadingVO { SlotId = slotId });
                    break;
                case SensorType.Imu:
                    TiltSensors.Add(new TiltSensorReadingVO { SlotId = slotId });
                    break;
                case SensorType.FluxGateMag:
                    FluxGateMags.Add(new FluxGateSensorReadingVO { SlotId = slotId });
                    break;
                case SensorType.Mag:
                    Mags.Add(new MagSensorReadingVO { SlotId = slotId });
                    break;
                case SensorType.GPS:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Appends the other reading's altimeter, magnetometer, depth and tilt entries by
        /// reference, so both readings then share those objects. Flux-gate entries and series
        /// values are not copied. For a slot present in both readings, lookups keep returning this
        /// reading's earlier entry.
        /// </summary>
        public void MergeReading(MagReadingVO newReading)
        {
            Altimeters.AddRange(newReading.Altimeters);
            Mags.AddRange(newReading.Mags);
            DepthSensors.AddRange(newReading.DepthSensors);
            TiltSensors.AddRange(newReading.TiltSensors);
        }
       
        /// <summary>
        /// Get-or-create: when no value has SeriesId id, a new one carrying dflt and the current
        /// ReadingId is added and returned. A second call with the same id returns that same
        /// object, even if ReadingId has changed in between.
        /// </summary>
        public SeriesValueVO GetSeriesValue(int id, double dflt = double.NaN)
        {
            SeriesValueVO v = SeriesValues.FirstOrDefault(fs => fs.SeriesId == id);
            if(v != null)
                return v;
            v = new SeriesValueVO { DevReadingId = ReadingId, SeriesId = id, Value = dflt };
            SeriesValues.Add(v);
            return v;
        }

        /// <summary>
        /// Returns defaultReading itself when the slot is absent, so a shared default such as
        /// MagSensorReadingVO.Zero must not be modified by the caller.
        /// </summary>
        public MagSensorReadingVO GetMag(int slotId, MagSensorReadingVO defaultReading)
        {
            return Mags.FirstOrDefault(s => s.SlotId == slotId, defaultReading);
        }

        /// <summary>
        /// With canReturnNull false, a missing slot yields a new MagSensorReadingVO that is not
        /// added to Mags: its Field reads NaN and anything written to it is lost. The slot-named
        /// properties below rely on this, so reading an absent slot gives NaN, 0 or false instead
        /// of throwing.
        /// </summary>
        public MagSensorReadingVO GetMag(int slotId, bool canReturnNull = false)
        {
            MagSensorReadingVO sensor = null;
            if(!canReturnNull)
                sensor = new MagSensorReadingVO();
            return Mags.FirstOrDefault(s => s.SlotId == slotId, sensor);
        }

        /// <summary>
        /// Only changes an existing sensor: a missing slot is ignored rather than created. NaN
        /// removes the slot's sensor from Mags, after which GetMag(slotId, true) returns null and
        /// the getters report NaN.
        /// </summary>
        public void SetMagField(int slotId, double d)
        {
            MagSensorReadingVO sensor = GetMag(slotId, true);
            if(sensor == null)
                return;
            if(double.IsNaN(d))
                Mags.Remove(sensor);
            else
                sensor.Field = d;
        }


	
        /// <summary>
        /// Default-slot shortcuts: for an absent default sensor, the getters return NaN, 0 or false
        /// from a temporary reading, and the flag and count setters leave nothing stored.
        /// </summary>
        public double MagneticField { get => GetMag(SlotId.Default).Field; set => SetMagField(SlotId.Default, value); }
        public bool WeakSignal { get => GetMag(SlotId.Default).Weak; set => GetMag(SlotId.Default).Weak = value; }
        public bool GradientCondition { get => GetMag(SlotId.Default).GradientCondition; set => GetMag(SlotId.Default).GradientCondition = value; }
        public int MeasurementTime { get => GetMag(SlotId.Default).MeasurementTimeSpan; set => GetMag(SlotId.Default).MeasurementTimeSpan = value; }
        public bool PoorReading { get => GetMag(SlotId.Default).Poor; set => GetMag(SlotId.Default).Poor = value; }
        public bool InstrumentMistuned { get => GetMag(SlotId.Default).Mistuned; set => GetMag(SlotId.Default).Mistuned = value; }
        public int SignalStrength { get => GetMag(SlotId.Default).SignalStrength; set => GetMag(SlotId.Default).SignalStrength = value; }
	
        public double PortField { get => GetMag(SlotId.Port).Field; set => SetMagField(SlotId.Port, value); }
        public double StarboardField { get => GetMag(SlotId.Starboard).Field; set => SetMagField(SlotId.Starboard, value); }

        /// <summary>
        /// Prefers a real Fore sensor; otherwise it averages Starboard and Port, so 48000 and 48010
        /// give 48005. If either side is missing, the lifted nullable sum is null and NaN is
        /// returned. If both exist but one field is unset, NaN passes through the average.
        /// </summary>
        public double GetForeField()
        {
            if(GetMag(SlotId.Fore, true) != null)
                return GetMag(SlotId.Fore).Field;

            return ((GetMag(SlotId.Starboard, true)?.Field + GetMag(SlotId.Port, true)?.Field) / 2).GetValueOrDefault(double.NaN);
        }

        /// <summary>
        /// Unlike GetForeField, no Port/Starboard average is used, so a missing Fore sensor reads
        /// NaN.
        /// </summary>
        public double ForeField { get => GetMag(SlotId.Fore, true) != null ? GetMag(SlotId.Fore).Field : double.NaN; set => SetMagField(SlotId.Fore, value); }
        public double AftField { get => GetMag(SlotId.Aft).Field; set => SetMagField(SlotId.Aft, value); }
        public double VerticalField { get => GetMag(SlotId.Vertical).Field; set => SetMagField(SlotId.Vertical, value); }

        /// <summary>
        /// Per-slot measurement time, signal strength and gradient-condition accessors all go
        /// through GetMag without canReturnNull, so reads of an absent slot give 0 or false and
        /// writes are not kept.
        /// </summary>
        public int PortMeasurementTime { get => GetMag(SlotId.Port).MeasurementTimeSpan; 
            set => GetMag(SlotId.Port).MeasurementTimeSpan = value; }

        public int StarboardMeasurementTime { get => GetMag(SlotId.Starboard).MeasurementTimeSpan; 
            set => GetMag(SlotId.Starboard).MeasurementTimeSpan = value; }

        public int ForeMeasurementTime { get => GetMag(SlotId.Fore).MeasurementTimeSpan; 
            set => GetMag(SlotId.Fore).MeasurementTimeSpan = value; }

        public int AftMeasurementTime { get => GetMag(SlotId.Aft).MeasurementTimeSpan; 
            set => GetMag(SlotId.Aft).MeasurementTimeSpan = value; }

        public int VerticalMeasurementTime { get => GetMag(SlotId.Vertical).MeasurementTimeSpan; 
            set => GetMag(SlotId.Vertical).MeasurementTimeSpan = value; }

        public int PortSignalStrength { get => GetMag(SlotId.Port).SignalStrength; 
            set => GetMag(SlotId.Port).SignalStrength = value; }

        public int StarboardSignalStrength { get => GetMag(SlotId.Starboard).SignalStrength;
            set => GetMag(SlotId.Starboard).SignalStrength = value; }

        public int ForeSignalStrength { get => GetMag(SlotId.Fore).SignalStrength;
            set => GetMag(SlotId.Fore).SignalStrength = value; }

        public int AftSignalStrength { get => GetMag(SlotId.Aft).SignalStrength;
            set => GetMag(SlotId.Aft).SignalStrength = value; }

        public int VerticalSignalStrength { get => GetMag(SlotId.Vertical).SignalStrength;
            set => GetMag(SlotId.Vertical).SignalStrength = value; }

        public bool PortGradientCondition { get => GetMag(SlotId.Port).GradientCondition; set => GetMag(SlotId.Port).GradientCondition = value; }
        public bool StarboardGradientCondition { get => GetMag(SlotId.Starboard).GradientCondition; set => GetMag(SlotId.Starboard).GradientCondition = value; }
        public bool AftGradientCondition { get => GetMag(SlotId.Aft).GradientCondition; set => GetMag(SlotId.Aft).GradientCondition = value; }
        public bool ForeGradientCondition { get => GetMag(SlotId.Fore).GradientCondition; set => GetMag(SlotId.Fore).GradientCondition = value; }
        public bool VerticalGradientCondition { get => GetMag(SlotId.Vertical).GradientCondition; set => GetMag(SlotId.Vertical).GradientCondition = value; }
        
        /// <summary>
        /// Same lookup rule as GetMag: with canReturnNull false, a missing slot gives a new
        /// AltimeterReadingVO that is not in Altimeters.
        /// </summary>
        public AltimeterReadingVO GetAltimeter(int slotId, bool canReturnNull = false)
        {
            AltimeterReadingVO sensor = null;
            if(!canReturnNull)
                sensor = new AltimeterReadingVO();
            return GetAltimeter(slotId, sensor);
        }

        public AltimeterReadingVO GetAltimeter(int slotId, AltimeterReadingVO dflt)
        {
            return Altimeters.FirstOrDefault(s => s.SlotId == slotId, dflt);
        }

        /// <summary>
        /// Ignores slots and returns the first altimeter whose altitude is not NaN, falling back to
        /// dflt when every altitude is NaN or the list is empty.
        /// </summary>
        public AltimeterReadingVO GetAltimeter(AltimeterReadingVO dflt)
        {
            return Altimeters.FirstOrDefault(s=>!double.IsNaN(s.Altitude), dflt);
        }

        /// <summary>
        /// Writes altitude and signal strength together; str is 999 when the caller does not supply
        /// it.
        /// </summary>
        public void SetAltitude(int slotId, double alt, int str = 999)
        {
            AltimeterReadingVO sensor = GetAltimeter(slotId);
            if(sensor == null)
                return;
            sensor.Altitude = alt;
            sensor.SignalStrength = str;
        }

        /// <summary>
        /// Targets the first altimeter in list order, whatever its slot; an empty list makes this a
        /// no-op.
        /// </summary>
        public void SetAltitude(double alt)
        {
            AltimeterReadingVO sensor = Altimeters.FirstOrDefault();
            if(sensor != null)
                sensor.Altitude = alt;
        }

        /// <summary>
        /// Writes roll, pitch and heading together onto the tilt entry found for slotId.
        /// </summary>
        public void SetAttitude(int slotId, double r, double p, double h)
        {
            TiltSensorReadingVO sensor = GetTilt(slotId);
            if(sensor == null)
                return;
            sensor.Roll = r;
            sensor.Pitch = p;
            sensor.Heading = h;
        }

        /// <summary>
        /// The getter reads the first altimeter with a non-NaN altitude, while the setter writes
        /// the first altimeter in the list, so the two can address different sensors.
        /// </summary>
        [Obsolete]
        public double Altitude { get => GetAltimeter(new AltimeterReadingVO()).Altitude; set => SetAltitude(value); }
        [Obsolete]
        public int AltitudeSignalStrength { get => GetAltimeter(SlotId.Default).SignalStrength; set => GetAltimeter(SlotId.Default).SignalStrength = value; }
        [Obsolete]
        public double PortAltitude { get => GetAltimeter(SlotId.Port).Altitude; set => SetAltitude(SlotId.Port, value); }
        [Obsolete]
        public double StarboardAltitude { get => GetAltimeter(SlotId.Starboard).Altitude;
            set => SetAltitude(SlotId.Starboard, value); }

        [Obsolete]
        public double ForeAltitude { get => GetAltimeter(SlotId.Fore).Altitude;
            set => SetAltitude(SlotId.Fore, value); }
        [Obsolete]
        public double AftAltitude { get => GetAltimeter(SlotId.Aft).Altitude;
            set => SetAltitude(SlotId.Aft, value); }

        /// <summary>
        /// Same lookup rule as GetMag: either null is allowed, or a new DepthSensorReadingVO that
        /// is not in DepthSensors is substituted.
        /// </summary>
        public DepthSensorReadingVO GetDepth(int pos, bool canReturnNull = false)
        {
            DepthSensorReadingVO sensor = null;
            if(!canReturnNull)
                sensor = new DepthSensorReadingVO();
            return GetDepth(pos, sensor);
        }

        public DepthSensorReadingVO GetDepth(int pos, DepthSensorReadingVO dflt)
        {
            return DepthSensors.FirstOrDefault(s => s.SlotId == pos, dflt);
        }

        /// <summary>
        /// Slot-independent: returns the first depth sensor whose depth is not NaN, or else a fresh
        /// instance.
        /// </summary>
        public DepthSensorReadingVO GetDepth()
        {
            return DepthSensors.FirstOrDefault(s=>!double.IsNaN(s.Depth), new DepthSensorReadingVO());
        }

        public void SetDepth(double depth)
        {
            DepthSensorReadingVO sensor = DepthSensors.FirstOrDefault();
            if(sensor != null)
                sensor.Depth = depth;
        }
        
        /// <summary>
        /// Same rules as SetMagField: a missing position is ignored, and NaN deletes that
        /// position's entry.
        /// </summary>
        public void SetDepth(int position, double d)
        {
            DepthSensorReadingVO sensor = GetDepth(position, true);
            if(sensor == null)
                return;
            if(double.IsNaN(d))
                DepthSensors.Remove(sensor);
            else
                sensor.Depth = d;
        }

        /// <summary>
        /// Depth reads the first sensor with a valid depth but writes the first sensor in the list,
        /// which may be a different slot.
        /// </summary>
        public double Depth { get => GetDepth().Depth; set => SetDepth(value); }
        public double PortDepth { get => GetDepth(SlotId.Port).Depth; set => SetDepth(SlotId.Port, value); }
        public double StarboardDepth { get => GetDepth(SlotId.Starboard).Depth; set => SetDepth(SlotId.Starboard, value); }
        public double ForeDepth { get => GetDepth(SlotId.Fore).Depth; set => SetDepth(SlotId.Fore, value); }
        public double AftDepth { get => GetDepth(SlotId.Aft).Depth; set => SetDepth(SlotId.Aft, value); }

        public List<TiltSensorReadingVO> TiltSensors { get => _tiltSensors; set => _tiltSensors = value; }

        public TiltSensorReadingVO GetTilt(int slotId, bool canReturnNull = false)
        {
            TiltSensorReadingVO sensor = null;
            if(!canReturnNull)
                sensor = new TiltSensorReadingVO();
            return GetTilt(slotId, sensor);
        }

        public TiltSensorReadingVO GetTilt(int slotId, TiltSensorReadingVO defaultSr)
        {
            return TiltSensors.FirstOrDefault(s => s.SlotId == slotId, defaultSr);
        }

        /// <summary>
        /// Default-slot attitude: when no tilt sensor has the default slot, these read from and
        /// write to a temporary instance.
        /// </summary>
        public double Pitch { get => GetTilt(SlotId.Default).Pitch; set => GetTilt(SlotId.Default).Pitch = value; }
        public double Roll { get => GetTilt(SlotId.Default).Roll; set => GetTilt(SlotId.Default).Roll = value; }
        public double Heading { get => GetTilt(SlotId.Default).Heading; set => GetTilt(SlotId.Default).Heading = value; }

        public int LeakSensor { get; set; }
        public int SignalQuality { get; set; }

        /// <summary>
        /// The getter sums the depths in slots 1 and 4, using DepthSensorReadingVO.Zero for a
        /// missing slot. The setter writes one value to whichever of those slots comes first in
        /// DepthSensors, or removes that entry when given NaN. With both slots present, a set
        /// followed by a get therefore need not return the value set.
        /// </summary>
        public double Depth2
        {
            get => GetDepth(1, DepthSensorReadingVO.Zero).Depth +
                   GetDepth(4, DepthSensorReadingVO.Zero).Depth;
            set
            {
                DepthSensorReadingVO sensor = DepthSensors.FirstOrDefault(s => s.SlotId == 1 || s.SlotId == 4);
                if (sensor == null) return;
                if (double.IsNaN(value))
                    DepthSensors.Remove(sensor);
                else
                    sensor.Depth = value;
            }
        }
        /// <summary>
        /// Same read-sum, write-first pattern as Depth2, applied to altimeters in slots 1 and 4.
        /// </summary>
        [Obsolete]
        public double Altitude2
        {
            get => GetAltimeter(1, AltimeterReadingVO.Zero).Altitude + GetAltimeter(4, AltimeterReadingVO.Zero).Altitude;
            set
            {
                AltimeterReadingVO sensor = Altimeters.FirstOrDefault(s => s.SlotId == 1 || s.SlotId == 4);
                if(sensor == null) return;
                if(double.IsNaN(value))
                    Altimeters.Remove(sensor);
                else sensor.Altitude = value;
            }
        }

        /// <summary>
        /// True if the slot 1 or slot 4 magnetometer is weak. A missing slot falls back to
        /// MagSensorReadingVO.Zero, whose flags are not set when it is created, so it reads false.
        /// The setter changes only the first matching sensor in list order.
        /// </summary>
        public bool AltWeakSignal
        {
            get => GetMag(1, MagSensorReadingVO.Zero).Weak || GetMag(4, MagSensorReadingVO.Zero).Weak;
            set
            {
                MagSensorReadingVO sensor = Mags.FirstOrDefault(s => s.SlotId == 1 || s.SlotId == 4);
                if(sensor != null)
                    sensor.Weak = value;
            }
        }

        /// <summary>
        /// Same either-slot rule as AltWeakSignal, applied to the Poor flag.
        /// </summary>
        public bool AltPoorReading
        {
            get => GetMag(1, MagSensorReadingVO.Zero).Poor || GetMag(4, MagSensorReadingVO.Zero).Poor;
            set
            {
                MagSensorReadingVO sensor = Mags.FirstOrDefault(s => s.SlotId == 1 || s.SlotId == 4);
                if(sensor != null)
                    sensor.Poor = value;
            }
        }

        /// <summary>
        /// Default-slot flux-gate components: GetFluxGateMag never returns null, so a missing
        /// sensor reads from and writes to a throwaway instance.
        /// </summary>
        public double FluxGateX { get => GetFluxGateMag(SlotId.Default).MagX; set => GetFluxGateMag(SlotId.Default).MagX = value; }
        public double FluxGateY { get => GetFluxGateMag(SlotId.Default).MagY; set => GetFluxGateMag(SlotId.Default).MagY = value; }
        public double FluxGateZ { get => GetFluxGateMag(SlotId.Default).MagZ; set => GetFluxGateMag(SlotId.Default).MagZ = value; }
        public double FluxGateMagnitude { get => GetFluxGateMag(SlotId.Default).Magnitude; set => GetFluxGateMag(SlotId.Default).Magnitude = value; }
        public List<FluxGateSensorReadingVO> FluxGateMags { get => _fluxGateMags; set => _fluxGateMags = value; }

        /// <summary>
        /// Falls back to defaultSr, and when that is also null, to a new FluxGateSensorReadingVO
        /// that is not in the list, so the result is never null.
        /// </summary>
        public FluxGateSensorReadingVO GetFluxGateMag(int slotId, FluxGateSensorReadingVO defaultSr = null)
        {
            return FluxGateMags.FirstOrDefault(s => s.SlotId == slotId, defaultSr) ?? new FluxGateSensorReadingVO();
        }

        #region Equality 

        /// <summary>
        /// Compares with the shared Null sentinel using Equals; MagReadingVO does not override
        /// Equals, so the rule comes from the base type.
        /// </summary>
        public override bool IsNull()
        {
            return Equals(Null);
        }
        #endregion
    }
}
