/*
 * Holds the configuration of a magnetometer survey instrument: a frame of slots, nodes placed in
 * those slots, a sensor list built from the nodes, the vehicle type and the communication
 * protocols. Capability flags such as the gradient properties are read from which slots hold a Mag
 * sensor in SensorList. XML is the persistence and copy format: ToXmlString and FromString
 * round-trip the object, and after loading, FromString reconnects each node to its frame slot and
 * each sensor to its node before rebuilding SensorList. The gradient methods read slot offsets
 * once and return closures that turn each MagReadingVO into a gradient value.
 */
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.MagArray;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure
{
    // When adding new properties to this, be sure to check the Fromstring function to see if it requires updating.

    [Serializable]
    public class MagStructure : IMagStructure
    {
        /// <summary>
        /// Static, so XmlSerializer never writes it; only the instance field XmlVersion is part of
        /// the saved XML.
        /// </summary>
        public static double Version = 1.0;
        public double XmlVersion;

        /// <summary>
        /// XmlSerializer runs this parameterless constructor before applying XML values, so these
        /// are the defaults for anything the XML omits. Storage is bound to this instance, so
        /// SaveToFile() writes this object to "MagStructure.xml" unless another path is given.
        /// </summary>
        public MagStructure()
        {
            HasCalculatedLongitudinalGradient = false;
            Storage = new XmlFileStorage<MagStructure>
            {
                FilePath = "MagStructure.xml",
                PayLoad = this
            };
            SensorList = new SensorList();
            Vehicle = Vehicle.Boat;
            ConnectionCount = 1;
            DefaultLayback = 15.5;
        }

        #region light weight


        /// <summary>
        /// Constant: this structure never reports a black transceiver.
        /// </summary>
        [XmlIgnore] public bool HasBlackTransceiver => false;

        public delegate bool Filter(MagStructure struc);

        public NodeList NodeList { get; set; } = new();

        public List<double> SampleRates { get; set; } = new List<double> { 0.2, 0.3, 1.0, 2.0, 4.0 };

        /// <summary>
        /// Clears first, so sensors from nodes that are now offline or have no slot disappear;
        /// UpdateSensorListFromOnlineNodes on its own only adds.
        /// </summary>
        public void RebuildSensorListFromOnlineNodes()
        {
            SensorList.Clear();
            UpdateSensorListFromOnlineNodes();
        }

        /// <summary>
        /// Sums the counts returned by AddDistinct for each online node whose slot is not
        /// SlotId.None; an empty NodeList returns 0 at once.
        /// </summary>
        public int UpdateSensorListFromOnlineNodes()
        {
            var count = 0;
            if (!NodeList.Any())
            {
                return count;
            }
            foreach (var node in NodeList.OnlineNodes.Where(n => n.SlotId != SlotId.None))
            {
                count += SensorList.AddDistinct(node.Sensors);
            }
            return count;
        }

        public void SaveFrameToFile()
        {
            SaveFrameToFile(Frame);
        }

        public void SaveFrameToFile(Mag.Frame frame)
        {
            // Fixed file name, so each save replaces the previous frame; GetLastFrameFromFile
            // reads the same path.
            var filePath = Path.Combine(AppPath.GetMagArraySettingsFolder(), "LastFrameConfig.xml");
            XmlFileStorage<Mag.Frame>.SaveToFile(filePath, frame);
        }

        public static Mag.Frame GetLastFrameFromFile()
        {
            var frameStorage = new XmlFileStorage<Mag.Frame>();
            var filePath = Path.Combine(AppPath.GetMagArraySettingsFolder(), "LastFrameConfig.xml");
            var frame = frameStorage.LoadFromFile(filePath);
            // A loaded frame with no slots counts as "nothing saved", so callers must handle a
            // null result.
            if (!frame.Slots.Any())
            {
                return null;
            }
            return frame;
        }

        #endregion light weight

        #region properties

        /// <summary>
        /// PodArray gets 10; every other type gets 2 (the float literal widens to double).
        /// </summary>
        public double DefaultSampleRate => MagType == MagType.PodArray ? 10 : 2f;

        public int Id { get; set; }
        public string Name { get; set; }

        public string Description { get; set; }

        public string ImageSource { get; set; }
        public string GpsImageSource { get; set; }

        public bool HasWingSpanOptions { get; set; }

        /// <summary>
        /// Has(int) defaults to SensorType.Mag, so these slot checks mean "a magnetometer sits in
        /// this slot".
        /// </summary>
        [XmlIgnore] public bool IsBoregrad => MagType == MagType.SeaQuest && Has(6) && Has(7);

        [XmlIgnore] public bool HasHorizontalGradient => Has(2) && Has(1);
        [XmlIgnore] public bool HasVerticalGradient => Has(5) || Has(6);
        /// <summary>
        /// The flag HasCalculatedLongitudinalGradient can stand in for a slot-4 magnetometer, but
        /// only on a gradiometer.
        /// </summary>
        [XmlIgnore] public bool HasLongitudinalGradient => IsGradiometer && (Has(4) || HasCalculatedLongitudinalGradient);

        /// <summary>
        /// Strictly greater than: 91 always passes, 85 passes only when gradCondition is false, 80
        /// always fails.
        /// </summary>
        public static bool IsGoodSignal(int strength, bool gradCondition)
        {
            return strength > 90 || (strength > 80 && !gradCondition);
        }

        [XmlIgnore] public bool HasTotalGradient => HasHorizontalGradient && HasLongitudinalGradient && HasVerticalGradient;

        /// <summary>
        /// Deleted readings and readings outside the range fail first. Each Mag slot is then
        /// checked against its own channel: slots 0 and 3 share the main signal, 5 and 6 the
        /// vertical, 4 and 7 the aft. Unlisted slots pass, and a list with no Mag sensors accepts
        /// every reading that survives the first two checks.
        /// </summary>
        public bool IsGoodReading(DateRange selectedRange, MagReadingVO mr)
        {
            if (mr.Deleted != null)
            {
                return false;
            }
            if (!selectedRange.Contains(mr.ReadingTime))
            {
                return false;
            }
            foreach (var slotId in SensorList.Where(s => s.Type == SensorType.Mag).Select(s => s.SlotId))
            {
                bool goodReading;
                switch (slotId)
                {
                    case 0: goodReading = IsGoodSignal(mr.SignalStrength, mr.GradientCondition); break;
                    case 3: goodReading = IsGoodSignal(mr.SignalStrength, mr.GradientCondition); break;
                    case 5: goodReading = IsGoodSignal(mr.VerticalSignalStrength, mr.VerticalGradientCondition); break;
                    case 1: goodReading = IsGoodSignal(mr.StarboardSignalStrength, mr.StarboardGradientCondition); break;
                    case 2: goodReading = IsGoodSignal(mr.PortSignalStrength, mr.PortGradientCondition); break;
                    case 4: goodReading = IsGoodSignal(mr.AftSignalStrength, mr.AftGradientCondition); break;
                    case 7: goodReading = IsGoodSignal(mr.AftSignalStrength, mr.AftGradientCondition); break;
                    case 6: goodReading = IsGoodSignal(mr.VerticalSignalStrength, mr.VerticalGradientCondition); break;
                    default: goodReading = true; break;
                }
                if (!goodReading)
                {
                    return false;
                }
            }
            return true;
        }

        public int ConnectionCount { get; set; }

        /// <summary>
        /// With the constructor default of 1 connection this is false; it needs at least 3.
        /// </summary>
        public bool IsMultiport => ConnectionCount > 2;

        /// <summary>
        /// Protocol objects are not serialized; only the id string is saved, and it is resolved
        /// back to an object when loaded.
        /// </summary>
        [XmlIgnore] private Protocol _protocol = Protocols.Original;
        private string _protocolId = Protocols.Original.Id;

        [XmlIgnore]
        public Protocol Protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
                _protocolId = _protocol.Id;
            }
        }

        public string ProtocolId
        {
            get { return _protocolId; }
            // Setting the id also resolves the object, and the Protocol setter then overwrites
            // _protocolId with the resolved object's Id. An unknown id therefore becomes the
            // Original protocol's id rather than staying as given.
            set { _protocolId = value; SetProtocol(_protocolId); }
        }

        public void SetProtocol(string pid)
        {
            // Falls back to Original when the id has no match.
            Protocol = Protocols.GetById(pid) ?? Protocols.Original;
        }

        [XmlIgnore] private Protocol _txcvrProtocol = Protocols.TxcvrOriginal;
        private string _txcvrProtocolId = Protocols.TxcvrOriginal.Id;

        [XmlIgnore]
        public Protocol TxcvrProtocol
        {
            get { return _txcvrProtocol; }
            set
            {
                _txcvrProtocol = value;
                _txcvrProtocolId = _txcvrProtocol.Id;
            }
        }

        public string TxcvrProtocolId
        {
            get { return _txcvrProtocolId; }
            // Same pattern as ProtocolId: an unknown id is replaced by the TxcvrOriginal id.
            set { _txcvrProtocolId = value; SetTxcvrProtocol(_txcvrProtocolId); }
        }

        public void SetTxcvrProtocol(string pid)
        {
            TxcvrProtocol = Protocols.GetById(pid) ?? Protocols.TxcvrOriginal;
        }

        public MagType MagType { get; set; }

        public Vehicle Vehicle { get; set; }

        /// <summary>
        /// Setting false always forces Boat. Setting true switches to Auv unless the vehicle is a
        /// Drone, which is kept.
        /// </summary>
        public bool HasAuv
        {
            get { return Vehicle.IsAutonomous; }
            set
            {
                if (value == false)
                {
                    Vehicle = Vehicle.Boat;
                }
                else
                {
                    if (Vehicle != Vehicle.Drone) { Vehicle = Vehicle.Auv; }
                }
            }
        }

        public double DefaultLayback { get; set; }

        public bool HasVectorMag { get { return Has(SensorType.FluxGateMag) && Has(SensorType.Imu); } }

        public bool IsGradiometer { get; set; }

        [XmlIgnore] public bool IsMagnetometer => !IsGradiometer;

        [XmlIgnore] public bool IsSeaSPYGradiometer => MagType == MagType.SeaSPY && IsGradiometer;

        [XmlIgnore] public bool IsHorizontalGradiometer => IsSeaSPYGradiometer && HasHorizontalGradient;

        [XmlIgnore] public bool IsLongitudinalGradiometer => IsSeaSPYGradiometer && HasLongitudinalGradient;

        /// <summary>
        /// HasAll matches slot ids of sensors of any type, not only Mag, so the four slots only
        /// need to be occupied.
        /// </summary>
        public bool Is4SensorSeaQuest => (MagType == MagType.SeaQuest || MagType == MagType.SeaQuest2) && HasAll(new[] { 4, 2, 1, 5 });

        public List<SensorType> Sensors { get; set; }

        /// <summary>
        /// Not serialized; each new or deserialized instance gets it from the constructor.
        /// </summary>
        [XmlIgnore]
        protected XmlFileStorage<MagStructure> Storage { get; set; }

        /// <summary>
        /// Kept apart from SensorList; HasUsed reads this list, while the Has and HasEnabled
        /// methods read SensorList.
        /// </summary>
        public List<SensorTypeSlotUsage> SensorSlotUsages { get; set; } = new List<SensorTypeSlotUsage>();

        public Frame Frame { get; set; } = new Frame();

        public SensorList SensorList { get; set; }

        public DateTime Modified { get; set; }

        [XmlIgnore] public bool AllowAutomaticCommands { get; set; } = true;

        /// <summary>
        /// Not serialized, so the constructor resets it to false on every load or DeepCopy.
        /// </summary>
        [XmlIgnore] public bool HasCalculatedLongitudinalGradient { get; set; }

        /// <summary>
        /// Remembered fallback for GetDefaultMainSensorSlot when the current choice has no enabled
        /// depth sensor.
        /// </summary>
        public int LastMainDepthSensorSlotId { get; set; } = SlotId.None;

        public int LastMainAltimeterSlotId { get; set; } = SlotId.None;

        #endregion properties

        /// <summary>
        /// Builds a single-sensor SeaSPY with one node in slot 0 carrying mag, altimeter and
        /// pressure. AddNode fills SensorList, and the slot usages all point at the first slot of
        /// the preset frame.
        /// </summary>
        public static MagStructure GetDefault()
        {
            var ms = new MagStructure
            {
                Name = "SeaSPY/Explorer",
                Description = "Single Sensor Magnetometer",
                ImageSource = "SeaSPY.png",
                Frame = FramePreset.SeaSpy,
                MagType = MagType.SeaSPY,
                IsGradiometer = false
            }.AddNode(0, new[] { SensorType.Mag, SensorType.Altimeter, SensorType.Pressure });

            ms.SensorSlotUsages = new List<SensorTypeSlotUsage>
            {
                new SensorTypeSlotUsage {SensorType = SensorType.Mag, Slot = ms.Frame.Slots[0] },
                new SensorTypeSlotUsage {SensorType = SensorType.Altimeter, Slot = ms.Frame.Slots[0] },
                new SensorTypeSlotUsage {SensorType = SensorType.Pressure, Slot = ms.Frame.Slots[0] }
            };

            return ms;
        }


        /// <summary>
        /// Creates a fresh copy of the struc with no references shared with the source
        /// </summary>
        /// <returns></returns>
        public MagStructure DeepCopy()
        {
            // Fields marked XmlIgnore are not copied. They take their constructor or initializer
            // values instead (Storage rebound, AllowAutomaticCommands true,
            // HasCalculatedLongitudinalGradient false), and Protocol is rebuilt from its id.
            return FromString(ToXmlString());
        }


        /// <summary>
        /// On any failure the user is told and an empty new MagStructure is returned instead of
        /// null.
        /// </summary>
        public static MagStructure FromString(string rawXmlString)
        {
            try
            {
                var xs = new XmlSerializer(typeof(MagStructure));
                var struc = (MagStructure)xs.Deserialize(new StringReader(rawXmlString));

                foreach (var node in struc.NodeList)
                {
                    // Each node's Slot is replaced by the frame slot with the same Id, so nodes
                    // share the frame's slot objects. With no match, Slot becomes null.
                    node.Slot = struc.Frame.Slots.FirstOrDefault(sl => sl.Id == node?.Slot?.Id);
                    foreach (var sensor in node.Sensors)
                    {
                        sensor.Node = node;
                    }
                }
                // Replaces the deserialized sensor list with one built from online, slotted nodes.
                struc.RebuildSensorListFromOnlineNodes();
                return struc;
            }
            catch
            {
                User.Tell("Mag Structure for this survey failed to load.", isOnlyCounted: true);
            }
            return new MagStructure();
        }

        /// <summary>
        /// If you have changes to make to the structure of the xml. This is the way to go.
        /// </summary>
        /// <param name="xmlStructure"></param>
        /// <returns></returns>
        public static MagStructure FromXElement(XElement xmlStructure)
        {
            try
            {
                // The legacy transforms run in this order before deserializing. Unlike FromString,
                // this path does not relink slots or sensors and does not rebuild SensorList.
                xmlStructure = Mag.Legacy.SensorsToSensorList.MagStructure_SensorToSensorList.AddSensorList(xmlStructure);
                xmlStructure = Mag.Legacy.SetFrameSlotNodes.MagStructure_SetFrameSlotNodes.AddSlotsAndNodes(xmlStructure);
                var xs = new XmlSerializer(typeof(MagStructure));
                return (MagStructure)xs.Deserialize(new StringReader(xmlStructure.ToString()));
            }
            catch (Exception)
            {
                User.Tell("Mag Structure for this survey failed to load.", isOnlyCounted: true);
            }
            return new MagStructure();
        }

        public bool Has(SensorType sensorType)
        {
            return SensorList.Contains(sensorType);
        }

        public bool Has(SensorType sensorType, int slotId)
        {
            return SensorList.Contains(sensorType, slotId);
        }

        /// <summary>
        /// Argument order is reversed from the overload above; with one argument, Has(5) asks for a
        /// magnetometer in slot 5.
        /// </summary>
        public bool Has(int slotId, SensorType sensorType = SensorType.Mag)
        {
            return SensorList.Contains(sensorType, slotId);
        }

        /// <summary>
        /// Returns null when the slot holds no magnetometer; the gradient methods use that null to
        /// mean "sensor absent".
        /// </summary>
        public Sensor GetMagSensor(int slotId)
        {
            return SensorList.FirstOrDefault(s => s.Type == SensorType.Mag && s.SlotId == slotId);
        }


        /// <summary>
        /// Intersect removes duplicates, so {1, 1} gives 1 against a required count of 2 and
        /// returns false. An empty requirement returns true.
        /// </summary>
        public bool HasAll(IEnumerable<int> requiredSensorPositions)
        {
            var reqd = requiredSensorPositions.ToList();
            var actual = SensorList.Select(s => s.SlotId).ToList();
            return reqd.Intersect(actual).Count() == reqd.Count();
        }

        public string ToXmlString()
        {
            return SerializeToXmlString(this);
        }

        /// <summary>
        /// Any exception from storage is swallowed and reported as false.
        /// </summary>
        public bool SaveToFile()
        {
            try
            {
                Storage.SaveToFile();
            }
            catch
            {
                return false;
            }
            return true;

        }

        public bool SaveToFile(string fileName)
        {
            try
            {
                Storage.SaveToFile(fileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public MagStructure LoadFromFile()
        {
            // Reads from Storage.FilePath, which the constructor sets to "MagStructure.xml".
            return Storage.LoadFromFile(Storage.FilePath);
        }

        public MagStructure LoadFromFile(string filename)
        {
            return Storage.LoadFromFile(filename);
        }

        /// <summary>
        /// new StreamWriter(Stream) writes UTF-8 without a byte order mark. Close flushes the
        /// writer before the bytes are read.
        /// </summary>
        public static string SerializeToXmlString(object value)
        {
            var memoryStream = new MemoryStream();
            var writer = new StreamWriter(memoryStream);

            var serializer = new XmlSerializer(value.GetType());
            serializer.Serialize(writer, value);
            writer.Close();
            // GetBuffer returns the whole internal buffer, including unused zero bytes past the
            // written length; Trim('\0') strips them from the decoded text.
            var bytes = memoryStream.GetBuffer();
            return System.Text.Encoding.UTF8.GetString(bytes).Trim('\0');
        }

        public bool IsDefined()
        {
            return SensorList != null && SensorList.Count > 0;
        }

        protected static MagStructure BaseStation { get; set; }

        /// <summary>
        /// Built on the first call and then shared, so a change made by one caller is seen by every
        /// later caller. If Frame.GetSlot(0) finds no slot, AddNode adds nothing and the station
        /// has no sensors.
        /// </summary>
        public static MagStructure GetBaseStation()
        {
            if (BaseStation == null)
            {
                BaseStation = new MagStructure() { IsGradiometer = false };
                BaseStation.Frame = new Frame()
                {
                    Description = "Base Station",
                    Slots = new List<Slot> { new Slot(0, 0, 0) { Id = SlotId.Default } },
                };
                BaseStation.AddNode(0);
            }
            return BaseStation;
        }

        protected MagStructure AddNode(int slotId, SensorType sensorType = SensorType.Mag)
        {
            AddNode(slotId, new[] { sensorType });
            return this;
        }

        /// <summary>
        /// A missing slot leaves the structure unchanged. Both paths return this so calls can be
        /// chained, as GetDefault does.
        /// </summary>
        protected MagStructure AddNode(int slotId, SensorType[] sensorTypes)
        {
            var slot = Frame.GetSlot(slotId);
            if (slot == null)
            {
                return this;
            }
            NodeList.Add(new Node(NodeList.NextNodeId(), slot, sensorTypes));
            // and add a sensor
            InitSensorListFromNodes();

            return this;
        }

        protected MagStructure AddNode(string serialNumber, int slotId, SensorType[] sensorTypes)
        {
            var slot = Frame.GetSlot(slotId);
            if (slot == null)
            {
                return this;
            }
            NodeList.Add(new Node(NodeList.NextNodeId(), slot, sensorTypes) { SerialNumber = serialNumber });
            InitSensorListFromNodes();

            return this;
        }

        /// <summary>
        /// Unlike UpdateSensorListFromOnlineNodes, this includes offline nodes. It reads n.Slot.Id
        /// directly, so every node needs a non-null Slot.
        /// </summary>
        protected void InitSensorListFromNodes()
        {
            foreach (var node in NodeList.Where(n => n.Slot.Id != SlotId.None))
            {
                SensorList.AddDistinct(node.Sensors);
            }
        }

        /// <summary>
        /// Takes the first sensor of any type in each slot. Both slots must hold a sensor, or
        /// dereferencing the missing one throws.
        /// </summary>
        public double GetSensorSpan(int slotId1, int slotId2)
        {
            var s1 = SensorList.FirstOrDefault(s => s.SlotId == slotId1);
            var s2 = SensorList.FirstOrDefault(s => s.SlotId == slotId2);
            return s2.Node.Slot.Offset.DistanceTo(s1.Node.Slot.Offset);
        }

        /// <summary>
        /// Distance is computed once and captured. Example: slots 2 m apart with fields 50010 and
        /// 50000 give 5 per metre. A missing sensor, the same sensor, or zero distance makes the
        /// function return 0.
        /// </summary>
        public Func<MagReadingVO, double> GetGradientFn(int slotId1, int slotId2)
        {
            var s1 = GetMagSensor(slotId1);
            var s2 = GetMagSensor(slotId2);
            if (s1 == null || s2 == null || s1 == s2)
            {
                return (mr) => 0;
            }
            var distance = s1.Node.Slot.Offset.DistanceTo(s2.Node.Slot.Offset);
            var invD = distance == 0 ? 0 : 1 / distance;
            return (mr) => invD * (mr.GetField(slotId1) - mr.GetField(slotId2));
        }

        public Func<MagReadingVO, double> GetVerticalGradientFn()
        {
            var distanceToNearestLower = 0.0;
            Func<MagReadingVO, double> fn = (mr) => 0;
            // Without a slot-5 magnetometer the function always returns 0.
            var downMag = GetMagSensor(5); // top-bottom vertical sensor

            if (downMag == null)
            {
                return fn;
            }

            var upperMag = downMag;
            Sensor lowerMag = null;
            var star = GetMagSensor(1); // starboard
            var port = GetMagSensor(2); // port
            // Starboard is preferred over port as the lower partner; with neither, the zero
            // function is returned.
            lowerMag = star ?? port;
            if (lowerMag != null)
            {
                // Only the Z offsets matter. Example: Z values 0.5 and 2.0 give dz 1.5, and fore
                // field 50003 against vertical 50000 gives 2 per metre.
                distanceToNearestLower = Math.Abs(upperMag.Node.Slot.Offset.Z - lowerMag.Node.Slot.Offset.Z);
                var invDz = distanceToNearestLower == 0 ? 0 : 1 / distanceToNearestLower;
                fn = (mr) => invDz * (mr.GetForeField() - mr.VerticalField);

            }

            return fn;
        }

        public Func<MagReadingVO, double> GetLongitudinalGradientFn()
        {
            var distanceToNearestAft = 0.0;
            Func<MagReadingVO, double> fn = (mr) => 0;
            var downMag = GetMagSensor(4);

            if (downMag == null)
            {
                return fn;
            }

            var foreMag = downMag;
            Sensor aftMag = null;
            var star = GetMagSensor(1); // starboard
            var port = GetMagSensor(2); // port
            var top = GetMagSensor(3);
            // The aft partner is starboard, then port, then slot 3, taking the first that exists.
            aftMag = star ?? port ?? top;
            if (aftMag != null)
            {
                // Only the Y offsets matter. Example: Y 0 and 3 with fore 50006 and aft 50000 give
                // 2 per metre.
                distanceToNearestAft = Math.Abs(foreMag.Node.Slot.Offset.Y - aftMag.Node.Slot.Offset.Y);
                var invDy = distanceToNearestAft == 0 ? 0 : 1 / distanceToNearestAft;
                fn = (mr) => invDy * (mr.GetForeField() - mr.AftField);

            }

            return fn;
        }

        public Func<MagReadingVO, double> GetTotalGradientFn()
        {
            var star = GetMagSensor(2);
            var fore = GetMagSensor(1);
            var bottom = GetMagSensor(5); // top-bottom vertical sensor
            var aft = GetMagSensor(4); // aft

            // All four magnetometers (slots 2, 1, 5, 4) are required; otherwise the result is
            // always 0.
            if (star == null || fore == null || bottom == null || aft == null)
            {
                return (mr) => 0;
            }

            // Each axis distance is measured from the slot-2 sensor, and a zero distance drops
            // that axis to 0.
            var distanceToNearestAft = Math.Abs(aft.Node.Slot.Offset.Y - star.Node.Slot.Offset.Y);
            var distanceToNearestLower = Math.Abs(bottom.Node.Slot.Offset.Z - star.Node.Slot.Offset.Z);
            var distanceToNearestSFore = Math.Abs(fore.Node.Slot.Offset.X - star.Node.Slot.Offset.X);

            var invDx = distanceToNearestSFore == 0 ? 0 : 1 / distanceToNearestSFore;
            var invDy = distanceToNearestAft == 0 ? 0 : 1 / distanceToNearestAft;
            var invDz = distanceToNearestLower == 0 ? 0 : 1 / distanceToNearestLower;

            return (mr) =>
            {
                var dx = invDx * (mr.PortField - mr.StarboardField);
                var dy = invDy * (mr.GetForeField() - mr.AftField);
                var dz = invDz * (mr.GetForeField() - mr.VerticalField);

                // Magnitude of the three components. Example: dx 3, dy 4, dz 0 gives 5.
                return Math.Sqrt((dy * dy) + (dx * dx) + (dz * dz));
            };
        }

        [XmlIgnore] public bool HasInternalGPS => Has(SensorType.GPS);

        [XmlIgnore] public bool IsSeaSPY => MagType == MagType.SeaSPY;


        /// <summary>
        /// Get all enabled SensorSlotUsages
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SensorTypeSlotUsage> EnabledSensorsInSlot()
        {
            // Yields one usage per enabled sensor type on each online node that has a slot. The
            // query is lazy, so it reflects node state at the time it is enumerated.
            return (NodeList.OnlineNodes.Where(n => (n.SlotId != SlotId.None))
                .SelectMany(n => n.EnabledSensorTypes, (node, sensorType) => new SensorTypeSlotUsage { Slot = node.Slot, SensorType = sensorType }));
        }

        /// <summary>
        /// Returns True if this class of sensor is mapped to slots in this structure
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool HasUsed(SensorType type)
        {
            return SensorSlotUsages.Any(ssu => ssu.SensorType == type);
        }

        public bool HasEnabled(SensorType type)
        {
            return SensorList.Any(s => s.Type == type && s.IsEnabled);
        }

        public bool HasEnabled(int slotId, SensorType type)
        {
            return SensorList.Any(s => s.Type == type && s.IsEnabled && s.SlotId == slotId);
        }

        /// <summary>
        /// Each ref value is kept if still valid; otherwise it is replaced by a fallback.
        /// </summary>
        public void GetBestLastMainSensorSlots(ref int altSlotId, ref int depSlotId)
        {
            GetDefaultMainSensorSlot(SensorType.Altimeter, ref altSlotId, LastMainAltimeterSlotId);
            GetDefaultMainSensorSlot(SensorType.Pressure, ref depSlotId, LastMainDepthSensorSlotId);
        }

        /// <summary>
        /// Order: keep slotId if it has an enabled sensor of this type, else use lastSlotId if
        /// enabled there. Otherwise take the first node found by FirstWith with true, then without
        /// it, then SlotId.None. Example: the current slot is disabled and the last slot is
        /// enabled, so slotId becomes the last slot.
        /// </summary>
        private void GetDefaultMainSensorSlot(SensorType sensorType, ref int slotId, int lastSlotId)
        {
            if (HasEnabled(slotId, sensorType))
            {
                return;
            }
            if (HasEnabled(lastSlotId, sensorType))
            {
                slotId = lastSlotId;
                return;
            }
            slotId = NodeList.FirstWith(sensorType, true)?.SlotId ?? NodeList.FirstWith(sensorType)?.SlotId ?? SlotId.None;
        }
    }
}
