/*
 * Builds the column layout for a WPF DataGrid log table from the analysis series of a survey, and
 * supplies the formats and converters those columns use. AddAllColumnDefinitions appends groups of
 * columns to the shared Columns list in a fixed order: time and date, magnetometer, position,
 * attitude, gradient, then base station. Each definition carries a header, a ColumnFormat, a
 * MagStructure.Filter, a factory for the grid column and a value converter. The factory binds the
 * column's Visibility to its series. When the grid asks a MagArrayColumnDefinition for a column,
 * it builds it through that factory, applies format properties, and then attaches a one-time
 * binding.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Converters;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELREVEX.Views.LogTable;

public class ColumnDefinitions
{
    /// <summary>
    /// Columns only accumulates and nothing here clears it, so calling an Add method twice appends
    /// duplicate columns.
    /// </summary>
    public List<ColumnDefinition> Columns { get; set; } = [];

    /// <summary>
    /// Returns the same Columns instance it appended to, not a copy.
    /// </summary>
    public List<ColumnDefinition> AddCommonColumnDefinitions()
    {
        List<ColumnDefinition> segmentColumns = GetCommonColumnDefinitions();
        Columns.AddRange(segmentColumns);
        return this.Columns;
    }

    /// <summary>
    /// Builds a new list on each call. TIME and DATE bind the same reading-time property and differ
    /// only in format. The unnamed middle entry has no path and the one-unit SmallSpacer width, so
    /// it acts as a gap.
    /// </summary>
    public List<ColumnDefinition> GetCommonColumnDefinitions()
    {
        return
        [
            new TextColumnDefinition("TIME", $"{ ELREVEX.Model.Mag.ReadingTimeProperty }", ColumnFormats.ReadingTime, null),
            new TextColumnDefinition("", null, ColumnFormats.SmallSpacer, null),
            new TextColumnDefinition("DATE", $"{ ELREVEX.Model.Mag.ReadingTimeProperty }", ColumnFormats.ReadingDate, null)
        ];
    }

    /// <summary>
    /// Returns this so calls can be chained. The order of the calls below fixes the left-to-right
    /// column order. Derived series are not added here; AddDerivedSeriesColumns must be called
    /// separately.
    /// </summary>
    public ColumnDefinitions AddAllColumnDefinitions(AnalysisSeriesList seriesList)
    {
        // A null or empty list adds nothing, not even the time and date columns.
        if(seriesList == null || !seriesList.Any()) return this;

        AddCommonColumnDefinitions();
        AddMagColumns(seriesList);
        AddPositionColumns(seriesList);
        AddAttitudeColumns(seriesList);
        
        // Each gradient series adds one column; AddGradientColumn skips null entries.
        foreach(var gradientSeries in seriesList.Gradients)
        {
            AddGradientColumn(gradientSeries);
        }

        AddBaseStationColumn(seriesList);

        return this;
    }

    private void AddMagColumns(AnalysisSeriesList seriesList)
    {
        // Takes only non-derived magnetometer series, sorted by SlotId, so their columns appear in
        // slot order.
        var magSeriesList = seriesList
            .Where(series => !series.IsDerived)
            .Where(series => series.SensorType == SensorType.Mag)
            .OrderBy(series => series.SlotId)
            .ToList();

        foreach (var magSeries in magSeriesList)
        {
            // A series in field units gets the value, status, gradient-condition and
            // sample-duration columns. Any other unit gets a single signal-strength column.
            if (magSeries.Units == AnalysisSeries.FieldUnits)
            {
                AddMagSensorColumns(magSeries);
            } 
            else
            {
                AddMagStrColumns(magSeries);
            }
        }
    }

    private void AddAttitudeColumns(AnalysisSeriesList seriesList)
    {
        // Only tilt series produce columns, and only for the Pitch, Roll and Heading properties;
        // other property names add nothing. Heading is shown under the header YAW.
        foreach (var af in seriesList.Attitude)
        {
            if (af.SensorType == SensorType.Tilt)
            {
                switch (af.PropertyName)
                {
                    case nameof(TiltSensorReadingVO.Pitch):
                        AddTiltColumn("PITCH", af, (TiltSensorReadingVO tsr) => tsr.Pitch);
                        break;
                    case nameof(TiltSensorReadingVO.Roll):
                        AddTiltColumn("ROLL", af, (TiltSensorReadingVO tsr) => tsr.Roll);
                        break;
                    case nameof(TiltSensorReadingVO.Heading):
                        AddTiltColumn("YAW", af, (TiltSensorReadingVO tsr) => tsr.Heading);
                        break;
                }
            }
        }
    }
    private void AddBaseStationColumn(AnalysisSeriesList seriesList)
    {
        // With no base station correction series, no column is added. The header is the
        // upper-cased display name, or empty if the name is null.
        AnalysisSeries? baseStationCorrectionSeries = seriesList.BaseStationCorrectionSeries;
        if (baseStationCorrectionSeries == null) return;
        Columns.Add(new MagArrayColumnDefinition(
            (baseStationCorrectionSeries.DisplayName ?? "").ToUpper(),
            ColumnFormats.Field,
            new MagStructure.Filter(s => true),
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(baseStationCorrectionSeries),
            new SeriesValueDelegateConverter(ColumnFormats.Field, baseStationCorrectionSeries)));
    }

    /// <summary>
    /// A null list returns without change. Unlike the other columns, the header here is the display
    /// name as given, not upper-cased, and the filter is null.
    /// </summary>
    public void AddDerivedSeriesColumns(AnalysisSeriesList seriesList)
    {
        if(seriesList == null)
            return ;

        foreach(var series in seriesList.Where(x => x.IsDerived))
        {
            Columns.Add(new MagArrayColumnDefinition(
                series.DisplayName,
                ColumnFormats.Field,
                null,
                CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
                new SeriesValueDelegateConverter(ColumnFormats.Field, series)));
        }
    }

    public void AddPositionColumns(AnalysisSeriesList seriesList)
    {
        // Position series are handled in slot order. An unlisted sensor type hits the default
        // branch, which returns from the whole method, so any later position series gets no
        // column.
        foreach (var series in seriesList.Positions.OrderBy(series => series.SlotId))
        {
            switch (series.SensorType)
            {
                case SensorType.Altimeter:
                    AddAltitudeColumn(series);
                    break;
                case SensorType.Pressure:
                    AddDepthColumn(series);
                    break;
                case SensorType.None:
                    AddBottomColumn(series);
                    break;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Returns a factory rather than a column, so each CreateDataGridColumn call gets a fresh
    /// column. The new() constraint is what lets the lambda construct T. Every column made this way
    /// has its Visibility bound to the series.
    /// </summary>
    public Func<DataGridBoundColumn> CreateColumnConstructorWithVisibilityBinding<T>(AnalysisSeries series)
        where T : DataGridBoundColumn, new()
    {
        return () =>
        {
            T col = new();

            return CreateVisibilityBinding(col, series);
        };
    }

    protected DataGridBoundColumn CreateVisibilityBinding(DataGridBoundColumn column, AnalysisSeries series)
    {
        // The source is set explicitly to the series. A DataGridColumn is not part of the visual
        // tree and inherits no DataContext. The binding is one-way: IsVisible drives the column's
        // visibility through the converter.
        Binding binding = new()
        {
            Source = series,
            Path = new PropertyPath(nameof(series.IsVisible)),
            Converter = new Converters.BooleanToVisibilityConverter(), 
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, binding);

        return column;
    }

    /// <summary>
    /// Header example: a slot whose short string is "a" gives "DEPTH A".
    /// </summary>
    public void AddDepthColumn(AnalysisSeries series)
    {
        Columns.Add(new MagArrayColumnDefinition(
            $"DEPTH {SlotId.ToShortString(series.SlotId)}".ToUpper(),
            ColumnFormats.Distance,
            new MagStructure.Filter(s => true),
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            new SeriesValueDelegateConverter(ColumnFormats.Distance, series)));
    }

    public void AddAltitudeColumn(AnalysisSeries series)
    {
        Columns.Add(new MagArrayColumnDefinition(
            $"ALT {SlotId.ToShortString(series.SlotId)}".ToUpper(),
            ColumnFormats.Distance,
            new MagStructure.Filter(s => true),
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            new SeriesValueDelegateConverter(ColumnFormats.Distance, series)));
    }

    /// <summary>
    /// Header is the upper-cased display name, or empty if null. Like the other position columns,
    /// it uses the Distance format and a filter that accepts every structure.
    /// </summary>
    private void AddBottomColumn(AnalysisSeries series)
    {
        Columns.Add(new MagArrayColumnDefinition(
            (series.DisplayName ?? "").ToUpper(),
            ColumnFormats.Distance,
            new MagStructure.Filter(s => true),
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            new SeriesValueDelegateConverter(ColumnFormats.Distance, series)));
    }

    /// <summary>
    /// Uses the parameterless constructor plus initializers, so the filter accepts every structure.
    /// The header is the given label plus the slot's short string, upper-cased. The cell value
    /// comes from SeriesValueDelegateConverter for this series.
    /// </summary>
    public void AddTiltColumn(string header, AnalysisSeries series, Func<TiltSensorReadingVO, double> getValue)
    {
        Columns.Add( new MagArrayColumnDefinition()
        {
            Header = $"{header} {SlotId.ToShortString(series.SlotId)}".ToUpper(),
            Format = ColumnFormats.Angle,
            ColumnConstructor = CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            Converter = new SeriesValueDelegateConverter(ColumnFormats.Angle, series)
        });
    }

    /// <summary>
    /// Adds up to four columns for one magnetometer slot. Their filters split by mag type: value
    /// applies to any structure with a mag in this slot, status applies only to SeaSPY, and
    /// gradient condition and sample duration apply to non-SeaSPY only.
    /// </summary>
    protected void AddMagSensorColumns(
        AnalysisSeries series,
        string propertyPrefix = null,
        string headerPrefix = null)
    {
        var filter = new MagStructure.Filter(s => s.Has(series.SlotId, SensorType.Mag));

        string slotIdString = SlotId.ToString(series.SlotId);
        headerPrefix ??= slotIdString;
        propertyPrefix ??= slotIdString;

        // Matches only structures whose mag type is SeaSPY, so the reading-status column appears
        // only for those.
        MagStructure.Filter standardMagOnlyFilter = new(s => s.MagType == MagType.SeaSPY);

        // Each converter first selects this slot's reading with GetMag and then projects one
        // member: the field, or the measurement time span.
        var magSensorReadingToDoubleStringConvert = new MagReadingToDoubleStringConverter<MagSensorReadingVO>(ColumnFormats.Field, mr => mr.GetMag(series.SlotId), msr => msr.Field);
        var readReadingToConditionConverter = new MagReadingToGradConditionConverter(series.SlotId);
        var sampleDurationConverter = new MagReadingToDoubleStringConverter<MagSensorReadingVO>(ColumnFormats.MeasurementTime, mr => mr.GetMag(series.SlotId), msr => msr.MeasurementTimeSpan);

        MagArrayColumnDefinition valueColDef = new(
            (series.DisplayName ?? "").ToUpper(),
            ColumnFormats.Field,
            filter,
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            magSensorReadingToDoubleStringConvert)
        { ToolTip = "Magnetic field in nT" };

        MagArrayCheckboxColumnDefinition gradientConditionColDef = new(
            $"GRAD {SlotId.ToShortString(series.SlotId)}".ToUpper(),
            ColumnFormats.GradientCondition,
            new MagStructure.Filter(s => s.Has(series.SlotId, SensorType.Mag) && !(s.MagType == MagType.SeaSPY)),
            CreateColumnConstructorWithVisibilityBinding<DataGridCheckBoxColumn>(series),
            readReadingToConditionConverter)
        { ToolTip = "Gradient Condition" };

        // Declared with the checkbox definition type but built through the text-column factory. It
        // therefore shows as text and uses the checkbox binding, which has no n/a fallback.
        MagArrayCheckboxColumnDefinition sampleDurationColDef = new(
            $"ms",
            ColumnFormats.MeasurementTime,
            new MagStructure.Filter(s => s.Has(series.SlotId, SensorType.Mag) && !(s.MagType == MagType.SeaSPY)),
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            sampleDurationConverter)
        { ToolTip = "Time in milliseconds to take sample" };

        MagArrayCheckboxColumnDefinition readingStatusColDef = new(
            "",
            ColumnFormats.RbSignalQuality,
            standardMagOnlyFilter,
            CreateColumnConstructorWithVisibilityBinding<DataGridCheckBoxColumn>(series),
            new MagReadingToRbSignalQualityConverter(series.SlotId));

        // The order of these adds sets the on-screen order: value, status, gradient condition,
        // duration.
        Columns.Add(valueColDef);
        Columns.Add(readingStatusColDef);
        Columns.Add(gradientConditionColDef);
        Columns.Add(sampleDurationColDef);
    }

    /// <summary>
    /// Produces one column, headed STR plus the slot's short string. It shows the reading's
    /// SignalStrength with the integer "0" format.
    /// </summary>
    protected void AddMagStrColumns(
        AnalysisSeries series,
        string propertyPrefix = null,
        string headerPrefix = null)
    {
        var filter = new MagStructure.Filter(s => s.Has(series.SlotId, SensorType.Mag));

        var magSensorReadingToDoubleStringConvert = new MagReadingToDoubleStringConverter<MagSensorReadingVO>(
            ColumnFormats.SignalStrength,
            mr => mr.GetMag(series.SlotId), 
            msr => msr.SignalStrength);

        MagArrayColumnDefinition colDef = new(
            $"STR {SlotId.ToShortString(series.SlotId)}".ToUpper(),
            ColumnFormats.SignalStrength,
            filter,
            CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
            magSensorReadingToDoubleStringConvert) 
        { ToolTip = "Signal Strength" };

        Columns.Add(colDef);
    }

    protected void AddGradientColumn(AnalysisSeries series)
    {
        if (series == null) return;
        string colHeader = series.DisplayName;

        // The header gets a Grad label only if the name lacks one, checked case-insensitively. For
        // example, "Fore-Aft" becomes "GRAD (FORE-AFT)", while "Vertical Grad" becomes "VERTICAL
        // GRAD".
        if(!series.DisplayName.Contains("Grad", StringComparison.InvariantCultureIgnoreCase))
            colHeader = $"Grad ({series.DisplayName})";

        Columns.Add(new MagArrayColumnDefinition(
             (colHeader ?? "").ToUpper(),
             ColumnFormats.Gradient,
             new MagStructure.Filter(s => true),
             CreateColumnConstructorWithVisibilityBinding<DataGridTextColumn>(series),
             new MagReadingDelegateConverter(ColumnFormats.Gradient, series.GetValue.Invoke)));
    }
}

/// <summary>
/// Pairs a binding string format with a column width, a style name and an optional converter. The
/// converter is null when none is given.
/// </summary>
public class ColumnFormat(string format, int width, string styleName, IValueConverter converter = null)
{
    public IValueConverter Converter { get; set; } = converter;
    public string StringFormat { get; set; } = format;
    public int Width { get; set; } = width;
    public string ElementStyleName { get; set; } = styleName;
}

/// <summary>
/// Shared, mutable static instances. Changing a property on one of them changes every column that
/// uses it. The numeric patterns are .NET custom formats: Field turns 48123.456 into "48,123.46",
/// Distance turns 1234.56 into "1,234.6", and Angle turns 12.34 into "12.3°".
/// </summary>
public class ColumnFormats
{
    public static string DefaultTextStyleName = "RightTextBlockStyle";
    public static string DefaultBoolStyleName = "WarningLightCheckBoxStyle";
    public static string SignalQualityStyleName = "StatusRoundColorCheckBoxStyle";
    public static string SpacerTextStyleName = "SpacerTextStyle";

    /// <summary>
    /// None, SmallSpacer and Spacer have an empty format and differ only in width: 0, 1 and 2.
    /// </summary>
    public static ColumnFormat None = new("", 0, DefaultTextStyleName);
    public static ColumnFormat SmallSpacer = new("", 1, DefaultTextStyleName);
    public static ColumnFormat Spacer = new("", 2, DefaultTextStyleName);

    public static ColumnFormat Distance = new("#,##0.0", 75, DefaultTextStyleName, new DoubleNaNToStringConverter());
    public static ColumnFormat Field = new("###,##0.00", 105, DefaultTextStyleName, new DoubleNaNToStringConverter());
    public static ColumnFormat Gradient = new("###,##0.000", 105, DefaultTextStyleName, new DoubleNaNToStringConverter());
    public static ColumnFormat SignalStrength = new("0", 36, DefaultTextStyleName);
    public static ColumnFormat MeasurementTime = new("0", 36, DefaultTextStyleName);

    public static ColumnFormat Angle = new("0.0°", 65, DefaultTextStyleName, new DoubleNaNToStringConverter());

    public static ColumnFormat ReadingTime = new("HH:mm:ss.fff", 105, DefaultTextStyleName);
    public static ColumnFormat ReadingDate = new("dd-MMM-yyyy", 110, DefaultTextStyleName);

    /// <summary>
    /// These three use checkbox styles rather than the right-aligned text style, with empty format
    /// strings.
    /// </summary>
    public static ColumnFormat GradientCondition = new("", 40, DefaultBoolStyleName);
    public static ColumnFormat SignalQuality = new("", 40, SignalQualityStyleName);
    public static ColumnFormat RbSignalQuality = new("", 40, DefaultBoolStyleName);
}

[ValueConversion(typeof(double), typeof(string))]
public class LatitudeConverter : IValueConverter
{
    /// <summary>
    /// Converts an angle in degrees to a DMS string with an N or S suffix.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The unboxing cast requires a boxed double; any other value type throws, and null throws
        // too. Example: -33.5 gives the DMS string for 33.5 followed by S.
        double degAngle = (double)value;
        string angleString = Math.Abs(degAngle).DegreesToDMSString();

        // Zero counts as north, because only strictly negative values get S.
        if (degAngle < 0)  return $"{ angleString }S";
        return $"{ angleString }N";
    }

    /// <summary>
    /// Conversion back is not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}


[ValueConversion(typeof(double), typeof(string))]
public class LongitudeConverter : IValueConverter
{
    /// <summary>
    /// Converts an angle in degrees to a DMS string with an E or W suffix.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // As with latitude, only strictly negative values get W; zero and positive values get E.
        double degAngle = (double)value;
        string angleString = Math.Abs(degAngle).DegreesToDMSString();

        if (degAngle < 0) return $"{ angleString }W";
        return $"{ angleString }E";
    }

    /// <summary>
    /// Conversion back is not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Binds like its base but sets no fallback or null substitute. A missing or failed value is
/// therefore not replaced by the text n/a.
/// </summary>
internal class MagArrayCheckboxColumnDefinition(
    string header, 
    ColumnFormat format, 
    MagStructure.Filter filter,
    Func<DataGridBoundColumn> columnConstructor,
    IValueConverter converter) : MagArrayColumnDefinition(header, format, filter, columnConstructor, converter)
{
    public override DataGridBoundColumn BindDataGridColumn(DataGridBoundColumn col)
    {
        DataGridBoundColumn checkboxCol = col;

        // With no Path, the binding's source is the row item itself, and the converter picks the
        // value out of it.
        Binding binding = new()
        {
            Mode = BindingMode.OneTime,
            StringFormat = Format.StringFormat,
            Converter = Converter
        };

        checkboxCol.Binding = binding;
        return col;
    }
}

/// <summary>
/// Grid column definition whose cell binding takes the whole row item as its source and relies on
/// its converter to produce the displayed value.
/// </summary>
public class MagArrayColumnDefinition : ColumnDefinition
{
    public Func<DataGridBoundColumn> ColumnConstructor { get; set; }

    public IValueConverter Converter { get; set; }

    /// <summary>
    /// Defaults are an empty header and path, the Field format and a filter that accepts every
    /// structure. AddTiltColumn pairs this constructor with object initializers.
    /// </summary>
    public MagArrayColumnDefinition() : base("", "", ColumnFormats.Field, new(s => true)) { }

    /// <summary>
    /// Passes an empty path to the base, because the value comes from the converter and not from a
    /// property path.
    /// </summary>
    public MagArrayColumnDefinition(
        string header,
        ColumnFormat format,
        MagStructure.Filter filter,
        Func<DataGridBoundColumn> columnConstructor, 
        IValueConverter converter) : base(header, "", format, filter)
    {
        ColumnConstructor = columnConstructor;
        Converter = converter;
    }

    /// <summary>
    /// ColumnConstructor must be set before this runs, or invoking the null delegate throws. The
    /// order is create, apply format properties, then bind. A subclass can change only the binding
    /// step by overriding BindDataGridColumn.
    /// </summary>
    public override DataGridBoundColumn CreateDataGridColumn(FrameworkElement owner)
    {
        DataGridBoundColumn newColumn = ColumnConstructor();
        SetColumnFormatProperties(owner, newColumn);

        return BindDataGridColumn(newColumn);
    }

    public virtual DataGridBoundColumn BindDataGridColumn(DataGridBoundColumn col)
    {
        DataGridBoundColumn textCol = col;

        // OneTime reads the value once when the cell is bound, so later changes in the item do not
        // refresh the cell. The string format is applied to the converter's output. FallbackValue
        // shows n/a when the binding fails, and TargetNullValue shows n/a when the result is null.
        Binding binding = new()
        {
            Mode = BindingMode.OneTime,
            StringFormat = this.Format.StringFormat,
            FallbackValue = "n/a",
            TargetNullValue = "n/a",
            Converter = Converter
        };

        textCol.Binding = binding;
        return col;
    }
}
