/*
 * Builds the user-configured survey CSV export on top of SurveyCsvExporter. SetColumns appends
 * columns for the requested corrections, and SetDelegates gives the options' column list
 * per-reading lookups for line, marker, target and position. Each appended column carries a
 * GetValue closure that runs once per reading at export time, mostly calling FieldAdjuster, so the
 * correction work happens during the export and not while the columns are built. Markers are read
 * from storage once, when the exporter is constructed.
 */
using System;
using System.Linq;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Export.Base;
using Unity;

namespace ELREVEX.Model.Export.Survey;

public class UserConfiguredSurveyCsvExporter : SurveyCsvExporter
{
    public UserConfiguredSurveyCsvExporter(IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine)
        : base(container, baseStation, surveyLine)
    {
        Markers = _container.Resolve<MarkerStorage>().ReadMarkerVOs();
    }

    /// <summary>
    /// Correction columns are appended before the corrected-field columns, so they come first in
    /// the list.
    /// </summary>
    protected override void SetColumns()
    {
        AddCorrectionColumns();
        AddCorrectedMagColumns();
    }

    protected override void SetDelegates()
    {
        Options.ColumnList.GetSurveyLine = GetSurveyLine;
        Options.ColumnList.GetMarker = GetMarker;
        Options.ColumnList.GetTarget = GetTarget;
        Options.ColumnList.GetFishPosition = GetFishPosition;
        Options.ColumnList.GetGpsPosition = GetGpsPosition;
        Options.ColumnList.GetSensorGeoPoint = GetSensorGeoPoint;
        Options.ColumnList.GetOffsetGeoPoint = GetOffsetGeoPoint;
        Options.ColumnList.GetPositionDelta = GetPositionChange;
    }
    
    protected void AddCorrectionColumns()
    {
        if (Options.IsHeadingBiasWanted)
        {
            ExportColumnList.Add(new SurveyExportColumn
            {
                ColumnId = -1,
                Header = "Heading Bias",
                Width = 0,
                Format = "F3",
                GetValue = mr => GetHeadingBias(mr).ToString("F3")
            });
            ExportColumnList.Add(new SurveyExportColumn
            {
                ColumnId = -1,
                Header = "Tow-body Heading",
                Width = 0,
                Format = "F1",
                GetValue = mr => GetFishHeading(mr).ToString("F1")
            });
        }

        if (Options.ApplyBaseStationCorrection)
        {
            // One calculator is created here and captured by the closure, so every reading of the
            // export shares it.
            var baseStationCalculator = new BaseStationFieldCalculator();
            ExportColumnList.Add(new SurveyExportColumn
            {
                ColumnId = -1,
                Header = "Base Station Correction",
                Format = "F3",
                GetValue = mr => mr.BaseStationCorrection.ToString("F3")
            });
            ExportColumnList.Add(new SurveyExportColumn
            {
                ColumnId = -1,
                Header = "Base Station Field",
                Format = "F3",
                GetValue = mr => baseStationCalculator.CalcBaseMagField(mr.ReadingTime).ToString("F3")
            });

        }

        // Line leveling only for Split surveys
        if (Options.IsMagLineLevellingWanted && Mag.Structure.MagType == MagType.PodArray)
        {
            // Add the leveling columns

            var levellingColumns = Options.ColumnList
                .Where(c => c.AllowCorrection)  // Add leveling columns for the same sensors as the columns with AllowCorrection == true
                .Select(column => new SurveyExportColumn
                    {
                        Header = column.Header + " Leveling",
                        Format = column.Format,
                        Sensor = column.Sensor,
                        AllowCorrection = false,
                        GetValue = mr => FieldAdjuster
                            .GetMagLineLevellingCorrection(mr, column.Sensor.SlotId)
                            .ToString(column.Format)
                    })
                .ToList();

            // Unlike the corrected-field columns, leveling columns are also made for derived
            // columns, and each one reads the correction for its source column's sensor slot.
            ExportColumnList.AddRange(levellingColumns);

        }
    }

    
    protected void AddCorrectedMagColumns()
    {

        // Nothing is added unless at least one of the three corrections is requested.
        if (!Options.ApplyBaseStationCorrection && 
            !Options.IsHeadingBiasWanted && 
            !Options.IsMagLineLevellingWanted)
            return;

        // Derived columns are left to AddCorrectedDerivedColumns, which adjusts the series value
        // by reading time instead of by slot.
        var correctedMagColumns = Options.ColumnList
            .Where(c => c.AllowCorrection && !c.IsDerived)
            .Select(column => new SurveyExportColumn
                { Header = column.Header+" (Corrected)" , Format = column.Format, Sensor = column.Sensor, AllowCorrection = false
                    , GetValue = mr => FieldAdjuster.AdjustForSlot(mr, column.Sensor.SlotId).ToString(column.Format) })
            .ToList();

        ExportColumnList.AddRange(correctedMagColumns);
    }

    protected void AddCorrectedDerivedColumns()
    {
        // Line levelling is not part of this condition, so levelling alone does not produce
        // corrected derived columns.
        if (!Options.ApplyBaseStationCorrection && 
            !Options.IsHeadingBiasWanted)
            return;

        var correctedDerivedColumns = Options.ColumnList
            .Where(c => c.AllowCorrection && c.IsDerived)
            .Select(column => new SurveyExportColumn
            {
                Header = column.Header + " (Corrected)", 
                Format = column.Format, 
                Sensor = column.Sensor, 
                AllowCorrection = false,
                // Using the Getter, on export, we adjust for base station and Heading bias
                GetValue = mr => FieldAdjuster.AdjustDerived(column.Series.GetValue(mr), mr.ReadingTime).ToString(column.Format)
            })
            .ToList();

        
        ExportColumnList.AddRange(correctedDerivedColumns);
    }

    protected  void AddCorrectedGradColumns()
    {
        // Only pod-array mags with at least two mag sensors get a gradient column.
        if (Mag.Structure.MagType != MagType.PodArray)
            return;
        if (!Options.ApplyBaseStationCorrection &&
            !Options.IsHeadingBiasWanted &&
            !Options.IsMagLineLevellingWanted)
            return;

        MagStructure stru = Mag.Structure;

        if (stru.SensorList.Count(s => s.Type == SensorType.Mag) < 2)
            return;

        // lowMag is the FieldMag with the lowest SlotId and highMag is the one with the highest.
        Sensor lowMag = stru.SensorList.OrderBy(s => s.SlotId).FirstOrDefault(s => s.Type == SensorType.Mag);
        // With mags at slots 1, 3 and 5, the column is the 1-5 gradient and slot 3 is not used.
        Sensor highMag = stru.SensorList.OrderBy(s => s.SlotId).LastOrDefault(s => s.Type == SensorType.Mag);

        // The column is added only if a column for lowMag with format F3 is already present.
        bool anyFieldSensor = ExportColumnList.Any(c => 
            ReferenceEquals(c.Sensor, lowMag) && c.Format=="F3");
        // ReferenceEquals means the column must hold the same Sensor instance taken from the
        // structure, not an equal copy.
        if (anyFieldSensor)
        {
            var getAdjustedGradient = GetCorrectedGradientFn(lowMag, highMag);
            // ColumnId is the list count before the add, which is the new column's index.
            ExportColumnList.Add(new SurveyExportColumn()
            {
                ColumnId = ExportColumnList.Count,
                Sensor = lowMag,
                Header = $"Corrected Gradient({lowMag.SlotString}-{highMag.SlotString})",
                Width = 13, 
                Format = "F3",
                AllowCorrection = false,
                GetValue = mr => getAdjustedGradient(mr).ToString("F3")
            });
        }
    }

    public Func<MagReadingVO, double> GetCorrectedGradientFn(Sensor mag1, Sensor mag2)
    {
        // A missing sensor, or the same sensor passed twice, yields a constant zero gradient.
        if (mag1 == null || mag2 == null || mag1 == mag2)
            return mr => 0;

        double d = mag1.Node.Slot.Offset.DistanceTo(mag2.Node.Slot.Offset);
        // Coincident offsets give invD 0, so the gradient is 0 instead of infinite. For example,
        // offsets 0.5 apart give invD 2, and adjusted fields of 100.3 and 100.1 give 0.4.
        double invD = d == 0 ? 0 : 1 / d;
        return (mr) =>  invD * (FieldAdjuster.AdjustForSlot(mr,mag1.SlotId) - 
                                FieldAdjuster.AdjustForSlot(mr,mag2.SlotId));
    }

    public SurveyLineVO GetSurveyLine(MagReadingVO mr)
    {
        // With overlapping lines, the first one in Options.SurveyLines wins; the result is null
        // when no line contains the time.
        return Options.SurveyLines.FirstOrDefault(sl => sl.DateRange.Contains(mr.ReadingTime));
    }

    public TargetVO GetTarget(MagReadingVO mr)
    {
        return Options.Targets.FirstOrDefault(t => t.DateRange.Contains(mr.ReadingTime));
    }

    public MarkerVO GetMarker(MagReadingVO mr)
    {
        // Picks the marker nearest in time, strictly within 250 ms either side. On ties MinBy
        // keeps the first, and with no marker in range MinBy yields the type's default.
        return Markers.Where(marker=>(marker.Time-mr.ReadingTime).Duration() < TimeSpan.FromMilliseconds(250)).MinBy(marker=>(marker.Time-mr.ReadingTime).Duration());
    }

}
