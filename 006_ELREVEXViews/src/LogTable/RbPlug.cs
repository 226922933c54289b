/*
 * Builds signal-quality and text columns for the log table, together with the multi-value
 * converters that turn Boolean row flags into a checkbox state. SignalQualityColumnDefinition
 * binds two prefixed row properties through WeakPoorBindingConverter. TextColumnDefinition binds
 * one property once, using the column format's converter and string format.
 * RbSignalBindingConverter folds three quality flags into one value.
 */
using System;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MagStructure = ELREVEX.Infrastructure.MagStructure;

using VO = ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.LogTable;

#region RbSignalBindingConverter

/// <summary>
/// Returns true only when none of the three flags is set, for example (false, true, false) gives
/// false. Fewer than three values also gives true. UnsetValue counts as false, and any value other
/// than a bool or UnsetValue makes the cast throw.
/// </summary>
[ValueConversion(sourceType:typeof(bool[]), targetType:typeof(Boolean?))]
public class RbSignalBindingConverter : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (values is null || !values.Any() || values.Count() < 3)
            return true;

        bool sq1 = values[0] != DependencyProperty.UnsetValue && (bool)values[0];
        bool sq2 = values[1] != DependencyProperty.UnsetValue && (bool)values[1];
        bool sq3 = values[2] != DependencyProperty.UnsetValue && (bool)values[2];

        return !(sq1 || sq2 || sq3);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException("Cannot convert back");
    }
}

#endregion

#region SignalQualityColumnDefinition

public class SignalQualityColumnDefinition : ColumnDefinition {
    private string Prefix = "";

    /// <summary>
    /// The property name is left empty because the binding is built from the prefix instead; for
    /// example, prefix "A." binds "A.WeakSignal" and "A.PoorReading".
    /// </summary>
    public SignalQualityColumnDefinition(string header, MagStructure.Filter filter, string prefix) : base(header, "", ColumnFormats.SignalQuality, filter) {
        Prefix = prefix;
    }

    public override DataGridBoundColumn CreateDataGridColumn(System.Windows.FrameworkElement owner) {
        var dgcc = new System.Windows.Controls.DataGridCheckBoxColumn();
        SetColumnFormatProperties(owner, dgcc);

        var mb = new MultiBinding();
        // OneTime means the checkbox does not follow later changes to these properties.
        mb.Bindings.Add(new Binding(Prefix + "WeakSignal") { Mode = BindingMode.OneTime });
        mb.Bindings.Add(new Binding(Prefix + "PoorReading") { Mode = BindingMode.OneTime });
        mb.Converter = new WeakPoorBindingConverter();
        mb.NotifyOnSourceUpdated = true;

        dgcc.Binding = mb;
        return dgcc;
    }
}

#endregion

#region TextColumnDefinition

public class TextColumnDefinition : ColumnDefinition {
    public TextColumnDefinition(string header, string propertyName, ColumnFormat format, MagStructure.Filter filter)
        : base(header, propertyName, format, filter) { }

    public override DataGridBoundColumn CreateDataGridColumn(System.Windows.FrameworkElement owner) {
        var txt_col = new System.Windows.Controls.DataGridTextColumn();
        SetColumnFormatProperties(owner, txt_col);

        // With no property name the column is returned without a binding, so its cells stay empty.
        if (String.IsNullOrEmpty(PropertyName)) return txt_col;

        // "n/a" appears both when the path cannot be resolved (FallbackValue) and when the value
        // is null (TargetNullValue). The format's converter also receives the StringFormat as its
        // parameter.
        var binding = new Binding(PropertyName) {
            Mode = BindingMode.OneTime,
            StringFormat = Format.StringFormat,
            FallbackValue = "n/a",
            TargetNullValue = "n/a",
            Converter = Format.Converter,
            ConverterParameter = Format.StringFormat
        };

        txt_col.Binding = binding;

        return txt_col;
    }
}

#endregion

#region WeakPoorBindingConverter

/// <summary>
/// Maps the weak and poor flags to a checkbox state: neither flag gives true, both give false, and
/// exactly one gives null (indeterminate). UnsetValue counts as false.
/// </summary>
[ValueConversion(sourceType:typeof(bool[]), targetType:typeof(Boolean?))]
public class WeakPoorBindingConverter : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        if (values is not null && values.Count() >= 2) {
            bool w = values[0] != DependencyProperty.UnsetValue && (bool)values[0];
            bool p = values[1] != DependencyProperty.UnsetValue && (bool)values[1];

            if (!w && !p) return true as bool?;
            if (w && p) return false as bool?;
            if (w || p) return null;
        }

        // Reached only when fewer than two values arrive, which shows the column as good.
        return true as bool?;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException("Cannot convert back");
    }
}

#endregion
