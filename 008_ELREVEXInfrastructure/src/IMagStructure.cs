namespace ELREVEX.Infrastructure
{
    using ELREVEX.Infrastructure.Mag;
    using ELREVEX.Infrastructure.VO;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Describes a magnetometer array: its frame, its nodes, its sensors, its protocols and the
    /// gradients derived from them.
    /// </summary>
    public interface IMagStructure
    {
        Frame Frame { get; set; }
        NodeList NodeList { get; set; }
        /// <summary>
        /// Sample rate used when none has been chosen; it should be one of SampleRates.
        /// </summary>
        double DefaultSampleRate { get; }
        int Id { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        string ImageSource { get; set; }

        string GpsImageSource { get; set; }

        List<double> SampleRates { get; set; }

        /// <summary>
        /// Gets a value indicating whether this array has a BlackTransceiver
        /// </summary>
        bool HasBlackTransceiver { get; }

        /// <summary>
        /// Gets or sets the imaging benchmark. In seconds.
        /// </summary>
        double DefaultLayback { get; set; }

        /// <summary>
        /// Number of port connections the array uses; more than one implies a multiport setup.
        /// </summary>
        int ConnectionCount { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is multiport.
        /// </summary>
        bool IsMultiport { get; }

        /// <summary>
        /// Protocol and ProtocolId describe the same thing; SetProtocol sets them from an id.
        /// </summary>
        Protocol Protocol { get; set; }

        string ProtocolId { get; set; }

        /// <summary>
        /// Same pairing as Protocol, but for the transceiver link.
        /// </summary>
        Protocol TxcvrProtocol { get; set; }

        string TxcvrProtocolId { get; set; }

        MagType MagType { get; set; }

        Vehicle Vehicle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has an AUV altitude sensor.
        /// </summary>
        bool HasAuv { get; set; }

        bool HasVectorMag { get; }

        bool IsGradiometer { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a SeaSPY Magnetometer (not gradiometer or SeaQuest).
        /// </summary>
        bool IsMagnetometer { get; }

        /// <summary>
        /// Gets a value indicating whether this instance SeaSPY gradiometer.
        /// </summary>
        bool IsSeaSPYGradiometer { get; }

        bool IsHorizontalGradiometer { get; }

        bool IsLongitudinalGradiometer { get; }

        bool Is4SensorSeaQuest { get; }

        /// <summary>
        /// The sensor types fitted, as opposed to SensorList, which holds only the enabled ones.
        /// </summary>
        List<SensorType> Sensors { get; set; }

        /// <summary>
        /// Master list of enabled sensors.
        /// </summary>
        SensorList SensorList { get; set; }

        DateTime Modified { get; set; }

        /// <summary>
        /// Sensor types mapped to the slot each one occupies.
        /// </summary>
        List<SensorTypeSlotUsage> SensorSlotUsages { get; set; }

        bool HasWingSpanOptions { get; set; }

        bool IsBoregrad { get; }

        bool HasHorizontalGradient { get; }

        bool HasVerticalGradient { get; }

        bool HasLongitudinalGradient { get; }

        bool HasTotalGradient { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has an internal GPS.
        /// </summary>
        bool HasInternalGPS { get; }

        bool IsSeaSPY { get; }

        bool AllowAutomaticCommands { get; set; }

        bool HasCalculatedLongitudinalGradient { get; set; }

        /// <summary>
        /// Gets or sets the index of the last (bottommost) main depth sensor.
        /// </summary>
        int LastMainDepthSensorSlotId { get; set; }

        /// <summary>
        /// Gets or sets the index of the last (bottommost) main altimeter sensor.
        /// </summary>
        int LastMainAltimeterSlotId { get; set; }

        /// <summary>
        /// Rebuild discards the current list and starts again, while Update merges in changes and
        /// returns a count.
        /// </summary>
        void RebuildSensorListFromOnlineNodes();

        int UpdateSensorListFromOnlineNodes();

        void SaveFrameToFile();

        /// <summary>
        /// Saves the frame passed in rather than the Frame property.
        /// </summary>
        void SaveFrameToFile(Frame frame);

        /// <summary>
        /// Sets Protocol from a protocol id string.
        /// </summary>
        void SetProtocol(string pid);

        void SetTxcvrProtocol(string pid);

        /// <summary>
        /// Returns an independent copy, so edits to it leave this instance unchanged.
        /// </summary>
        MagStructure DeepCopy();

        bool Has(SensorType sensorType);

        bool Has(SensorType sensorType, int slotId);

        /// <summary>
        /// The slot comes first here and the type defaults to Mag, which tells this overload apart
        /// from Has(SensorType, int).
        /// </summary>
        bool Has(int slotId, SensorType sensorType = SensorType.Mag);

        /// <summary>
        /// Mag sensor in the given slot.
        /// </summary>
        Sensor GetMagSensor(int slotId);

        /// <summary>
        /// Polls for "HAS" one or more sensor enumeration.
        /// </summary>
        /// <param name="requiredSensorPositions">Enumerable list of sensor slots.</param>
        /// <returns>True if all of the sensors are "TRUE"</returns>
        bool HasAll(IEnumerable<int> requiredSensorPositions);

        /// <summary>
        /// Serialises the structure to XML, in line with the XmlEnum names used by its enums.
        /// </summary>
        string ToXmlString();

        bool SaveToFile();

        bool SaveToFile(string fileName);

        /// <summary>
        /// Each load returns a new structure and leaves this instance as it is.
        /// </summary>
        MagStructure LoadFromFile();

        MagStructure LoadFromFile(string filename);

        /// <summary>
        /// Whether the structure holds a usable definition.
        /// </summary>
        bool IsDefined();

        /// <summary>
        /// Determines whether the provided MagReading has every reading inside a provided Range.
        /// </summary>
        /// <param name="selectedRange">The time range.</param>
        /// <param name="mr">The magnetometer reading.</param>
        /// <returns>
        ///   <c>true</c> if the specified range has dates; otherwise, <c>false</c>.
        /// </returns>
        bool IsGoodReading(DateRange selectedRange, MagReadingVO mr);

        /// <summary>
        /// Gets the sensor span between two provided slot ids
        /// </summary>
        /// <param name="slotId1">The slot ID 1.</param>
        /// <param name="slotId2">The slot ID 2.</param>
        /// <returns>Span. The difference between slot positions.</returns>
        double GetSensorSpan(int slotId1, int slotId2);

        /// <summary>
        /// Gets the gradient fn.
        /// </summary>
        /// <param name="slotId1">The slot id 1.</param>
        /// <param name="slotId2">The slot id 2.</param>
        /// <returns>Function.</returns>
        Func<MagReadingVO, double> GetGradientFn(int slotId1, int slotId2);

        /// <summary>
        /// Gets the vertical gradient fn.
        /// </summary>
        /// <returns>Function.</returns>
        Func<MagReadingVO, double> GetVerticalGradientFn();

        /// <summary>
        /// Gets the longitudinal gradient fn.
        /// </summary>
        /// <returns>Function.</returns>
        Func<MagReadingVO, double> GetLongitudinalGradientFn();

        /// <summary>
        /// Gets the total gradient fn.
        /// </summary>
        /// <returns>Function.</returns>
        Func<MagReadingVO, double> GetTotalGradientFn();

        /// <summary>
        /// Returns all of the enabled sensors.
        /// </summary>
        /// <returns>Enumerated sensors.</returns>
        IEnumerable<SensorTypeSlotUsage> EnabledSensorsInSlot();

        /// <summary>
        /// Used means fitted in any slot, while enabled means switched on; the two can differ.
        /// </summary>
        bool HasUsed(SensorType type);

        bool HasEnabled(SensorType type);

        bool HasEnabled(int slotId, SensorType type);

        /// <summary>
        /// Gets the best last main sensor slot ids.
        /// </summary>
        /// <param name="altSlotId">The alt slot id.</param>
        /// <param name="depSlotId">The dep slot id.</param>
        void GetBestLastMainSensorSlots(ref int altSlotId, ref int depSlotId);
    }
}
