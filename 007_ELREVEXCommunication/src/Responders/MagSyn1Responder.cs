/*
 * Routes parsed responses from a magnetometer array to handlers that update the shared Mag model,
 * the transceiver's GPS state, the array's node list and the active protocol. HandleResponse tries
 * this class's Synapse dispatch first and hands a response to the base responder only when the
 * dispatch does not recognise its name. Reading lines become MagReadingVO objects in one of two
 * ways: a whitespace-split column walk, or a decoded base64 byte block. Both walk the online nodes
 * in order, so the node list and ReadingFormat set by the node-list and data-format responses must
 * be current before readings parse correctly. Parse failures drop the reading. They are shown to
 * the user at most once per 10 seconds, using errorTimer, which a successful parse resets.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Responses.Transceiver;
using Unity;

namespace ELREVEX.Communication.Responders
{
    /// <summary>
    /// Adds Synapse response handling on top of MagResponder. Any response name its switch does not
    /// list falls through to the base handler.
    /// </summary>
    public class MagSyn1Responder : MagResponder, IDeviceResponder
    {
        /// <summary>
        /// Throttles parse-error messages. While it runs, an error was reported less than 10000 ms
        /// ago. A successful reading resets it, so the next failure after a good reading is
        /// reported at once.
        /// </summary>
        protected Stopwatch errorTimer = new Stopwatch();

        public MagSyn1Responder(IUnityContainer container, IMag mag, IFishGPS fishGps, IGPS boatGps, ISyncMaster syncMaster, ITransceiver transceiver, IProtocolDetector protocolDetector) :
            base(container, mag, fishGps, boatGps, syncMaster, transceiver, protocolDetector)
        {
        }

        /// <summary>
        /// Because || short-circuits, base.HandleResponse runs only when HandleSyn1Response returns
        /// false, that is, when the name hit the default case.
        /// </summary>
        public override bool HandleResponse(IDeviceRO response)
        {
            return HandleSyn1Response(response) || base.HandleResponse(response);
        }

        protected bool HandleSyn1Response(IDeviceRO response)
        {
            // Validation and protocol detection run for every response, including ones the switch
            // below does not recognise and passes to the base class.
            MagResponseValidator?.Validate(response);
            ProtocolDetector.DetectProtocol(response);

            // The sampling detector sees every MagReadingRO before dispatch, timed by its receive
            // time, whichever handler then takes it.
            if (response is MagReadingRO)
            {
                Mag.SamplingDetector.OnReadingReceived(Mag.SampleRate, response.TimeReceived);
            }
            // Matching is by the ResponseName string. Each branch casts with as, so the handler
            // gets the object only when its runtime type fits the cast.
            switch (response.ResponseName)
            {
                case "MagTimeRO":
                    HandleExplorerTimeResponse(response as MagTimeRO);
                    break;

                case "ScanSensorsRO":
                    HandleScanSensorResponse(response as ScanSensorsRO);
                    break;

                // The Syn2 and Syn1 time replies share one handler through the ITimeRO interface.
                case "Syn2TimeRO":
                    HandleTimeResponse(response as ITimeRO);
                    break;

                case "Syn2VersionRO":
                    HandleSyn2VersionResponse(response as Syn2VersionRO);
                    break;

                case "SynConsRO":
                    HandleMagArrayConfigureSensorResponse(response as SynConsRO);
                    break;

                case "SynDataFormatRO":
                    HandleMagArrayDataFormatResponse(response as SynDataFormatRO);
                    break;

                case "SynGetMasterRO":
                    HandleMagArrayGetMasterRO(response as SynGetMasterRO);
                    break;

                case "SynIsMasterRO":
                    HandleMagArrayIsMasterRO(response as SynIsMasterRO);
                    break;

                case "SynLeakRO":
                    HandleMagArrayLeakRO(response as SynLeakRO);
                    break;

                case "SynNodeListRO":
                    HandleMagArrayNodeListResponse(response as SynNodeListRO);
                    break;

                case "SynNodeTerminatedRO":
                    HandleNodeTerminatedResponse(response as SynNodeTerminatedRO);
                    break;

                case "SynPowerAndGpsStatusRO":
                    HandleSyn1PowerAndGpsStatus(response as SynPowerAndGpsStatusRO);
                    break;

                case "SynPowerRO":
                    HandleSyn1PowerResponse(response as SynPowerRO);
                    break;

                case "SynReadingRO":
                    HandleSynReadingResponse(response as SynReadingRO);
                    break;

                case "SynSampleRateRO":
                    HandleMagArraySampleRateResponse(response as SynSampleRateRO);
                    break;

                case "SynSetLedRO":
                    HandleMagArraySetLedRO(response as SynSetLedRO);
                    break;

                case "SynSetSensorRO":
                    HandleMagArraySetSensorsRO(response as SynSetSensorRO);
                    break;

                // The cast type picks the HandleMagArraySampleRateResponse overload at compile
                // time. The terminal variant skips the rate remapping the SynSampleRateRO overload
                // does.
                case "SynTerminalSampleRateRO":
                    HandleMagArraySampleRateResponse(response as SynTerminalSampleRateRO);
                    break;

                case "SynTimeRO":
                    HandleTimeResponse(response as ITimeRO);
                    break;

                case "SynVersionRO":
                    HandleSynVersionResponse(response as SynVersionRO);
                    break;

                case "SynZeroPressureRO":

                    HandleMagArrayDepthZeroedResponse(response as SynZeroPressureRO);
                    break;

                // Returning false here is what lets HandleResponse offer the response to the base
                // responder.
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the three electrical readings from a sensor scan straight onto the Mag model.
        /// </summary>
        protected void HandleScanSensorResponse(ScanSensorsRO ssvo)
        {
            Mag.Voltage = ssvo.Voltage;
            Mag.Amperage = ssvo.Amperage;
            Mag.Wattage = ssvo.Wattage;
        }

        /// <summary>
        /// Marks the reported node as master in the node list, then raises the event so listeners
        /// see the new master.
        /// </summary>
        protected virtual void HandleMagArrayGetMasterRO(SynGetMasterRO rsp)
        {
            Mag.Structure.NodeList.SetMasterNode(rsp.NodeId);
            Mag.RaiseOnMasterSet();
        }

        /// <summary>
        /// Accepts the OnOffROBase base type, so any on/off reply carrying a NodeId can update
        /// power state. A null response leaves the node list unchanged.
        /// </summary>
        protected void HandleSyn1PowerResponse(OnOffROBase response)
        {
            if (response == null)
            {
                Debugger.Break();
                return;
            }

            Mag.Structure.NodeList.SetPowerState(response.NodeId, response.IsOn);
            // The node list has no event of its own here, so the change is announced through Mag
            // after the state is written.
            Mag.RaiseOnNodeListChanged();
        }

        /// <summary>
        /// Copies power figures, then sets the transceiver to one of three states. Lock implies
        /// GPS, GPS without lock clears the lock, and neither clears both. SyncPrecision and
        /// LastGpsSyncTime change only on lock, so they keep their last locked values otherwise.
        /// </summary>
        private void HandleSyn1PowerAndGpsStatus(SynPowerAndGpsStatusRO transceiverStatusResponseVo)
        {
            Mag.Voltage = transceiverStatusResponseVo.Voltage;
            Mag.Amperage = transceiverStatusResponseVo.Current;
            Mag.Wattage = transceiverStatusResponseVo.Power;

            if (transceiverStatusResponseVo.HasLock)
            {
                Transceiver.HasLock = true;
                Transceiver.HasGps = true;
                // The reported precision is in milliseconds; for example, 250 becomes a TimeSpan
                // of 0.25 s.
                Transceiver.SyncPrecision = TimeSpan.FromMilliseconds(transceiverStatusResponseVo.SyncPrecision);
                Transceiver.LastGpsSyncTime = transceiverStatusResponseVo.TimeReceived;
            }
            else if (transceiverStatusResponseVo.HasGps)
            {
                Transceiver.HasGps = true;
                Transceiver.HasLock = false;
            }
            else
            {
                Transceiver.HasGps = false;
                Transceiver.HasLock = false;
            }
        }

        /// <summary>
        /// The checksum is always taken. A missing version or the NoTxcvr marker shows as "na". The
        /// protocol is switched to Synapse1 only when its version differs, so repeated version
        /// replies do not re-issue SetApi.
        /// </summary>
        protected void HandleSynVersionResponse(SynVersionRO rsp)
        {
            Mag.FirmwareChecksum = rsp.FirmwareChecksum;

            if (rsp.FirmwareVersion == null || rsp.FirmwareVersion == FirmwareVersions.NoTxcvr)
            {
                Mag.FirmwareVersion = "na";
            }
            else
            {
                Mag.FirmwareVersion = rsp.FirmwareVersion?.ToString();
            }

            if (Mag.Structure.Protocol.Version != Protocols.Synapse1.Version)
            {
                Mag.Structure.Protocol = Protocols.Synapse1;
                CommunicationCommands.SetApi.Execute(Protocols.Synapse1);
            }
        }

        /// <summary>
        /// Same as the Synapse1 version handler but checks the NoMag marker. The SetApi command for
        /// Synapse2 is issued whenever the reported protocol version differs from the current one.
        /// </summary>
        protected void HandleSyn2VersionResponse(Syn2VersionRO rsp)
        {
            Mag.FirmwareChecksum = rsp.FirmwareChecksum;

            if (rsp.FirmwareVersion == null || rsp.FirmwareVersion == FirmwareVersions.NoMag)
            {
                Mag.FirmwareVersion = "na";
            }
            else
            {
                Mag.FirmwareVersion = rsp.FirmwareVersion?.ToString();;
            }

            if (rsp.ProtocolVersion != Mag.Structure.Protocol.Version)
            {
                CommunicationCommands.SetApi.Execute(Protocols.Synapse2);
            }
        }

        /// <summary>
        /// Records the node's terminator flag from the reply's IsOn value and announces the
        /// node-list change.
        /// </summary>
        private void HandleNodeTerminatedResponse(SynNodeTerminatedRO response)
        {
            Mag.Structure.NodeList.SetTerminator(response.NodeId, response.IsOn);
            Mag.RaiseOnNodeListChanged();
        }

        /// <summary>
        /// Overridable hook for storing a finished reading. It tags the reading with PrimaryGps's
        /// ReadingID, which HandleSynReadingResponse sets to the boat GPS first.
        /// </summary>
        protected virtual void AddMagReading(MagReadingVO mr)
        {
            Mag.AddReading(mr, PrimaryGps.ReadingID);
        }

        /// <summary>
        /// A NaN rate changes nothing. A positive rate becomes ActualSampleRate, and zero or
        /// negative turns sampling off. A rate of exactly 50 is written back into the response as
        /// 10 before use, so 50 gives 10 while 20 stays 20.
        /// </summary>
        private void HandleMagArraySampleRateResponse(SynSampleRateRO rsp)
        {
            if (double.IsNaN(rsp.Rate))
            {
                return;
            }
            if (rsp.Rate > 0)
            {
                if (rsp.Rate == 50)
                {
                    rsp.Rate = 10;
                }
                Mag.ActualSampleRate = rsp.Rate;
            }
            else
            {
                Mag.SetSamplingState(SamplingState.Off);
            }
        }

        /// <summary>
        /// Same rules as the other overload but with no remapping, so any positive rate is stored
        /// as reported.
        /// </summary>
        private void HandleMagArraySampleRateResponse(SynTerminalSampleRateRO rsp)
        {
            if (double.IsNaN(rsp.Rate))
            {
                return;
            }
            if (rsp.Rate > 0)
            {
                Mag.ActualSampleRate = rsp.Rate;
            }
            else
            {
                Mag.SetSamplingState(SamplingState.Off);
            }
        }

        /// <summary>
        /// Only a positive reply changes the node list and raises OnMasterSet. A negative reply
        /// leaves the current master as it is.
        /// </summary>
        protected void HandleMagArrayIsMasterRO(SynIsMasterRO rsp)
        {
            if (rsp.IsOn)
            {
                Mag.Structure.NodeList.SetMasterNode(rsp.NodeId);
                Mag.RaiseOnMasterSet();
            }
            else
            {
                var onlineNodeCount = Mag.Structure.NodeList.OnlineNodes.Count();
            }
        }

        /// <summary>
        /// Updates the node's power state from the LED reply. Unlike the other node-list handlers,
        /// it raises no change event.
        /// </summary>
        protected void HandleMagArraySetLedRO(SynSetLedRO rsp)
        {
            Mag.Structure.NodeList.SetPowerState(rsp.NodeId, rsp.IsOn);
        }

        /// <summary>
        /// Only "#alts" replies for a sensor that is present toggle the node's altimeter flag.
        /// Other sentence names are ignored.
        /// </summary>
        private void HandleMagArraySetSensorsRO(SynSetSensorRO rsp)
        {
            if (rsp.SentenceName == "#alts" && rsp.IsPresent)
            {
                Mag.Structure.NodeList.SetAlt(rsp.NodeId, rsp.IsOn);
                Mag.RaiseOnNodeListChanged();
            }
        }

        /// <summary>
        /// Only "#data" replies change ReadingFormat. That value decides how every later reading
        /// line is parsed in CreateMagReadingFromResponse.
        /// </summary>
        private void HandleMagArrayDataFormatResponse(SynDataFormatRO rsp)
        {
            if (rsp.SentenceName == "#data")
            {
                ReadingFormat = MagArrayReadingFormat.FromId(rsp.FormatId);
                User.Tell("Data format set to \"" + ReadingFormat.Name + "\"");
                Mag.RaiseOnDataStringFormatChanged(ReadingFormat);
            }
        }

        /// <summary>
        /// Enables sensors on the node identified by serial number rather than by NodeId, then
        /// announces the change.
        /// </summary>
        private void HandleMagArrayConfigureSensorResponse(SynConsRO rsp)
        {
            Mag.Structure.NodeList.EnableSensors(rsp.SerialNumber, rsp.EnabledSensors);
            Mag.RaiseOnNodeListChanged();
        }

        /// <summary>
        /// Rebuilds the array from a node listing; an empty id list is ignored. The order matters:
        /// nodes and online status first, then the sensor list, then the main-slot checks, which
        /// query that rebuilt sensor list.
        /// </summary>
        public virtual void HandleMagArrayNodeListResponse(SynNodeListRO rsp)
        {
            if (rsp?.Ids.Count == 0)
            {
                return;
            }

            // The listing carries the reading format too, so ReadingFormat is replaced here
            // without the user message the data-format reply gives.
            ReadingFormat = MagArrayReadingFormat.FromId(rsp.FormatId);
            Mag.RaiseOnDataStringFormatChanged(ReadingFormat);

            Mag.Structure.NodeList.UpdateNodes(rsp.Ids, rsp.InstalledSensorFlags, rsp.EnabledSensorFlags);
            Mag.Structure.NodeList.UpdateNodeOnlineStatus(rsp.Ids);
            // The first listed id becomes master.
            Mag.Structure.NodeList.SetMasterNode(rsp.Ids[0]);

            Mag.Structure.UpdateSensorListFromOnlineNodes();

            Mag.SetDefaultMainSensorPositions();

            // If the main altimeter slot lost its enabled altimeter, FirstWith picks a
            // replacement. For example, if slot 3 lost it and slot 5 has one, the main altimeter
            // becomes 5. The depth slot follows to 5 only if slot 5 also has an enabled pressure
            // sensor. When nothing is found, both keep their old values.
            if (!Mag.Structure.HasEnabled(Mag.MainAltimeterSlotId, SensorType.Altimeter))
            {
                var newAltSlot = Mag.Structure.NodeList.FirstWith(SensorType.Altimeter, true)?.SlotId;
                Mag.MainAltimeterSlotId = newAltSlot ?? Mag.MainAltimeterSlotId;
                Mag.MainDepthSensorSlotId = Mag.Structure.SensorList.FirstOrDefault(
                        s => s.Type == SensorType.Pressure && s.IsEnabled && s.SlotId == newAltSlot)?.SlotId
                    ?? Mag.MainDepthSensorSlotId;
            }

            // This runs after the altimeter step, so a depth slot just moved there is checked as
            // well. A slot without an enabled pressure sensor falls back to the first node
            // FirstWith finds with pressure.
            if (!Mag.Structure.HasEnabled(Mag.MainDepthSensorSlotId, SensorType.Pressure))
            {
                var newDepthSlot = Mag.Structure.NodeList.FirstWith(SensorType.Pressure, true)?.SlotId;
                Mag.MainDepthSensorSlotId = newDepthSlot ?? Mag.MainDepthSensorSlotId;
            }

            Mag.RaiseOnNodeListChanged();
        }

        /// <summary>
        /// Joins the ids, each followed by a space, and picks the plural from the count. For
        /// example, ids 2 and 5 give "Leak detected in modules 2 5 " as an error message.
        /// </summary>
        protected void HandleMagArrayLeakRO(SynLeakRO rsp)
        {
            var ids = "";
            foreach (var id in rsp.Ids)
            {
                ids += id + " ";
            }
            var term = rsp.Ids.Count > 1 ? "modules" : "module";
            User.Tell("Leak detected in " + term + " " + ids, MessageTypes.Error);
        }

        /// <summary>
        /// Builds one reading from a data line. Exceptions thrown while parsing are caught so a bad
        /// line drops only that reading.
        /// </summary>
        protected virtual void HandleSynReadingResponse(SynReadingRO rsp)
        {
            PrimaryGps = BoatGps;

            // Keeps the device's time of day but takes the date from the sync master's estimate.
            // It writes the result back into the response before building the reading.
            rsp.ReadingTime = SyncMaster.MagTimeEstimate.Date + rsp.ReadingTime.TimeOfDay;
            var mr = new MagReadingVO(rsp.ReadingTime)
            {
                ReadingTime = rsp.ReadingTime,
                GPSTime = SyncMaster.GPSTimeEstimate,
                SystemTime = rsp.TimeReceived,
            };
            try
            {
                CreateMagReadingFromResponse(ref mr, rsp);
            }
            catch (Exception ex)
            {
                // Reports when nothing was reported yet or 10000 ms have passed. Errors inside the
                // window are dropped silently, but the reading is still discarded.
                if (!errorTimer.IsRunning || errorTimer.ElapsedMilliseconds >= 10000)
                {
                    User.Tell(ex.Message, MessageTypes.Error, true);
                    errorTimer.Reset();
                    errorTimer.Start();

                    // Outside logging, it also asks the array for its node ids, because the column
                    // walk depends on the online node list.
                    if (!Mag.IsLogging)
                    {
                        MagCommands.GetMagArrayNodeIds.Execute(null);
                    }
                }
                return;
            }

            // A good parse stops and zeroes the timer, so the next failure is reported
            // immediately.
            errorTimer.Reset();

            AddMagReading(mr);
        }

        /// <summary>
        /// An empty line leaves mr holding only its times. Column 0 is skipped because the cursor
        /// starts at 1.
        /// </summary>
        public virtual void CreateMagReadingFromResponse(ref MagReadingVO mr, SynReadingRO rsp)
        {
            if (string.IsNullOrEmpty(rsp.Line))
            {
                return;
            }
            var readingColumns = rsp.Line.Trim().Split(" ");

            // Format 2 lines carry one base64 block in the second column instead of text columns.
            if (ReadingFormat.Id == 2 || readingColumns.Length == 1)
            {
                var blockB64 = readingColumns[1].Trim();
                ParseMagArrayBase64Line(blockB64, mr);
                return;
            }

            // One cursor is shared by reference across all nodes and sensors, so columns must
            // follow OnlineNodes order and each node's EnabledSensorTypes order. For example, in
            // format 0 a node with Mag then Pressure uses columns 1-3. A following altimeter node
            // uses columns 4-7.
            var i = 1;
            foreach (var node in Mag?.Structure?.NodeList.OnlineNodes)
            {
                foreach (var sensorType in node.EnabledSensorTypes)
                {
                    // Format 1 uses the compact parser. Format 0 and any other id use the full
                    // parser.
                    switch (ReadingFormat.Id)
                    {
                        case 0:
                            HandleSynReadingResponse(node.SlotId, sensorType, readingColumns, mr, ref i);
                            break;

                        case 1:
                            ParseMagArrayCompactLine(node.SlotId, sensorType, readingColumns, mr, ref i);
                            break;

                        default:
                            HandleSynReadingResponse(node.SlotId, sensorType, readingColumns, mr, ref i);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends '=' until the length is a multiple of 4. For example, length 10 gives 10 % 4 =
        /// 2, so two are added to make 12. Length 8 is returned unchanged.
        /// </summary>
        private string Base64Pad(string blockB64)
        {
            // Manual padding for legacy-format strings
            if (blockB64.Length % 4 != 0)
            {
                var pad = 4 - (blockB64.Length % 4);
                blockB64 += new string('=', pad);
            }

            return blockB64;
        }

        /// <summary>
        /// A string-length buffer always holds the decoded bytes. If decoding fails, the reading
        /// keeps no sensor values. Each node's section starts with two flag bytes, then fixed-size
        /// parts in a set order: mag 6 bytes, pressure 2, altimeter 6, tilt 6. The parts present
        /// are chosen by the first flag byte, not the node's configuration.
        /// </summary>
        protected virtual void ParseMagArrayBase64Line(string blockB64, MagReadingVO mr)
        {
            blockB64 = Base64Pad(blockB64);
            byte[] block = new byte[blockB64.Length];
            if (! Convert.TryFromBase64String(blockB64, block, out var bytesDecoded))
            {
                return;
            }

            var j = 0;
            foreach (var node in Mag.Structure.NodeList.OnlineNodes.ToList())
            {
                // The loop stops at a node boundary once every decoded byte is used, so nodes
                // beyond the block get no values.
                if (j >= bytesDecoded)
                {
                    break;
                }

                var id = node.SlotId;
                var flags = block[j++];
                var sensorFlags = block[j++];

                var sensorTypes = MagArraySensorFlag.GetSensorTypes(flags);

                if (sensorTypes.Contains(SensorType.Mag))
                {
                    // Starts with 4 bytes for mag value
                    var field = BytesToUint32(block, j);
                    // The field is a big-endian count scaled by 1000. For example, bytes 00 00 C3
                    // 50 give 50000, which is 50.0.
                    j += 4;

                    var snr = block[j++];
                    // The quality byte is offset by 65 into a letter, so 0 becomes 'A' and 1
                    // becomes 'B'.
                    var quality = (char)(block[j++] + 65);
                    var magSensorReading = mr.GetMag(id, false);
                    magSensorReading.Field = field / 1000.0;
                    magSensorReading.SignalStrength = snr;
                    magSensorReading.SetStatus(quality);
                }

                if (sensorTypes.Contains(SensorType.Pressure))
                {
                    var depth = BytesToUint16(block, j);
                    j += 2;
                    var depthSensorReading = mr.GetDepth(id, false);
                    // Depth is in tenths with a 0.5 offset. For example, 125 gives 12.5 - 0.5 =
                    // 12.0.
                    depthSensorReading.Depth = (depth / 10.0) - 0.5;
                }

                if (sensorTypes.Contains(SensorType.Altimeter))
                {
                    var alt = BytesToUint16(block, j);
                    j += 2;
                    var tof = BytesToUint16(block, j);
                    j += 2;

                    // These two bytes are read only to move j past them.
                    var detectStrength = block[j++];
                    var floaterConfidence = block[j++];

                    // Apart from the 0xEA5F value, which becomes NaN, altitude is in hundredths.
                    // For example, 1234 gives 12.34.
                    var altitude = alt == 0xEA5F ? double.NaN : alt / 100.0;

                    mr.SetAltitude(id, altitude, tof);
                }

                if (sensorTypes.Contains(SensorType.Tilt))
                {
                    // Next is IMU & compass data
                    var pitch = BytesToInt16(block, j);
                    j += 2;
                    var roll = BytesToInt16(block, j);
                    j += 2;
                    var heading = BytesToUint16(block, j);
                    j += 2;

                    // Values are signed hundredths, so -150 gives -1.5. The block sends pitch
                    // before roll, but SetAttitude takes roll first.
                    mr.SetAttitude(id, roll / 100.0, pitch / 100.0, heading / 100.0);
                }
            }
        }

        /// <summary>
        /// These helpers reverse the bytes before BitConverter, so on a little-endian machine the
        /// block is read most significant byte first. For example, 01 02 gives 0x0102, which is
        /// 258.
        /// </summary>
        private static uint BytesToUint32(byte[] block, int i)
        {
            return BitConverter.ToUInt32(new[] { block[i + 3], block[i + 2], block[i + 1], block[i] }, 0);
        }

        private static ushort BytesToUint16(byte[] block, int i)
        {
            return BitConverter.ToUInt16(new[] { block[i + 1], block[i] }, 0);
        }

        private static short BytesToInt16(byte[] block, int i)
        {
            return BitConverter.ToInt16(new[] { block[i + 1], block[i] }, 0);
        }

        /// <summary>
        /// A cursor already past the last column makes this return without consuming anything. Each
        /// case advances i by the columns its sensor uses.
        /// </summary>
        protected virtual void ParseMagArrayCompactLine(int slotId, SensorType sensorType, string[] rspColumns, MagReadingVO mr, ref int i)
        {
            if (i > rspColumns.Length - 1)
            {
                return;
            }

            var colData = "";
            switch (sensorType)
            {
                case SensorType.Altimeter:
                    if (!double.TryParse(rspColumns[i++], out double alt))
                    {
                        alt = double.NaN;
                    }
                    // A missing tof column throws here. The catch in HandleSynReadingResponse then
                    // drops the whole reading.
                    if (i > rspColumns.Length - 1)
                    {
                        throw new Exception("Not enough columns for Altimeter reading");
                    }
                    if (!int.TryParse(rspColumns[i++], out int tof))
                    {
                        tof = 0;
                    }
                    // The reported values 599.99 and 599.9 are turned into NaN.
                    alt = alt == 599.99 || alt == 599.9 ? double.NaN : alt;
                    mr.SetAltitude(slotId, alt, tof);
                    break;
                case SensorType.Pressure:
                    if (!double.TryParse(rspColumns[i++], out double depth))
                    {
                        depth = double.NaN;
                    }
                    mr.SetDepth(slotId, depth);
                    break;
                case SensorType.Tilt:
                case SensorType.Imu:
                    var pit = double.NaN;
                    var rol = double.NaN;
                    var hdg = double.NaN;
                    // The compact format has at most pitch and roll, so heading is always NaN
                    // here.
                    if (i < rspColumns.Length)
                    {
                        if (!double.TryParse(rspColumns[i++], out pit))
                        {
                            pit = double.NaN;
                        }
                    }
                    if (i < rspColumns.Length)
                    {
                        if (!double.TryParse(rspColumns[i++], out rol))
                        {
                            rol = double.NaN;
                        }
                    }

                    mr.SetAttitude(slotId, rol, pit, hdg);
                    break;
                case SensorType.Mag:
                    var magSensorReading = mr.GetMag(slotId, false);
                    colData = rspColumns[i++];
                    // A "--" status means no field value follows. The field column is skipped too,
                    // so later sensors stay aligned.
                    if (colData.Contains("--"))
                    {
                        i++;
                        magSensorReading.Field = double.NaN;
                        magSensorReading.SignalStrength = 0;
                        break;
                    }
                    // A one-character column is a status letter. Any other length leaves the
                    // status unchanged.
                    if (colData.Length == 1)
                    {
                        var letter = colData;
                        magSensorReading.SetStatus(letter);
                    }
                    if (i > rspColumns.Length - 1)
                    {
                        magSensorReading.Field = double.NaN;
                        break;
                    }

                    magSensorReading.Field = double.TryParse(rspColumns[i++], out double mag)
                                                 ? mag
                                                 : double.NaN;

                    break;
                default:
                    // An unknown sensor type throws, which drops the reading through the caller's
                    // catch.
                    throw new ArgumentOutOfRangeException();
                // A slot with no sensor type uses no columns, so i is not advanced.
                case SensorType.None:
                    break;
            }
        }

        /// <summary>
        /// The full-format parser follows the same cursor rules as the compact one, with wider
        /// columns. A missing tof column makes it return without throwing, and without setting the
        /// altitude.
        /// </summary>
        protected virtual void HandleSynReadingResponse(int slotId, SensorType sensorType, string[] rspColumns, MagReadingVO mr, ref int i)
        {
            if (i > rspColumns.Length - 1)
            {
                return;
            }

            var colData = "";
            switch (sensorType)
            {
                case SensorType.Altimeter:
                    var altitude =
                        MagReadingRO.InterpretAltitude(rspColumns[i++]);
                    if (i > rspColumns.Length - 1)
                    {
                        return;
                    }
                    if (!int.TryParse(rspColumns[i++], out int tof))
                    {
                        tof = 0;
                    }
                    altitude = altitude == 599.99 ? double.NaN : altitude;
                    mr.SetAltitude(slotId, altitude, tof);
                    // The two averages after tof are skipped so the next sensor reads the right
                    // column.
                    i++; // short term avg
                    i++; // long term avg
                    break;
                case SensorType.Pressure:
                    if (!double.TryParse(rspColumns[i++], out double depth))
                    {
                        depth = double.NaN;
                    }
                    mr.SetDepth(slotId, depth);
                    break;
                case SensorType.Tilt:
                case SensorType.Imu:
                    var pit = double.NaN;
                    var rol = double.NaN;
                    var hdg = double.NaN;
                    if (i < rspColumns.Length)
                    {
                        if (!double.TryParse(rspColumns[i++], out pit))
                        {
                            pit = double.NaN;
                        }
                    }
                    if (i < rspColumns.Length)
                    {
                        if (!double.TryParse(rspColumns[i++], out rol))
                        {
                            rol = double.NaN;
                        }
                    }
                    // The full format adds heading as a third column after pitch and roll.
                    if (i < rspColumns.Length)
                    {
                        if (!double.TryParse(rspColumns[i++], out hdg))
                        {
                            hdg = double.NaN;
                        }
                    }
                    mr.SetAttitude(slotId, rol, pit, hdg);
                    break;
                case SensorType.Mag:
                    var magSensorReading = mr.GetMag(slotId, false);
                    colData = rspColumns[i++];
                    if (colData.Contains("--"))
                    {
                        // On "--" the field column is skipped and MeasurementTimeSpan is zeroed,
                        // rather than SignalStrength as in the compact format.
                        i++;
                        magSensorReading.Field = double.NaN;
                        magSensorReading.MeasurementTimeSpan = 0;
                        break;
                    }
                    // A four-character status holds a three-digit SNR and a letter. For example,
                    // "087B" gives SNR 87 and status "B". An SNR that does not parse becomes 0.
                    if (colData.Length == 4)
                    {
                        var snr = colData.Substring(0, 3);
                        magSensorReading.SignalStrength = int.TryParse(snr, out var numSnr)
                            ? numSnr
                            : 0;
                        var letter = colData.Substring(3, 1);
                        magSensorReading.SetStatus(letter);
                    }
                    if (i > rspColumns.Length - 1)
                    {
                        magSensorReading.Field = double.NaN;
                        break;
                    }

                    magSensorReading.Field = double.TryParse(rspColumns[i++], out double mag)
                                                 ? mag
                                                 : double.NaN;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case SensorType.None:
                    break;
            }
        }

        /// <summary>
        /// Raises OnMasterCleared only when the reply reports success.
        /// </summary>
        private void HandleMagArrayClearMasterRO(SynClearMasterRO magArrayClearMasterRO)
        {
            if (magArrayClearMasterRO.Success)
            {
                Mag.RaiseOnMasterCleared();
            }
        }

        /// <summary>
        /// Records the current UTC time as the zeroing time and stores the depth the reply carries.
        /// </summary>
        private void HandleMagArrayDepthZeroedResponse(SynZeroPressureRO response)
        {
            Mag.PressureSensorZeroedTime = DateTime.UtcNow;
            Mag.Depth = response.Depth;
        }
    }
}
