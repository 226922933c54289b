/*
 * Turns a MagReadingVO row into the text or Boolean value shown in one log-table cell. Each
 * converter is built once per column with that column's settings (a ColumnFormat, a slot id,
 * extraction delegates or an analysis series), and WPF binding then calls Convert for every row.
 * The text converters return "n/a" when the bound item is not a MagReadingVO, an empty string when
 * the extracted double is NaN, and otherwise the number formatted with the column's StringFormat.
 * The Boolean converters return null when the row or the slot reading is missing, which a checkbox
 * shows as indeterminate.
 */
using ELREVEX.Infrastructure.VO;

using System;
using System.Globalization;
using System.Windows.Data;

using ELREVEX.Views.Converters;

namespace ELREVEX.Views.LogTable;

#region MagReadingToDoubleStringConverter

/// <summary>
/// Extracts the value in two steps: first a sensor reading of type T is picked from the row, then a
/// double is taken from that reading. This lets one class serve any column whose value sits on a
/// per-sensor reading.
/// </summary>
[ValueConversion(sourceType:typeof(MagReadingVO), targetType:typeof(String))]
public class MagReadingToDoubleStringConverter<T> : IValueConverter
    where T : SensorReadingVO {

    private readonly ColumnFormat _format;
    private readonly Func<MagReadingVO, T> _getSensorReading;
    private readonly Func<T, double> _getDouble;

    public IValueConverter NanConverter = new DoubleNaNToStringConverter();

    /// <summary>
    /// The two delegates are applied in order in Convert, so getDouble only ever sees a non-null
    /// result of getSensorReading.
    /// </summary>
    public MagReadingToDoubleStringConverter(ColumnFormat format, Func<MagReadingVO, T> getSensorReading, Func<T, double> getDouble) {
        _format = format;
        _getSensorReading = getSensorReading;
        _getDouble = getDouble;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not MagReadingVO reading)
            return "n/a";

        var sensorReading = _getSensorReading(reading);
        // A row without the chosen sensor reading shows "n/a", unlike a NaN value, which shows an
        // empty cell.
        if (sensorReading is null)
            return "n/a";

        double rawValue = _getDouble(sensorReading);

        if (!Double.IsNaN(rawValue))
            return rawValue.ToString(_format.StringFormat);

        return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

#endregion

#region MagReadingToRbSignalQualityConverter

/// <summary>
/// Gives true when the slot's reading is not Locked and false when it is; a missing row or slot
/// reading gives null.
/// </summary>
[ValueConversion(sourceType:typeof(MagReadingVO), targetType:typeof(Boolean?))]
public class MagReadingToRbSignalQualityConverter : IValueConverter {

    public readonly Int32 SlotId;

    public MagReadingToRbSignalQualityConverter(Int32 slotId) {
        SlotId = slotId;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not MagReadingVO reading)
            return null;

        // The second argument is passed as true, the same as in
        // MagReadingToGradConditionConverter.
        var sensorReading = reading.GetMag(SlotId, true);
        if (sensorReading is null)
            return null;

        return !sensorReading.Locked;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

#endregion

#region MagReadingToGradConditionConverter

/// <summary>
/// Passes the slot reading's GradientCondition through unchanged, and null when the row or slot
/// reading is missing.
/// </summary>
[ValueConversion(sourceType:typeof(MagReadingVO), targetType:typeof(Boolean?))]
public class MagReadingToGradConditionConverter : IValueConverter {

    public readonly Int32 SlotId;

    public MagReadingToGradConditionConverter(Int32 slotId) {
        SlotId = slotId;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not MagReadingVO reading)
            return null;

        var sensorReading = reading.GetMag(SlotId, true);
        if (sensorReading is null)
            return null;

        return sensorReading.GradientCondition;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

#endregion

#region MagReadingDelegateConverter

/// <summary>
/// Takes the double straight from the row with one delegate. There is no intermediate null check,
/// so the delegate itself must cope with rows that lack the data it reads.
/// </summary>
[ValueConversion(sourceType:typeof(MagReadingVO), targetType:typeof(String))]
public class MagReadingDelegateConverter : IValueConverter {

    private readonly ColumnFormat _format;

    public IValueConverter NanConverter = new DoubleNaNToStringConverter();
    private readonly Func<MagReadingVO, double> _getDouble;

    public MagReadingDelegateConverter(ColumnFormat format, Func<MagReadingVO, double> @delegate) {
        _getDouble = @delegate;
        _format = format;
    }
        
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not MagReadingVO reading)
            return "n/a";
            
        double rawValue = _getDouble(reading);

        if (!double.IsNaN(rawValue))
            return rawValue.ToString(_format.StringFormat);

        return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

#endregion

#region SeriesValueDelegateConverter

/// <summary>
/// Reads cell values through an AnalysisSeries rather than a caller-supplied lambda.
/// </summary>
[ValueConversion(sourceType:typeof(MagReadingVO), targetType:typeof(String))]
public class SeriesValueDelegateConverter : IValueConverter {

    private readonly ColumnFormat _format;

    public IValueConverter NanConverter = new DoubleNaNToStringConverter();
    private readonly Func<MagReadingVO, double> _getDouble;

    public SeriesValueDelegateConverter(ColumnFormat format, Model.Analysis.AnalysisSeries series) {
        // Takes series.GetValue as it is at construction time, so a later change to the series'
        // GetValue is not seen by this converter.
        _getDouble = series.GetValue.Invoke;
        _format = format;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not MagReadingVO reading)
            return "n/a";

        double rawValue = Double.NaN;

        // With no delegate, rawValue stays NaN and the cell shows an empty string rather than
        // "n/a".
        if (_getDouble != null)
            rawValue = _getDouble(reading);

        if (!Double.IsNaN(rawValue))
            return rawValue.ToString(_format.StringFormat);

        return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

#endregion
