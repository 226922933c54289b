/*
 * Builds every Template used to recognise and parse text lines from magnetometer towfish and
 * transceiver devices. Each template pairs a response object with an identifying regular
 * expression and a list of fields, each located either by a fixed start index and length or by
 * start and end expressions. GetTemplates joins the reading templates and the other response
 * templates, stamps each with the caller's Protocol, then appends the transceiver version
 * templates. The reading builders pass a running character index through AddFixedLengthField and
 * AddMagSensorFields, so the order of calls sets each field's position. Sensor variants come from
 * passing different sensor-name arrays to the same builder. Every call builds new Template
 * objects, and the class keeps no fields.
 */
using System.Runtime.InteropServices;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing.Responses.Original;

namespace ELREVEX.Parsing.Templates;

/// <summary>
/// Lists of templates for various responses.
/// </summary>
public class MagTemplateList
{
    /// <summary>
    /// Returns a new list on each call. Only the reading templates and the GetOriginalTemplates
    /// entries get Protocol assigned in the loop; the TxcvrVersionTemplates entries receive the
    /// protocol as an argument and are added after the loop.
    /// </summary>
    public static List<Template> GetTemplates(Protocol protocol)
    {
        // The list returned here is built fresh by GetOriginalReadingTemplateList, so AddRange
        // extends it directly. The reading templates come first and the other responses follow
        // them.
        var templates = GetOriginalReadingTemplateList();
        templates.AddRange(GetOriginalTemplates());
        // The loop must run before the transceiver version templates are appended, so it only
        // touches the templates built in this class.
        foreach (var template in templates)
        {
            template.Protocol = protocol;
        }

        // These are added after the Protocol loop, so any Protocol value they carry comes from
        // TxcvrVersionTemplates.GetTemplates itself.
        templates.AddRange(TxcvrVersionTemplates.GetTemplates(protocol));

        return templates;
    }

    /// <summary>
    /// Advances the reading list with every reading template.
    /// </summary>
    /// <returns>
    /// List of templates for different mag models.
    /// </returns>
    public static List<Template> GetOriginalReadingTemplateList()
    {
        // Slot names are plain strings, and the altimeter, pressure and tilt entries use the enum
        // member names from ToString. The builders test membership with the same ToString calls,
        // so the spellings always agree.
        string[] allSensors =
        [
            "Vertical", "Port", "Starboard", "Aft",
            SensorType.Altimeter.ToString(), SensorType.Pressure.ToString(),
            SensorType.Tilt.ToString(), "Fore"
        ];

        // Except removes the named slots and keeps the other entries in their original order.
        // Every variant built here still contains the altimeter, pressure and tilt names, so every
        // reading variant gets those blocks.
        var sensorsWithoutAft = allSensors.Except(["Aft"]).ToArray();
        var sensorsWithoutVertical = allSensors.Except(["Vertical"]).ToArray();
        var sensorsWithoutAftOrVertical = allSensors.Except(["Vertical", "Aft"]).ToArray();

        // Holds 19 templates: two long-reading forms, four sensor variants each for SeaQuest 2.1,
        // SeaQuest 2 and SeaQuest, four SeaSPY altimeter combinations, and the transceiver
        // position template.
        return new List<Template>()
        {
            /* SeaQuest 2.1 readings */

            SetLongReadingTemplate(),
            SetLongReadingWithoutAltitudeTemplate(),
            SetSeaQuest2_1ChecksummedReadingTemplate(allSensors),
            SetSeaQuest2_1ChecksummedReadingTemplate(sensorsWithoutAft),
            SetSeaQuest2_1ChecksummedReadingTemplate(sensorsWithoutVertical),
            SetSeaQuest2_1ChecksummedReadingTemplate(sensorsWithoutAftOrVertical),

            /* SeaQuest 2 readings */

            SetSeaQuest2ChecksummedReadingTemplate(allSensors),
            SetSeaQuest2ChecksummedReadingTemplate(sensorsWithoutAft),
            SetSeaQuest2ChecksummedReadingTemplate(sensorsWithoutVertical),
            SetSeaQuest2ChecksummedReadingTemplate(sensorsWithoutAftOrVertical),

            /* SeaQuest and Explorer readings */
            
            SetSeaQuestReadingTemplate(allSensors),
            SetSeaQuestReadingTemplate(sensorsWithoutAft),
            SetSeaQuestReadingTemplate(sensorsWithoutVertical),
            SetSeaQuestReadingTemplate(sensorsWithoutAftOrVertical),

            /* SeaSPY readings */
            
            SetSeaSpyGradReadingTemplate(false, false),
            SetSeaSpyGradReadingTemplate(true, false),
            SetSeaSpyGradReadingTemplate(false, true),
            SetSeaSpyGradReadingTemplate(true, true),

            /* Transceiver position messages */

            SetTxcvrPositionTemplate(),

        };
    }

    /// <summary>
    /// Advances the OriginalTemplates with every template.
    /// </summary>
    /// <returns>
    /// The full list of OriginalTemplates.
    /// </returns>
    public static List<Template> GetOriginalTemplates()
    {
        // This count must equal the number of span assignments below. A slot that is never
        // assigned stays null in the returned list, and an index at or above the count throws.
        const int additionalTemplateCount = 44;
        // The capacity is set to the final count, so SetCount below does not need to grow the
        // backing array.
        var templates = new List<Template>(additionalTemplateCount);

        // workaround to use AsSpan for easier indexing
        CollectionsMarshal.SetCount(templates, additionalTemplateCount);
        // The span is a view over the list's backing array, so it is valid only while the list is
        // not resized. Every assignment therefore finishes before the list is returned.
        var span = CollectionsMarshal.AsSpan(templates);

        // Each slot takes one builder result, in the order they appear in the returned list.
        span[0] = CouldNotFindTowfishTemplate();
        span[1] = SetAutoTuningStatusTemplate();
        span[2] = SetAutotuningTemplate();
        span[3] = SetCycleAtTemplate();
        span[4] = SetCyclingAtTemplate();
        span[5] = SetCyclingOffTemplate();
        span[6] = SetExplorerTimePromptTemplate();
        span[7] = SetFirmwareChecksumTemplate();
        span[8] = SetIncrementDecrementTuningTemplate();
        span[9] = SetLeakWarningTemplate();
        span[10] = SetLongDeflectStatusTemplate();
        span[11] = SetLongDeflectTemplate();
        span[12] = SetTxcvrTimePromptTemplate();
        span[13] = SetOverhauserSensorTemplate();
        span[14] = SetOverloadWarningTemplate();
        span[15] = SetPowerStatusTemplate();
        span[16] = SetPressureSensorCalibrateForCurrentDepthPromptTemplate();
        span[17] = SetPressureSensorChangeGainPromptTemplate();
        span[18] = SetPressureSensorCurrentSettingsResponseTemplate();
        span[19] = SetPressureSensorGainConfirmationResponseTemplate();
        span[20] = SetPressureSensorMenuPromptTemplate();
        span[21] = SetSeaQuest2ScanSensorsTemplate();
        span[22] = SetSeaQuestLeakWarningTemplate();
        span[23] = SetSeaQuestPressureSensorCalibrateForCurrentDepthPromptTemplate();
        span[24] = SetSeaQuestPressureSensorMenuPromptTemplate();
        span[25] = SetSeaQuestScanSensorsTemplate();
        span[26] = SetTxcvrArrowPromptTemplate();
        span[27] = SetStopSamplingTemplate();
        span[28] = SetTextFromBinaryTemplate();
        span[29] = SetToggleRFTemplate();
        span[30] = SetTowFishSerialNumberTemplate();
        span[31] = SetTuningPromptTemplate();
        span[32] = SetTuningValueStatusTemplate();
        span[33] = SetUnitNumberStatusTemplate();
        span[34] = SetWarningTemplate();
        span[35] = SetZeroPressureDoneResponseTemplate();
        span[36] = SetZeroPressurePromptResponseTemplate();
        span[37] = SetZeroPressureTemplate();
        span[38] = SetTimeTemplate();
        span[39] = SetTransceiverTimeTemplate();
        span[40] = SetTransceiverTimeSetTemplate();
        span[41] = SetExplorerScanSensorsTemplate();
        span[42] = SetScanSensorsTemplate();
        span[43] = SetNodeVersionTemplate();

        return templates;
    }

    /// <summary>
    /// Builds the template for transceiver position lines that begin with '@'. A 17-character
    /// timestamp is read from index 1, and six numeric fields are each delimited by the two-letter
    /// tag before them and the tag after them.
    /// </summary>
    private static Template SetTxcvrPositionTemplate()
    {
        var txcvrPosition = new Template(new TxcvrPositionRO());
        txcvrPosition.TemplateName = "TxcvrPosition";
        // Index 0 holds the '@', so the timestamp field below starts at index 1.
        txcvrPosition.IdentifyingPattern = @"^\@.*";

        var currentIndex = 1;
        // Only one fixed-length field is used here, so the index returned by this call is not read
        // again.
        currentIndex = txcvrPosition.AddFixedLengthField("Time", "DateTime", currentIndex, 17);

        // The tags are appended after the time pattern, so a line is identified only if la, lo,
        // sp, tr and sa appear in that order.
        txcvrPosition.IdentifyingPattern += @" la.* lo.* sp.* tr.* sa.*";

        // Each value field runs from its own tag to the next tag. For example, Latitude is the
        // text between " la" and " lo".
        var LatitudeField = new TemplateField("Latitude", "double", false)
        {
            StartString = " la",
            EndString = " lo",
        };
        txcvrPosition.TemplateFields.Add(LatitudeField);

        var LongitudeField = new TemplateField("Longitude", "double", false)
        {
            StartString = " lo",
            EndString = " sp",
        };
        txcvrPosition.TemplateFields.Add(LongitudeField);

        var SpeedField = new TemplateField("Speed", "double", false)
        {
            StartString = " sp",
            EndString = " dp",
        };
        txcvrPosition.TemplateFields.Add(SpeedField);

        var HdopField = new TemplateField("HDOP", "double", false)
        {
            StartString = " dp",
            EndString = " tr",
        };
        txcvrPosition.TemplateFields.Add(HdopField);

        var TrackField = new TemplateField("Track", "double", false)
        {
            StartString = " tr",
            EndString = " sa",
        };
        txcvrPosition.TemplateFields.Add(TrackField);

        // The satellite count runs to the end of the line, because the end expression is "$".
        var SatelliteCountField = new TemplateField("SatelliteCount", "double", false)
        {
            StartString = " sa",
            EndString = "$",
        };
        txcvrPosition.TemplateFields.Add(SatelliteCountField);

        return txcvrPosition;
    }

    /// <summary>
    /// Builds one SeaQuest 2.1 reading template for the given sensor set. The layout is
    /// fixed-width: a 17-character time, then one bracketed block per magnetometer slot that is
    /// present, then fixed-width altimeter and depth fields, then tag-delimited tilt fields. The
    /// same running index carries through every block, so a slot left out shifts every later field.
    /// </summary>
    private static Template SetSeaQuest2_1ChecksummedReadingTemplate(string[] sensors)
    {
        var template = new Template(new SeaQuest2ReadingRO());
        template.TemplateName = "SeaQuest2_1_";
        // ChecksumStart 1 starts the checksum after the leading '*' at index 0. The identifying
        // pattern below ends with '*' and two characters when tilt is present.
        template.HasChecksum = true;
        template.ChecksumStart = 1;
        template.IdentifyingPattern = @"^\*.*";

        var currentIndex = 1;
        // The time field starts at 1 because index 0 is the '*' the pattern requires.
        currentIndex = template.AddFixedLengthField("ReadingTime", "DateTime", currentIndex, 17);

        // Slots are tried in the order vertical, port, starboard, aft, and each one adds its
        // initial to the name and pattern. With all sensors, the name becomes "SeaQuest2_1_VPSR",
        // and with sensorsWithoutAft it becomes "SeaQuest2_1_VPS".
        currentIndex = AddMagSensorFields(sensors, "Vertical", template, currentIndex, "V");
        currentIndex = AddMagSensorFields(sensors, "Port", template, currentIndex, "P");
        currentIndex = AddMagSensorFields(sensors, "Starboard", template, currentIndex, "S");
        currentIndex = AddMagSensorFields(sensors, "Aft", template, currentIndex, "R");


        // The pattern fixes the altimeter block's widths at 6, 3, 4 and 2, which match the four
        // field lengths read here. The index steps past two characters before the block and one
        // after it.
        if (sensors.Contains(SensorType.Altimeter.ToString()))
        {
            template.IdentifyingPattern += @" A\[.{6}\s.{3}\s.{4}\s.{2}\]";
            currentIndex += 2;
            currentIndex = template.AddFixedLengthField("Altitude", "double", currentIndex, 6);
            currentIndex = template.AddFixedLengthField("AltitudeSignalStrength", "int", currentIndex, 3);
            currentIndex = template.AddFixedLengthField("PulseAmplitude", "double", currentIndex, 4);
            currentIndex = template.AddFixedLengthField("PulseWidth", "int", currentIndex, 2);
            currentIndex++;
        }

        // Depth is a 7-character field read after skipping one character. The pattern only
        // requires " D" followed by anything.
        if (sensors.Contains(SensorType.Pressure.ToString()))
        {
            template.IdentifyingPattern += " D.*";
            currentIndex++;
            currentIndex = template.AddFixedLengthField("Depth", "double", currentIndex, 7);
        }

        // Tilt fields are tag-delimited rather than fixed-width. They are marked optional, and the
        // heading tag may be either 'h' or 'y'.
        if (sensors.Contains(SensorType.Tilt.ToString()))
        {
            // The pattern anchors the line end to a signed number, then '*' and two characters, so
            // a tilt-bearing line must finish with the heading value and that tail.
            template.IdentifyingPattern += @" p.* r.* (h|y)[-+]?[0-9]+\.?[0-9]*\*..$";
            var pitchField = new TemplateField("Pitch", "double", false)
            {
                IsOptional = true,
                StartString = " p",
                EndString = " r",
            };
            template.TemplateFields.Add(pitchField);

            var rollField = new TemplateField("Roll", "double", false)
            {
                IsOptional = true,
                StartString = " r",
                EndString = " (h|y)",
            };
            template.TemplateFields.Add(rollField);

            var headingField = new TemplateField("Heading", "double", false)
            {
                IsOptional = true,
                StartString = " (h|y)",
                EndString = @"\*..$",
            };
            // Heading ends at the final '*' plus two characters, so that tail is not included in
            // the value.
            template.TemplateFields.Add(headingField);
        }

        return template;
    }


    /// <summary>
    /// Builds a SeaQuest 2 reading template. Unlike SeaQuest 2.1, the altimeter and depth are
    /// located by tag expressions instead of fixed widths, so their widths may vary. The
    /// magnetometer blocks still use the running fixed index from AddMagSensorFields.
    /// </summary>
    private static Template SetSeaQuest2ChecksummedReadingTemplate(string[] sensors)
    {
        var template = new Template(new SeaQuest2ReadingRO());
        template.TemplateName = "SeaQuest2_";
        template.HasChecksum = true;
        template.ChecksumStart = 1;
        template.IdentifyingPattern = @"^\*.*";

        var currentIndex = 1;
        currentIndex = template.AddFixedLengthField("ReadingTime", "DateTime", currentIndex, 17);


        // Each slot accepts either a digit or a letter as its tag, for example "(1|V)". The same
        // text is appended literally to the name, so with all sensors the name is
        // "SeaQuest2_(1|V)(2|P)(3|S)(4|R)".
        currentIndex = AddMagSensorFields(sensors, "Vertical", template, currentIndex, "(1|V)");
        currentIndex = AddMagSensorFields(sensors, "Port", template, currentIndex, "(2|P)");
        currentIndex = AddMagSensorFields(sensors, "Starboard", template, currentIndex, "(3|S)");
        currentIndex = AddMagSensorFields(sensors, "Aft", template, currentIndex, "(4|R)");


        if (sensors.Contains(SensorType.Altimeter.ToString()))
        {
            // The pattern needs " A[", some text, "m ", digits and "]".
            template.IdentifyingPattern += @" A\[.+m \d+\]";

            var altimeterField = new TemplateField("Altitude", "double", false)
            {
                IsOptional = false,
                StartString = @" A\[",
                EndString = "m",
            };
            template.TemplateFields.Add(altimeterField);

            // Signal strength starts after the first "A[...m" match and ends at "] D", so it
            // relies on a depth tag following the altimeter bracket.
            var altimeterSignalStrengthField = new TemplateField("AltitudeSignalStrength", "int", false)
            {
                IsOptional = false,
                StartString = @" A\[.+m",
                EndString = @"\] D",
            };
            template.TemplateFields.Add(altimeterSignalStrengthField);
        }

        if (sensors.Contains(SensorType.Pressure.ToString()))
        {
            template.IdentifyingPattern += " D.*";

            // Depth ends at the pitch tag or at the '*' checksum tail, so the same field works
            // whether or not tilt values follow.
            var depthField = new TemplateField("Depth", "double", false)
            {
                IsOptional = false,
                StartString = "D",
                EndString = @" p|\*..$",
            };
            template.TemplateFields.Add(depthField);
        }

        if (sensors.Contains(SensorType.Tilt.ToString()))
        {
            var pitchField = new TemplateField("Pitch", "double", false)
            {
                IsOptional = true,
                StartString = " p",
                EndString = " r",
            };
            template.TemplateFields.Add(pitchField);

            var rollField = new TemplateField("Roll", "double", false)
            {
                IsOptional = true,
                StartString = " r",
                EndString = " (h|y)",
            };
            template.TemplateFields.Add(rollField);

            var headingField = new TemplateField("Heading", "double", false)
            {
                IsOptional = true,
                StartString = " (h|y)",
                EndString = @"\*..$",
            };
            template.TemplateFields.Add(headingField);
        }

        return template;
    }

    /// <summary>
    /// Builds a SeaQuest or Explorer reading template, with no checksum. It lays out magnetometer
    /// blocks with fixed widths, then a fixed-width altimeter and depth, then optional
    /// tag-delimited tilt and position fields. The longitude, latitude and fix quality fields are
    /// added whatever sensors are passed.
    /// </summary>
    private static Template SetSeaQuestReadingTemplate(string[] sensors)
    {
        var template = new Template(new SeaQuestReadingRO());
        template.TemplateName = "SeaQuest_";
        template.IdentifyingPattern = @"^\*.*";

        var currentIndex = 1;
        currentIndex = template.AddFixedLengthField("ReadingTime", "DateTime", currentIndex, 17);

        // The vertical slot accepts 'V' or 'T', and the later Top and Bottom slots reuse letters
        // from the vertical, port and starboard slots. This works because each slot name is added
        // only when it appears in sensors.
        currentIndex = AddMagSensorFields(sensors, "Vertical", template, currentIndex, "(V|T)");
        currentIndex = AddMagSensorFields(sensors, "Port", template, currentIndex, "P");
        currentIndex = AddMagSensorFields(sensors, "Starboard", template, currentIndex, "S");
        currentIndex = AddMagSensorFields(sensors, "Top", template, currentIndex, "(T|P)");
        currentIndex = AddMagSensorFields(sensors, "Bottom", template, currentIndex, "(B|S)");
        currentIndex = AddMagSensorFields(sensors, "Aft", template, currentIndex, "R");

        // The bracket must hold exactly 11 characters. The index skips two characters, reads a
        // 6-character altitude, skips one, reads a 3-character signal strength, then skips one
        // more.
        if (sensors.Contains(SensorType.Altimeter.ToString()))
        {
            template.IdentifyingPattern += @" A\[.{11}\]";
            currentIndex += 2;
            currentIndex = template.AddFixedLengthField("Altitude", "double", currentIndex, 6);
            currentIndex++;
            currentIndex = template.AddFixedLengthField("AltitudeSignalStrength", "int", currentIndex, 3);
            currentIndex++;
        }

        if (sensors.Contains(SensorType.Pressure.ToString()))
        {
            template.IdentifyingPattern += " D.*";
            currentIndex++;
            currentIndex = template.AddFixedLengthField("Depth", "double", currentIndex, 7);
        }

        if (sensors.Contains(SensorType.Tilt.ToString()))
        {
            var pitchField = new TemplateField("Pitch", "double", false)
            {
                IsOptional = true,
                StartString = " p",
                EndString = " r",
            };
            template.TemplateFields.Add(pitchField);

            var rollField = new TemplateField("Roll", "double", false)
            {
                IsOptional = true,
                StartString = " r",
                EndString = " h",
            };
            template.TemplateFields.Add(rollField);

            // Heading ends at the "tx" position tag when one follows, or at the end of the line.
            var headingField = new TemplateField("Heading", "double", false)
            {
                IsOptional = true,
                StartString = " h",
                EndString = @"(tx|$)",
            };
            template.TemplateFields.Add(headingField);
        }

        // Longitude runs from "tx" to "ty".
        var longitude = new TemplateField("Longitude", "double", false)
        {
            IsOptional = true,
            StartString = "tx",
            EndString = "ty",
        };
        template.TemplateFields.Add(longitude);

        // Latitude ends at " s" plus three characters, which keeps the fix-quality tag out of the
        // latitude text.
        var latitude = new TemplateField("Latitude", "double", false)
        {
            IsOptional = true,
            StartString = "ty",
            EndString = " s...",
        };
        template.TemplateFields.Add(latitude);

        // Fix quality starts after the last " s" that follows "ty", because ".*" is greedy, and
        // runs to the end of the line.
        var fixQuality = new TemplateField("FixQuality", "int", false)
        {
            IsOptional = true,
            StartString = "ty.* s",
            EndString = "$",
        };
        template.TemplateFields.Add(fixQuality);

        return template;
    }

    /// <summary>
    /// Adds the four fixed-width fields for one magnetometer slot if slotName is in sensors, and
    /// returns the index where the next block begins. When the slot is absent, it returns
    /// startIndex unchanged and leaves the name and pattern untouched. The fields are the magnetic
    /// field (10 characters), signal strength (3), measurement time (4) and gradient condition (1),
    /// each named with slotName as a prefix.
    /// </summary>
    private static int AddMagSensorFields(
        string[] sensors, string slotName, Template template, int startIndex, string initial
        )
    {
        // The match is exact and case-sensitive on the slot name string, so "Aft" and "aft" are
        // different slots.
        if (!sensors.Contains(slotName))
        {
            return startIndex;
        }

        // The initial is used both as a literal name suffix and as regular-expression text in the
        // pattern, so alternations such as "(V|T)" appear verbatim in TemplateName.
        template.TemplateName += initial;
        // The pattern only requires the tag and a bracketed block. The fixed field widths below
        // are not checked by the pattern.
        template.IdentifyingPattern += " " + initial + @"\[.*\]";
        // Skips two characters between the previous block's end and the first value in this
        // bracket.
        startIndex += 2;
        startIndex = template.AddFixedLengthField(slotName + "MagneticField", "double", startIndex, 10);
        startIndex = template.AddFixedLengthField(slotName + "SignalStrength", "int", startIndex, 3);
        startIndex = template.AddFixedLengthField(slotName + "MeasurementTime", "int", startIndex, 4);
        startIndex = template.AddFixedLengthField(slotName + "GradientCondition", "boolean", startIndex, 1);
        // The extra one moves past one more character after the gradient flag, so the next slot's
        // two-character skip lines up with its own tag.
        return startIndex + 1;
    }

    /// <summary>
    /// Builds a SeaSPY gradiometer template with a fore and an aft bracket, each optionally
    /// carrying an altimeter value. The two flags decide both the name suffixes and the optional
    /// pattern parts, so the four calls in GetOriginalReadingTemplateList each yield a different
    /// pattern. The fields are laid out on one running index that ends with the gradient value
    /// after the aft bracket.
    /// </summary>
    private static Template SetSeaSpyGradReadingTemplate(bool hasForeAltimeter, bool hasAftAltimeter)
    {
        var seaSpyGradReadingRo = new SeaSpyGradReadingRO();
        var currentIndex = 1;

        var readingTemplate = new Template(seaSpyGradReadingRo);
        readingTemplate.TemplateName = "SeaSPY Gradiometer Reading";
        // The suffixes are appended in fore-then-aft order. For example, (true, true) gives
        // "SeaSPY Gradiometer Reading, fore altimeter, aft altimeter".
        readingTemplate.TemplateName += hasForeAltimeter ? ", fore altimeter" : "";
        readingTemplate.TemplateName += hasAftAltimeter ? ", aft altimeter" : "";
        // The fore bracket must contain a decimal field, three digits, four digits, and a signed
        // decimal, each followed by a space.
        readingTemplate.IdentifyingPattern =
            @"^\*.* F\[\d+\.\d+ \d{3} \d{4} (\-|\+)\d+\.\d+ ";
        // When the fore altimeter is present, one more decimal and space come before the three
        // characters that close the bracket. That makes the with-altimeter and without-altimeter
        // patterns different for the same line.
        readingTemplate.IdentifyingPattern += hasForeAltimeter ? @"\d+\.\d+ " : "";
        readingTemplate.IdentifyingPattern += @"...\] R\[\d+\.\d+ \d{3} \d{4} (\-|\+)\d+\.\d+ ";
        readingTemplate.IdentifyingPattern += hasAftAltimeter ? @"\d+\.\d+ " : "";
        readingTemplate.IdentifyingPattern += @"...\] .*";


        readingTemplate.TemplateFields = new List<TemplateField>();

        // Index 0 is the '*' that the pattern requires, so the time field starts at 1.
        currentIndex = readingTemplate.AddFixedLengthField("ReadingTime", "DateTime", currentIndex,
            17);

        // Skips two characters before the fore magnetic value.
        currentIndex += 2;
        currentIndex = readingTemplate.AddFixedLengthField("MagneticField", "double", currentIndex, 10);
        currentIndex = readingTemplate.AddFixedLengthField("SignalStrength", "int", currentIndex, 3);
        currentIndex = readingTemplate.AddFixedLengthField("MeasurementTime", "int", currentIndex, 4);
        // Fore depth is read directly after measurement time with no extra skip. It is 7
        // characters wide.
        currentIndex = readingTemplate.AddFixedLengthField("TowFishDepth", "double", currentIndex, 7);

        // Altitude takes a 6-character slot only when hasForeAltimeter is set, so the flags that
        // follow move by 6 positions plus whatever AddFixedLengthField adds.
        if (hasForeAltimeter)
        {
            currentIndex = readingTemplate.AddFixedLengthField("Altitude", "double", currentIndex, 6);
        }

        // The three one-character flags are read one after another. Each later flag starts one
        // position before the index returned for the previous one, and the pattern leaves three
        // characters before ']' in each bracket.
        currentIndex = readingTemplate.AddFixedLengthField("GradientCondition", "bool", currentIndex, 1);
        currentIndex -= 1;
        currentIndex = readingTemplate.AddFixedLengthField("WeakSignal", "bool", currentIndex, 1);
        currentIndex -= 1;
        currentIndex = readingTemplate.AddFixedLengthField("PoorReading", "bool", currentIndex, 1);
        // Skips three characters after the returned index of the last fore flag to reach the aft
        // magnetic value.
        currentIndex += 3;

        currentIndex = readingTemplate.AddFixedLengthField("AftMagneticField", "double", currentIndex, 10);
        currentIndex = readingTemplate.AddFixedLengthField("AftSignalStrength", "int", currentIndex, 3);
        currentIndex = readingTemplate.AddFixedLengthField("AftMeasurementTime", "int", currentIndex, 4);
        currentIndex = readingTemplate.AddFixedLengthField("AftTowFishDepth", "double", currentIndex, 7);
        // Altitude2 is the aft counterpart of the fore altitude and takes the same 6-character
        // slot.
        if (hasAftAltimeter)
        {
            currentIndex = readingTemplate.AddFixedLengthField("Altitude2", "double", currentIndex, 6);
        }

        currentIndex = readingTemplate.AddFixedLengthField("AftGradientCondition", "bool", currentIndex, 1);
        currentIndex -= 1;
        currentIndex = readingTemplate.AddFixedLengthField("AltWeakSignal", "bool", currentIndex, 1);
        currentIndex -= 1;
        // The aft flags use the same minus-one stepping as the fore flags.
        currentIndex = readingTemplate.AddFixedLengthField("AltPoorReading", "bool", currentIndex, 1);

        // Steps over the separator after the aft flags to reach the gradient.
        currentIndex += 1;
        currentIndex = readingTemplate.AddFixedLengthField("Gradient", "double", currentIndex, 10);

        return readingTemplate;
    }

    /// <summary>
    /// Creates a LongReading template.
    /// </summary>
    /// <returns>
    /// The template for identifying a Long reading and populating it with its contents.
    /// </returns>
    public static Template SetLongReadingTemplate()
    {
        // The pattern needs '*' at the start, "F:" and then "A:", so only lines with an altitude
        // tag match. The without-altitude form needs "S:" instead.
        var longReadingTemplate = new Template(new LongReadingRO())
        {
            TemplateName = "Long Reading",
            IdentifyingPattern = @"^\*.*F:.*A:",
            TemplateFields = new List<TemplateField>(),
        };

        var readingTimeField = new TemplateField();
        readingTimeField.IsFixedLength = true;
        readingTimeField.StartIndex = 1;
        readingTimeField.FieldLength = 17;
        readingTimeField.ResponseField = new ResponseField("ReadingTime", "DateTime", "");
        longReadingTemplate.TemplateFields.Add(readingTimeField);
        var magneticField = new TemplateField();
        magneticField.IsFixedLength = false;
        // The magnetic field ends at the first "S" after "F:", which is the start of the "S:" tag.
        magneticField.StartString = "F:";
        magneticField.EndString = "S";
        magneticField.ResponseField = new ResponseField("MagneticField", "double", "");
        longReadingTemplate.TemplateFields.Add(magneticField);
        var signalStrength = new TemplateField();
        signalStrength.IsFixedLength = false;
        signalStrength.StartString = "S:";
        signalStrength.EndString = "D";
        signalStrength.ResponseField = new ResponseField("SignalStrength", "int", "");
        longReadingTemplate.TemplateFields.Add(signalStrength);
        var towfishDepth = new TemplateField();
        towfishDepth.IsFixedLength = false;
        towfishDepth.StartString = "D:";
        towfishDepth.EndString = "m";
        towfishDepth.ResponseField = new ResponseField("TowFishDepth", "double", "");
        longReadingTemplate.TemplateFields.Add(towfishDepth);
        // Altitude is optional and ends at "m L", so it stops before the leak tag.
        var optionalAltimeter = new TemplateField();
        optionalAltimeter.IsFixedLength = false;
        optionalAltimeter.IsOptional = true;
        optionalAltimeter.StartString = "A:";
        optionalAltimeter.EndString = "m L";
        optionalAltimeter.ResponseField = new ResponseField("Altitude", "double", "");
        longReadingTemplate.TemplateFields.Add(optionalAltimeter);
        // The leak value runs from "L" to the next space followed by a digit.
        var LeakSensor = new TemplateField();
        LeakSensor.IsFixedLength = false;
        LeakSensor.StartString = @"L";
        LeakSensor.EndString = @" [0-9]";
        LeakSensor.ResponseField = new ResponseField("LeakSensor", "int", "");
        longReadingTemplate.TemplateFields.Add(LeakSensor);
        var measurementTime = new TemplateField();
        measurementTime.IsFixedLength = false;
        // Measurement time starts two characters past "L", so it skips the leak value and the
        // separator, and ends at "ms".
        measurementTime.StartString = "L.{2}";
        measurementTime.EndString = "ms";
        measurementTime.ResponseField = new ResponseField("MeasurementTime", "int", "");
        longReadingTemplate.TemplateFields.Add(measurementTime);
        var SignalQuality = new TemplateField();
        SignalQuality.IsFixedLength = false;
        SignalQuality.StartString = "Q:";
        // Signal quality ends at the line end, or at whitespace followed by up to four of the
        // letters P, W, M, G or spaces and then the line end. The flag letters are therefore not
        // part of the number.
        SignalQuality.EndString = @"$|\s[PWMG\s]{0,4}$";
        SignalQuality.ResponseField = new ResponseField("SignalQuality", "int", "");
        longReadingTemplate.TemplateFields.Add(SignalQuality);

        var Flags = new TemplateField();
        Flags.IsFixedLength = false;
        // Flags start after "Q:", two digits and one whitespace, and run to the end of the line.
        // They are parsed as the "Flag" type.
        Flags.StartString = @"Q:[0-9]{2}\s";
        Flags.EndString = @"$";
        Flags.ResponseField = new ResponseField("Flags", "Flag", "");
        longReadingTemplate.TemplateFields.Add(Flags);

        return longReadingTemplate;
    }


    /// <summary>
    /// Builds the same field chain as SetLongReadingTemplate, except the altitude field is left
    /// out. Identification needs "F:" and then "S:" instead of "A:".
    /// </summary>
    private static Template SetLongReadingWithoutAltitudeTemplate()
    {
        var longReadingTemplate = new Template(new LongReadingRO())
        {
            TemplateName = "Long Reading Without Altitude",
            IdentifyingPattern = @"^\*.*F:.*S:",
            TemplateFields = new List<TemplateField>(),
        };

        var readingTimeField = new TemplateField();
        readingTimeField.IsFixedLength = true;
        readingTimeField.StartIndex = 1;
        readingTimeField.FieldLength = 17;
        readingTimeField.ResponseField = new ResponseField("ReadingTime", "DateTime", "");
        longReadingTemplate.TemplateFields.Add(readingTimeField);
        var magneticField = new TemplateField();
        magneticField.IsFixedLength = false;
        magneticField.StartString = "F:";
        magneticField.EndString = "S";
        magneticField.ResponseField = new ResponseField("MagneticField", "double", "");
        longReadingTemplate.TemplateFields.Add(magneticField);
        var signalStrength = new TemplateField();
        signalStrength.IsFixedLength = false;
        signalStrength.StartString = "S:";
        signalStrength.EndString = "D";
        signalStrength.ResponseField = new ResponseField("SignalStrength", "int", "");
        longReadingTemplate.TemplateFields.Add(signalStrength);
        var towfishDepth = new TemplateField();
        towfishDepth.IsFixedLength = false;
        towfishDepth.StartString = "D:";
        towfishDepth.EndString = "m";
        towfishDepth.ResponseField = new ResponseField("TowFishDepth", "double", "");
        longReadingTemplate.TemplateFields.Add(towfishDepth);
        var leakSensor = new TemplateField();
        leakSensor.IsFixedLength = false;
        leakSensor.StartString = @"L";
        leakSensor.EndString = @" [0-9]";
        leakSensor.ResponseField = new ResponseField("LeakSensor", "int", "");
        longReadingTemplate.TemplateFields.Add(leakSensor);
        // The variable is reused for two more fields. Each new TemplateField is added before the
        // name is reassigned, so all three end up in the list.
        leakSensor = new TemplateField();
        leakSensor.IsFixedLength = false;
        leakSensor.StartString = "L.{2}";
        leakSensor.EndString = "ms";
        leakSensor.ResponseField = new ResponseField("MeasurementTime", "int", "");
        longReadingTemplate.TemplateFields.Add(leakSensor);
        leakSensor = new TemplateField();
        leakSensor.IsFixedLength = false;
        leakSensor.StartString = "Q:";
        leakSensor.EndString = @"$|\s[PWMG\s]{0,4}$";
        leakSensor.ResponseField = new ResponseField("SignalQuality", "int", "");
        longReadingTemplate.TemplateFields.Add(leakSensor);

        var flags = new TemplateField();
        flags.IsFixedLength = false;
        flags.StartString = @"Q:[0-9]{2}\s";
        flags.EndString = @"$";
        flags.ResponseField = new ResponseField("Flags", "Flag", "");
        longReadingTemplate.TemplateFields.Add(flags);

        return longReadingTemplate;
    }

    /// <summary>
    /// Matches only the exact line "Output Overload!". The whole line is captured as Message, from
    /// "^" to "$".
    /// </summary>
    private static Template SetOverloadWarningTemplate()
    {
        var overloadWarningTemplate = new Template(new WarningRO())
        {
            TemplateName = "Output Overload",
            IdentifyingPattern = "^Output Overload!$",
            TemplateFields = new List<TemplateField>(),
        };

        var messageField = new TemplateField();
        messageField.IsFixedLength = false;
        messageField.StartString = "^";
        messageField.EndString = "$";
        messageField.ResponseField = new ResponseField("Message", "string", "");
        overloadWarningTemplate.TemplateFields.Add(messageField);

        return overloadWarningTemplate;
    }

    /// <summary>
    /// Matches any line containing "leak". IsCaseInsensitive is set false here, unlike the
    /// zero-pressure templates that set it true.
    /// </summary>
    private static Template SetLeakWarningTemplate()
    {
        var leakWarningTemplate = new Template(new WarningRO())
        {
            TemplateName = "LeakWarning",
            IdentifyingPattern = @".*leak.*$",
            IsCaseInsensitive = false,
            TemplateFields = new List<TemplateField>(),
        };

        var messageField = new TemplateField();
        messageField.IsFixedLength = false;
        // The message is the text that follows the first "leak" match. Since ".*" is greedy, that
        // is the last occurrence of "leak" on the line.
        messageField.StartString = ".*leak";
        messageField.EndString = "$";
        messageField.ResponseField = new ResponseField("Message", "string", "");
        leakWarningTemplate.TemplateFields.Add(messageField);

        return leakWarningTemplate;
    }

    /// <summary>
    /// Matches the fixed water-detected warning anywhere in the line, because the pattern has no
    /// anchor. The message runs from "WARNING!" to the end.
    /// </summary>
    private static Template SetSeaQuestLeakWarningTemplate()
    {
        var leakWarningTemplate = new Template(new SeaQuestLeakWarningRO())
        {
            TemplateName = "Warning",
            IdentifyingPattern = @"WARNING! WATER DETECTED IN CENTER POD",
            TemplateFields = new List<TemplateField>(),
        };

        var messageField = new TemplateField();
        messageField.IsFixedLength = false;
        messageField.StartString = "WARNING!";
        messageField.EndString = "$";
        messageField.ResponseField = new ResponseField("Message", "string", "");
        leakWarningTemplate.TemplateFields.Add(messageField);

        return leakWarningTemplate;
    }

    /// <summary>
    /// Matches lines that start with "WARNING:". The message is the rest of the line after that
    /// prefix.
    /// </summary>
    private static Template SetWarningTemplate()
    {
        var warningTemplate = new Template(new WarningRO())
        {
            TemplateName = "Warning",
            IdentifyingPattern = @"^WARNING:",
            TemplateFields = new List<TemplateField>(),
        };

        var messageField = new TemplateField();
        messageField.IsFixedLength = false;
        messageField.StartString = "^WARNING:";
        messageField.EndString = "$";
        messageField.ResponseField = new ResponseField("Message", "string", "");
        warningTemplate.TemplateFields.Add(messageField);

        return warningTemplate;
    }

    /// <summary>
    /// The 22-character fixed field from index 0 is exactly the length of "Could not find towfish",
    /// so the prompt holds that phrase and nothing after it.
    /// </summary>
    private static Template CouldNotFindTowfishTemplate()
    {
        var couldNotFindTowfishTemplate = new Template(new CouldNotFindTowfishRO())
        {
            TemplateName = "CouldNotFindTowfish",
            IdentifyingPattern = @"^Could not find towfish",
            TemplateFields = new List<TemplateField>(),
        };

        var promptField = new TemplateField();
        promptField.IsFixedLength = true;
        promptField.StartIndex = 0;
        promptField.FieldLength = 22;
        promptField.ResponseField = new ResponseField("Prompt", "string", "");
        couldNotFindTowfishTemplate.TemplateFields.Add(promptField);

        return couldNotFindTowfishTemplate;
    }

    /// <summary>
    /// Matches lines starting with "-&gt;" and fills the same TxcvrTimePromptRO type as the
    /// transceiver time prompt. Its field is just those two characters.
    /// </summary>
    private static Template SetTxcvrArrowPromptTemplate()
    {
        var timePrompt = new Template(new TxcvrTimePromptRO())
        {
            TemplateName = "SetTxcvrTimePromptTemplate",
            IdentifyingPattern = @"^->",
            TemplateFields = new List<TemplateField>(),
        };

        var promptField = new TemplateField();
        promptField.IsFixedLength = true;
        promptField.StartIndex = 0;
        // Two characters covers exactly the "->" that the pattern requires.
        promptField.FieldLength = 2;
        promptField.ResponseField = new ResponseField("TimePrompt", "string", "");
        timePrompt.TemplateFields.Add(promptField);

        return timePrompt;
    }

    /// <summary>
    /// Matches the Explorer's Julian-date prompt. The escaped parentheses in the pattern match the
    /// literal "(jjjyyHHMMSS)".
    /// </summary>
    private static Template SetExplorerTimePromptTemplate()
    {
        var timePrompt = new Template(new ExplorerTimePromptRO())
        {
            TemplateName = "ExplorerTimePrompt",
            IdentifyingPattern = @"^Enter Julian date and time \(jjjyyHHMMSS\)",
            TemplateFields = new List<TemplateField>(),
        };

        var promptField = new TemplateField();
        promptField.IsFixedLength = true;
        promptField.StartIndex = 0;
        // Ten characters from index 0 keeps only the start of the prompt text, not a value.
        promptField.FieldLength = 10;
        promptField.ResponseField = new ResponseField("TimePrompt", "string", "");
        timePrompt.TemplateFields.Add(promptField);

        return timePrompt;
    }

    /// <summary>
    /// Accepts the time prompt either alone or directly preceded by "Towfish time was set" on the
    /// same line.
    /// </summary>
    private static Template SetTxcvrTimePromptTemplate()
    {
        var timePrompt = new Template(new TxcvrTimePromptRO())
        {
            TemplateName = "TxcvrTimePrompt",
            IdentifyingPattern = @"^(Towfish time was set)?Enter Time \(yymmddhhmmss\)",
            TemplateFields = new List<TemplateField>(),
        };

        var promptField = new TemplateField();
        promptField.IsFixedLength = true;
        promptField.StartIndex = 0;
        promptField.FieldLength = 10;
        promptField.ResponseField = new ResponseField("TimePrompt", "string", "");
        timePrompt.TemplateFields.Add(promptField);

        return timePrompt;
    }

    /// <summary>
    /// Recognises the current-depth calibration prompt. The '.' characters in the pattern stand for
    /// any single character around the example depth.
    /// </summary>
    private static Template SetPressureSensorCalibrateForCurrentDepthPromptTemplate()
    {
        var calibratePressurePrompt = new Template(new PressureSensorCurrentDepthPromptVO())
        {
            TemplateName = "CalibratePressureCurrentDepthPrompt",
            IdentifyingPattern = @"^Enter current depth .0000m..",
            TemplateFields = new List<TemplateField>(),
        };
        var currentDepthPromptField = new TemplateField();
        currentDepthPromptField.IsFixedLength = false;
        currentDepthPromptField.StartString = ":";
        currentDepthPromptField.EndString = "";
        currentDepthPromptField.ResponseField = new ResponseField("CurrentDepthPrompt", "int", "");
        calibratePressurePrompt.TemplateFields.Add(currentDepthPromptField);

        return calibratePressurePrompt;
    }


    /// <summary>
    /// Recognises the SeaQuest depth-calibration prompt. Its field is the text after "now" up to
    /// the end of the line, parsed as an int.
    /// </summary>
    private static Template SetSeaQuestPressureSensorCalibrateForCurrentDepthPromptTemplate()
    {
        var calibratePressurePrompt = new Template(new PressureSensorCurrentDepthPromptVO())
        {
            TemplateName = "CalibratePressureCurrentDepthPrompt",
            IdentifyingPattern = @"^Enter 4-digit depth now",
            TemplateFields = new List<TemplateField>(),
        };
        var currentDepthPromptField = new TemplateField();
        currentDepthPromptField.IsFixedLength = false;
        currentDepthPromptField.StartString = "now";
        currentDepthPromptField.EndString = @"$";
        currentDepthPromptField.ResponseField = new ResponseField("CurrentDepthPrompt", "int", "");
        calibratePressurePrompt.TemplateFields.Add(currentDepthPromptField);

        return calibratePressurePrompt;
    }

    /// <summary>
    /// The pattern matches "gain set: " anywhere on the line. The gain is the text after it, up to
    /// "mV/m".
    /// </summary>
    private static Template SetPressureSensorGainConfirmationResponseTemplate()
    {
        var calibratePressureConfirmationPrompt = new Template(new PressureSensorGainConfirmationRO())
        {
            TemplateName = "CalibratePressureConfirmationPrompt",
            IdentifyingPattern = "^.*gain set: ",
            TemplateFields = new List<TemplateField>(),
        };

        var gainField = new TemplateField();
        gainField.IsFixedLength = false;
        gainField.StartString = ".*gain set: ";
        gainField.EndString = "mV/m";
        gainField.ResponseField = new ResponseField("Gain", "double", "");
        calibratePressureConfirmationPrompt.TemplateFields.Add(gainField);
        return calibratePressureConfirmationPrompt;
    }

    /// <summary>
    /// Identified over eight lines by the default-menu first line. The prompt field starts at "X -
    /// cancel".
    /// </summary>
    private static Template SetPressureSensorMenuPromptTemplate()
    {
        var menuPrompt = new Template(new PressureSensorMenuPromptVO())
        {
            TemplateName = "CalibratePressureSensorMenuPromptVO",
            NumberOfLines = 8,
            IdentifyingPattern = "^1 . default for   100psi .60m.   sensor",
            TemplateFields = new List<TemplateField>(),
        };
        var promptField = new TemplateField();
        promptField.IsFixedLength = false;
        promptField.StartString = "X - cancel";
        promptField.EndString = "";
        promptField.ResponseField = new ResponseField("Prompt", "string", "");
        menuPrompt.TemplateFields.Add(promptField);

        return menuPrompt;
    }

    private static Template SetPressureSensorChangeGainPromptTemplate()
    {
        // This shares its name, line count and identifying pattern with the menu prompt template.
        // Only the response object and the field's start text "Change the gain?" differ.
        var changeGainVO = new Template(new PressureSensorChangeGainPromptVO())
        {
            TemplateName = "CalibratePressureSensorMenuPromptVO",
            NumberOfLines = 8,
            IdentifyingPattern = "^1 . default for   100psi .60m.   sensor",
            TemplateFields = new List<TemplateField>(),
        };
        var promptField = new TemplateField();
        promptField.IsFixedLength = false;
        promptField.StartString = "Change the gain?";
        promptField.EndString = "";
        promptField.ResponseField = new ResponseField("Prompt", "string", "");
        changeGainVO.TemplateFields.Add(promptField);

        return changeGainVO;
    }

    /// <summary>
    /// Parses a six-line settings report into five named values. Each value is delimited by the
    /// label before it and the unit or label after it.
    /// </summary>
    private static Template SetPressureSensorCurrentSettingsResponseTemplate()
    {
        var currentSettingsRO = new Template(new PressureSensorCurrentSettingsRO())
        {
            TemplateName = "ConfirmCalibratePressureSensorPrompt",
            NumberOfLines = 6,
            IdentifyingPattern = @"^Current depth sensor gain settings:",
            TemplateFields = new List<TemplateField>(),
        };

        // The "Set for" text runs up to the next "Zero", which is where the zero-level label
        // begins.
        var setForField = new TemplateField();
        setForField.IsFixedLength = false;
        setForField.StartString = "Set for:";
        setForField.EndString = "Zero";
        setForField.ResponseField = new ResponseField("PressureSetFor", "string", "");
        currentSettingsRO.TemplateFields.Add(setForField);

        var zeroLevelField = new TemplateField();
        zeroLevelField.IsFixedLength = false;
        zeroLevelField.StartString = "Zero level is ";
        zeroLevelField.EndString = "mV";
        zeroLevelField.ResponseField = new ResponseField("PressureZeroLevel", "double", "");
        currentSettingsRO.TemplateFields.Add(zeroLevelField);

        var gainField = new TemplateField();
        gainField.IsFixedLength = false;
        gainField.StartString = "Gain is ";
        gainField.EndString = "mV/m";
        gainField.ResponseField = new ResponseField("Gain", "double", "");
        currentSettingsRO.TemplateFields.Add(gainField);

        var resolutionField = new TemplateField();
        resolutionField.IsFixedLength = false;
        resolutionField.StartString = "Resolution:";
        resolutionField.EndString = "mMax";
        resolutionField.ResponseField = new ResponseField("PressureResolution", "double", "");
        currentSettingsRO.TemplateFields.Add(resolutionField);

        var maxDisplayableField = new TemplateField();
        maxDisplayableField.IsFixedLength = false;
        maxDisplayableField.StartString = "Max displayable is ";
        maxDisplayableField.EndString = "m";
        maxDisplayableField.ResponseField = new ResponseField("PressureSensorMaximum", "double", "");
        currentSettingsRO.TemplateFields.Add(maxDisplayableField);
        return currentSettingsRO;
    }

    /// <summary>
    /// Identified over seven lines by "Set Depth Sensor Scale". It reads the full-scale value
    /// between "Current FS:" and "m".
    /// </summary>
    private static Template SetSeaQuestPressureSensorMenuPromptTemplate()
    {
        var currentSettingsRO = new Template(new SeaQuestPressureSensorMenuPromptVO())
        {
            TemplateName = "SeaQuestPressureSensorMenuPrompt",
            NumberOfLines = 7,
            IdentifyingPattern = @"^Set Depth Sensor Scale",
            TemplateFields = new List<TemplateField>(),
        };

        var maxDisplayableField = new TemplateField();
        maxDisplayableField.IsFixedLength = false;
        maxDisplayableField.StartString = "Current FS:";
        maxDisplayableField.EndString = "m";
        maxDisplayableField.ResponseField = new ResponseField("PressureSensorMaximum", "double", "");
        currentSettingsRO.TemplateFields.Add(maxDisplayableField);
        return currentSettingsRO;
    }

    /// <summary>
    /// The word boundary in "^Power\b" matches "Power on" but not a word that merely starts with
    /// "Power". The value after it, to the end of the line, is parsed as bool.
    /// </summary>
    private static Template SetPowerStatusTemplate()
    {
        var powerStatusVO = new Template(new PowerStatusVO())
        {
            TemplateName = "IsPowerOn",
            IdentifyingPattern = @"^Power\b",
            TemplateFields = new List<TemplateField>(),
        };


        var powerStatus = new TemplateField
        {
            IsFixedLength = false,
            StartString = @"Power\b",
            EndString = "$",
            ResponseField = new ResponseField("IsPowerOn", "bool", ""),
        };
        powerStatusVO.TemplateFields.Add(powerStatus);

        return powerStatusVO;
    }

    /// <summary>
    /// Matches lines starting with "RF". The text after "RF " to the end of the line is parsed as
    /// the RF on/off bool.
    /// </summary>
    private static Template SetToggleRFTemplate()
    {
        var toggleRfRo = new Template(new ToggleRfRO())
        {
            TemplateName = "IsRFOn",
            IdentifyingPattern = @"^RF",
            TemplateFields = new List<TemplateField>(),
        };
        var isOn = new TemplateField();
        isOn.IsFixedLength = false;
        isOn.StartString = "RF ";
        isOn.EndString = @"$";
        isOn.ResponseField = new ResponseField("IsRFOn", "bool", "");
        toggleRfRo.TemplateFields.Add(isOn);

        return toggleRfRo;
    }

    private static Template SetDisplayXcvrCommunicationFrequenciesTemplate()
    {
        // Identified over four lines by "Current communication settings:". Each frequency is
        // delimited by its "1:", "0:" or "recv  :" label and "Hz".
        var displayXcvrCommunicationFrequenciesRo = new Template
        (
            new DisplayXcvrCommunicationFrequenciesRO()
        )
        {
            TemplateName = "XcvrCommunicationFrequency",
            NumberOfLines = 4,
            IdentifyingPattern = @"^Current communication settings:",
            TemplateFields = new List<TemplateField>(),
        };

        var transmitter1 = new TemplateField()
        {
            IsFixedLength = false,
            StartString = "1:",
            EndString = "Hz",
            ResponseField = new ResponseField("Transmitter1Frequency", "int", ""),
        };
        var transmitter0 = new TemplateField()
        {
            IsFixedLength = false,
            StartString = "0:",
            EndString = "Hz",
            ResponseField = new ResponseField("TransmitterZeroFrequency", "int", ""),
        };
        var receiver = new TemplateField()
        {
            IsFixedLength = false,
            StartString = "recv  :",
            EndString = "Hz",
            ResponseField = new ResponseField("ReceiverFrequency", "int", ""),
        };
        
        return displayXcvrCommunicationFrequenciesRo;
    }


    /// <summary>
    /// Matches "Done" at the start of a line, case-insensitively. The field captures the first
    /// three characters from index 0.
    /// </summary>
    private static Template SetZeroPressureDoneResponseTemplate()
    {
        var zeroPressureDoneRo = new Template(new ZeroPressureDoneRO())
        {
            TemplateName = "ZeroPressureDoneResponse",
            IdentifyingPattern = @"^Done",
            IsCaseInsensitive = true,
            TemplateFields = new List<TemplateField>(),
        };
        var done = new TemplateField();
        done.IsFixedLength = true;
        done.StartIndex = 0;
        done.FieldLength = 3;
        done.ResponseField = new ResponseField("Done", "string", "");
        zeroPressureDoneRo.TemplateFields.Add(done);
        return zeroPressureDoneRo;
    }

    private static Template SetZeroPressurePromptResponseTemplate()
    {
        // The pattern needs "zero", then "pressure" or "depth", then "(y/n)" in any letter case,
        // where the parentheses are a group. The field keeps the first five characters.
        var zeroPressurePromptRo = new Template(new ZeroPressurePromptRO())
        {
            TemplateName = "ZeroPressurePrompt",
            IdentifyingPattern = @"^.*zero.*(pressure|depth).*(y/n).*",
            IsCaseInsensitive = true,
            TemplateFields = new List<TemplateField>(),
        };
        var prompt = new TemplateField();
        prompt.IsFixedLength = true;
        prompt.StartIndex = 0;
        prompt.FieldLength = 5;
        prompt.ResponseField = new ResponseField("Prompt", "string", "");
        zeroPressurePromptRo.TemplateFields.Add(prompt);
        return zeroPressurePromptRo;
    }

    /// <summary>
    /// Accepts three different prefixes for the zero-pressure report, case-insensitively. The value
    /// is the text between the matched prefix and "mV". For example, "Zero Level: 512mV" yields the
    /// text " 512".
    /// </summary>
    private static Template SetZeroPressureTemplate()
    {
        var zeroPressureRo = new Template(new ZeroPressureRO())
        {
            TemplateName = "ZeroPressure",
            IdentifyingPattern = @"^(Zero pressure is|Zero Level:|Zero pressure set: ).*mV",
            IsCaseInsensitive = true,
            TemplateFields = new List<TemplateField>(),
        };

        var zeroPressure = new TemplateField();
        zeroPressure.IsFixedLength = false;
        zeroPressureRo.IsCaseInsensitive = true;
        zeroPressure.StartString = "^(Zero pressure is|Zero Level:|Zero pressure set: )";
        zeroPressure.EndString = "mV";
        zeroPressure.ResponseField = new ResponseField("PressureZeroLevel", "double", "");
        zeroPressureRo.TemplateFields.Add(zeroPressure);
        return zeroPressureRo;
    }

    /// <summary>
    /// Matches either the "Enter field " prompt or the "(uT)&gt;" prompt at the start of a line.
    /// The field keeps the first three characters.
    /// </summary>
    private static Template SetTuningPromptTemplate()
    {
        var manualTuningPromptRo = new Template(new TuningPromptRO())
        {
            TemplateName = "MaunalTuningPrompt",
            IdentifyingPattern = @"^(Enter field |\(uT\)\>)",
            TemplateFields = new List<TemplateField>(),
        };

        var tuningPrompt = new TemplateField();
        tuningPrompt.IsFixedLength = true;
        tuningPrompt.StartIndex = 0;
        tuningPrompt.FieldLength = 3;
        tuningPrompt.ResponseField = new ResponseField("Prompt", "string", "");
        manualTuningPromptRo.TemplateFields.Add(tuningPrompt);

        return manualTuningPromptRo;
    }

    /// <summary>
    /// Matches the line announcing a switch to text mode and fills a TowFishSerialNumberRO. The
    /// unit number is the text between "Unit " and "switched", parsed as double.
    /// </summary>
    private static Template SetTextFromBinaryTemplate()
    {
        var textFromBinaryRo = new Template(new TowFishSerialNumberRO())
        {
            TemplateName = "TextModeFromBinaryMode",
            IdentifyingPattern = @"^Unit.*switched",
            TemplateFields = new List<TemplateField>(),
        };

        var unitNumber = new TemplateField();
        unitNumber.IsFixedLength = false;
        unitNumber.StartString = "Unit ";
        unitNumber.EndString = "switched";
        unitNumber.ResponseField = new ResponseField("UnitNumber", "double", "");
        textFromBinaryRo.TemplateFields.Add(unitNumber);

        return textFromBinaryRo;
    }

    /// <summary>
    /// The checksum is kept as a string: everything after "EPROM Checksum: " to the end of the
    /// line.
    /// </summary>
    private static Template SetFirmwareChecksumTemplate()
    {
        var checksumRo = new Template(new FirmwareChecksumRO())
        {
            TemplateName = "EPROMChecksum",
            IdentifyingPattern = @"^EPROM Checksum:",
            TemplateFields = new List<TemplateField>(),
        };

        var checksum = new TemplateField();
        checksum.IsFixedLength = false;
        checksum.StartString = "EPROM Checksum: ";
        checksum.EndString = @"$";
        checksum.ResponseField = new ResponseField("Checksum", "string", "");
        checksumRo.TemplateFields.Add(checksum);

        return checksumRo;
    }

    /// <summary>
    /// Public builder for single-line transceiver firmware version responses. The version string is
    /// everything after "Xcvr Firmware ".
    /// </summary>
    public static Template SetTxcvrVersionTemplate()
    {
        var txcvrVersionRo = new Template(new TxcvrVersionRO())
        {
            TemplateName = "TxcvrVersion",
            NumberOfLines = 1,
            IdentifyingPattern = @"^Xcvr Firmware",
            TemplateFields = new List<TemplateField>(),
        };

        var txcvrVersion = new TemplateField();
        txcvrVersion.IsFixedLength = false;
        txcvrVersion.StartString = "^Xcvr Firmware ";
        txcvrVersion.EndString = "$";
        txcvrVersion.ResponseField = new ResponseField("TxcvrVersion", "string", "");
        txcvrVersionRo.TemplateFields.Add(txcvrVersion);

        return txcvrVersionRo;
    }

    /// <summary>
    /// Builds the node firmware template inline in a single expression. It is the last entry in
    /// GetOriginalTemplates, and its version string is everything after "Node Firmware ".
    /// </summary>
    public static Template SetNodeVersionTemplate()
    {
        return new Template(new NodeVersionRO())
        {
            TemplateName = "Node Firmware Version",
            NumberOfLines = 1,
            IdentifyingPattern = @"^Node Firmware",
            TemplateFields = new List<TemplateField>()
            {
                new()
                {
                    IsFixedLength = false,
                    StartString = "^Node Firmware ",
                    EndString = "$",
                    ResponseField = new ResponseField("NodeVersion", "string", ""),
                }
            },
        };
    }


    /// <summary>
    /// Accepts either "serial:" or "Unit Address:" at the start of a line. The unit number is the
    /// rest of the line, kept as a string.
    /// </summary>
    private static Template SetTowFishSerialNumberTemplate()
    {
        var serialNumberResponseObject = new Template(new TowFishSerialNumberRO())
        {
            TemplateName = "TowFishSerialNumber",
            IdentifyingPattern = @"^(serial\:|Unit\sAddress\:)",
            TemplateFields = new List<TemplateField>(),
        };

        var mySerialNumber = new TemplateField();
        mySerialNumber.IsFixedLength = false;
        mySerialNumber.StartString = @"(serial\:|Unit\sAddress\:)";
        mySerialNumber.EndString = "$";
        mySerialNumber.ResponseField = new ResponseField("UnitNumber", "string", "");
        serialNumberResponseObject.TemplateFields.Add(mySerialNumber);
        return serialNumberResponseObject;
    }

    /// <summary>
    /// The alternation accepts both letter orders "fl" and "lf" after "Long de". The rest of the
    /// line is parsed as a LongDeflectSetting.
    /// </summary>
    private static Template SetLongDeflectTemplate()
    {
        var longDeflectResponseObject = new Template(new LongDeflectRO())
        {
            TemplateName = "LongDeflect",
            IdentifyingPattern = "^Long de(fl|lf)ect",
            TemplateFields = new List<TemplateField>(),
        };

        var longDeflect = new TemplateField();
        longDeflect.IsFixedLength = false;
        longDeflect.StartString = @"^Long de(fl|lf)ect ";
        longDeflect.EndString = "$";
        longDeflect.ResponseField = new ResponseField("LongDeflect", "LongDeflectSetting", "");
        longDeflectResponseObject.TemplateFields.Add(longDeflect);

        return longDeflectResponseObject;
    }

    /// <summary>
    /// Matches lines starting with "Sensor". The text after "Sensor " is parsed as a bool.
    /// </summary>
    private static Template SetOverhauserSensorTemplate()
    {
        var overhauserSensorObject = new Template(new OverhauserSensorRO())
        {
            TemplateName = "OverhauserSensor",
            IdentifyingPattern = "^Sensor",
            TemplateFields = new List<TemplateField>(),
        };
        var overhauserSensor = new TemplateField();
        overhauserSensor.IsFixedLength = false;
        overhauserSensor.StartString = "Sensor ";
        overhauserSensor.EndString = @"$";
        overhauserSensor.ResponseField = new ResponseField("OverhauserSensor", "bool", "");
        overhauserSensorObject.TemplateFields.Add(overhauserSensor);

        return overhauserSensorObject;
    }

    /// <summary>
    /// A line such as "Tuning 3(45000uT)" matches the pattern. It yields StepNumber "3" from
    /// between "Tuning " and "(", and MagneticField "45000" from between "(" and "uT".
    /// </summary>
    private static Template SetIncrementDecrementTuningTemplate()
    {
        var incrementDecrementTuningRo = new Template(new IncrementDecrementTuningRO())
        {
            TemplateName = "IncrementDecrementTuning",
            IdentifyingPattern = @"^Tuning.*uT\)$",
            TemplateFields = new List<TemplateField>(),
        };

        var stepNumber = new TemplateField();
        stepNumber.IsFixedLength = false;
        stepNumber.StartString = @"Tuning ";
        stepNumber.EndString = @"\(";
        stepNumber.ResponseField = new ResponseField("StepNumber", "int", "");
        incrementDecrementTuningRo.TemplateFields.Add(stepNumber);

        // The variable is reused after the step-number field is already in the list, so both
        // fields are kept.
        stepNumber = new TemplateField();
        stepNumber.IsFixedLength = false;
        stepNumber.StartString = @"\(";
        stepNumber.EndString = @"uT";
        stepNumber.ResponseField = new ResponseField("MagneticField", "double", "");
        incrementDecrementTuningRo.TemplateFields.Add(stepNumber);

        return incrementDecrementTuningRo;
    }


    /// <summary>
    /// "Auto.?tuning" accepts "Autotuning" with zero or one character between "Auto" and "tuning".
    /// The text after it is parsed as bool.
    /// </summary>
    private static Template SetAutotuningTemplate()
    {
        var autotuningObject = new Template(new AutotuningRO())
        {
            TemplateName = "Autotuning",
            IdentifyingPattern = @"^Auto.?tuning",
            TemplateFields = new List<TemplateField>(),
        };

        var autotuningField = new TemplateField();
        autotuningField.IsFixedLength = false;
        autotuningField.StartString = @"Auto.?tuning ";
        autotuningField.EndString = "$";
        autotuningField.ResponseField = new ResponseField("Autotuning", "bool", "");
        autotuningObject.TemplateFields.Add(autotuningField);

        return autotuningObject;
    }

    /// <summary>
    /// Identified over two lines by "Initiating Self-diagnostic". It reads an error code between
    /// "Amp test: " and " -", and a pass/fail bool after "- ".
    /// </summary>
    private static Template SetEnvironmentTestTemplate()
    {
        var environmentTestRo = new Template(new EnvironmentTestRO())
        {
            TemplateName = "EnvironmentTest",
            NumberOfLines = 2,
            IdentifyingPattern = @"^Initiating Self-diagnostic",
            TemplateFields = new List<TemplateField>(),
        };

        var errorCode = new TemplateField();
        errorCode.IsFixedLength = false;
        errorCode.StartString = "Amp test: ";
        errorCode.EndString = " -";
        errorCode.ResponseField = new ResponseField("ErrorCode", "int", "");

        environmentTestRo.TemplateFields.Add(errorCode);

        errorCode = new TemplateField();
        errorCode.IsFixedLength = false;
        errorCode.StartString = "- ";
        errorCode.EndString = @"$";
        errorCode.ResponseField = new ResponseField("AmpTest", "bool", "");
        environmentTestRo.TemplateFields.Add(errorCode);
        return environmentTestRo;
    }


    /// <summary>
    /// Matches "Time: " lines. The 17-character timestamp starts at index 6, which is the length of
    /// the "Time: " prefix.
    /// </summary>
    private static Template SetTimeTemplate()
    {
        var timeObject = new Template(new MagTimeRO())
        {
            TemplateName = "Time",
            IdentifyingPattern = @"^Time: ",
            TemplateFields = new List<TemplateField>(),
        };

        var dateTimeField = new TemplateField();
        dateTimeField.IsFixedLength = true;
        dateTimeField.StartIndex = 6;
        dateTimeField.FieldLength = 17;
        dateTimeField.ResponseField = new ResponseField("MagTime", "DateTime", "");
        timeObject.TemplateFields.Add(dateTimeField);

        return timeObject;
    }

    private static Template SetTransceiverTimeTemplate()
    {
        // Line format "yyyy-MM-dd(ddd) HH:mm:ss.fff": 10 + 5 + 1 + 12 = 28 characters, read
        // from index 0.
        var timeObject = new Template(new TransceiverTimeRO())
        {
            TemplateName = "Transceiver Time 2",
            IdentifyingPattern = @"^\d{4}\-\d{2}\-\d{2}\(\d{3}\)\s\d{2}:\d{2}:\d{2}\.\d{3}",
            TemplateFields = new List<TemplateField>(),
        };

        var dateTimeField = new TemplateField();
        dateTimeField.IsFixedLength = true;
        dateTimeField.StartIndex = 0;
        dateTimeField.FieldLength = 28;
        dateTimeField.ResponseField = new ResponseField("MagTime", "DateTime", "");
        timeObject.TemplateFields.Add(dateTimeField);

        return timeObject;
    }

    /// <summary>
    /// Matches the "Time set - " confirmation. The same 28-character timestamp as
    /// SetTransceiverTimeTemplate starts at index 11, which is the length of that prefix.
    /// </summary>
    private static Template SetTransceiverTimeSetTemplate()
    {
        var timeObject = new Template(new TransceiverTimeRO())
        {
            TemplateName = "Transceiver Time 3",
            IdentifyingPattern = @"^Time set - \d{4}\-\d{2}\-\d{2}\(\d{3}\)\s\d{2}:\d{2}:\d{2}\.\d{3}",
            TemplateFields = new List<TemplateField>(),
        };

        var dateTimeField = new TemplateField();
        dateTimeField.IsFixedLength = true;
        dateTimeField.StartIndex = 11;
        dateTimeField.FieldLength = 28;
        dateTimeField.ResponseField = new ResponseField("MagTime", "DateTime", "");
        timeObject.TemplateFields.Add(dateTimeField);

        return timeObject;
    }


    /// <summary>
    /// The autotuning state is the rest of the line after "Autotuning is ", parsed as bool.
    /// </summary>
    private static Template SetAutoTuningStatusTemplate()
    {
        var autoTuningStatusRo = new Template(new AutoTuningStatusRO())
        {
            TemplateName = "Autotuning Status",
            IdentifyingPattern = @"^Autotuning is ",
            TemplateFields = new List<TemplateField>(),
        };

        var autoTuning = new TemplateField();
        autoTuning.IsFixedLength = false;
        autoTuning.StartString = "^Autotuning is ";
        autoTuning.EndString = "$";
        autoTuning.ResponseField = new ResponseField("Autotuning", "bool", "");
        autoTuningStatusRo.TemplateFields.Add(autoTuning);

        return autoTuningStatusRo;
    }

    private static Template SetTuningValueStatusTemplate()
    {
        var tuningValueStatusRo = new Template(new TuningValueStatusRO())
        {
            TemplateName = "Tuning Value Status",
            IdentifyingPattern = @"^Tuning set to",
            TemplateFields = new List<TemplateField>(),
        };

        var tuningValue = new TemplateField();


        tuningValue = new TemplateField();
        tuningValue.IsOptional = true;
        tuningValue.IsFixedLength = false;
        // The optional ":?" accepts "Tuning set to 500uT" as well as "Tuning set to: 500uT". Both
        // yield "500" as TuningValue.
        tuningValue.StartString = "Tuning set to:? ";
        tuningValue.EndString = "uT";
        tuningValue.ResponseField = new ResponseField("TuningValue", "int", "");
        tuningValueStatusRo.TemplateFields.Add(tuningValue);

        return tuningValueStatusRo;
    }

    private static Template SetLongDeflectStatusTemplate()
    {
        // The pattern has no "^", so "Long deflect is" is matched anywhere in the line.
        var LongDeflectStatusRo = new Template(new LongDeflectStatusRO())
        {
            TemplateName = "Long Deflect Status",
            IdentifyingPattern = @"Long deflect is",
            TemplateFields = new List<TemplateField>(),
        };

        var longDeflect = new TemplateField();


        longDeflect = new TemplateField();
        longDeflect.IsOptional = true;
        longDeflect.IsFixedLength = false;
        longDeflect.StartString = "Long deflect is ";
        // The setting ends before the literal "(cmd:k)", so that command hint is not part of the
        // value.
        longDeflect.EndString = @"\(cmd:k\)";
        longDeflect.ResponseField = new ResponseField("LongDeflect", "LongDeflectSetting", "");
        LongDeflectStatusRo.TemplateFields.Add(longDeflect);

        return LongDeflectStatusRo;
    }

    /// <summary>
    /// For "Unit 5 status:", the unit number is "5", the text between "Unit " and " status".
    /// </summary>
    private static Template SetUnitNumberStatusTemplate()
    {
        var unitStatusRo = new Template(new UnitNumberStatusRO())
        {
            TemplateName = "Unit # Status",
            IdentifyingPattern = @"^Unit.*status:",
            TemplateFields = new List<TemplateField>(),
        };

        var unitNumber = new TemplateField();
        unitNumber.IsFixedLength = false;
        unitNumber.StartString = "Unit ";
        unitNumber.EndString = " status";
        unitNumber.ResponseField = new ResponseField("UnitNumber", "string", "");
        unitStatusRo.TemplateFields.Add(unitNumber);

        return unitStatusRo;
    }


    private static Template SetExplorerScanSensorsTemplate()
    {
        // A line such as "S:80 B:24.1V T:20.5C D:10.2m L0" matches, since exactly one character
        // must follow the final "L". Each value lies between its tag and the next tag or unit
        // letter.
        var scanSensorsObject = new Template(new ExplorerScanSensorsRO())
        {
            TemplateName = "Explorer Scan Sensors",
            IdentifyingPattern = @"^S:.*B:.*T:.*D:.*L.$",
            TemplateFields = new List<TemplateField>(),
        };

        var signalStrength = new TemplateField();
        signalStrength.IsFixedLength = false;
        signalStrength.StartString = "S:";
        signalStrength.EndString = "B:";
        signalStrength.ResponseField = new ResponseField("SignalStrength", "int", "");
        scanSensorsObject.TemplateFields.Add(signalStrength);

        var voltage = new TemplateField();
        voltage.IsFixedLength = false;
        voltage.StartString = "B:";
        voltage.EndString = "V";
        voltage.ResponseField = new ResponseField("Voltage", "double", "");
        scanSensorsObject.TemplateFields.Add(voltage);

        var temperature = new TemplateField();
        temperature.IsFixedLength = false;
        temperature.StartString = "T:";
        temperature.EndString = "C";
        temperature.ResponseField = new ResponseField("Temperature", "double", "");
        scanSensorsObject.TemplateFields.Add(temperature);

        var depth = new TemplateField();
        depth.IsFixedLength = false;
        depth.StartString = "D:";
        depth.EndString = "m";
        depth.ResponseField = new ResponseField("Depth", "double", "");
        scanSensorsObject.TemplateFields.Add(depth);

        var leak = new TemplateField();
        leak.IsFixedLength = false;
        leak.StartString = "L";
        leak.EndString = @"$";
        leak.ResponseField = new ResponseField("Leak", "int", "");
        scanSensorsObject.TemplateFields.Add(leak);


        return scanSensorsObject;
    }

    /// <summary>
    /// The pattern needs B, D, A and m in that order. Only depth is extracted, from the first "D"
    /// to the next "m".
    /// </summary>
    private static Template SetSeaQuestScanSensorsTemplate()
    {
        var scanSensorsObject = new Template(new SeaQuestScanSensorsRO())
        {
            TemplateName = "SeaQuest Scan SensorList",
            IdentifyingPattern = @"^B.*D.*A.*m.*",
            TemplateFields = new List<TemplateField>(),
        };

        var depth = new TemplateField();

        depth = new TemplateField();
        depth.IsFixedLength = false;
        depth.StartString = "D";
        depth.EndString = "m";
        depth.ResponseField = new ResponseField("Depth", "double", "");
        scanSensorsObject.TemplateFields.Add(depth);
        return scanSensorsObject;
    }

    /// <summary>
    /// Creates a template for the SeaQuest2 Scan Sensors message.
    /// </summary>
    /// <returns>
    /// The template for identifying the SeaQuest2 Scan Sensors message and populating it with its contents.
    /// </returns>
    private static Template SetSeaQuest2ScanSensorsTemplate()
    {
        // Case-insensitive. It is more specific than SetScanSensorsTemplate's pattern because it
        // also needs "int:" or "ext:" and a Lock(...ms), NoPos or NoLock sync state.
        return new Template(new TransceiverStatusRO())
        {
            TemplateName = "SeaQuest2 Scan Sensors",
            IdentifyingPattern = @"^Output(.*)V(.*)mA(.*)W (int\:|ext\:)(Lock\(.*ms\)|NoPos|NoLock)",
            IsCaseInsensitive = true,
            TemplateFields = new List<TemplateField>
            {
                new(nameof(TransceiverStatusRO.Voltage), "double", false)
                    { StartString = "Output ", EndString = "V" },
                new(nameof(TransceiverStatusRO.Amperage), "int", false) { StartString = "V.", EndString = "mA" },
                new(nameof(TransceiverStatusRO.Wattage), "double", false) { StartString = "mA.", EndString = "W" },
                new("SyncState", "string", false)
                    { StartString = @"W (int\:|ext\:)(Lock\(|No)", EndString = @"ms|$" },
            },
        };
    }

    private static Template SetScanSensorsTemplate()
    {
        // The pattern needs a comma after "mA". Amperage and wattage skip one character after
        // their comma, using '.' in the start expression.
        var scanSensorsObject = new Template(new ScanSensorsRO())
        {
            TemplateName = "Scan Sensors",
            IdentifyingPattern = @"^Output(.*)V(.*)mA\,(.*)W.*$",
            TemplateFields = new List<TemplateField>(),
        };

        var voltage = new TemplateField();
        voltage.IsFixedLength = false;
        voltage.StartString = "Output ";
        voltage.EndString = "V";
        voltage.ResponseField = new ResponseField("Voltage", "double", "");
        scanSensorsObject.TemplateFields.Add(voltage);

        var amperage = new TemplateField();

        amperage.IsFixedLength = false;
        amperage.StartString = "V,.";
        amperage.EndString = "mA,";
        amperage.ResponseField = new ResponseField("Amperage", "int", "");
        scanSensorsObject.TemplateFields.Add(amperage);

        var wattage = new TemplateField();
        wattage.IsFixedLength = false;
        wattage.StartString = "mA,.";
        wattage.EndString = "W";
        wattage.ResponseField = new ResponseField("Wattage", "double", "");
        scanSensorsObject.TemplateFields.Add(wattage);

        return scanSensorsObject;
    }

    private static Template SetCyclingOffTemplate()
    {
        // The pattern is anchored only at the end, so "Cycling off" or "Sampling off" may appear
        // after other text. IsOn reads the word after "ling ", for example "off".
        var turningOffSampling = new Template(new CyclingRO())
        {
            TemplateName = "Cycling off",
            IdentifyingPattern = @"(Cyc|Samp)ling off$",
            TemplateFields = new List<TemplateField>(),
        };

        var isOn = new TemplateField();
        isOn.StartString = "(Cyc|Samp)ling ";
        isOn.EndString = "$";
        isOn.IsFixedLength = false;
        isOn.ResponseField = new ResponseField("IsOn", "bool", "");
        turningOffSampling.TemplateFields.Add(isOn);

        return turningOffSampling;
    }

    private static Template SetStopSamplingTemplate()
    {
        var turningOffSampling = new Template(new CyclingRO())
        {
            TemplateName = "StopSampling",
            IdentifyingPattern = @"^Stop Sampling.*$",
            TemplateFields = new List<TemplateField>(),
        };

        var isOn = new TemplateField();
        isOn.StartString = @"^";
        isOn.EndString = @" Sampling";
        isOn.IsFixedLength = false;
        // IsOn is the text from the line start to " Sampling", for example "Stop". It is the only
        // field in this class given a non-empty third ResponseField argument.
        isOn.ResponseField = new ResponseField("IsOn", "bool", "false");
        turningOffSampling.TemplateFields.Add(isOn);

        return turningOffSampling;
    }

    private static Template SetCyclingAtTemplate()
    {
        // Two fields read the same span between "ling at " and the trailing "s". For "Cycling at
        // 1.5s", both IsOn and SampleInterval receive "1.5", as bool and double.
        var cyclingAt = new Template(new SampleIntervalRO())
        {
            TemplateName = "Cycling at",
            IdentifyingPattern = @"(Cyc|Samp)ling at .*s$",
            TemplateFields = new List<TemplateField>(),
        };

        var isOn = new TemplateField();
        isOn.StartString = "(Cyc|Samp)ling at ";
        isOn.EndString = @"s$";
        isOn.IsFixedLength = false;
        isOn.ResponseField = new ResponseField("IsOn", "bool", "");
        cyclingAt.TemplateFields.Add(isOn);

        isOn = new TemplateField();
        isOn.StartString = "(Cyc|Samp)ling at ";
        isOn.EndString = @"s$";
        isOn.IsFixedLength = false;
        isOn.ResponseField = new ResponseField("SampleInterval", "double", "");
        cyclingAt.TemplateFields.Add(isOn);

        return cyclingAt;
    }

    private static Template SetCycleAtTemplate()
    {
        // Accepts "Cycle", "Sampling" or "Sample" before "at" and needs "Hz" at the end. As in
        // SetCyclingAtTemplate, IsOn and SampleRate both read the value between them.
        var cyclingOff = new Template(new CyclingRO())
        {
            TemplateName = "Sample at",
            IdentifyingPattern = "^(Cycle|Sampling|Sample) at .*Hz$",
            TemplateFields = new List<TemplateField>(),
        };

        var isOn = new TemplateField()
        {
            StartString = "(Cycle|Sampling|Sample) at ",
            EndString = "Hz$",
            IsFixedLength = false,
            ResponseField = new ResponseField("IsOn", "bool", ""),
        };
        cyclingOff.TemplateFields.Add(isOn);

        isOn = new TemplateField();
        isOn.StartString = "(Cycle|Sampling|Sample) at ";
        isOn.EndString = "Hz$";
        isOn.IsFixedLength = false;
        isOn.ResponseField = new ResponseField("SampleRate", "double", "");
        cyclingOff.TemplateFields.Add(isOn);

        return cyclingOff;
    }

    /// <summary>
    /// Returns the same list as GetOriginalTemplates. It does not go through GetTemplates, so
    /// Protocol is not assigned to these templates here.
    /// </summary>
    public static IEnumerable<Template> GetOriginalTxcvrTemplates()
    {
        return GetOriginalTemplates();
    }
}
