/*
 * Keeps an observable list of chart series for magnetometer survey readings, where each series
 * wraps a delegate that pulls one value from a reading. Initialize resets the shared brush sets,
 * reloads the stored series with rebuilt accessors, adds series for each sensor slot the mag
 * structure uses, and then removes duplicates and sorts. New series go through AddDistinct, which
 * writes them to SeriesStorage before adding them, and several adders copy the resulting Id into
 * static AnalysisSeriesId fields. Pen colours come from static brush cycles that advance on each
 * NextBrush call, so the order in which series are added decides their colours. The static helpers
 * rescale and shift series for display, with ScaleY derived as plot height divided by full scale.
 */
using System.Collections.ObjectModel;
using ELREVEX.DataAccess.Storages;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Analysis;

[Serializable]
public class AnalysisSeriesList : ObservableCollection<AnalysisSeries>
{
    /// <summary>
    /// SetDefaultScale picks a full-scale range from these by unit kind, and ScaleY becomes plot
    /// height over it: a height of 267.5 over the field value of 100 gives 2.675 per unit.
    /// </summary>
    public static readonly double DefaultFieldFullScaleValue = 100.0;  // nT
    public static readonly double DefaultGradientFullScaleValue = 10.0; // nT/m
    public static readonly double DefaultPositionFullScaleValue = 20.0;
    public static readonly double DefaultAttitudeFullScaleValue = 10.0;
    public static readonly double DefaultSignalFullScaleValue = 1000.0; // 1000 units

    /// <summary>
    /// This name is used to build bottom series and also to recognise them in BottomSeries and when
    /// rebuilding accessors in GetFieldValueDelegate, so all three uses must agree.
    /// </summary>
    public const string BottomSeriesPropertyName = "Bottom";
    public const string BaseStationCorrectionName = "BaseStationCorrection";
    public const string DefaultGradientSeriesPropertyName = "DefaultGradient";

    /// <summary>
    /// The unit-based views below exclude derived series, so a derived series in field units shows
    /// up only here and not in Fields.
    /// </summary>
    public IEnumerable<AnalysisSeries> DerivedSeries => this.Where(series => series.IsDerived);
    public IEnumerable<AnalysisSeries> Gradients => this.Where(series => !series.IsDerived && series.Units == AnalysisSeries.GradientUnits);
    public IEnumerable<AnalysisSeries> Fields => this.Where(series => !series.IsDerived && series.Units == AnalysisSeries.FieldUnits);
    public IEnumerable<AnalysisSeries> Positions => this.Where(series => !series.IsDerived && series.Units == AnalysisSeries.PositionUnits);
    public IEnumerable<AnalysisSeries> Attitude => this.Where(series => !series.IsDerived && series.Units == AnalysisSeries.AttitudeUnits);
    /// <summary>
    /// NoUnits also covers the mag signal-strength series, so they are listed here alongside any
    /// other unitless series.
    /// </summary>
    public IEnumerable<AnalysisSeries> MetaDataSeries => this.Where(series => !series.IsDerived && series.Units == AnalysisSeries.NoUnits);
    public IEnumerable<AnalysisSeries> BottomSeries => this.Where(series => series.SensorType == SensorType.None && series.PropertyName == BottomSeriesPropertyName);
    /// <summary>
    /// Returns null when the base station correction series was not requested in
    /// AddSeriesForUsedSensors and none was loaded from storage.
    /// </summary>
    public AnalysisSeries? BaseStationCorrectionSeries => this.FirstOrDefault(series => series.PropertyName == BaseStationCorrectionName);

    /// <summary>
    /// Starts as an empty series and is replaced by LoadBaseStationSeriesList.
    /// </summary>
    public AnalysisSeries BaseStationMagSeries = new();

    /// <summary>
    /// The order matters. Brushes are reset first so colours restart. Load clears the list and
    /// refills it from storage, so AddDistinct can match newly built series against stored ones and
    /// keep the stored instances. Sort then removes leftover duplicates by slot, type and property.
    /// </summary>
    public AnalysisSeriesList Initialize(MagStructure struc, bool includeBaseStationCorrection)
    {
        BrushSets.ResetAll();
        Load();
        AddSeriesForUsedSensors(struc, includeBaseStationCorrection);
        Sort();
        return this;
    }

    /// <summary>
    /// Bottom series come first, then altimeter, pressure, flux gate, tilt and mag series, which
    /// sets the order in which brushes are handed out. Adders that publish an AnalysisSeriesId keep
    /// the Id of the last slot they handle, so with altimeters in slots 1 and 3 Altitude ends as
    /// slot 3's Id.
    /// </summary>
    public void AddSeriesForUsedSensors(MagStructure struc, bool includeBaseStationCorrection)
    {
        var sensorSlotUsages = GetSensorSlotUsages(struc);
        int id = 0;
        AddBottomSeries(sensorSlotUsages);

        foreach (var ssu in sensorSlotUsages.Where(s => s.SensorType == SensorType.Altimeter))
            AddAltimeterSeries(ssu.Slot);
        foreach (var ssu in sensorSlotUsages.Where(s => s.SensorType == SensorType.Pressure))
            AddPressureSeries(ssu.Slot);
        foreach (var ssu in sensorSlotUsages.Where(s => s.SensorType == SensorType.FluxGateMag))
            AddFluxGateSeries(ssu.Slot, ref id);
        foreach (var ssu in sensorSlotUsages.Where(s => s.SensorType == SensorType.Tilt))
            AddTiltSeries(ssu.Slot, ref id);
        // Ordering by slot id makes the mag colour sequence follow slot numbers, so the mag in
        // slot 1 takes the first mag brush.
        foreach (var ssu in sensorSlotUsages.Where(s => s.SensorType == SensorType.Mag).OrderBy(s => s.Slot.Id))
            AddMagSensorSeries(ssu.Slot);

        // Uses SlotId -1 and a fixed pen, since this series does not belong to any sensor slot.
        if (includeBaseStationCorrection)
            AddDistinct(new AnalysisSeries(mr => mr.BaseStationCorrection) { DisplayName = "Base", UniqueName = BaseStationCorrectionName, PropertyName = BaseStationCorrectionName, Units = AnalysisSeries.FieldUnits, PenBrush = BrushSets.BaseStationPenBrush, SlotId = -1 });
        // Gradiometers other than SeaSPY take gradient series from the structure's gradient flags.
        // Every other structure gets at most one default gradient between its first and last mag
        // slots.
        if (struc.IsGradiometer && struc.MagType != MagType.SeaSPY)
            AddGradientSeries(struc);
        else
            AddDefaultGradientSeries(sensorSlotUsages);
    }

    /// <summary>
    /// Save and UpdateProperties run the same per-series loop and differ only in the flag passed to
    /// SeriesStorage.Update.
    /// </summary>
    public void Save()
    {
        var so = new SeriesStorage();
        foreach (AnalysisSeries ser in this)
            so.Update(ser, true);
    }

    public void UpdateProperties()
    {
        var so = new SeriesStorage();
        foreach (AnalysisSeries ser in this)
            so.Update(ser, false);
    }

    /// <summary>
    /// Clears first, so the list holds only stored series afterwards. Any exception is swallowed,
    /// leaving whatever series were added before the failure, and the method still returns this for
    /// chaining.
    /// </summary>
    public AnalysisSeriesList Load()
    {
        try
        {
            Clear();
            AddRangeDistinct(GetSeriesFromDb());
        }
        catch (Exception) { }

        return this;
    }

    public AnalysisSeriesList AddRangeDistinct(IEnumerable<AnalysisSeries> slist)
    {
        foreach (var series in slist)
            AddDistinct(series);
        return this;
    }

    /// <summary>
    /// A match is either an equal series or, for a non-derived incoming series, one with the same
    /// property. On a match the existing instance is returned and the new one is neither stored nor
    /// added, so callers must use the return value. For example, a stored slot-2 Field series
    /// loaded by Load is returned in place of the one AddMagSensorSeries just built. Its brush has
    /// still been taken from the cycle.
    /// </summary>
    protected AnalysisSeries AddDistinct(AnalysisSeries series)
    {
        var storedSeries = this.FirstOrDefault(s => s.Equals(series) || (!series.IsDerived && s.HasSameProperty(series)));
        if (storedSeries == null)
        {
            // The series is written to storage before it joins the list. Callers that read the
            // returned series' Id (Altitude, Depth, Bottom, tilt, TotalGradient) depend on this
            // write having set it.
            new SeriesStorage().UpdateOrCreate(series);
            Add(series);
            return series;
        }
        return storedSeries;
    }

    /// <summary>
    /// This series is hidden by default, dashed, unitless and drawn with the pen of its mag field
    /// series. It reads NaN when a reading has no mag for the slot. SetDefaultScale gives it the
    /// signal full scale because it checks SensorType.Mag for unitless series.
    /// </summary>
    protected virtual void AddMagSignalStrengthSeries(Slot slot, System.Windows.Media.SolidColorBrush penBrush)
    {
        AnalysisSeries series = new((mr) =>
        {
            var mag = mr.GetMag(slot.Id);
            return mag?.SignalStrength ?? Double.NaN;
        })
        {
            SensorType = SensorType.Mag,
            SlotId = slot.Id,
            Units = AnalysisSeries.NoUnits,
            PenBrush = penBrush,
            IsVisible = false,
            PenDashStyle = System.Windows.Media.DashStyles.Dash,
            DefaultFullScaleY = DefaultSignalFullScaleValue,
        };
        SetNameProperties(series, slot, "SignalStrength");
        // Overrides the display name from SetNameProperties, so slot short name "M1" shows "M1
        // Strength" while UniqueName stays slot.Name plus "SignalStrength".
        series.DisplayName = (slot.ShortName + " Strength").Trim();
        AddDistinct(series);
    }

    protected virtual void AddMagSensorSeries(Slot slot)
    {
        AnalysisSeries series = new(mr => mr.GetMag(slot.Id)?.Field ?? Double.NaN)
        {
            SensorType = SensorType.Mag,
            SlotId = slot.Id,
            FormatString = "F3",
            IsWrapped = true,
            IsVisible = true,
            Units = AnalysisSeries.FieldUnits,
            PenBrush = BrushSets.MagPenBrushes.NextBrush(),
            DefaultFullScaleY = DefaultFieldFullScaleValue
        };
        SetNameProperties(series, slot, "Field");
        AddDistinct(series);
        // CurrBrush returns the brush that NextBrush just handed to the field series, so field and
        // strength share a colour only because the strength series is added second.
        AddMagSignalStrengthSeries(slot, BrushSets.MagPenBrushes.CurrBrush());
    }

    /// <summary>
    /// Altitude series cannot be shifted and start at zero offset. The Id published is that of the
    /// stored series when one already matched, not necessarily that of the series built here.
    /// </summary>
    protected virtual void AddAltimeterSeries(Slot slot)
    {
        AnalysisSeries series = new(mr => mr.GetAltimeter(slot.Id)?.Altitude ?? Double.NaN)
        {
            SensorType = SensorType.Altimeter,
            SlotId = slot.Id,
            FormatString = "F1",
            Units = AnalysisSeries.PositionUnits,
            CanShiftY = false,
            DefaultShiftY = 0,
            ShiftY = 0,
            DefaultFullScaleY = DefaultPositionFullScaleValue,
            IsFilled = false,
            IsWrapped = false,
            IsInverted = false,
            PenBrush = BrushSets.AltitudePenBrushes.NextBrush(),
        };
        SetNameProperties(series, slot, "Altitude");
        series = AddDistinct(series);
        AnalysisSeriesId.Altitude = series.Id;
    }

    /// <summary>
    /// Depth is drawn inverted so larger depths plot lower. It carries a fill brush, but IsFilled
    /// is false, so it is not filled by default.
    /// </summary>
    protected virtual void AddPressureSeries(Slot slot)
    {
        AnalysisSeries series = new(mr => mr.GetDepth(slot.Id)?.Depth ?? Double.NaN)
        {
            SensorType = SensorType.Pressure,
            SlotId = slot.Id,
            FormatString = "F1",
            Units = AnalysisSeries.PositionUnits,
            CanShiftY = false,
            DefaultShiftY = 0,
            ShiftY = 0,
            DefaultFullScaleY = DefaultPositionFullScaleValue,
            Fill = BrushSets.DepthFillBrush,
            IsFilled = false,
            IsWrapped = false,
            IsInverted = true,
            PenBrush = BrushSets.DepthPenBrushes.NextBrush(),
        };
        SetNameProperties(series, slot, "Depth");
        series = AddDistinct(series);
        AnalysisSeriesId.Depth = series.Id;
    }

    protected virtual void AddBottomSeries(List<SensorTypeSlotUsage> sensorSlotList)
    {
        // This list holds the Depth (pressure) slots and the next one holds the Altimeter slots.
        // The join result does not depend on which is which.
        var sortedPressSlotList = sensorSlotList.Where(s => (s.SensorType == SensorType.Pressure) && (s.Slot != null)).OrderBy(s => s.Slot.Id);
        var sortedAltSlotList = sensorSlotList.Where(s => (s.SensorType == SensorType.Altimeter) && (s.Slot != null)).OrderBy(s => s.Slot.Id);
        // Joining on slot id keeps only slots that have both a pressure and an altimeter sensor:
        // pressure slots {1,3} and altimeter slots {3,4} yield slot 3 alone. Distinct drops
        // repeats if a slot is listed twice.
        var slots = sortedPressSlotList.Join(sortedAltSlotList, p => p.Slot.Id, a => a.Slot.Id, (p, a) => p.Slot).Distinct().OrderBy(p => p.Id);
        foreach (var slot in slots)
        {
            // The bottom value is altitude plus depth for the same slot, so an altitude of 12.0
            // and a depth of 30.5 give 42.5.
            AnalysisSeries series = new(mr =>
            {
                double alt = mr.GetAltimeter(slot.Id).Altitude;
                double depth = mr.GetDepth(slot.Id).Depth;
                return alt + depth;
            })
            {
                SensorType = SensorType.None,
                SlotId = slot.Id,
                UniqueName = slot.Name + BottomSeriesPropertyName,
                PropertyName = BottomSeriesPropertyName,
                DisplayName = (slot.ShortName + " Bottom").Trim(),
                Units = AnalysisSeries.PositionUnits,
                CanShiftY = false,
                DefaultFullScaleY = DefaultPositionFullScaleValue,
                DefaultShiftY = 0,
                ShiftY = 0,
                Fill = BrushSets.BottomFillBrush,
                IsFilled = true,
                IsWrapped = false,
                IsInverted = true,
                PenBrush = BrushSets.BottomPenBrushes.NextBrush(),
            };
            series = AddDistinct(series);
            AnalysisSeriesId.Bottom = series.Id;
        }
    }

    /// <summary>
    /// Each call advances the tilt brush cycle, so pitch, roll and heading of one slot get three
    /// successive colours.
    /// </summary>
    protected AnalysisSeries SetTiltProperties(AnalysisSeries series, Slot slot)
    {
        series.Units = AnalysisSeries.AttitudeUnits;
        series.SensorType = SensorType.Tilt;
        series.SlotId = slot.Id;
        series.PenBrush = BrushSets.TiltPenBrushes.NextBrush();
        return series;
    }

    /// <summary>
    /// The display name is trimmed, so an empty short name gives "Pitch" rather than " Pitch".
    /// UniqueName joins slot name and property name with no separator.
    /// </summary>
    protected AnalysisSeries SetNameProperties(AnalysisSeries series, Slot slot, string propname)
    {
        series.DisplayName = (slot.ShortName + " " + propname).Trim();
        series.UniqueName = slot.Name + propname;
        series.PropertyName = propname;
        series.Offset = slot.Offset.Copy();  // a Copy is required here, Slot.Offset might be reused in another series
        return series;
    }

    /// <summary>
    /// Three series are added per tilt slot. The static Pitch, Roll and Heading Ids end with the
    /// values from the last tilt slot processed.
    /// </summary>
    protected virtual void AddTiltSeries(Slot slot, ref int id)
    {
        var pitchSeries = new AnalysisSeries(mr => mr.GetTilt(slot.Id).Pitch);
        SetNameProperties(pitchSeries, slot, "Pitch");
        SetTiltProperties(pitchSeries, slot);
        AnalysisSeriesId.Pitch = AddDistinct(pitchSeries).Id;

        var rollSeries = new AnalysisSeries(mr => mr.GetTilt(slot.Id).Roll);
        SetNameProperties(rollSeries, slot, "Roll");
        SetTiltProperties(rollSeries, slot);
        AnalysisSeriesId.Roll = AddDistinct(rollSeries).Id;

        var headingSeries = new AnalysisSeries(mr => mr.GetTilt(slot.Id).Heading);
        SetNameProperties(headingSeries, slot, "Heading");
        SetTiltProperties(headingSeries, slot);
        AnalysisSeriesId.Heading = AddDistinct(headingSeries).Id;
    }

    [Obsolete]
    protected virtual void AddFluxGateSeries(Slot slot, ref int id)
    {
        // These four series use SensorType None and fixed unique names that do not include the
        // slot.
        AddDistinct(new AnalysisSeries(mr => mr.GetFluxGateMag(slot.Id).Magnitude)
        {
            SensorType = SensorType.None,
            SlotId = slot.Id,
            DisplayName = "Flux Gate",
            UniqueName = "FluxGateMagnitude",
            Units = AnalysisSeries.FieldUnits,
        });

        AddDistinct(new AnalysisSeries(mr => mr.GetFluxGateMag(slot.Id).MagX)
        {
            SensorType = SensorType.None,
            SlotId = slot.Id,
            DisplayName = "Flux Gate X",
            UniqueName = "FluxGateX",
            Units = AnalysisSeries.FieldUnits,
        });

        AddDistinct(new AnalysisSeries(mr => mr.GetFluxGateMag(slot.Id).MagY)
        {
            SensorType = SensorType.None,
            SlotId = slot.Id,
            DisplayName = "Flux Gate Y",
            UniqueName = "FluxGateY",
            Units = AnalysisSeries.FieldUnits,
        });

        AddDistinct(new AnalysisSeries(mr => mr.GetFluxGateMag(slot.Id).MagZ)
        {
            SensorType = SensorType.None,
            SlotId = slot.Id,
            DisplayName = "Flux Gate Z",
            UniqueName = "FluxGateZ",
            Units = AnalysisSeries.FieldUnits,
        });
    }

    /// <summary>
    /// Each gradient flag on the structure adds one series. Only the total gradient is visible by
    /// default, and only its Id is published to AnalysisSeriesId.
    /// </summary>
    protected virtual void AddGradientSeries(MagStructure magStruc)
    {
        AnalysisSeries series;
        if (magStruc.HasLongitudinalGradient)
        {
            series = new AnalysisSeries(mr => mr.LongitudinalGradient)
            {
                DisplayName = "Long Gradient",
                UniqueName = "LongitudinalGradient",
                PropertyName = "LongitudinalGradient",
                IsVisible = false,
            };
            SetGradientProperties(series);
            AddDistinct(series);
        }

        if (magStruc.HasHorizontalGradient)
        {
            series = new AnalysisSeries(mr => mr.HorizontalGradient)
            {
                DisplayName = "Hor Gradient",
                UniqueName = "HorizontalGradient",
                PropertyName = "HorizontalGradient",
                IsVisible = false
            };
            SetGradientProperties(series);
            AddDistinct(series);
        }

        if (magStruc.HasVerticalGradient)
        {
            series = new AnalysisSeries(mr => mr.VerticalGradient)
            {
                DisplayName = "Vert Gradient",
                UniqueName = "VerticalGradient",
                PropertyName = "VerticalGradient",
                IsVisible = false
            };
            SetGradientProperties(series);
            AddDistinct(series);
        }

        if (magStruc.HasTotalGradient)
        {
            series = new AnalysisSeries(mr => mr.TotalGradient)
            {
                DisplayName = "Total Gradient",
                UniqueName = "TotalGradient",
                PropertyName = "TotalGradient",
                IsVisible = true
            };
            SetGradientProperties(series);
            series = AddDistinct(series);
            AnalysisSeriesId.TotalGradient = series.Id;
        }
    }

    /// <summary>
    /// Setting Units to GradientUnits puts these series into the Gradients view and gives them the
    /// gradient full scale in SetDefaultScale. CanShiftY lets the shift helpers move them.
    /// </summary>
    protected void SetGradientProperties(AnalysisSeries series)
    {
        series.PenBrush = BrushSets.GradientPenBrushes.NextBrush();
        series.DefaultFullScaleY = DefaultGradientFullScaleValue;
        series.CanShiftY = true;
        series.FormatString = "F3";
        series.Units = AnalysisSeries.GradientUnits;
    }

    private void AddDefaultGradientSeries(List<SensorTypeSlotUsage> sensorSlotUses)
    {
        // Taking the first and last mag usages by slot id means mags in slots 1, 2 and 4 give a
        // gradient between slots 1 and 4. A single mag makes both the same instance, and no series
        // is added.
        var mag1 = sensorSlotUses.OrderBy(s => s.Slot.Id).FirstOrDefault(s => s.SensorType == SensorType.Mag);
        var mag2 = sensorSlotUses.OrderBy(s => s.Slot.Id).LastOrDefault(s => s.SensorType == SensorType.Mag);
        if (mag1 != null && mag2 != null && mag1 != mag2)
        {
            // Display name joins short names with a dash, such as "S1-S4", while UniqueName
            // prefixes "Grad" to the full slot names.
            AnalysisSeries series = new(mr => SeriesController.CalcDefaultGradient(mr, mag1, mag2))
            {
                DisplayName = mag1.Slot.ShortName + "-" + mag2.Slot.ShortName,
                UniqueName = "Grad" + mag1.Slot.Name + "-" + mag2.Slot.Name,
                PropertyName = AnalysisSeriesList.DefaultGradientSeriesPropertyName
            };
            SetGradientProperties(series);
            // A stored default gradient is rebuilt without its mags and reads NaN, so it takes
            // the accessor built here.
            AddDistinct(series).GetValue = series.GetValue;
        }
    }

    /// <summary>
    /// Merges the structure's slot usages that have a slot with its enabled sensors. DistinctBy
    /// keeps the first entry for each slot id and sensor type, so the structure's own usages win
    /// over the enabled-sensor entries. The result is ordered by sensor type, then slot id.
    /// </summary>
    public static List<SensorTypeSlotUsage> GetSensorSlotUsages(MagStructure struc)
    {
        List<SensorTypeSlotUsage> sensorSlotUses = struc.SensorSlotUsages.Where(s => s.Slot is not null).ToList();
        sensorSlotUses.AddRange(struc.EnabledSensorsInSlot());
        sensorSlotUses = sensorSlotUses.DistinctBy(ssu => new { ssu.Slot.Id, ssu.SensorType }).OrderBy(ssu => ssu.SensorType).ThenBy(ssu => ssu.Slot.Id).ToList();
        // Only when that yields nothing is the list built from SensorList, one entry per sensor
        // using its node's slot. This fallback is neither deduplicated nor sorted.
        if (!sensorSlotUses.Any() && struc.SensorList.Any())
            sensorSlotUses = struc.SensorList.Select(sensor => new SensorTypeSlotUsage
            {
                SensorType = sensor.Type,
                Slot = sensor.Node.Slot
            }).ToList();
        return sensorSlotUses;
    }

    private List<AnalysisSeries> GetSeriesFromDb()
    {
        return new SeriesStorage().Read().Select(s =>
        {
            GetMagReadingValueDelegate scaledValueDelegate;
            // Derived series have no sensor to read, so they look up their own value in the
            // reading by series Id, with NaN as the default.
            if (s.IsDerived)
                scaledValueDelegate = mr => mr.GetSeriesValue(s.Id, Double.NaN).Value;
            else
                scaledValueDelegate = GetFieldValueDelegate(s);
            // Built from the accessor, the series also gets the aggregator that sums its values;
            // copying a stored Series brings none, and the default one always gives NaN.
            return new AnalysisSeries(scaledValueDelegate).Copy(s);
        }).ToList();
    }

    /// <summary>
    /// Dispatches on sensor type and then on property name to rebuild the accessor of a stored
    /// series. Any combination not matched yields a delegate that always returns NaN.
    /// </summary>
    private GetMagReadingValueDelegate GetFieldValueDelegate(Series series)
    {
        GetMagReadingValueDelegate func;
        switch (series.SensorType)
        {
            case SensorType.Altimeter: func = mr => mr.GetAltimeter(series.SlotId).Altitude; break;
            case SensorType.Pressure: func = mr => mr.GetDepth(series.SlotId).Depth; break;
            case SensorType.Mag: switch (series.PropertyName)
                {
                    case "Field": func = mr => mr.GetMag(series.SlotId).Field; break;
                    case "SignalStrength": func = mr => mr.GetMag(series.SlotId)?.SignalStrength ?? Double.NaN; break;
                    default: func = (mr => Double.NaN); break;
                }; break;
            case SensorType.Tilt: switch (series.PropertyName)
                {
                    case "Roll": func = mr => mr.GetTilt(series.SlotId).Roll; break;
                    case "Pitch": func = mr => mr.GetTilt(series.SlotId).Pitch; break;
                    case "Heading": func = mr => mr.GetTilt(series.SlotId).Heading; break;
                    default: func = (mr => Double.NaN); break;
                }; break;
            // Bottom (SensorType.None), base station and gradient series come here because the
            // switch only matches their property names.
            default: switch (series.PropertyName)
                {
                    case BottomSeriesPropertyName: func = mr => mr.GetAltimeter(series.SlotId).Altitude + mr.GetDepth(series.SlotId).Depth; break;
                    case BaseStationCorrectionName: func = mr => mr.BaseStationCorrection; break;
                    case "HorizontalGradient": func = mr => mr.HorizontalGradient; break;
                    case "LongitudinalGradient": func = mr => mr.LongitudinalGradient; break;
                    case "VerticalGradient": func = mr => mr.VerticalGradient; break;
                    case "TotalGradient": func = mr => mr.TotalGradient; break;
                    default: func = (mr => Double.NaN); break;
                }; break;
        }
        return func;
    }

    private void Sort()
    {
        // DistinctBy keeps the first series for each slot, sensor type and property, so stored
        // instances loaded earlier win over later ones. OrderBy is stable, so series of the same
        // type and slot keep their insertion order.
        var s = this.DistinctBy(s => new { s.SlotId, s.SensorType, s.PropertyName }).OrderBy(s => s.SensorType).ThenBy(s => s.SlotId);
        // The query is lazy over this list, so it must be materialised before Clear empties the
        // list it reads.
        var sList = new List<AnalysisSeries>(s);
        Clear();
        this.AddRange(sList);
    }

    // ** This is a hack, and should be removed.  The base station mag reading doesn't fit in the same paradigm as the rest of the mag data readings
    // in the system.  For now, we have an additional series added to a series-list instance for this purpose.  It is managed and available for analysis 
    // side-by-side with the rest of the magnetometer data in the system.
    public AnalysisSeriesList LoadBaseStationSeriesList()
    {
        // The Id is one above the largest Id in the list, or 0 when empty: Ids 3, 7 and 5 give 8.
        AnalysisSeriesId.BaseStationMag = 0 == this.Count ? 0 : this.Max(s => s.Id) + 1;
        // Readings marked Deleted read NaN, so they leave gaps in the plot.
        BaseStationMagSeries = new AnalysisSeries(mr => mr.Deleted.HasValue ? Double.NaN : mr.MagneticField)
        {
            DisplayName = "Base Station",
            UniqueName = AnalysisSeriesName.BaseStationMag,
            Id = AnalysisSeriesId.BaseStationMag,
            Units = AnalysisSeries.FieldUnits,
            DefaultFullScaleY = DefaultFieldFullScaleValue,
            PenBrush = System.Windows.Media.Brushes.Orange,
            SlotId = -1,
            IsVisible = true,
        };

        // Plain Add bypasses AddDistinct, so this series is not written to storage, and calling
        // the method twice adds a second copy.
        this.Add(BaseStationMagSeries);
        return this;
    }

    /// <summary>
    /// Unit checks run in the order gradient, field, position and attitude, then unitless mag
    /// series get the signal scale, and everything else gets 100. A height of 267.5 with a gradient
    /// full scale of 10 gives ScaleY 26.75.
    /// </summary>
    public void SetDefaultScale(double fullScaleHeight)
    {
        foreach (AnalysisSeries series in this)
        {
            if (series.Units == AnalysisSeries.GradientUnits)
            {
                series.ScaleY = fullScaleHeight / DefaultGradientFullScaleValue;
                series.FullScale = DefaultGradientFullScaleValue;
            }
            else if (series.Units == AnalysisSeries.FieldUnits)
            {
                series.ScaleY = fullScaleHeight / DefaultFieldFullScaleValue;
                series.FullScale = DefaultFieldFullScaleValue;
            }
            else if (series.Units == AnalysisSeries.PositionUnits)
            {
                series.ScaleY = fullScaleHeight / DefaultPositionFullScaleValue;
                series.FullScale = DefaultPositionFullScaleValue;
            }
            else if (series.Units == AnalysisSeries.AttitudeUnits)
            {
                series.ScaleY = fullScaleHeight / DefaultAttitudeFullScaleValue;
                series.FullScale = DefaultAttitudeFullScaleValue;
            }
            else if (series.SensorType == SensorType.Mag && series.Units == AnalysisSeries.NoUnits)
            {
                series.ScaleY = fullScaleHeight / DefaultSignalFullScaleValue;
                series.FullScale = DefaultSignalFullScaleValue;
            }
            else
            {
                series.ScaleY = fullScaleHeight / 100;
                series.FullScale = 100;
            }
            // DefaultFullScaleY is overwritten with the chosen range, so later resets use it
            // instead of the value set when the series was built.
            series.DefaultFullScaleY = series.FullScale;
        }
    }

    /// <summary>
    /// Derived series are removed and appended again, sorted by ordinal display name, which places
    /// them after all other series. Ordinal order puts "Z" before "a".
    /// </summary>
    public AnalysisSeriesList SortDerived()
    {
        var dlist = new List<AnalysisSeries>(this.Where(s => s.IsDerived));
        Comparison<AnalysisSeries> comparison = (s, other) => String.Compare(s.DisplayName, other.DisplayName, StringComparison.Ordinal);
        RemoveSeries(dlist);
        dlist.Sort(comparison);
        this.AddRange(dlist);
        return this;
    }

    /// <summary>
    /// Builds a new list grouped as field, gradient, position, attitude, unitless and then derived,
    /// each group sorted by ordinal display name. Non-derived series whose units match none of the
    /// five kinds are left out.
    /// </summary>
    public AnalysisSeriesList CopySortedByType()
    {
        List<AnalysisSeries> fieldNoOffsetList = new List<AnalysisSeries>(this.Where(s => !s.IsDerived && s.Units == AnalysisSeries.FieldUnits));
        List<AnalysisSeries> posNoOffsetList = new List<AnalysisSeries>(this.Where(s => !s.IsDerived && s.Units == AnalysisSeries.PositionUnits));
        List<AnalysisSeries> attitudeList = new List<AnalysisSeries>(this.Where(s => !s.IsDerived && s.Units == AnalysisSeries.AttitudeUnits));
        List<AnalysisSeries> gradList = new List<AnalysisSeries>(this.Where(s => !s.IsDerived && s.Units == AnalysisSeries.GradientUnits));
        List<AnalysisSeries> strengthList = new List<AnalysisSeries>(this.Where(s => !s.IsDerived && s.Units == AnalysisSeries.NoUnits));
        List<AnalysisSeries> derivedList = new List<AnalysisSeries>(this.Where(s => s.IsDerived));
        Comparison<AnalysisSeries> comparison = (s, other) => String.Compare(s.DisplayName, other.DisplayName, StringComparison.Ordinal);
        fieldNoOffsetList.Sort(comparison);
        gradList.Sort(comparison);
        posNoOffsetList.Sort(comparison);
        attitudeList.Sort(comparison);
        strengthList.Sort(comparison);
        derivedList.Sort(comparison);

        // The new list is built with the parameterless constructor, so nothing here goes through
        // AddDistinct or storage.
        AnalysisSeriesList seriesList = new();
        seriesList.AddRange(fieldNoOffsetList);
        seriesList.AddRange(gradList);
        seriesList.AddRange(posNoOffsetList);
        seriesList.AddRange(attitudeList);
        seriesList.AddRange(strengthList);
        seriesList.AddRange(derivedList);
        return seriesList;
    }


    private void RemoveSeries(List<AnalysisSeries> slist)
    {
        foreach (AnalysisSeries s in slist)
            Remove(s);
    }

    public AnalysisSeriesList(): this(new List<AnalysisSeries>())
    {
    }

    /// <summary>
    /// Series are added with plain Add, bypassing the duplicate check and the storage write that
    /// AddDistinct performs.
    /// </summary>
    public AnalysisSeriesList(List<AnalysisSeries> seriesList)
    {
        foreach (AnalysisSeries series in seriesList)
            Add(series);
    }

    public void CenterSeries(double viewHeight)
    {
        foreach (AnalysisSeries series in this)
        {
            // Only an exact 0.5 takes the reset path. Every other default shift, including values
            // close to 0.5, has its offset zeroed.
            if (series.DefaultShiftY == 0.5) // don't need to check units
                series.ResetYOffset(viewHeight);
            else
                series.ZeroYOffset();
        }
    }

    public static void ScaleAllSeriesByLogDelta(IEnumerable<AnalysisSeries> seriesList, double delta)
    {
        foreach (var series in seriesList)
            series.ScaleSeriesByLogDelta(delta);
    }

    public static void ScaleSelectedSeriesByLogDelta(IEnumerable<AnalysisSeries> seriesList, double delta)
    {
        foreach (var series in seriesList)
            if (series.IsSelected)
                series.ScaleSeriesByLogDelta(delta);
    }

    /// <summary>
    /// ShiftY wraps into the range 0 to under 1 for series that allow shifting. For example, 0.9
    /// plus 0.3 gives 0.2, 0.1 minus 0.3 gives -0.2 and wraps to 0.8, and exactly 1.0 gives 0.
    /// </summary>
    public static void DeltaShiftYAllSeries(IEnumerable<AnalysisSeries> seriesList, double delta, double height)
    {
        foreach (var series in seriesList.Where(s => s.CanShiftY))
        {
            double shiftDelta = series.ShiftY + delta;
            double shiftFrac = shiftDelta - Math.Truncate(shiftDelta);
            series.ShiftY = shiftFrac < 0.0 ? 1.0 + shiftFrac : shiftFrac;
        }
    }

    /// <summary>
    /// Same wrapping as DeltaShiftYAllSeries, applied only to selected series that can shift.
    /// </summary>
    public static void DeltaShiftYSelectedSeries(IEnumerable<AnalysisSeries> seriesList, double delta, double height)
    {
        foreach (var series in seriesList.Where(s => s.IsSelected && s.CanShiftY))
        {
            double shiftDelta = series.ShiftY + delta;
            double shiftFrac = shiftDelta - Math.Truncate(shiftDelta);
            series.ShiftY = shiftFrac < 0.0 ? 1.0 + shiftFrac : shiftFrac;
        }
    }

    public static void SetScaleSelectedSeries(IEnumerable<AnalysisSeries> seriesList, double newScale)
    {
        foreach (var series in seriesList.Where(s => s.IsSelected))
            series.ScaleY = newScale;
    }

    /// <summary>
    /// Multiplying compounds over calls, so a factor of 2 applied twice quadruples ScaleY.
    /// </summary>
    public static void ScaleAllSeries(IEnumerable<AnalysisSeries> seriesList, double factor)
    {
        foreach (var series in seriesList)
            series.ScaleY *= factor;
    }

    /// <summary>
    /// Each series keeps its own full scale; a height of 267.5 and a FullScale of 20 give ScaleY
    /// 13.375.
    /// </summary>
    public static void ScaleAllSeriesToFullScale(AnalysisSeriesList seriesList, double fullScaleHeight)
    {
        foreach (var series in seriesList)
            series.ScaleY = fullScaleHeight / series.FullScale;
    }

    /// <summary>
    /// Unlike SetDefaultScale, one full scale is applied to every series whatever its units.
    /// </summary>
    public static void SetFullScale(AnalysisSeriesList seriesList, double fullScale, double fullScaleHeight)
    {
        foreach (var series in seriesList)
        {
            series.ScaleY = fullScaleHeight / fullScale;
            series.FullScale = fullScale;
        }
    }

    /// <summary>
    /// This is a mutable static plot height shared by all lists, and ResetScaleAndShift passes it
    /// to each selected series.
    /// </summary>
    public static double GraphHeight = 267.5;

    /// <summary>
    /// Only selected series are reset; unselected ones keep their current scale and shift.
    /// </summary>
    public void ResetScaleAndShift()
    {
        foreach (var series in this)
        {
            if (series.IsSelected)
                series.SetDefaultScaleAndShift(GraphHeight);
        }
    }
}
