/*
 * Accumulates one survey line's field sums and counts per mag slot in parallel lists, where index
 * i refers to MagSlotIds[i], plus Sum and Count totals over all slots of the line.
 */
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Survey;

public class SurveyLineStats
{
    public SurveyLineVO Line { get; set; }

    protected List<int> MagSlotIds { get; set; }

    public SurveyLineStats(SurveyLineVO sl, MagStructure stru)
    {
        Line = sl;
        MagFieldSums = new List<double>();
        MagReadingCounts = new List<int>();
        MagSlotIds = new List<int>();

        var mags = stru.SensorList.Where(s=>s.Type == SensorType.Mag);
        foreach (var mag in mags)
        {
            MagSlotIds.Add(mag.SlotId);
            MagFieldSums.Add(0);
            MagReadingCounts.Add(0);
        }
    }

    public double GetMagLineMean(int slotId)
    {
        int index = MagSlotIds.IndexOf(slotId);
        // A slot that is not a mag in the structure gives 0, the same as a slot with no readings.
        if (index < 0)
            return 0;
        return  MagReadingCounts[index]==0? 0: MagFieldSums[index] / MagReadingCounts[index];

    }

    public void UpdateMagStats(int slotId, double fld)
    {
        if (double.IsNaN(fld))
            return;
        // Unlike GetMagLineMean, an unknown slot is not tolerated here: IndexOf gives -1 and the
        // list indexer throws.
        int index = MagSlotIds.IndexOf(slotId);
        MagReadingCounts[index]++;
        MagFieldSums[index] += fld;
        Sum += fld;
        Count++;
    }

    public List<double> MagFieldSums { get; set; }
    public List<int> MagReadingCounts { get; set; }

    public double Mean { get; set; }
    public double Sum { get; set; }
    public double Count { get; set; }


}
