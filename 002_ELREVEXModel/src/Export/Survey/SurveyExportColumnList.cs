using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using ELREVEX.Model.Annotations;
using ELREVEX.Model.Export.Base;

namespace ELREVEX.Model.Export.Survey
{
    /// <summary>
    /// This class encapsulates the column information for the list of columns which are relevant
    /// to a magnetometer survey's export.
    /// </summary>
    public class SurveyExportColumnList : List<SurveyExportColumn>
    {
        #region Fields

        /// <summary>
        /// Format strings are used both as the column's Format and directly in ToString, so
        /// changing one changes the exported text. ERR, ESCAPE and X are not numeric formats and
        /// are only stored on the column.
        /// </summary>
        public const string BaseStationCorrectionFormat = "F3";
        public const string DateFormat = "dd-MMM-yyyy";
        public const string DisplacementFormat = "F2";
        public const string ErrorFormat = "ERR";
        public const string EscapeFormat = "ESCAPE";
        public const string FishHeadingFormat = "F1";
        public const string FluxGateMagFormat = "F2";
        public const string GradientFormat = "F3";
        public const string HeadingBiasFormat = "F3";
        public const string IdFormat = "F0";
        /// <summary>
        /// Eight decimals are kept for latitude and longitude; for example 51.5 is written as
        /// 51.50000000 and -0.1 as -0.10000000.
        /// </summary>
        public const string LatitudeFormat = "#0.00000000";
        public const string LongitudeFormat = "##0.00000000";
        public const string MagAltDepthFormat = "F1";
        /// <summary>
        /// "000" pads to three digits, so a signal strength of 7 is written as 007.
        /// </summary>
        public const string SignalStrengthFormat = "000";
        public const string MeasurementTimeSpanFormat = "000";
        public const string MagFieldErrorFlagFormat = "X";
        public const string MagFieldFormat = "F3";
        public const string TiltFormat = "F2";
        /// <summary>
        /// The time format keeps milliseconds, so 14:05:09.250 stays distinct from other readings
        /// in the same second.
        /// </summary>
        public const string TimeFormat = "HH:mm:ss.fff";
        /// <summary>
        /// UTM values are written with two decimals; for example 512345.678 becomes 512345.68.
        /// </summary>
        public const string UtmFormat = "######0.00";
        public const string UtmZoneFormat = "F0";

        #endregion // Fields

        #region Properties

        public List<SurveyExportColumnGroup> SensorColumnGroups { get; set; } = new List<SurveyExportColumnGroup>();

        public List<SurveyExportColumnGroup> LocationColumnGroups { get; set; } = new List<SurveyExportColumnGroup>();

        public ISeriesController SeriesController { get; set; }

        public bool ShowErrors { get; set; }

        public Func<MagReadingVO, SurveyLineVO> GetSurveyLine { get; set; }

        public Func<MagReadingVO, MarkerVO> GetMarker { get; set; }

        public Func<MagReadingVO, TargetVO> GetTarget { get; set; }

        public Func<Sensor, MagReadingVO, GeoPoint> GetSensorGeoPoint { get; set; }

        public Func<Offset3D, MagReadingVO, GeoPoint> GetOffsetGeoPoint { get; set; }

        public Func<MagReadingVO, GeoPoint> GetFishPosition { get; set; }

        public Func<MagReadingVO, GeoPoint> GetGpsPosition { get; set; }

        public Func<MagReadingVO, double> GetPositionDelta { get; set; }

        #endregion // Properties

        #region Methods

        public SurveyExportColumnList()
        {
        }

        /// <summary>
        /// Converts the set of mag sensors for the specified magnetometer system into a serie of column value
        /// models which will be used to build the output fil for a magnetometer survey.
        /// </summary>
        /// <remarks>
        /// This method is virtual so that it can be overridden to prcoess the data for specific magnetometer types.
        /// few of the methods are private to the class and should be caused from this method before being fiddled with in the
        /// deriving classes.
        /// </remarks>
        /// <param name="struc">A magnetometer structure discripting the magnetometer system that we are exporting</param>
        /// <param name="seriesController"></param>
        /// <returns></returns>
        public virtual SurveyExportColumnList InitColumnList(MagStructure struc, ISeriesController seriesController)
        {
            SeriesController = seriesController;

            // Clear only empties the column list itself; SensorColumnGroups and
            // LocationColumnGroups are not reset, so calling InitColumnList twice on the same
            // instance appends a second set of groups.
            Clear();

            // Column ids are handed out in the order the Add methods run, so the call order below
            // fixes both the id and the position of each column in the export.
            int colNo = 0;

            AddReadingColumns(ref colNo);
            AddGradientColumns(struc, ref colNo);
            AddDerivedColumns(struc, ref colNo);

            foreach (var sen in struc.SensorList
                .Where(s => s.Type == SensorType.Mag)
                .OrderBy(s => s.SlotId))
            {
                AddMagSensorColumns(struc.MagType, sen, ref colNo);
            }

            foreach (var sen in struc.SensorList
                .Where(s => s.Type == SensorType.Altimeter)
                .OrderBy(s => s.SlotId))
            {
                AddAltimeterColumns(sen, ref colNo);
            }

            foreach (var sen in struc.SensorList
                .Where(s => s.Type == SensorType.Pressure)
                .OrderBy(s => s.SlotId))
            {
                AddPressureColumns(sen, ref colNo);
            }

            foreach (var sen in struc.SensorList
                .Where(s => s.Type == SensorType.Imu)
                .OrderBy(s => s.SlotId))
            {
                AddImuColumns(sen, ref colNo);
            }

            foreach (var sens in struc.SensorList
                .Where(s => s.Type == SensorType.Tilt)
                .OrderBy(s => s.SlotId))
            {
                AddTiltColumns(sens, ref colNo);
            }

            AddMetaDataColumns(ref colNo);
            AddSurveyLineColumn(ref colNo);
            AddMarkerColumns(ref colNo);
            AddErrorColumn(ref colNo);
            AddTargetColumns(ref colNo);

            // Groups are built only from columns added so far, so the position columns added below
            // never appear in SensorColumnGroups; they get their own groups in
            // LocationColumnGroups instead. Moving this loop after the position columns would put
            // every location column into a single "Location" sensor group.
            foreach (var groupList in this.GroupBy(cvm => cvm.GroupName))
            {
                // Columns with no GroupName (for example the gradient columns built by
                // CreateGradientColumn before a group is set, or the displacement column) are
                // skipped, so they belong to no sensor group.
                if (groupList.Key != null)
                {
                    SensorColumnGroups.Add(
                        new SurveyExportColumnGroup()
                        {
                            GroupName = groupList.Key,
                            Columns = new List<SurveyExportColumn>(groupList)
                        });
                }
            }

            AddBoatPositionColumns("GPS", ref colNo);
            AddFishPositionColumns("Layback", ref colNo);

            // Add location columns for each mag sensor individually

            foreach (Sensor sensor in struc.SensorList
                .Where(s => s.Type == SensorType.Mag)
                .OrderBy(s => s.SlotId))
            {
                // Sensor location columns are ordered by slot, matching the order of the mag
                // sensor field columns above.
                AddSensorLocationColumns(sensor, ref colNo);
            }

            // Derived series are listed twice: once as value columns in AddDerivedColumns and here
            // again as position columns, both in the SeriesList order.
            foreach (AnalysisSeries series in SeriesController.SeriesList.Where(s => s.IsDerived))
            {
                AddDerivedSeriesLocationColumns(series, ref colNo);
            }

            return this;
        }

        /// <summary>
        /// Every derived series in the SeriesController gets one value column, whatever the mag
        /// structure is; struc is not used here. SeriesController must already be set, which
        /// InitColumnList does first.
        /// </summary>
        private void AddDerivedColumns(MagStructure struc, ref int columnId)
        {
            // Check each series, to see if it's a derived series
            // we need to add the column in the export
            foreach (var series in SeriesController.SeriesList.Where(s => s.IsDerived))
            {
                Add(new SurveyExportColumn
                {
                    ColumnId = columnId++,
                    Header = series.DisplayName,
                    GroupName = "Derived Series",
                    IsDerived = true,
                    Width = 13,
                    Format = "F3",
                    Series = series,
                    AllowCorrection = false,
                    GetValue = mr => series.GetValue(mr).ToString("F3")
                });
            }
        }

        private void AddDerivedSeriesLocationColumns(Series series, ref int colNo)
        {
            var startCol = colNo;
            var group = new SurveyExportColumnGroup { GroupName = series.DisplayName };

            // GetOffsetGeoPoint must be set before any value is read, because the lambda is only
            // called when a row is exported, not when the column is built.
            AddLatLonColumns(series.DisplayName, mr => GetOffsetGeoPoint(series.Offset, mr), ref colNo);
            AddUtmColumns(series.DisplayName, mr => GetOffsetGeoPoint(series.Offset, mr), ref colNo);
            // GetRange takes the columns by list index, which only matches the column ids because
            // ids start at zero and every column is added exactly once with the next id. Adding a
            // column without bumping the id, or bumping without adding, would shift the group onto
            // the wrong columns.
            group.Columns.AddRange(GetRange(startCol, Math.Abs(startCol - colNo)));
            LocationColumnGroups.Add(group);
        }

        private void AddSensorLocationColumns(Sensor sensor, ref int colNo)
        {
            var startCol = colNo;
            var group = new SurveyExportColumnGroup { GroupName = sensor.SlotString };

            AddLatLonColumns(sensor.ShortSlotString, mr => GetSensorGeoPoint(sensor, mr), ref colNo);
            AddUtmColumns(sensor.ShortSlotString, mr => GetSensorGeoPoint(sensor, mr), ref colNo);
            group.Columns.AddRange(GetRange(startCol, Math.Abs(startCol - colNo)));
            LocationColumnGroups.Add(group);
        }

        private void AddFishPositionColumns(string prefix, ref int colNo)
        {
            var startCol = colNo;
            var group = new SurveyExportColumnGroup { GroupName = prefix };

            AddLatLonColumns(prefix, mr => GetFishPosition(mr), ref colNo);
            AddUtmColumns(prefix, mr => GetFishPosition(mr), ref colNo);
            // Only the layback group has a displacement column; the GPS group has only latitude,
            // longitude, easting and northing.
            AddDisplacementColumns(prefix, mr => GetPositionDelta(mr), ref colNo);
            group.Columns.AddRange(GetRange(startCol, Math.Abs(startCol - colNo)));
            LocationColumnGroups.Add(group);
        }

        private void AddBoatPositionColumns(string prefix, ref int colNo)
        {
            var startCol = colNo;
            var group = new SurveyExportColumnGroup { GroupName = prefix };

            AddLatLonColumns(prefix, mr => GetGpsPosition(mr), ref colNo);
            AddUtmColumns(prefix, mr => GetGpsPosition(mr), ref colNo);
            group.Columns.AddRange(GetRange(startCol, Math.Abs(startCol - colNo)));
            LocationColumnGroups.Add(group);
        }

        protected void AddLatLonColumns(string prefix, Func<MagReadingVO, GeoPoint> getPosition, ref int colNo)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = colNo++,
                Header = prefix + " Latitude",
                GroupName = "Location",
                Format = LatitudeFormat,
                GetValue = mr => getPosition(mr)?.Latitude.ToString(LatitudeFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = colNo++,
                Header = prefix + " Longitude",
                GroupName = "Location",
                Format = LongitudeFormat,
                GetValue = mr => getPosition(mr)?.Longitude.ToString(LongitudeFormat)
            });
        }

        protected void AddUtmColumns(string prefix, Func<MagReadingVO, GeoPoint> getPosition, ref int colNo)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = colNo++,
                Header = prefix + " Easting",
                GroupName = "Location",
                Format = UtmFormat,
                GetValue = mr => getPosition(mr)?.Easting.ToString(UtmFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = colNo++,
                Header = prefix + " Northing",
                GroupName = "Location",
                Format = UtmFormat,
                GetValue = mr => getPosition(mr)?.Northing.ToString(UtmFormat)
            });
        }

        protected void AddDisplacementColumns(string prefix, Func<MagReadingVO, double> getPositionChange,
            ref int colNo)
        {
            // This column has no GroupName, so it never lands in a sensor group and is only
            // reachable through the layback location group.
            Add(new SurveyExportColumn
            {
                ColumnId = colNo++,
                Header = prefix + " Displacement",
                Width = 0,
                Format = DisplacementFormat,
                GetValue = mr => getPositionChange(mr).ToString(DisplacementFormat)
            });
        }

        /// <summary>
        /// Create the Column view model for the 2 reaiding fields - the reading date and the reading time.
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddReadingColumns(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Reading Date",
                GroupName = "Reading",
                Width = 14,
                Format = DateFormat,
                GetValue = mr => mr.ReadingTime.ToString(DateFormat),
            });

            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Reading Time",
                GroupName = "Reading",
                Width = 14,
                Format = TimeFormat,
                GetValue = mr => mr.ReadingTime.ToString(TimeFormat)
            });
        }

        /// <summary>
        /// Create the Column view models for the various gradients we are going to present to the
        /// output. These depend on the mag type.
        /// </summary>
        /// <param name="struc">The mag structure which defines the type of mag we are exporting from</param>
        /// <param name="columnId"></param>
        protected void AddGradientColumns(MagStructure struc, ref int columnId)
        {
            if (struc.HasTotalGradient)
            {
                var calcTotalGradient = struc.GetTotalGradientFn();
                Add(new SurveyExportColumn
                {
                    ColumnId = columnId++,
                    Header = "Total Gradient",
                    GroupName = "Gradients",
                    Width = 13,
                    Format = GradientFormat,
                    GetValue = mr => calcTotalGradient(mr).ToString(GradientFormat)
                });
            }

            if (struc.HasHorizontalGradient)
            {
                // Slots 1 and 2 are passed directly; if either slot has no mag sensor
                // CreateGradientColumn returns null, and no column is added.
                var col = CreateGradientColumn(struc, ref columnId, 1, 2);
                if (col != null)
                {
                    col.Header = "Horizontal Gradient";
                    col.GroupName = "Gradients";
                    Add(col);
                }
            }

            if (struc.HasVerticalGradient)
            {
                // Slots 6 and 7 are tried first for a top-bottom gradient; when either is missing
                // the structure's own vertical gradient function is used instead.
                var col = CreateGradientColumn(struc, ref columnId, 6, 7);
                if (col != null)
                {
                    col.Header = "Vertical Gradient (Top-Bottom)";
                    col.GroupName = "Gradients";
                    Add(col);
                }
                else
                {
                    var calcVert = struc.GetVerticalGradientFn();
                    col = new SurveyExportColumn
                    {
                        ColumnId = columnId++,
                        Header = "Vertical Gradient",
                        GroupName = "Gradients",
                        Width = 13,
                        Format = GradientFormat,
                        GetValue = mr => calcVert(mr).ToString(GradientFormat)
                    };
                    Add(col);
                }
            }

            if (struc.HasLongitudinalGradient)
            {
                var calcLong = struc.GetLongitudinalGradientFn();
                var lVal = new SurveyExportColumn
                {
                    ColumnId = columnId++,
                    Header = "Longitudinal Gradient",
                    GroupName = "Gradients",
                    Width = 13,
                    Format = GradientFormat,
                    GetValue = mr => calcLong(mr).ToString(GradientFormat)
                };
                Add(lVal);
            }

            // For a mag array the gradient runs between the lowest and highest slot mag sensors,
            // so a single-sensor array gives a gradient of a sensor against itself.
            if (struc.MagType == MagType.PodArray)
            {
                var col = CreateMagArrayGradientColumn(struc, ref columnId);
                if (col != null)
                {
                    col.GroupName = "Gradients";
                    Add(col);
                }
            }
        }

        [CanBeNull]
        private SurveyExportColumn CreateMagArrayGradientColumn(MagStructure struc, ref int columnId)
        {
            var sensorIdList = struc.SensorList
                .Where(s => s.SlotId != -1 && s.Type == SensorType.Mag)
                .OrderBy(s => s.SlotId)
                .ToList();

            if (!sensorIdList.Any())
            {
                return null;
            }

            var slotId1 = sensorIdList.First().SlotId;
            var slotId2 = sensorIdList.Last().SlotId;

            return CreateGradientColumn(struc, ref columnId, slotId1, slotId2);
        }

        /// <summary>
        /// Returns null unless both slots hold a mag sensor, and only then uses up a column id, so
        /// a missing sensor leaves no gap in the numbering.
        /// </summary>
        private SurveyExportColumn CreateGradientColumn(MagStructure struc, ref int columnId, int slotId1, int slotId2)
        {
            var sen1 = struc.SensorList.FirstOrDefault(s => s.SlotId == slotId1 && s.Type == SensorType.Mag);
            var sen2 = struc.SensorList.FirstOrDefault(s => s.SlotId == slotId2 && s.Type == SensorType.Mag);

            if (sen1 != null && sen2 != null)
            {
                // The gradient function is fetched once, when the column is built, and reused for
                // every reading.
                var calcGradient = struc.GetGradientFn(slotId1, slotId2);
                return new SurveyExportColumn
                {
                    ColumnId = columnId++,
                    Header = $"Gradient({sen1.SlotString}-{sen2.SlotString})",
                    Sensor = sen1,
                    Width = 13,
                    Format = GradientFormat,
                    GetValue = mr => calcGradient(mr).ToString(GradientFormat)
                };
            }

            return null;
        }

        /// <summary>
        /// Creates the view model columns for the mag sensor reafings for the specified sensor.
        /// </summary>
        /// <param name="magType">The type of the magnetometer.</param>
        /// <param name="sensor"></param>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddMagSensorColumns(MagType magType, Sensor sensor, ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = (sensor.SlotString + " Field").Trim(),
                GroupName = sensor.SlotString,
                Width = 13,
                Format = MagFieldFormat,
                AllowCorrection = true,
                GetValue = mr =>
                {
                    var mag = mr.GetMag(sensor.SlotId, false);
                    // When errors are hidden, a bad reading exports as the invariant text "NaN"
                    // rather than a blank, so the field column always holds a value.
                    if (!ShowErrors && !mag.Ok)
                    {
                        return double.NaN.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        return (mag.Field).ToString(MagFieldFormat);
                    }
                }
            });
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = (sensor.SlotString + " Signal Strength").Trim(),
                GroupName = sensor.SlotString,
                Format = SignalStrengthFormat,
                GetValue = mr => mr.GetMag(sensor.SlotId, false).SignalStrength.ToString(SignalStrengthFormat)
            });

            // Mag arrays get only field and signal strength; measurement time and gradient
            // condition are added for every other mag type.
            if (magType != MagType.PodArray)
            {
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = (sensor.SlotString + " Measurement Time").Trim(),
                    GroupName = sensor.SlotString,
                    Format = MeasurementTimeSpanFormat,
                    GetValue = mr => mr.GetMag(sensor.SlotId, false).MeasurementTimeSpan
                        .ToString(MeasurementTimeSpanFormat)
                });
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = (sensor.SlotString + " Gradient Condition").Trim(),
                    GroupName = sensor.SlotString,
                    Format = MagFieldErrorFlagFormat,
                    IsErrorFlag = true,
                    GetValue = mr => mr.GetMag(sensor.SlotId, false).GradientCondition ? "G" : " "
                });
            }

            // SOUN-67: Only the first mag should be handling this
            if (sensor.SlotId == 0 && magType == MagType.Gradiometer)
            {
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = "Weak Signal",
                    GroupName = sensor.SlotString,
                    Format = MagFieldErrorFlagFormat,
                    IsErrorFlag = true,
                    GetValue = mr => (mr.GetMag(sensor.SlotId, false).Weak) ? "W" : " "
                });
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = "Poor Reading",
                    GroupName = sensor.SlotString,
                    Format = MagFieldErrorFlagFormat,
                    IsErrorFlag = true,
                    GetValue = mr => (mr.GetMag(sensor.SlotId, false).Poor) ? "P" : " ",
                });
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = "Instrument Mistuned",
                    GroupName = sensor.SlotString,
                    Format = MagFieldErrorFlagFormat,
                    IsErrorFlag = true,
                    GetValue = mr => (mr.GetMag(sensor.SlotId, false).Mistuned) ? "M" : " "
                });
                Add(new SurveyExportColumn
                {
                    Sensor = sensor,
                    ColumnId = columnId++,
                    Header = "Leak",
                    GroupName = sensor.SlotString,
                    Format = MagFieldErrorFlagFormat,
                    IsErrorFlag = true,
                    GetValue = mr => mr.LeakSensor.ToString()
                });
            }
        }

        /// <summary>
        /// Creates the view model columns for the altimeter reafings for the specified sensor.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddAltimeterColumns(Sensor sensor, ref int columnId)
        {
            string alt = (sensor.SlotString + " Altitude").Trim();
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = alt,
                GroupName = sensor.SlotString,
                Width = 0,
                Format = MagAltDepthFormat,
                GetValue = mr => mr.GetAltimeter(sensor.SlotId, false).Altitude.ToString(MagAltDepthFormat)
            });
        }

        /// <summary>
        /// Creates the view model columns for the pressure sensor reading for the specified sensor.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddPressureColumns(Sensor sensor, ref int columnId)
        {
            var depth = (sensor.SlotString + " Depth").Trim();
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = depth,
                GroupName = sensor.SlotString,
                Width = 8,
                Format = MagAltDepthFormat,
                GetValue = mr => mr.GetDepth(sensor.SlotId, false).Depth.ToString(MagAltDepthFormat)
            });
        }

        /// <summary>
        /// Creates the view model columns for the fluxgate reading for the specified sensor.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddFluxGateColumns(Sensor sensor, ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = "FluxGateMagnitude",
                GroupName = sensor.SlotString,
                Width = 10,
                Format = FluxGateMagFormat,
                GetValue = mr => mr.GetFluxGateMag(sensor.SlotId)
                    .Magnitude
                    .ToString(FluxGateMagFormat)
            });

            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = "FluxGateX",
                GroupName = sensor.SlotString,
                Width = 10,
                Format = FluxGateMagFormat,
                GetValue = mr => mr.GetFluxGateMag(sensor.SlotId)
                    .MagX
                    .ToString(FluxGateMagFormat)
            });

            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = "FluxGateY",
                GroupName = sensor.SlotString,
                Width = 10,
                Format = FluxGateMagFormat,
                GetValue = mr => mr.GetFluxGateMag(sensor.SlotId)
                    .MagY
                    .ToString(FluxGateMagFormat)
            });

            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = "FluxGateZ",
                GroupName = sensor.SlotString,
                Width = 10,
                Format = FluxGateMagFormat,
                GetValue = mr => mr.GetFluxGateMag(sensor.SlotId)
                    .MagZ
                    .ToString(FluxGateMagFormat),
            });
        }

        /// <summary>
        /// Adds no columns and does not move the column id.
        /// </summary>
        protected void AddAccelColumns(Sensor sensor, ref int columnId)
        {

        }

        /// <summary>
        /// Adds no columns, so accel-mag sensors found in InitColumnList produce nothing and use no
        /// column ids.
        /// </summary>
        private void AddImuColumns(Sensor sensor, ref int colNum)
        {
        }

        /// <summary>
        /// Creates the view model columns for the tilt reafings for the specified sensor.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddTiltColumns(Sensor sensor, ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = (sensor.SlotString + " Pitch").Trim(),
                GroupName = sensor.SlotString,
                Width = 7,
                Format = TiltFormat,
                GetValue = mr => mr.GetTilt(sensor.SlotId, false).Pitch.ToString(TiltFormat)
            });
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = (sensor.SlotString + " Roll").Trim(),
                GroupName = sensor.SlotString,
                Width = 7,
                Format = TiltFormat,
                GetValue = mr => mr.GetTilt(sensor.SlotId, false).Roll.ToString(TiltFormat)
            });
            // The yaw column reads the tilt Heading value.
            Add(new SurveyExportColumn
            {
                Sensor = sensor,
                ColumnId = columnId++,
                Header = (sensor.SlotString + " Yaw").Trim(),
                GroupName = sensor.SlotString,
                Width = 0,
                Format = TiltFormat,
                GetValue = mr => mr.GetTilt(sensor.SlotId, false).Heading.ToString(TiltFormat)
            });
        }

        /// <summary>
        /// Creates the view model columns for the various metadata fields for an export record (reaidng ID, system time,
        /// mag time, GPS time).
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddMetaDataColumns(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Reading ID",
                GroupName = "Reading",
                Width = 0,
                Format = IdFormat,
                GetValue = mr => mr.ReadingId.ToString(IdFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "System Date",
                GroupName = "Reading",
                Width = 14,
                Format = DateFormat,
                GetValue = mr => mr.SystemTime.ToString(DateFormat),
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "System Time",
                GroupName = "Reading",
                Width = 15,
                Format = TimeFormat,
                GetValue = mr => mr.SystemTime.ToString(TimeFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Mag Date",
                GroupName = "Reading",
                Width = 14,
                Format = DateFormat,
                GetValue = mr => mr.MagReadingTime.ToString(DateFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Mag Time",
                GroupName = "Reading",
                Width = 15,
                Format = TimeFormat,
                GetValue = mr => mr.MagReadingTime.ToString(TimeFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "GPS Date",
                GroupName = "Reading",
                Width = 14,
                Format = DateFormat,
                GetValue = mr => mr.GPSTime.ToString(DateFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "GPS Time",
                GroupName = "Reading",
                Width = 15,
                Format = TimeFormat,
                GetValue = mr => mr.GPSTime.ToString(TimeFormat)
            });
        }

        /// <summary>
        /// Creates the view model columns for line name field
        /// (line name escaped to remove the csv sepearator if it is included in the line name).
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddSurveyLineColumn(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Line Name",
                GroupName = "Survey Line",
                Format = EscapeFormat,
                GetValue = mr => GetSurveyLine(mr)?.LineName?.CsvEscape() ?? ""
            });
        }

        /// <summary>
        /// Creates the view model columns for the marker details
        /// (label escaped to remove the csv sepearator if it is included in the label),
        /// date and time.
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddMarkerColumns(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Marker Label",
                GroupName = "Marker",
                Width = 55,
                Format = EscapeFormat,
                GetValue = mr => GetMarker(mr)?.Label?.CsvEscape() ?? ""
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Marker Date",
                GroupName = "Marker",
                Width = 14,
                Format = DateFormat,
                GetValue = mr => GetMarker(mr)?.Time.ToString(DateFormat)
            });
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Marker Time",
                GroupName = "Marker",
                Width = 15,
                Format = TimeFormat,
                GetValue = mr => GetMarker(mr)?.Time.ToString(TimeFormat)
            });
        }

        /// <summary>
        /// Creates a column to describe whether this reaidng is flagged as an error, and hence should
        /// be excluded from analysis by default. This st of ccolums is an overall summarised error
        /// rather than the error conditions which cause this rading (or trinagulation) to be marked
        /// as an error.
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddErrorColumn(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Error",
                GroupName = "Reading",
                Format = ErrorFormat,
                GetValue = mr => mr.Flag == 0 ? " " : "X"
            });
        }

        /// <summary>
        /// Creates a column to display the name of the CenterPoint target associated with the mag reading.
        /// Not all readings will have this detailed but for those that have source of TT-E8 or TT-EA this
        /// detail will be recorded.
        /// </summary>
        /// <param name="columnId">The column id which is used to uniquely index this column</param>
        protected void AddTargetColumns(ref int columnId)
        {
            Add(new SurveyExportColumn
            {
                ColumnId = columnId++,
                Header = "Target Name",
                GroupName = "Target",
                Format = EscapeFormat,
                Width = 0,
                GetValue = mr => GetTarget(mr)?.Name?.CsvEscape() ?? ""
            });
        }

        /// <summary>
        /// Copy the configuration from the supplied set of columns (theColumns) to
        /// this column set.
        /// This is in order to populate the column data models with the settings which
        /// have been persisted in the session preferences when we return to this page in a session.
        /// </summary>
        /// <param name="theColumns">The set of columns whose details we will use to populate
        /// the detail of the current column</param>
        /// <param name="copyDelegates"></param>
        public void Copy(List<SurveyExportColumn> theColumns, bool copyDelegates)
        {
            // Saved settings are matched by Header, so a renamed header loses its settings, and
            // columns with the same header all take the first match. Saved columns with no match
            // here are ignored.
            foreach (var col in this)
            {
                var copy = theColumns.FirstOrDefault(c => c.Header == col.Header);
                if (copy != null)
                {
                    col.Copy(copy, copyDelegates);
                }
            }
        }

        #endregion // Methods
    }
}
