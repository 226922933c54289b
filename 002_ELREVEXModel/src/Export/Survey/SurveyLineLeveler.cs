/*
 * Gathers per-line field statistics for line levelling and keeps them as its own list contents.
 * The constructor copies the options, mag and readings from a FieldAdjuster and links itself back
 * onto it. CollectSurveyLineStats then walks the readings once against the lines sorted by start
 * time, and adjusts each good field before it is summed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Gps;

namespace ELREVEX.Model.Export.Survey;

    /// <summary>
    /// Collects the means of the Mag Fields of each slot along each survey line, used for line levelling correction
    /// </summary>
public class SurveyLineLeveler : List<SurveyLineStats>
{
    public SurveyLineLeveler(FieldAdjuster fieldAdjuster)
    {
        ExportOptions = fieldAdjuster.Options;
        Mag = fieldAdjuster.Mag;
        MagReadings = fieldAdjuster.MagReadings;
        GpsReadings = fieldAdjuster.GpsReadings;

        FieldAdjuster = fieldAdjuster;
        FieldAdjuster.SurveyLineLeveler = this;

    }

    public FieldAdjuster FieldAdjuster { get; set; }
    public double MeanOverall { get; set; }

    private SurveyExportOptions ExportOptions { get; set; }
    public IMag Mag { get; }
    public List<MagReadingVO> MagReadings { get; }
    public GpsReadingList GpsReadings { get; set; }

    public List<SurveyLineStats> CollectSurveyLineStats()
    {
        // Returns null, not an empty list, when levelling is off, the filter is not lines-only, or
        // there are no lines; the last check also keeps result[0] below from throwing.
        if (!ExportOptions.IsMagLineLevellingWanted || 
             ExportOptions.ReadingFilter != ReadingFilter.LinesOnly ||  
             ExportOptions.SurveyLines.Count <= 0)
            return null;
        MeanOverall = 0;
        double totalSum = 0;
        double totalCount = 0;
        var result = ExportOptions.SurveyLines.Select(sl => new SurveyLineStats(sl,Mag.Structure)).ToList();
        result.Sort((a, b) => a.Line.Start.CompareTo(b.Line.Start));

        int i = 0;
        var curr = result[i];

        foreach (var reading in MagReadings)
        {
            if (reading.ReadingTime < curr.Line.Start)
                continue;
            for (; curr.Line.End < reading.ReadingTime;)
            {
                if (++i >= result.Count)
                    break;
                curr = result[i];
            }

            if (i >= result.Count)
                break;

            // After advancing, the reading can still fall in the gap before the new line's start.
            if (!curr.Line.Contains(reading.ReadingTime))
                continue;

            foreach (var mag in reading.Mags.Where(msr=>msr.Ok))
            {
                var fld = FieldAdjuster.Adjust(mag.Field, reading);
                curr.UpdateMagStats(mag.SlotId, fld);
            }
        }

        this.AddRange(result);

        foreach (var item in result)
        {
            totalSum += item.Sum;
            totalCount += item.Count;
            item.Mean = item.Count == 0 ? 0 : item.Sum / item.Count;
        }

        // The overall mean is weighted by reading count, not an average of the line means: 2
        // readings summing 100 and 8 summing 800 give 900/10 = 90.
        MeanOverall = totalCount == 0 ? 0 : totalSum / totalCount;

        return result;
    }

}
