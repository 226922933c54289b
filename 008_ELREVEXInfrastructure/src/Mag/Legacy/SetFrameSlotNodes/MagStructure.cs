/*
 * Converts a legacy serialized magnetometer structure into one whose sensors are tied to nodes
 * that sit in frame slots, and answers questions about that structure's sensor layout.
 * AddSlotsAndNodes deserializes the XML. It then either moves an older ArrayFrame's slots into
 * Frame, or builds a frame from the mag type and spans via SetFrame and creates nodes with
 * InitNodes. Either way it refreshes SensorList from the online nodes and serializes the result
 * back. Frame slot offsets then drive the gradient functions, which turn readings into field
 * differences per unit distance. SensorList is the state most queries read, so it must be filled
 * before Has, HasAll or the gradient getters are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Linq;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes {

    [Serializable]
    [XmlType("MagStructure")]
    public class MagStructure_SetFrameSlotNodes {

        /// <summary>
        /// The XmlSerializer also runs this constructor before filling values from XML, so these
        /// are the defaults for any element the XML leaves out.
        /// </summary>
        public MagStructure_SetFrameSlotNodes() {
            HasCalculatedLongitudinalGradient = false;
            // Storage keeps a reference back to this instance, so SaveToFile writes whatever the
            // structure holds at call time.
            Storage = new XmlFileStorage<MagStructure_SetFrameSlotNodes>() { FilePath = "MagStructure.xml", PayLoad = this };
            SensorList = new SensorList();
            Vehicle = Vehicle.Boat;
            ConnectionCount = 1;
            DefaultLayback = 15.5;
        }
        public double XmlVersion;
        public List<double> SampleRates { get; set; } = new List<double>() { 0.2, 0.3, 1, 2, 4 };
        [XmlIgnore]
        public bool HasBlackTransceiver => false;
        /// <summary>
        /// A PodArray defaults to 10 and every other mag type to 2.
        /// </summary>
        public double DefaultSampleRate => MagType == MagType.PodArray ? 10 : 2;
        public double DefaultLayback { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageSource { get; set; }
        public string GpsImageSource { get; set; }
        public ArrayFrame ArrayFrame { get; set; }
        public Frame Frame { get; set; } = new Frame();
        public NodeList NodeList { get; set; } = new NodeList();
        [XmlIgnore]
        public bool AllowAutomaticCommands { get; set; } = true;
        public int ConnectionCount { get; set; }
        public MagType MagType { get; set; }
        public Vehicle Vehicle { get; set; }
        public bool HasAuv {
            get => Vehicle.IsAutonomous;
            // Setting false always resets to Boat; setting true turns any vehicle into Auv except
            // a Drone, which is left as is.
            set {
                if(value == false) {
                    Vehicle = Vehicle.Boat;
                    return;
                }
                if(Vehicle != Vehicle.Drone)
                    Vehicle = Vehicle.Auv;
            }
        }

        public void UpdateSensorListFromNodes() {
            // Only online nodes whose SlotId appears among the current Frame's slot ids
            // contribute. A node with no slot reports SlotId 0, so it is included only when the
            // frame has a slot 0. Sensors already in SensorList are kept, and new ones go through
            // AddDistinct.
            var frameSlots = Frame.Slots.Select(s => s.Id).ToList();
            foreach(Node node in NodeList.OnlineNodes.Where(n => frameSlots.Contains(n.SlotId))) {
                SensorList.AddDistinct(node.Sensors.ToList());
            }
        }

        /// <summary>
        /// Needs both a FluxGateMag and an Imu anywhere in SensorList, not necessarily in the same
        /// slot.
        /// </summary>
        public bool HasVectorMag => Has(SensorType.FluxGateMag) && Has(SensorType.Imu);

        public bool IsGradiometer { get; set; }

        [XmlIgnore]
        public bool IsMagnetometer => !IsGradiometer;

        [XmlIgnore]
        public bool IsSeaSPYGradiometer => MagType == MagType.SeaSPY && IsGradiometer;
        [XmlIgnore]
        public bool IsHorizontalGradiometer => IsSeaSPYGradiometer && HasHorizontalGradient;
        [XmlIgnore]
        public bool IsLongitudinalGradiometer => IsSeaSPYGradiometer && HasLongitudinalGradient;

        /// <summary>
        /// HasAll looks at slot ids of sensors of any type, so this holds for a SeaQuest or
        /// SeaQuest2 with some sensor in each of slots 4, 2, 1 and 5.
        /// </summary>
        public bool Is4SensorSeaQuest => (MagType == MagType.SeaQuest || MagType == MagType.SeaQuest2) && HasAll(new[] { 4, 2, 1, 5 });

        public double HorizontalSpan { get; set; }
        public double VerticalSpan { get; set; }
        public double LongitudinalSpan { get; set; }

        public bool IsLongitudinalSpanUnknown { get; set; }

        public List<SensorType> Sensors { get; set; }

        public SensorList SensorList { get; set; }

        /// <summary>
        /// Returns the rewritten element, or the untouched input after telling the user when any
        /// step throws, including a missing slot in InitNodes.
        /// </summary>
        public static XElement AddSlotsAndNodes(XElement xmlStructure) {
            try {
                var serializer = new XmlSerializer(typeof(MagStructure_SetFrameSlotNodes));
                // The XmlType attribute lets this class read elements named MagStructure.
                MagStructure_SetFrameSlotNodes structure = (MagStructure_SetFrameSlotNodes)serializer.Deserialize(new StringReader(xmlStructure.ToString()));
                
                // A structure flagged autonomous but lacking a Pressure sensor is treated as a
                // Drone.
                if(structure.HasAuv && !structure.SensorList.Has(SensorType.Pressure)) 
                    structure.Vehicle = Vehicle.Drone;

                // New-style path: slots come from ArrayFrame and nodes already exist in the XML.
                if(structure?.ArrayFrame?.Slots != null && structure.ArrayFrame?.Slots?.Any() == true) {

                    structure.Frame.Name = structure.ArrayFrame.Name;
                    foreach(Slot slot in structure.ArrayFrame.Slots) {
                        // The slot id is the numeric value of its Position, which is what nodes
                        // and sensors match against below.
                        slot.Id = (int)slot.Position;
                        structure.Frame.Slots.Add(slot);

                    }

                    foreach(Node node in structure.NodeList) {
                        // Ids and serial numbers become the node's list index, e.g. the third node
                        // gets Id 2 and SerialNumber "2".
                        node.Id = structure.NodeList.IndexOf(node);
                        //using old style serial numbers.
                        node.SerialNumber = node.Id.ToString();
                        if(node.Slot != null) {
                            // Re-points the node to the matching Frame slot so it shares that slot
                            // object; the Slot setter frees the old slot and marks this one used.
                            // If no slot matches, the node's slot becomes null and its SlotId
                            // reads 0, which the loop below then copies into each sensor.
                            Slot slot = structure.Frame.Slots.FirstOrDefault(s => s.Id == (int)node.Slot.Position);
                            node.Slot = slot;

                            foreach(Sensor sensor in node.Sensors) {
                                sensor.Node = node;
                                sensor.SlotId = node.SlotId;
                            }
                        }
                    }

                    // Must follow the node and slot wiring, because it filters nodes by the
                    // Frame's slot ids.
                    structure.UpdateSensorListFromNodes();
                }
                else {
                    // Old-style path: only a flat sensor list exists, so each sensor's slot id is
                    // taken from its Position before a frame and nodes are built around it.
                    foreach(var sensor in structure.SensorList) {
                        sensor.SlotId = (int)sensor.Position;
                    }

                    //creating this slot is important for setting frame dimensions
                    SetFrame(structure);
                    // Runs after SetFrame because each sensor group needs a frame slot with its
                    // id, otherwise it throws.
                    InitNodes(structure);
                    structure.UpdateSensorListFromNodes();
                }

                // When a preset matches, its display fields replace the stored ones; the sensor
                // layout is left alone.
                var legacyPreset = LegacyPreset.GetLegacyPresetFromStructure(structure);
                if(legacyPreset != null) {
                    structure.Name = legacyPreset.Name;
                    structure.Description = legacyPreset.Description;
                    structure.ImageSource = legacyPreset.ImageSource;
                    structure.GpsImageSource = legacyPreset.GpsImageSource;
                }


                // Round-trips through UTF-8 XML text to hand the caller an XElement of the
                // converted structure.
                var ms = new MemoryStream();
                var seria = new XmlSerializer(typeof(MagStructure_SetFrameSlotNodes));
                seria.Serialize(ms, structure);
                ms.Position = 0;
                return XElement.Parse(Encoding.UTF8.GetString(ms.ToArray()));
            }
            catch(Exception) {
                User.Tell("Mag Structure for this survey failed to load.");
                return xmlStructure;
            }
        }

        //sets a predefined frame that matches the structure
        public static void SetFrame(MagStructure_SetFrameSlotNodes stru) {

            // Frame choice here depends on the slot ids of Mag sensors only; other sensor types do
            // not affect it.
            if(stru.IsSeaSPYGradiometer) {
                // Mag sensors all in slots 3 or 4 give the longitudinal frame, with slot 3 at the
                // origin and slot 4 LongitudinalSpan along Y.
                if(stru.SensorList.Where(s => s.Type == SensorType.Mag).Select(s => s.SlotId).All(sId => sId == 3 || sId == 4)) {
                    stru.Frame = Frame.SeaSpyLongitudinalGrad;
                    //change the offset for this case
                    stru.Frame.SetSlotOffset(3/*SensorPosition.Fore*/, new Offset3D(0, 0, 0));
                    stru.Frame.SetSlotOffset(4/*SensorPosition.Aft*/, new Offset3D(0, stru.LongitudinalSpan, 0));
                }
                // This check runs even after the longitudinal case, and it wins when all Mag
                // sensors are in slots 1 and 2. With no Mag sensors at all, both All calls are
                // true, so the horizontal frame is the one kept.
                if(stru.SensorList.Where(s => s.Type == SensorType.Mag).Select(s => s.SlotId).All(sId => sId == 1 || sId == 2)) {
                    stru.Frame = Frame.SeaSpyHorizontalGrad;
                    //change the offset for this case
                    stru.Frame.SetSlotOffset(2/*SensorPosition.Port*/, new Offset3D(-stru.HorizontalSpan / 2, 0, 0));
                    stru.Frame.SetSlotOffset(1/*SensorPosition.Starboard*/, new Offset3D(stru.HorizontalSpan / 2, 0, 0));
                    return;
                }
            }
            else if(stru.MagType == MagType.SeaQuest) {
                // handle 'old' seaquest geometries
                if(Math.Abs(stru.HorizontalSpan - 2) < 0.01) {
                    // large
                    if(Math.Abs(stru.VerticalSpan - 0.75) < 0.01) {
                        // 0.75
                        stru.Frame = Frame.SeaQuestLarge;
                    }
                    else {
                        // 0.5
                        stru.Frame = Frame.SeaQuestLarge_Legacy;
                    }
                }
                else if(Math.Abs(stru.HorizontalSpan - 1.5) < 0.01) {
                    // standard long
                    switch(Math.Abs(stru.VerticalSpan)) {
                        // Unlike the span-2 branch above, which compares VerticalSpan to 0.75
                        // within 0.01, this switch matches VerticalSpan exactly. With
                        // HorizontalSpan 1.5, a VerticalSpan of 0.75 gives SeaQuestStandard, while
                        // 0.7501 matches no case and the frame stays as deserialized.
                        case 0.5:
                            stru.Frame = Frame.SeaQuestShort;
                            break;
                        case 0.75:
                            stru.Frame = Frame.SeaQuestStandard;
                            break;
                        case 0.8:
                            stru.Frame = Frame.SeaQuestStandard_Legacy;
                            break;
                        default:
                            break;
                    }
                }
                // Checked on its own after the span branches: HorizontalSpan 1.0 and VerticalSpan
                // 0.5, each within 0.01, select the compact frame. Spans matching none of these
                // checks leave Frame as it was.
                if(Math.Abs(stru.HorizontalSpan - 1.0) < 0.01 && Math.Abs(stru.VerticalSpan - 0.5) < 0.01) {
                    stru.Frame = Frame.SeaQuestCompact_Legacy;
                }
            }
            else if(stru.MagType == MagType.SeaQuest2) {
                // A SeaQuest2 gets this one predefined frame whatever its spans.
                stru.Frame = Frame.SeaQuest2;
            }
            else {
                //this init conducted for "other" items (eg. pressure/altimeter etc...)
                var stru_frame = new Frame() { Name = stru.MagType.ToString() };
                // Builds one slot per Mag sensor from its slot id and offset; whether a repeated
                // slot id is skipped depends on how Slot compares.
                foreach(var sensor in stru.SensorList.Where(s => s.Type == SensorType.Mag)) {
                    var slot = new Slot { Id = sensor.SlotId, Offset = sensor.Offset };
                    if(!stru_frame.Slots.Contains(slot)) stru_frame.Slots.Add(slot);
                }
                stru.Frame = stru_frame;
            }
        }

        /// <summary>
        /// Creates a node for every frame slot that holds sensors, when the structure has no nodes yet.
        /// </summary>
        /// <param name="stru"></param>
        /// <exception cref="Exception"></exception>
        public static void InitNodes(MagStructure_SetFrameSlotNodes stru) {
            // Existing nodes are kept as they are; nodes are only built for a structure that has
            // none.
            if(stru.NodeList.Count == 0) {
                // One node per distinct sensor slot id, e.g. sensors in slots 0, 0 and 5 give
                // nodes 0 and 5.
                foreach(var sensorsInSlot in stru.SensorList.GroupBy(s => s.SlotId).ToList()) {
                    var slot = stru.Frame.Slots.FirstOrDefault(s => s.Id == sensorsInSlot.Key);
                    if(slot is null)
                        throw new Exception($"struc: {stru.Name} with frame {stru.Frame.Name} doesn't have slot {sensorsInSlot.Key}");

                    // Assigning Slot through the initializer marks the frame slot as used.
                    var node = new Node() { Id = slot.Id, Name = slot.Id.ToString(), SerialNumber = slot.Id.ToString(), IsOnline = true, Slot = slot };
                    stru.NodeList.Add(node);

                    foreach(var sensor in sensorsInSlot.ToList()) {
                        // AddSensor refuses a second sensor of a type already in the node, and
                        // that refusal is ignored here, so such a sensor gets no node.
                        node.AddSensor(sensor);
                    }
                }
            }
        }

        public bool Has(SensorType sensorType)
            => SensorList.Contains(sensorType);

        public bool Has(SensorType sensorType, int slotId)
            => SensorList.Contains(sensorType, slotId);


        /// <summary>
        /// Same test as the overload above with the arguments swapped, defaulting to a Mag sensor.
        /// </summary>
        public bool Has(int slotId, SensorType sensorType = SensorType.Mag)
            => SensorList.Contains(sensorType, slotId);

        //gets the mag sensor of a slot
        public Sensor GetMagSensor(int slotId)
            => SensorList.FirstOrDefault(s => s.Type == SensorType.Mag && s.SlotId == slotId);

        //checks if this structure has sensors in all the given slots
        public bool HasAll(IEnumerable<int> requiredSensorPositions)
        {
            List<int> required = requiredSensorPositions.ToList();
            List<int> positions = SensorList.Select(s => s.SlotId).ToList();
            // Intersect drops duplicates, so the required slots must be distinct. For {4, 2, 1, 5}
            // against sensor slots {0, 1, 2, 4, 5}, the intersection has 4 items and the result is
            // true. {4, 4} can never match, because its intersection has at most 1 item.
            return required.Intersect(positions).Count() == required.Count();
        }


        public string ToXmlString()
            => SerializeToXmlString(this);

        /// <summary>
        /// Any exception from storage is swallowed and reported only as false.
        /// </summary>
        public bool SaveToFile() {
            try {
                Storage.SaveToFile();
            }
            catch { return false; }
            return true;
        }

        public bool SaveToFile(string fileName) {
            try {
                Storage.SaveToFile(fileName);
            }
            catch { return false; }
            return true;
        }

        public static string SerializeToXmlString(object value) {
            var ms = new MemoryStream();
            var writer = new StreamWriter(ms);
            var serializer = new XmlSerializer(value.GetType());
            serializer.Serialize(writer, value);
            // Closing the writer flushes its buffered text into ms, which must happen before the
            // buffer is read.
            writer.Close();

            // GetBuffer returns the whole internal array, which can run past the written bytes
            // with zeros; Trim('\0') strips those from the decoded text.
            var buffer = ms.GetBuffer();
            return System.Text.Encoding.UTF8.GetString(buffer).Trim('\0');
        }

        /// <summary>
        /// A null or empty sensor list counts as undefined.
        /// </summary>
        public bool IsDefined()
            => SensorList != null && SensorList.Count != 0;

        public bool HasWingSpanOptions { get; set; }

        [XmlIgnore]
        public bool IsBoregrad => MagType == MagType.SeaQuest && Has(6, SensorType.Mag) && Has(7, SensorType.Mag);

        [XmlIgnore]
        public bool HasHorizontalGradient => Has(2, SensorType.Mag) && Has(1, SensorType.Mag);

        /// <summary>
        /// Either slot 5 or slot 6 holding a Mag sensor is enough.
        /// </summary>
        [XmlIgnore]
        public bool HasVerticalGradient => Has(5, SensorType.Mag) || Has(6, SensorType.Mag);

        /// <summary>
        /// A gradiometer qualifies with a Mag sensor in slot 4, or when the gradient is flagged as
        /// calculated; that flag is not serialized and the constructor sets it false.
        /// </summary>
        [XmlIgnore]
        public bool HasLongitudinalGradient => IsGradiometer && ((Has(4, SensorType.Mag) || HasCalculatedLongitudinalGradient));



        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a strength above 90 always passes and 81 to 90
        /// passes only when gradCondition is false. For example, 95 with true passes, 85 with false
        /// passes, 85 with true fails, and 80 always fails.
        /// </summary>
        public static bool IsGoodSignal(int strength, bool gradCondition)
            => strength > 90 || strength > 80 && gradCondition == false;


        [XmlIgnore]
        public bool HasTotalGradient => HasHorizontalGradient && HasLongitudinalGradient && HasVerticalGradient;

        /// <summary>
        /// A reading fails if it is deleted, falls outside selectedRange, or if any Mag sensor's
        /// slot has a weak signal in the matching strength field.
        /// </summary>
        public bool IsGoodReading(DateRange selectedRange, MagReadingVO mr) {
            if(mr.Deleted != null) return false;

            if(selectedRange.Contains(mr.ReadingTime) == false)
                return false;

            // Slots 0 and 3 use the main strength, 5 and 6 the vertical one, 4 and 7 the aft one,
            // 1 starboard and 2 port; any other slot id passes. The Select is lazy, so the checks
            // run inside Any, which stops at the first failing slot.
            var sensorTest = SensorList.Where(s => s.Type == SensorType.Mag).Select(s => s.SlotId).Select(sId => {
                switch(sId) {
                    case 0: return IsGoodSignal(mr.SignalStrength, mr.GradientCondition);
                    case 3: return IsGoodSignal(mr.SignalStrength, mr.GradientCondition);
                    case 5: return IsGoodSignal(mr.VerticalSignalStrength, mr.VerticalGradientCondition);
                    case 1: return IsGoodSignal(mr.StarboardSignalStrength, mr.StarboardGradientCondition);
                    case 2: return IsGoodSignal(mr.PortSignalStrength, mr.PortGradientCondition);
                    case 4: return IsGoodSignal(mr.AftSignalStrength, mr.AftGradientCondition);
                    case 7: return IsGoodSignal(mr.AftSignalStrength, mr.AftGradientCondition);
                    case 6: return IsGoodSignal(mr.VerticalSignalStrength, mr.VerticalGradientCondition);
                    default: return true;
                }
            });
            // With no Mag sensors nothing is tested and the reading passes.
            if(sensorTest.Any(r => r == false))
                return false;

            return true;
        }


        [XmlIgnore]
        public bool HasInternalGPS => Has(SensorType.GPS);


        [XmlIgnore]
        public bool IsSeaSPY => MagType == MagType.SeaSPY;


        #region private
        [XmlIgnore]
        protected XmlFileStorage<MagStructure_SetFrameSlotNodes> Storage { get; set; }


        [XmlIgnore]
        public bool HasCalculatedLongitudinalGradient { get; set; }

        /// <summary>
        /// Builds a single-sensor SeaSPY with Mag, Pressure and Altimeter in slot 0 on the
        /// predefined SeaSpy frame.
        /// </summary>
        public static MagStructure_SetFrameSlotNodes GetDefault() {
            var magStructure = new MagStructure_SetFrameSlotNodes() {
                Name = "SeaSPY/Explorer",
                Description = "Single Sensor Magnetometer",
                ImageSource = "SeaSPY.png",
            };
            magStructure.SensorList = new SensorList(new List<Sensor>() {
                new Sensor(0, SensorType.Mag),
                new Sensor(0, SensorType.Pressure),
                new Sensor(0, SensorType.Altimeter)
            });
            magStructure.MagType = MagType.SeaSPY;
            magStructure.IsGradiometer = false;
            magStructure.Frame = Frame.SeaSpy;
            // NodeList is still empty here, so this call adds no sensors and SensorList stays as
            // set above.
            magStructure.UpdateSensorListFromNodes();
            return magStructure;
        }

        protected static MagStructure_SetFrameSlotNodes BaseStation { get; set; }

        /// <summary>
        /// Created on the first call and cached in a static property, so every caller shares and
        /// can change the same instance.
        /// </summary>
        public static MagStructure_SetFrameSlotNodes GetBaseStation() {
            if(BaseStation == null) {
                BaseStation = new MagStructure_SetFrameSlotNodes { IsGradiometer = false };
                // The constructor already made an empty SensorList, so the Mag sensor goes into
                // slot 0 of that list.
                BaseStation.SensorList.Add(new Sensor(0, SensorType.Mag));
            }
            return BaseStation;
        }

        /// <summary>
        /// Uses the first sensor of any type in each slot and the offset of its node's slot, so
        /// each of those sensors must have a node with a slot.
        /// </summary>
        public double GetSensorSpan(int slotId1, int slotId2)
            => SensorList.FirstOrDefault(s => s.SlotId == slotId2).Node.Slot.Offset.DistanceTo(SensorList.FirstOrDefault(s => s.SlotId == slotId1).Node.Slot.Offset);

        public Func<MagReadingVO, double> GetGradientFn(int slotId1, int slotId2) {

            // Only Mag sensors count; a missing one, or the same sensor for both slots, yields a
            // function that always returns 0.
            Sensor z1 = GetMagSensor(slotId1);
            Sensor z2 = GetMagSensor(slotId2);

            if(z1 == null || z2 == null || ReferenceEquals(z1, z2)) return mr => 0;

            var d = z1.Node.Slot.Offset.DistanceTo(z2.Node.Slot.Offset);

            // A zero distance gives a zero factor instead of infinity. For offsets 2 apart and
            // fields 50010 and 50000, the gradient is 0.5 × 10 = 5 per unit distance.
            var invD = (d == 0) ? 0 : 1 / d;
            // NaN is passed to GetField as the fallback value for each slot.
            return mr => invD * (mr.GetField(slotId1, double.NaN) - mr.GetField(slotId2, double.NaN));

        }

        public Func<MagReadingVO, double> GetVerticalGradientFn() {
            // Distance and factor are computed once here and captured by the returned lambda, so
            // it reflects the offsets at the time of this call.
            double localDz = 0;
            Func<MagReadingVO, double> localTvg = mr => 0;
            Sensor verticalSensor = GetMagSensor((int)SensorPosition.Vertical);
            if(verticalSensor == null) return localTvg;

            // Vertical spacing is measured on Z against the starboard sensor, falling back to
            // port; without either, the function stays 0.
            Sensor sensor2 = GetMagSensor((int)SensorPosition.Starboard) ?? GetMagSensor((int)SensorPosition.Port);
            if(sensor2 != null) {
                localDz = Math.Abs(verticalSensor.Node.Slot.Offset.Z - sensor2.Node.Slot.Offset.Z);
                var invDz = (localDz == 0) ? 0 : 1 / localDz;

                // Fore field minus vertical field, scaled by the inverse Z spacing.
                localTvg = mr => invDz * (mr.GetForeField() - mr.VerticalField);
            }

            return localTvg;
        }


        public Func<MagReadingVO, double> GetLongitudinalGradientFn() {
            double localDx = 0;
            Func<MagReadingVO, double> localTlg = mr => 0;
            Sensor aftSensor = GetMagSensor((int)SensorPosition.Aft);
            if(aftSensor == null) return localTlg;

            // Spacing is taken on Y against starboard, then port, then fore, whichever Mag sensor
            // is found first.
            Sensor sensor2 = GetMagSensor((int)SensorPosition.Starboard) ?? GetMagSensor((int)SensorPosition.Port) ?? GetMagSensor((int)SensorPosition.Fore);
            if(sensor2 != null) {
                localDx = Math.Abs(aftSensor.Node.Slot.Offset.Y - sensor2.Node.Slot.Offset.Y);
                var invDy = (localDx == 0) ? 0 : 1 / localDx;
                // Fore field minus aft field over that Y spacing; e.g. a Y spacing of 4 and a
                // difference of 8 gives 2.
                localTlg = mr => (invDy * (mr.GetForeField() - mr.AftField));
            }

            return localTlg;
        }

        public Func<MagReadingVO, double> GetTotalGradientFn() {
            Sensor portSensor = GetMagSensor((int)SensorPosition.Port);
            Sensor starboardSensor = GetMagSensor((int)SensorPosition.Starboard);
            Sensor verticalSensor = GetMagSensor((int)SensorPosition.Vertical);
            Sensor aftSensor = GetMagSensor((int)SensorPosition.Aft);

            // All four Mag sensors are required, otherwise the function is 0.
            if(portSensor is null
                    || starboardSensor is null
                    || verticalSensor is null
                    || aftSensor is null) return mr => 0;

            // X spacing is port to starboard, while the Y and Z spacings are both measured from
            // the port sensor.
            var dx = Math.Abs(portSensor.Node.Slot.Offset.X - starboardSensor.Node.Slot.Offset.X);
            var dy = Math.Abs(aftSensor.Node.Slot.Offset.Y - portSensor.Node.Slot.Offset.Y);
            var dz = Math.Abs(verticalSensor.Node.Slot.Offset.Z - portSensor.Node.Slot.Offset.Z);

            var invDx = (dx == 0) ? 0 : 1 / dx;
            var invDy = (dy == 0) ? 0 : 1 / dy;
            var invDz = (dz == 0) ? 0 : 1 / dz;

            return mr => {
                var tpg = invDx * (mr.PortField - mr.StarboardField);
                var tfg = invDy * (mr.GetForeField() - mr.AftField);
                var tvg = invDz * (mr.GetForeField() - mr.VerticalField);


                // The three components combine as a vector length, e.g. 3, 0 and 4 give 5.
                var tg = Math.Sqrt((tfg * tfg) + (tpg * tpg) + (tvg * tvg));
                return tg;
            };
        }
        #endregion
        /// <summary>
        /// Static, so XmlSerializer does not write it; XmlVersion is the field that travels in the
        /// XML.
        /// </summary>
        public static double Version = 1;
    }

    /// <summary>
    /// Node holding sensors, placed in a frame slot
    /// </summary>
    [Serializable]
    public class Node {

        /// <summary>
        /// Backing field for Slot; change it only through the property so the IsUsed flags stay in
        /// step.
        /// </summary>
        Slot _slot;

        public int Id { get; set; }

        public string SerialNumber { get; set; } = "";

        public string Name { get; set; } = "";

        public SensorPosition Position { get; set; }

        public List<SensorType> EnabledSensorTypes { get; set; } = new List<SensorType>();

        public byte EnabledSensorFlag => MagArraySensorFlag.GetSensorByte(EnabledSensorTypes);

        public bool IsLedOn { get; set; }

        public bool IsMaster { get; set; }

        public bool IsOnline { get; set; }

        public Node() { }
        /// <summary>
        /// Nodes made this way start online.
        /// </summary>
        public Node(string serialNumber, List<SensorType> sensorTypes, bool isMaster = false) {
            SerialNumber = serialNumber;
            EnabledSensorTypes = sensorTypes;
            IsMaster = isMaster;
            IsOnline = true;
        }


        /// <summary>
        /// marks the previous slot as unused and the new one as used
        /// </summary>
        public Slot Slot {
            get => _slot;
            set {
                // The previous slot is freed before the new one is claimed. Clearing the slot sets
                // every sensor's SlotId to -1, while the node's own SlotId then reads 0.
                if(_slot != null) _slot.IsUsed = false;
                _slot = value;
                if(_slot != null) _slot.IsUsed = true;
                else foreach(Sensor sensor in Sensors) { sensor.SlotId = -1; }
            }
        }
        /// <summary>
        /// Reads 0 when there is no slot, the same value as a real slot 0.
        /// </summary>
        public int SlotId => Slot?.Id ?? 0;

        public SensorList Sensors { get; set; } = new SensorList();

        /// <summary>
        /// Adds the sensor unless one of its type is already present
        /// </summary>
        public bool AddSensor(Sensor sensor) {
            // Only one sensor per type; a duplicate returns false and is not linked to this node.
            if(Sensors.Has(sensor.Type)) return false; //check for duplicates
            sensor.Node = this;
            Sensors.Add(sensor);
            return true;
        }

        public bool EnableSensor(SensorType type) {
            // Changes only the first sensor of that type, returning false when there is none.
            var sensor = Sensors.FirstOrDefault(s => s.Type == type);
            if(sensor == null) return false;
            sensor.IsEnabled = true;
            return true;
        }

        public bool DisableSensor(SensorType type) {
            var sensor = Sensors.FirstOrDefault(s => s.Type == type);
            if(sensor == null) return false;
            sensor.IsEnabled = false;
            return true;
        }
    }
}
